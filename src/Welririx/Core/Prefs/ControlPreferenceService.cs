/*
 * Reads and writes per-user control preferences held as XML in the PRESENTATION table, and turns
 * applied preference sets into "Restore Default" menu commands. The storage work in each instance
 * method is skipped unless KeepPreferences is on. GetPreferenceObjects does the reading for
 * ApplyPreferences and GetPreference. It walks the stored XML, keeps PREF elements inside the
 * matching PAGE, and builds each one through CreatePreferenceSet. ProcessPreferences goes the
 * other way, parsing one posted element and saving it through the base service.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Security;
using System.Collections.Generic;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Prefs
{
    /// <summary>
    /// Stores all user preferences for the application
    /// </summary>
    public class ControlPreferenceService : PreferenceService
    {
        public ControlPreferenceService(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Gets a unique id for a list of property object identifiers.
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static string GetUniqueID(IEnumerable<string> ids)
        {
            var propList = new List<string>();
            propList.AddRange(ids);
            //sort the names.  This will always produce the same unique id.
            propList.Sort();

            // Empty input gives an empty string. Otherwise the result is the smallest id, an
            // underscore, and the hash of all sorted ids joined: {"b","a"} gives "a_" plus the
            // hash of "ab".
            if (propList.Count <= 0) { return string.Empty; }

            return propList[0] + "_" + string.Join("", propList.ToArray()).GetHashCode();
        }

        public CmdAddModuleSettingsCommands ApplyPreferences(string page, IPersonalizable control)
        {
            // Wraps one control as a lookup that returns it for its own ID and null for any other
            // set id.
            return ApplyPreferences(page, id => control.ID == id ? control : null);
        }

        public CmdAddModuleSettingsCommands ApplyPreferences(string page, Func<string, IPersonalizable> getControl)
        {
            Result r = Result.Success;
            var cmds = new CmdAddModuleSettingsCommands();

            if (ServerApplication.SysConfig.KeepPreferences)
            {
                IList<PreferenceSet> sets = null;
                r += GetPreferenceObjects(page, out sets);

                if (r.IsSuccess && sets != null && sets.Count > 0)
                {
                    foreach (PreferenceSet set in sets)
                    {
                        IPersonalizable c = getControl(set.ID);
                        // A command is made only when the control reports it took the set. Control
                        // name "Grid1" gives the script clearPreferences('grid1');.
                        if (c != null && c.ApplyPreferences(set))
                        {
                            var ownerCmd = new MenuCommand("Restore Default " + c.ControlName, "");
                            ownerCmd.ClientRule = String.Format("clearPreferences('{0}');", c.ControlName.ToLower());
                            cmds.AddCommand(ownerCmd);
                        }
                    }
                }
            }

            //return only if there are buttons.
            return cmds.HasCommands ? cmds : null;
        }

        public T GetPreference<T>(string page, string controlId, string unqiueId) where T : PreferenceSet
        {
            T s = default(T);
            if (ServerApplication.SysConfig.KeepPreferences)
            {
                IList<PreferenceSet> sets = null;
                // A failed load shows up as null or empty sets, which falls through to default(T).
                GetPreferenceObjects(page, out sets);

                if (sets != null && sets.Count > 0)
                {
                    foreach (PreferenceSet set in sets)
                    {
                        // The loop does not stop at a match, so the last set with both ids wins. A
                        // match of another PreferenceSet type throws InvalidCastException at the
                        // cast.
                        if (set.ID == controlId && set.UniqueID == unqiueId)
                        {
                            s = (T)set;
                        }
                    }
                }
            }

            return s;
        }

        public override Result CreatePreferenceSet(XmlTextReader node, out PreferenceSet pref)
        {
            // Starting as NoDataFound means an element without a type yields a null pref, and
            // callers test IsNoDataFound to skip it.
            Result r = Result.NoDataFound;

            string type = node.GetAttribute("type");
            pref = null;
            if (type != null && type.Length > 0)
            {
                // Type names are lower-cased before matching; any type other than grid or tabs is
                // passed to the base service.
                switch (type.ToLower())
                {
                    case "grid":
                        pref = new GridPreferences(node);
                        r = Result.Success;
                        break;
                    case "tabs":
                        pref = new TabPreferences(node);
                        r = Result.Success;
                        break;

                    default:
                        r = base.CreatePreferenceSet(node, out pref);
                        break;
                }
            }

            return r;

        }


        public Result ClearPreference(string controlName)
        {
            Result r = Result.Success;
            if (ServerApplication.SysConfig.KeepPreferences)
            {
                r = GetPreferencesRecord();
                if (r.IsSuccess && PreferencesXML != null && PreferencesXML.Length > 0)
                {
                    IAccessUser user = UserSecurityService.CurrentUser;
                    // Removes the start tag of each PREF whose type equals the control name in
                    // either quote style, up to the first '>'. For example, "grid" removes <PREF
                    // type="grid" ...>. The name is regex-escaped, and null is treated as empty.
                    string data = Regex.Replace(PreferencesXML, String.Format("\\<PREF type=['\"]{0}['\"].*?\\>", Regex.Escape(controlName ?? string.Empty)), "");

                    var p = new DBParameterCollection();
                    p.Add(new DBParameter("@userapplet", Name));
                    p.Add(new DBParameter("@userdata", data));
                    p.Add(new DBParameter("@userkey", user.UserKey));

                    string sql = "UPDATE Core.PRESENTATION SET DATA=@userdata WHERE USERKEY = @userkey AND APPLET = @userapplet";
                    r = DataServices.ExecSQLNonSelect(user.GetProvider(), sql, p);
                }
            }

            // Assert is called on every path, including a failed load or update.
            r.Assert();
            return r;
        }

        public Result ClearAllPreference()
        {
            Result r = Result.Success;
            if (ServerApplication.SysConfig.KeepPreferences)
            {
                IAccessUser user = UserSecurityService.CurrentUser;

                var p = new DBParameterCollection();
                p.Add(new DBParameter("@userkey", user.UserKey));
                // Deletes every row of the current user, whatever the applet, not just this
                // service's Name.
                string sql = "DELETE Core.PRESENTATION WHERE USERKEY = @userkey";
                r = DataServices.ExecSQLNonSelect(user.GetProvider(), sql, p);
            }

            return r;
        }


        /// <summary>
        /// Processes an xml file that defines the user prefs and persists the data serverside so they can be reloaded later.
        /// </summary>
        /// <param name="preferences">XML data that represents the state of the control that we need to save</param>
        /// <param name="pageName">The name of the page the control is on</param>
        public void ProcessPreferences(string preferences, string pageName = null)
        {
            if (ServerApplication.SysConfig.KeepPreferences)
            {
                // Null or empty input throws only while preferences are kept.
                if (String.IsNullOrEmpty(preferences)) { throw new ArgumentNullException("preferences", "Preferences is required when calling ProcessPreferences"); }

                using (var oReader = new XmlTextReader(new StringReader(XmlUtils.XmlUnEscapeString(preferences))))
                {
                    // A null resolver keeps the reader from fetching external DTDs or entities
                    // named in the posted XML.
                    oReader.XmlResolver = null;
                    // The first node read must be the element carrying the page and type
                    // attributes; a missing page makes page null and IndexOf below throw.
                    oReader.Read();
                    string page = oReader.GetAttribute("page");

                    //strip off any directory infos
                    if (page.IndexOf('/') > -1)
                    {
                        // "/app/pages/Orders.aspx" becomes "Orders.aspx".
                        page = page.Substring(page.LastIndexOf('/') + 1);
                    }

                    if (pageName == null)
                    {
                        pageName = page;
                    }

                    PreferenceSet pref;

                    Result r = CreatePreferenceSet(oReader, out pref);
                    // NoDataFound skips SavePreference, but SavePreferences below still runs.
                    if (r.IsSuccess && !r.IsNoDataFound)
                    {
                        SavePreference(pageName, pref);
                    }

                    r = SavePreferences();
                    if (r.HasFailed)
                    {
                        r.Assert();
                    }
                }
            }
        }

        #region protected methods
        /// <summary>
        /// Loads the preferences from providers and remove all objects that will not live in this context.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="obs"></param>
        /// <returns></returns>
        protected virtual Result GetPreferenceObjects(string page, out IList<PreferenceSet> obs)
        {
            Result r = Result.Success;
            obs = null;
            // obs stays null when preferences are off or the record is empty, which callers treat
            // as no sets.
            if (ServerApplication.SysConfig.KeepPreferences)
            {
                r = GetPreferencesRecord();
                if (r.IsSuccess && PreferencesXML != null && PreferencesXML.Length > 0)
                {
                    XmlTextReader oReader = XmlUtils.ReadXml(PreferencesXML);

                    bool foundSection = false;
                    obs = new List<PreferenceSet>();

                    while (!oReader.EOF)
                    {
                        if (oReader.IsStartElement())
                        {
                            switch (oReader.Name.ToUpper())
                            {
                                case "APPLET":
                                case "PAGES":
                                case "PREFS":
                                    break;
                                case "PAGE":
                                    // A null page matches any PAGE. A page that doesn't match is
                                    // skipped whole, and continue avoids the Read below because
                                    // Skip has already moved past it.
                                    if (oReader.GetAttribute("id") == page || page == null)
                                    {
                                        foundSection = true;
                                        break;
                                    }

                                    foundSection = false;
                                    oReader.Skip();
                                    continue;
                                case "PREF":
                                    if (foundSection)
                                    {
                                        PreferenceSet pref = null;
                                        // r is overwritten per PREF, so the returned result
                                        // reflects the last PREF built inside a matched page.
                                        r = CreatePreferenceSet(oReader, out pref);
                                        if (r.IsSuccess && !r.IsNoDataFound)
                                        {
                                            obs.Add(pref);
                                        }
                                    }
                                    break;
                            }
                            oReader.Read();
                        }
                        else
                        {
                            // The end tag of a matched PAGE stops the walk. Only the first
                            // matching page is read, and with a null page that is the first page.
                            if (oReader.Name.ToUpper() == "PAGE")
                            {
                                if (foundSection)
                                {
                                    break;
                                }
                            }
                            oReader.Read();
                        }
                    }
                }
            }
            return r;
        }
        #endregion
    }
}
