/*
 * Base of applets that are found or created per request from a context and then driven by name.
 * CreateInstance returns the instance the context caches under its instance id, else makes one of
 * the type the moniker names; Init then sets its user and id and adds it to that cache. Execute
 * picks an overload by reflection, binding arguments first exactly and then with conversion, and
 * the property helpers walk dotted paths through components, properties, fields and dictionaries.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Prefs;

namespace Welririx.Core
{
    /// <summary>
    /// An object whose methods are called by name: the base of applets. It is created from a
    /// <see cref="Context"/> whose moniker is its type's full name, and its properties are read and written
    /// by name.
    /// </summary>
    public abstract class MethodSet
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Set by Init; while null, CurrentUser falls back to the context's user.
        /// </summary>
        private IAccessUser m_User;

        public Context Context { get; set; }

        /// <summary>True once <see cref="Init"/> has run.</summary>
        public bool Initialized { get; protected set; }

        /// <summary>The user given to Init, else the context's user.</summary>
        public IAccessUser CurrentUser
        {
            get { return m_User ?? (Context == null ? null : Context.CurrentUser); }
        }

        protected virtual PreferenceService PreferenceService
        {
            get { return null; }
        }

        /// <summary>
        /// Starts the instance for a user. An empty id makes a new one, <c>moniker:unique</c>; the id goes to
        /// the context, which keeps the instance for the rest of the request.
        /// </summary>
        public virtual Result Init(IAccessUser user, ref string id)
        {
            m_User = user;
            if (string.IsNullOrEmpty(id))
                id = (Context == null ? GetType().FullName : Context.MonikerName) + ":" + Guid.NewGuid().ToString("N");
            Initialized = true;
            if (Context != null)
            {
                // Initialized is already true here, so a failure to cache is returned but leaves
                // the instance marked started.
                Context.InstanceId = id;
                return Context.AddToInstanceCache(this);
            }
            return Result.Success;
        }

        /// <summary>
        /// The instance for the context: the one the context holds for its instance id this request, else a new
        /// object of the type named by the moniker.
        /// </summary>
        public static Result CreateInstance(Context context, ref MethodSet methodSet)
        {
            if (context == null)
                return new Result(typeof(MethodSet), ResultEvent.INVALID_ARGUMENT, ResultSeverity.Error, "No context to create a method set for");
            // Only a cache lookup that succeeds and returns an object is reused; any other outcome
            // creates a new instance.
            if (!string.IsNullOrEmpty(context.InstanceId))
            {
                MethodSet cached;
                Result found = context.CheckInstanceCache(context.InstanceId, out cached);
                if (found.IsSuccess && cached != null)
                {
                    context.SetCachedInstance(cached);
                    methodSet = cached;
                    return Result.Success;
                }
            }
            Type type;
            Result res = GetMethodSetType(context.MonikerName, out type);
            if (res.HasFailed) return res;
            try
            {
                // True admits a non-public parameterless constructor; a type lacking one, or whose
                // constructor throws, gives the failed Result below.
                methodSet = (MethodSet)Activator.CreateInstance(type, true);
            }
            catch (Exception e)
            {
                // Reflection wraps a constructor's exception, so its inner exception carries the
                // real message.
                Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                return new Result(typeof(MethodSet), ResultEvent.INVALID_PRECONDITION, ResultSeverity.Error, "Could not create " + type.FullName + ": " + cause.Message, cause);
            }
            // The new instance is tied to the context both ways but not initialized; Init is left
            // to the caller.
            methodSet.Context = context;
            context.Instance = methodSet;
            return Result.Success;
        }

        /// <summary>The class, derived from MethodSet, whose full name is the moniker.</summary>
        public static Result GetMethodSetType(string moniker, out Type type)
        {
            Result res = ServerApplication.GetType(moniker, out type);
            // An existing type that doesn't derive from MethodSet is refused and type is set to
            // null.
            if (res.IsSuccess && !typeof(MethodSet).IsAssignableFrom(type))
            {
                res = new Result(typeof(MethodSet), ResultEvent.INVALID_ARGUMENT, ResultSeverity.Error, moniker + " is not a method set");
                type = null;
            }
            return res;
        }

        #region Execute

        /// <summary>
        /// Calls the method of that name whose parameters take the arguments (as given, else after converting
        /// text and numbers; a params array takes the rest). Values of ref and out parameters go back into
        /// <paramref name="args"/>. The method's Result is returned; a method of another return type gives
        /// Success, and an exception gives a failed Result that holds it.
        /// </summary>
        public Result Execute(string name, params object[] args)
        {
            // A null array counts as no arguments, so Execute(name, null) calls a parameterless
            // method.
            args = args ?? new object[0];
            MethodInfo method = null;
            object[] callArgs = null;
            // Public methods come first and, within each group, those declared deeper in the
            // hierarchy, so a derived class's method is tried before a base one of the same name;
            // generic methods are never candidates.
            var methods = GetType().GetMethods(AnyInstance).Where(m => m.Name == name && !m.ContainsGenericParameters)
                .OrderBy(m => m.IsPublic ? 0 : 1).ThenByDescending(m => Depth(m.DeclaringType)).ToList();
            // Pass 0 accepts only arguments already of the parameter type, or null where allowed;
            // pass 1 converts, so an exact overload wins over one that needs converting even if
            // that one is ordered first.
            for (int pass = 0; pass < 2 && method == null; pass++)
                foreach (MethodInfo m in methods)
                    if ((callArgs = Bind(m.GetParameters(), args, pass == 1)) != null) { method = m; break; }
            if (method == null)
                return new Result(this, 30101, ResultSeverity.Error,
                    string.Format("{0} has no method {1} taking these {2} argument(s)", GetType().FullName, name, args.Length));
            try
            {
                object ret = method.Invoke(this, callArgs);
                // Bind returns args itself when nothing had to change; otherwise ref and out
                // values are copied back by position from the array the call used.
                if (callArgs != args)
                {
                    ParameterInfo[] ps = method.GetParameters();
                    for (int i = 0; i < ps.Length && i < args.Length; i++)
                        if (ps[i].ParameterType.IsByRef) args[i] = callArgs[i];
                }
                // A void method, another return type or a null Result all give Success.
                return ret as Result ?? Result.Success;
            }
            catch (TargetInvocationException e)
            {
                Exception cause = e.InnerException ?? e;
                var rex = cause as ResultException;
                // A ResultException that carries a Result yields that Result unchanged; other
                // exceptions become an Exception-severity Result holding the inner exception.
                if (rex != null && rex.Result != null) return rex.Result;
                return new Result(this, ResultEvent.UNKNOWN_ERROR, ResultSeverity.Exception,
                    string.Format("{0}.{1}: {2}", GetType().FullName, name, cause.Message), cause);
            }
        }

        private static int Depth(Type t)
        {
            int depth = 0;
            // Counts the type and its ancestors: object gives 1, a class derived straight from
            // object gives 2.
            for (; t != null; t = t.BaseType) depth++;
            return depth;
        }

        /// <summary>The arguments arranged for the parameters, or null when they do not fit.</summary>
        private static object[] Bind(ParameterInfo[] ps, object[] args, bool convert)
        {
            bool hasParams = ps.Length > 0 && ps[ps.Length - 1].IsDefined(typeof(ParamArrayAttribute), false);
            // Equal counts are first tried one to one, so an array passed straight to a params
            // parameter is used as that array.
            if (args.Length == ps.Length)
            {
                object[] bound = Fit(ps, args, ps.Length, convert);
                if (bound != null) return bound;
            }
            // Otherwise the params parameter gathers the arguments after the fixed ones; e.g. for
            // (string s, params int[] n), args ("a", 1, 2) give n = {1, 2} and args ("a") give an
            // empty n.
            if (hasParams && args.Length >= ps.Length - 1)
            {
                int fixedCount = ps.Length - 1;
                object[] bound = Fit(ps, args, fixedCount, convert);
                if (bound == null) return null;
                Type element = ps[fixedCount].ParameterType.GetElementType();
                Array rest = Array.CreateInstance(element, args.Length - fixedCount);
                for (int i = fixedCount; i < args.Length; i++)
                {
                    object value;
                    if (!FitOne(args[i], element, false, convert, out value)) return null;
                    rest.SetValue(value, i - fixedCount);
                }
                object[] all = new object[ps.Length];
                Array.Copy(bound, all, fixedCount);
                all[fixedCount] = rest;
                return all;
            }
            // Missing trailing arguments are filled only when every remaining parameter is
            // optional; one without a default value gets Type.Missing.
            if (args.Length < ps.Length && ps.Skip(args.Length).All(p => p.IsOptional))
            {
                object[] bound = Fit(ps, args, args.Length, convert);
                if (bound == null) return null;
                object[] all = new object[ps.Length];
                Array.Copy(bound, all, args.Length);
                for (int i = args.Length; i < ps.Length; i++) all[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : Type.Missing;
                return all;
            }
            return null;
        }

        private static object[] Fit(ParameterInfo[] ps, object[] args, int count, bool convert)
        {
            // The arguments are cloned only at the first changed value, so when all fit as given
            // the caller's own array comes back.
            object[] bound = null;
            for (int i = 0; i < count; i++)
            {
                Type t = ps[i].ParameterType;
                // An out parameter takes null even for a value type, since its incoming value is
                // not used.
                bool isOut = t.IsByRef && ps[i].IsOut;
                object value;
                if (!FitOne(args[i], t.IsByRef ? t.GetElementType() : t, isOut, convert, out value)) return null;
                if (!ReferenceEquals(value, args[i]))
                {
                    if (bound == null) bound = (object[])args.Clone();
                    bound[i] = value;
                }
            }
            if (count == args.Length) return bound ?? args;
            object[] part = new object[count];
            Array.Copy(bound ?? args, part, count);
            return part;
        }

        private static bool FitOne(object arg, Type t, bool isOut, bool convert, out object value)
        {
            value = arg;
            // Null fits a reference type, a Nullable or an out parameter, and no other value type.
            if (arg == null) return isOut || !t.IsValueType || Nullable.GetUnderlyingType(t) != null;
            if (t.IsInstanceOfType(arg)) return true;
            if (!convert) return false;
            return TryConvert(arg, t, out value);
        }

        private static bool TryConvert(object arg, Type t, out object value)
        {
            value = null;
            // A Nullable converts as its underlying type, so "5" for an int? converts as for an
            // int.
            Type target = Nullable.GetUnderlyingType(t) ?? t;
            try
            {
                // Text goes through Converter.StringToObject; other convertible values become enum
                // members by number, or other convertible types in the application culture.
                if (arg is string)
                    value = Converter.StringToObject((string)arg, target);
                else if (target.IsEnum && arg is IConvertible)
                    value = Enum.ToObject(target, arg);
                else if (arg is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                    value = Convert.ChangeType(arg, target, ServerApplication.Culture);
            }
            catch (Exception)
            {
                return false;
            }
            // A null result passes only for empty text and a reference or Nullable type: "" for an
            // int? gives null, "" for an int fails. Otherwise the value must be of the target
            // type.
            return value == null ? (!t.IsValueType || t != target) && arg is string && ((string)arg).Length == 0 : target.IsInstanceOfType(value);
        }

        #endregion

        #region Properties by name

        public static object GetObjectProperty(object obj, string name)
        {
            return GetObjectProperty(obj, name, true);
        }

        /// <summary>
        /// The value of a property (or field) of the object, following a dotted path; a component gives its
        /// property of that name. Null when there is no such member. With publicOnly false, non-public
        /// members are read too.
        /// </summary>
        public static object GetObjectProperty(object obj, string name, bool publicOnly)
        {
            if (obj == null || string.IsNullOrEmpty(name)) return null;
            // E.g. "Customer.Address.City" reads Customer, then Address on it, then City; null
            // anywhere on the way, or a missing member, gives null.
            foreach (string part in name.Split('.'))
            {
                obj = GetMember(obj, part, publicOnly);
                if (obj == null) break;
            }
            return obj;
        }

        /// <summary>Sets a property (or field) of the object, following a dotted path; text is converted to the member's type.</summary>
        public static Result SetObjectProperty(object obj, string name, object val)
        {
            if (obj == null || string.IsNullOrEmpty(name))
                return new Result(typeof(MethodSet), ResultCode.ERR_SetPropertyFailure, ResultSeverity.Error, "No object or property name to set");
            int dot = name.LastIndexOf('.');
            if (dot > -1)
            {
                // Only the last segment is set; the path before it is read through public members
                // and must lead to an object.
                object owner = GetObjectProperty(obj, name.Substring(0, dot), true);
                if (owner == null)
                    return new Result(typeof(MethodSet), ResultCode.ERR_SetPropertyFailure, ResultSeverity.Error, "No object at " + name.Substring(0, dot));
                return SetObjectProperty(owner, name.Substring(dot + 1), val);
            }
            var component = obj as IComponent;
            // A component sets its own property and its Result is returned as is, with no
            // reflection.
            if (component != null) return component.SetProperty(name, val);
            try
            {
                // Only public members are written; a property without a setter falls through to a
                // field of the name.
                PropertyInfo p = FindProperty(obj.GetType(), name, BindingFlags.Public);
                if (p != null && p.CanWrite)
                {
                    p.SetValue(obj, ToType(val, p.PropertyType), null);
                    return Result.Success;
                }
                FieldInfo f = FindField(obj.GetType(), name, BindingFlags.Public);
                // Readonly fields are skipped; a member that fits neither way ends in the failure
                // after the try.
                if (f != null && !f.IsInitOnly)
                {
                    f.SetValue(obj, ToType(val, f.FieldType));
                    return Result.Success;
                }
            }
            catch (Exception e)
            {
                Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                return new Result(typeof(MethodSet), ResultCode.ERR_SetPropertyFailure, ResultSeverity.Error,
                    string.Format("Could not set {0} of {1}: {2}", name, obj.GetType().FullName, cause.Message), cause);
            }
            return new Result(typeof(MethodSet), ResultCode.ERR_SetPropertyFailure, ResultSeverity.Error,
                string.Format("{0} has no settable property {1}", obj.GetType().FullName, name));
        }

        private static object GetMember(object obj, string name, bool publicOnly)
        {
            var component = obj as IReadOnlyComponent;
            if (component != null)
            {
                // A component answers by its own properties; a name it rejects with
                // ArgumentException reads as null, and reflection is not tried.
                try { return component.GetProperty(name); }
                catch (ArgumentException) { return null; }
            }
            BindingFlags access = publicOnly ? BindingFlags.Public : BindingFlags.Public | BindingFlags.NonPublic;
            PropertyInfo p = FindProperty(obj.GetType(), name, access);
            // Indexers are skipped; a property wins over a field of the same name, and dictionary
            // keys come last.
            if (p != null && p.CanRead && p.GetIndexParameters().Length == 0) return p.GetValue(obj, null);
            FieldInfo f = FindField(obj.GetType(), name, access);
            if (f != null) return f.GetValue(obj);
            var dictionary = obj as IDictionary;
            // E.g. a Hashtable holding key "Total" gives that value for "Total", since it has no
            // property or field of that name.
            return dictionary != null && dictionary.Contains(name) ? dictionary[name] : null;
        }

        /// <summary>The most derived property of that name (exact case first, then any case).</summary>
        private static PropertyInfo FindProperty(Type type, string name, BindingFlags access)
        {
            // The whole hierarchy is searched with exact case before any type is searched ignoring
            // case, so an exact match in a base class beats a case-only match in a derived one;
            // within a pass the most derived declaration wins.
            foreach (StringComparison cmp in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
                for (Type t = type; t != null; t = t.BaseType)
                {
                    PropertyInfo p = t.GetProperties(access | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => string.Equals(x.Name, name, cmp) && x.GetIndexParameters().Length == 0);
                    if (p != null) return p;
                }
            return null;
        }

        private static FieldInfo FindField(Type type, string name, BindingFlags access)
        {
            foreach (StringComparison cmp in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
                for (Type t = type; t != null; t = t.BaseType)
                {
                    // Walking each level with DeclaredOnly also finds private fields of base
                    // classes when non-public members are asked for.
                    FieldInfo f = t.GetFields(access | BindingFlags.Instance | BindingFlags.DeclaredOnly).FirstOrDefault(x => string.Equals(x.Name, name, cmp));
                    if (f != null) return f;
                }
            return null;
        }

        private static object ToType(object val, Type type)
        {
            // Null and values already of the type pass unchanged; others convert as in Execute's
            // second pass, e.g. "12" for an int member becomes 12.
            if (val == null || type.IsInstanceOfType(val)) return val;
            object converted;
            if (TryConvert(val, type, out converted)) return converted;
            throw new InvalidCastException(string.Format("{0} is not a {1}", val, type.FullName));
        }

        #endregion
    }
}
