/*
 * Reads agency page extensions from the agency personalization XML document and runs agency event
 * handlers listed in the CORE.AGENCYEVENT table through reflection. For a page, the page node is
 * found under its family and applet, each EXTAUTO link is resolved to its EXTCLASS node, and
 * NewPageExtension turns that node into an extension, loading the class's assembly if it is not
 * loaded yet. For events, the table is queried by handler key or by moniker and event name, and
 * InvokeHandler resolves the class through GetType, picks a public method by name and argument
 * count, and calls it. Expected failures come back as Result values numbered 30701 to 30706.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Welririx.Core.AccessControl;
using Welririx.Core.AgencyUtils;
using Welririx.Core.Data;

namespace Welririx.Core
{
    /// <summary>
    /// Agency extensions: the page extensions of the agency personalization file (whose assemblies are loaded when
    /// they are looked up) and the agency event handlers of Core.AGENCYEVENT (a public method of a class, found by
    /// name, called with the event's arguments).
    /// </summary>
    public static partial class ServerApplication
    {
        /// <summary>The folder, below the application, of the agency's generated sources.</summary>
        public static string GetEnhancementDirectory()
        {
            // A relative folder name, the same text as AgencyName.
            return AgencyName;
        }

        #region Page extensions

        /// <summary>The extensions linked to the page (file name) of the family's applet; null when it has none.</summary>
        public static Result GetPageExtensionCollection(string family, string applet, string page, out AgencyPageExtensionColl coll)
        {
            // coll stays null, with Success, when the document, page node or links are missing, so
            // a null collection means the page has no extensions.
            coll = null;
            try
            {
                XmlDocument doc = AgencyConfig.OpenDocToRead();
                if (doc == null) return Result.Success;
                // The nested calls run from the innermost out (page links, family, applet, page),
                // and each takes the node found before it as its parent.
                XmlNode pageNode = AgencyConfig.GetWelririxPageNode(doc, page, false, AgencyConfig.GetWelririxAppletNode(doc, applet, false,
                    AgencyConfig.GetWelririxFamilyNode(doc, family, false, AgencyConfig.GetPageLinksNode(doc, false))));
                if (pageNode == null) return Result.Success;
                // The first link whose class is missing or whose assembly fails ends the loop with
                // that failure; coll then still holds the extensions added before it.
                foreach (XmlElement link in pageNode.SelectNodes("EXTAUTO"))
                {
                    XmlNode classNode = AgencyConfig.GetExtClassNode(doc, link.GetAttribute("namespace"), link.GetAttribute("class"));
                    if (classNode == null)
                        return new Result(typeof(ServerApplication), 30701, ResultSeverity.Error, "The agency personalization file has no class " +
                            link.GetAttribute("namespace") + "." + link.GetAttribute("class") + " for the page " + page + ".");
                    AgencyPageExtension extension;
                    Result result = NewPageExtension((XmlElement)classNode, out extension);
                    if (result.HasFailed) return result;
                    extension.Title = link.GetAttribute("title");
                    // Only a literal "false", in any case, hides the extension; a missing
                    // attribute gives an empty string, so the extension is shown.
                    extension.Show = !string.Equals(link.GetAttribute("show"), "false", StringComparison.OrdinalIgnoreCase);
                    // The collection is created on the first extension, so a page node without
                    // links leaves coll null.
                    if (coll == null) coll = new AgencyPageExtensionColl();
                    coll.Add(extension);
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                // Reset so that a partly filled collection is not handed back with the failure.
                coll = null;
                return new Result(typeof(ServerApplication), 30702, ResultSeverity.Error, "Unable to read the page extensions of " + page + ".", e);
            }
        }

        /// <summary>The extensions of the classes named (as with <see cref="GetPageExtension"/>), added to the collection.</summary>
        public static Result GetPageExtensionCollection(ArrayList classNames, ref AgencyPageExtensionColl coll)
        {
            Result result = Result.Success;
            if (coll == null) coll = new AgencyPageExtensionColl();
            foreach (string className in classNames)
            {
                AgencyPageExtension extension = null;
                result = GetPageExtension(className, ref extension);
                // A failure stops the loop and is returned; the extensions added before it stay in
                // coll. A name without a class gives null and is skipped.
                if (result.HasFailed) break;
                if (extension != null) coll.Add(extension);
            }
            return result;
        }

        /// <summary>A new extension of the extension class of that name ("class" or "namespace.class"); null when there is none.</summary>
        public static Result GetPageExtension(string className, ref AgencyPageExtension extension)
        {
            extension = null;
            try
            {
                XmlDocument doc = AgencyConfig.OpenDocToRead();
                XmlNode classes = doc == null ? null : AgencyConfig.GetExtensionClassesNode(doc, false);
                // A missing document, a missing classes section or an empty name all give Success
                // with a null extension.
                if (classes == null || string.IsNullOrEmpty(className)) return Result.Success;
                foreach (XmlElement classNode in classes.SelectNodes("NAMESPACE/EXTCLASS"))
                {
                    string name = classNode.GetAttribute("name");
                    // Either the bare class name or the namespace-qualified one matches, ignoring
                    // case; for example, "Billing.Invoice" matches class Invoice under the
                    // NAMESPACE named Billing. The first match in document order wins, so a bare
                    // name shared by two namespaces resolves to the earlier one.
                    if (string.Equals(name, className, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(((XmlElement)classNode.ParentNode).GetAttribute("name") + "." + name, className, StringComparison.OrdinalIgnoreCase))
                    {
                        Result result = NewPageExtension(classNode, out extension);
                        // Classes found by name are always shown, unlike page links, which can
                        // carry show="false".
                        if (result.IsSuccess) extension.Show = true;
                        return result;
                    }
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                return new Result(typeof(ServerApplication), 30702, ResultSeverity.Error, "Unable to read the page extension " + className + ".", e);
            }
        }

        /// <summary>The extension of an EXTCLASS node, whose assembly is loaded (once) so that its applet can be created.</summary>
        private static Result NewPageExtension(XmlElement classNode, out AgencyPageExtension extension)
        {
            // GetAttribute gives an empty string for a missing attribute, so unset links stay
            // empty rather than null, and HasControl is true only for "true".
            extension = new AgencyPageExtension
            {
                AppletNamespace = ((XmlElement)classNode.ParentNode).GetAttribute("name"),
                AppletName = classNode.GetAttribute("name"),
                ParentMoniker = classNode.GetAttribute("parmonk"),
                ChildMoniker = classNode.GetAttribute("childmonk"),
                ParentProperty = classNode.GetAttribute("plinkprop"),
                ChildProperty = classNode.GetAttribute("clinkprop"),
                ParentCompListID = classNode.GetAttribute("parentcomplistid"),
                HasControl = string.Equals(classNode.GetAttribute("cont"), "true", StringComparison.OrdinalIgnoreCase),
            };
            string dll = classNode.GetAttribute("dll");
            // Without a dll attribute nothing is loaded, and the applet's type must come from
            // assemblies that are already loaded.
            if (dll.Length == 0) return Result.Success;
            string file = AgencyConfig.AssemblyFile(classNode.GetAttribute("rootpath"), dll);
            string name = System.IO.Path.GetFileNameWithoutExtension(dll);
            // Any loaded, non-dynamic assembly with the same simple name, ignoring case, counts as
            // loaded even if it came from another path, so each file is loaded once per app
            // domain.
            if (AppDomain.CurrentDomain.GetAssemblies().Any(a => !a.IsDynamic && string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase)))
                return Result.Success;
            // The file is checked only when no assembly of that name is loaded yet.
            if (!File.Exists(file))
                return new Result(typeof(ServerApplication), 30703, ResultSeverity.Error, "The assembly " + file + " of the agency extension " + extension.AppletMoniker + " is missing.");
            Assembly.LoadFrom(file);
            return Result.Success;
        }

        #endregion

        #region Agency events

        /// <summary>Runs the agency event handler of that key with the arguments; <paramref name="value"/> is what it returns.</summary>
        public static Result InvokeSpecificEvent(int handlerKey, IAccessUser user, out object value, params object[] args)
        {
            value = null;
            DataSet ds;
            Result result = DataServices.ExecSQL(user.UsersDefaultProvider, "SELECT CLASSNAME, METHODNAME FROM CORE.AGENCYEVENT WHERE HANDLERKEY = @key",
                new DBParameterCollection { new DBParameter("@key", handlerKey) }, out ds);
            // A key with no row is an error here, whereas an event without handlers succeeds in
            // InvokeAllAgencyEvents.
            if (result.IsNoDataFound)
                return new Result(typeof(ServerApplication), 30704, ResultSeverity.Error, "There is no agency event handler " + handlerKey + ".");
            if (result.HasFailed) return result;
            // If the key matched several rows, only the first is used.
            DataRow row = ds.Tables[0].Rows[0];
            return InvokeHandler((string)row[0], (string)row[1], args, ref value);
        }

        /// <summary>
        /// Runs every agency event handler of the moniker's event, in key order, with the arguments; <paramref name="value"/>
        /// takes what each returns. The first failure stops them.
        /// </summary>
        public static Result InvokeAllAgencyEvents(string moniker, string eventName, IAccessUser user, ref object value, object[] args)
        {
            DataSet ds;
            Result result = DataServices.ExecSQL(user.UsersDefaultProvider,
                "SELECT CLASSNAME, METHODNAME FROM CORE.AGENCYEVENT WHERE MONIKER = @moniker AND EVENTNAME = @event ORDER BY HANDLERKEY",
                new DBParameterCollection { new DBParameter("@moniker", moniker), new DBParameter("@event", eventName) }, out ds);
            // An event with no handlers succeeds and leaves value as it came in.
            if (result.IsNoDataFound) return Result.Success;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // Checked at the top of the loop, so the handlers after the first failing one are
                // skipped; the last result, success or failure, is returned.
                if (result.HasFailed) break;
                // value is passed on by ref, so each handler with a non-void, non-Result return
                // overwrites it; a handler returning void leaves the earlier value.
                result = InvokeHandler((string)row[0], (string)row[1], args, ref value);
            }
            return result;
        }

        /// <summary>Calls the public method of the class that takes as many parameters as there are arguments.</summary>
        private static Result InvokeHandler(string className, string methodName, object[] args, ref object value)
        {
            // A null args counts as no arguments, so a parameterless method is looked for.
            args = args ?? new object[0];
            Type type;
            Result result = GetType(className, out type);
            if (result.HasFailed) return result;
            // Overloads are told apart only by parameter count; among several with the same count,
            // the first one reflection returns is used.
            MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method == null)
                return new Result(typeof(ServerApplication), 30705, ResultSeverity.Error, className + " has no agency event handler " + methodName + " of " + args.Length + " parameters.");
            object returned;
            try
            {
                // An instance method runs on a new object made by the parameterless constructor on
                // every call, so no handler state carries from one event to the next.
                returned = method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type), args);
            }
            catch (TargetInvocationException e)
            {
                // An exception thrown inside the handler arrives wrapped; the inner exception
                // supplies the message and is kept as the cause.
                return new Result(typeof(ServerApplication), 30706, ResultSeverity.Error, "The agency event handler " + className + "." + methodName + " failed: " + e.InnerException.Message, e.InnerException);
            }
            // A returned Result becomes the outcome and value is left alone; any other non-void
            // return, even null, replaces value.
            if (returned is Result) return (Result)returned;
            if (method.ReturnType != typeof(void)) value = returned;
            return Result.Success;
        }

        #endregion
    }
}
