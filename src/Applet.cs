/*
 * Serves as the base for server-side applets that keep a list of business components, resolve
 * dotted bind strings against them, and persist their own bookkeeping through state storage that
 * subclasses supply. CreateApplet builds an instance and calls Init. Init either restores saved
 * settings when an instance id already exists, or sets defaults and saves them for a new instance.
 * Bind strings such as "comp.prop", or text with "[comp.prop]" segments, are split and resolved
 * first against the component list and then through MethodSet's property helpers. Parent and child
 * links are kept as VisualDelegate records, and a reference count decides when CleanUp clears
 * every stored key, including ids registered through TrackStateData.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

#endregion

namespace Welririx.UI.Web
{
    /// <summary>
    /// Subclasses decide where state lives by implementing the Get, Save and Clear members below.
    /// This class reads through GetStateValue and writes only through the reserved save and clear
    /// variants.
    /// </summary>
    public abstract class Applet : MethodSet
    {
        #region members

        private const string m_Separator = "|-_-|";
        /// <summary>
        /// These are the reserved keys under which SaveStateSettings stores each piece of applet
        /// bookkeeping. GatherReservedStorageIdentifiers returns exactly these nine keys, and
        /// CleanUpStateSettings clears each of them.
        /// </summary>
        protected const string m_StateID_CompList = @"_COMPLIST";
        private const string m_StateID_ParentAppID = @"_PARENTAPID";
        private const string m_StateID_ParentMoniker = @"_PARENTMONK";
        private const string m_StateID_ParentMethod = @"_PARENTMETH";
        private const string m_StateID_AppletState = @"_APPLETSTATE";
        private const string m_StateID_ChildList = @"_CHILDLIST";
        private const string m_StateID_SessionDataList = @"_SESSION_DATA_LIST";
        private const string m_StateID_RefCount = @"_VIEW_REF_COUNT";
        private const string m_StateID_IsNonViewApplet = @"_IS_NON_VIEW_APPLET";

        /// <summary>
        /// This stays null until SetDefaultValues creates it or RetrieveStateSettings restores it,
        /// so most lookups below check for null first.
        /// </summary>
        private ComponentList m_ComponentList;
        private VisualDelegateCollection m_ChildDelegates = new VisualDelegateCollection();
        private VisualDelegate m_ParentDelegate;
        /// <summary>
        /// Starts with only the Clean bit (1) set; the pending flags are ORed on top of it rather
        /// than replacing it.
        /// </summary>
        private AppletState m_State = AppletState.Clean;
        private AppletViewMethod m_ViewMethod;
        private bool m_CleanedUp;
        private bool m_IsNonViewApplet;
        /// <summary>
        /// Extra storage ids, beyond the reserved keys, that CleanUpStateSettings must also clear;
        /// entries are added through TrackStateData without duplicates.
        /// </summary>
        private StringCollection m_StorageDataList = new StringCollection();
        /// <summary>
        /// Stored as a short and saved boxed as a short, which is why RetrieveStateSettings unboxes
        /// it with a short cast.
        /// </summary>
        private short m_RefCount;
        /// <summary>
        /// Set to true only while FindChild or FindChildContaining iterate the child delegates, and
        /// reset to false when the loop ends.
        /// </summary>
        private bool m_InChildEnum;

        #endregion  // members
        #region abstract members

        public abstract bool IsClean
        { get; set; }

        /// <summary>
        /// When this is true, a component list that cannot be restored makes RetrieveStateSettings
        /// return a fatal session-timeout result instead of continuing.
        /// </summary>
        abstract protected bool ValidateComponentListExists 
        { get; }

        abstract protected object GetStateValue(string id);
        abstract protected void SaveStateValue(string id, object val);
        abstract protected void ClearStateValue(string id);
        /// <summary>
        /// Only these reserved variants are used for writing and clearing; reading always goes
        /// through GetStateValue.
        /// </summary>
        abstract protected internal void SaveReservedStateValue(string id, object val);
        abstract protected internal void ClearReservedStateValue(string id);

        #endregion  // abstract members
        #region properties

        protected ComponentList CompList
        {
            get { return m_ComponentList; }
            set { m_ComponentList = value; }
        }
        protected internal AppletViewMethod ViewMethod
        {
            get { return m_ViewMethod; }
            set { m_ViewMethod = value; }
        }
        protected internal bool IsCleanedUp
        {
            get { return m_CleanedUp; }
            set { m_CleanedUp = value; }
        }
        /// <summary>
        /// The setter narrows the int to a short, so the stored count follows short arithmetic.
        /// </summary>
        protected internal int ReferenceCount
        {
            set { m_RefCount = (short)value; }
            get { return m_RefCount; }
        }
        public VisualDelegate ParentDelegate
        {
            get { return m_ParentDelegate; }
            set { m_ParentDelegate = value; }
        }

        protected internal VisualDelegateCollection ChildDelegates
        {
            get { return m_ChildDelegates; }
        }
        protected internal AppletState State
        {
            get { return m_State; }
            set { m_State = value; }
        }
        /// <summary>
        /// Toggles only the ViewLoadPending bit and leaves the other bits alone: from Clean (1),
        /// setting true gives 3, and setting false returns to 1.
        /// </summary>
        protected internal bool IsViewPending
        {
            set
            {
                if (value)
                    m_State |= AppletState.ViewLoadPending;
                else
                    m_State &= ~AppletState.ViewLoadPending;
            }
            get
            {
                return ((m_State & AppletState.ViewLoadPending) == AppletState.ViewLoadPending);
            }
        }
        /// <summary>
        /// Works the same way as IsViewPending but on the MapDrawerPending bit: from 3, setting
        /// true gives 7.
        /// </summary>
        protected internal bool IsMapDrawerPending
        {
            set
            {
                if (value)
                    m_State |= AppletState.MapDrawerPending;
                else
                    m_State &= ~AppletState.MapDrawerPending;
            }
            get
            {
                return ((m_State & AppletState.MapDrawerPending) == AppletState.MapDrawerPending);
            }
        }
        protected bool IsNonViewApplet
        {
            get { return m_IsNonViewApplet; }
            set { m_IsNonViewApplet = value; }
        }
        protected internal bool InChildEnum
        {
            get { return m_InChildEnum; }
            set { m_InChildEnum = value; }
        }

        protected internal StringCollection StorageDataList
        {
            get { return m_StorageDataList; }
            set { m_StorageDataList = value; }
        }

        #endregion  // properties
        #region Constructors

        public Applet()
        {
        }

        #endregion // Constructors
        #region enumerations

        /// <summary>
        /// Clean is 1, not 0, so a state can be Clean and pending at once. RetrieveStateSettings
        /// parses the state back from its decimal string form.
        /// </summary>
        [Flags]
        protected internal enum AppletState
        {
            Clean = 0x0001,
            ViewLoadPending = 0x0002,
            MapDrawerPending = 0x0004,
        }
        protected internal enum AppletViewMethod
        {
            None = 0,
            Swap,
            Open
        }

        /// <summary>
        /// All sets every bit of the low byte, so it includes Status.
        /// </summary>
        public enum WindowOptions
        {
            None = 0x00,
            Status = 0x01,
            All = 0xFF,
        }

        #endregion  // enumerations

        /// <summary>
        /// Init calls this only for a new instance (no incoming id). It builds an empty component
        /// list for the context's current user, and on success Init saves state right after.
        /// </summary>
        protected virtual Result SetDefaultValues()
        {
            this.m_ComponentList = new ComponentList(this.Context.CurrentUser);
            return Result.Success;
        }

        /// <summary>
        /// Returns true only when apid equals this instance's id; comparison is ordinal string
        /// equality.
        /// </summary>
        protected internal virtual bool ShouldBindComponent(string apid)
        {
            return (apid == this.Context.InstanceId);
        }

        /// <summary>
        /// The cast to the concrete Component type throws InvalidCastException for any other
        /// IComponent implementation.
        /// </summary>
        protected int AddComponent(IComponent comp, string id)
        {
         return m_ComponentList.Add((Component)comp, id);
        }

        protected int AddComponent(string monk, string id)
        {
            return m_ComponentList.Add(monk, id);
        }

        /// <summary>
        /// Constructs a new component using the current logged in user
        /// </summary>
        protected IComponent NewComponent(string moniker)
        {
            return ServerApplication.NewComponent(moniker, this.CurrentUser);
        }

        /// <summary>
        /// Constructs a new component using the given user
        /// </summary>
        protected IComponent NewComponent(string moniker, IAccessUser user)
        {
            return ServerApplication.NewComponent(moniker, user);
        }
        /// <summary>
        /// Constructs a new component using the current logged in user
        /// </summary>
        protected T NewComponent<T>() 
            where T : IReadOnlyComponent
        {
            return ServerApplication.NewComponent<T>(this.CurrentUser);
        }

        /// <summary>
        /// Constructs a new component using the given user
        /// </summary>
        protected T NewComponent<T>(IAccessUser user)
            where T : IReadOnlyComponent
        {
            return ServerApplication.NewComponent<T>(user);
        }

        /// <summary>
        /// Splits at the first dot only. For "order.customer.name", the component id is "order" and
        /// the property is "customer.name". A string with no dot gives an invalid-bind-string error
        /// result without touching any component.
        /// </summary>
        public virtual Result SetComponentProperty(string bind, object val)
        {
            Result res;
            int pos = bind.IndexOf('.');
            if (pos > -1)
            {
                res = SetComponentProperty(bind.Substring(0, pos), bind.Substring(pos + 1), val);
            }
            else
            {
                res = new Result(ResultCode.ERR_UiInvalidBindString, ResultSeverity.Error, "Bind string (" + bind + ") not recognized as a valid bind string");
            }
            return res;
        }

        /// <summary>
        /// Returns NoDataFound when the list is null, the component is missing, or the property is
        /// a system property. Any exception from the set becomes a fatal result that carries the
        /// exception.
        /// </summary>
        public Result SetComponentProperty(string compid, string prop, object val)
        {
            Result res = Result.NoDataFound;
            try
            {
                if (this.CompList != null)
                {
                    IComponent comp = CompList.GetByID(compid);
                    if (comp != null && !comp.IsSystemProperty(prop))
                    {
                        res = comp.SetProperty(prop, val);
                    }
                }
            }
            catch (Exception e)
            {
                res = new Result(ResultCode.ERR_UiFailedPropertyAssignment, ResultSeverity.Fatal,
                                 "Exception trying to set property " + prop + " on component " + compid, e);
            }
            return res;
        }
        /// <summary>
        /// Unlike the setter, a bind with no dot returns the component object itself (for example
        /// "order" returns the order component), or null when there is no list.
        /// </summary>
        public virtual object GetComponentProperty(string bind)
        {
            object result = null;
            int pos = bind.IndexOf('.');
            if (pos > -1)
            {
                result = GetComponentProperty(bind.Substring(0, pos), bind.Substring(pos + 1));
            }
            else if (this.CompList != null)
            {
                result = CompList.GetByID(bind);
            }
            return result;
        }

        public object GetComponentProperty(string compid, string prop)
        {
            return GetComponentProperty(compid, prop, this.CompList);
        }

        /// <summary>
        /// Returns null for a null list, a null or empty id, or an unknown component; otherwise it
        /// returns whatever the component's GetProperty returns.
        /// </summary>
        protected object GetComponentProperty(string compid, string prop, ComponentList compList)
        {
            object val = null;
            if (compList != null && compid!=null && compid.Length > 0)
            {
                IComponent comp = compList.GetByID(compid);
                if (comp != null)
                {
                    val = comp.GetProperty(prop);
                }
            }
            return val;
        }
        /// <summary>
        /// Looks up the parent applet by building a VisualContext from the parent delegate's applet
        /// id and moniker, then reads the property from the parent's component list. A warning is
        /// logged only when there is no usable parent delegate; other failures just return null.
        /// </summary>
        protected object GetComponentPropertyFromParent(string compid, string prop)
        {
            object val = null;
            if (this.ParentDelegate != null && !string.IsNullOrEmpty(this.ParentDelegate.AppletID))
            {
                VisualContext ctx = this.Context as VisualContext;

                if (ctx != null)
                {
                    VisualContext vctx = new VisualContext("", ctx.Page, (Hashtable)null, this.ParentDelegate.AppletID, this.ParentDelegate.Moniker, (string)null);
                    VisualApplet parent;
                    Result res = VisualApplet.GetAppletInstance(out parent, vctx, false);
                    if (res.IsSuccess && parent != null)
                    {
                        IComponent comp = parent.CompList.GetByID(compid);
                        val = GetComponentProperty(compid, prop, parent.CompList);
                    }
                }
            }
            else
            {
                ServerApplication.LogEntry("Applet", ResultSeverity.Warning, 0, "Could not get '" + compid + "' from complist");
            }
            return val;
        }
        /// <summary>
        /// Looks the argument up as a component id in this applet's list and returns the entry
        /// directly.
        /// </summary>
        public virtual object GetBusinessObjectComponent(string moniker)
        {
            object val = null;
            val = this.CompList.GetByID(moniker);
            return val;
        }

        /// <summary>
        /// Processes a bind string which may contain embedded elements.
        /// The [ and ] symbols are used to identify embedded elements.  
        /// For instance, "select * from table_or_view_name where prop_1=" + "[composite_ident.prop_1]" + " AND prop_2 = '" + "[composite_ident.prop_2]" + "';"  makes a query string with component data.
        /// </summary>
        /// <param name="bind">bind string including element identifiers</param><param name="res">A result object</param>
        /// <returns>Updated string</returns>
        public string GetCompoundBindProperty(string bind, out Result res)
        {
            // Example: "Total: [order.total] USD" splits on '[' into "Total: " and "order.total]
            // USD". The first chunk is copied as is. The second resolves "order.total" and then
            // appends " USD". Text with no brackets leaves res at NoDataFound while still
            // returning the text.
            StringBuilder sb = new StringBuilder();
            res = Result.NoDataFound;
            if (bind != null && bind.Length > 0)
            {
                // breakdown string into chunks of text
                string[] chunks = bind.Split(new char[] {'[' });
                foreach (string chunk in chunks)
                {
                    int pos = chunk.IndexOf(']');
                    if (pos > -1)
                    {
                        sb.Append(GetBindProperty(chunk.Substring(0, pos), out res));
                        // On the first failed lookup, the text built so far is returned, and res
                        // carries the failure to the caller.
                        if (res.HasFailed)
                            break;
                        if (pos + 1 < chunk.Length)
                        {
                            sb.Append(chunk.Substring(pos+1));
                        }
                    }
                    else
                    {
                        sb.Append(chunk);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// This will get the contents of a binding string
        /// </summary>
        public object GetBindProperty(string bind, out Result res)
        {
            // Passing this applet as the source makes the first segment of each path check the
            // component list before any applet property.
            return GetObjectProperty(this, bind, out res);
        }

        /// <summary>
        /// Unlike GetCompoundBindProperty, this returns null unless every bracketed lookup
        /// succeeded. A bind containing '[' but no ']' leaves res at NoDataFound and returns null.
        /// A bind without '[' is treated as a single dotted path and returns the raw object, not a
        /// string.
        /// </summary>
        public static object GetObjectProperty(object source, string bind, out Result res)
        {
            object result = null;
            res = Result.NoDataFound;
            if (bind != null && bind.Length > 0)
            {
                // check for embedded elements
                int pos = bind.IndexOf('[');
                if (pos > -1)
                {
                    StringBuilder sb = new StringBuilder();
                    // breakdown string into chunks of text
                    string[] chunks = bind.Split(new char[] { '[' });
                    foreach (string chunk in chunks)
                    {
                        pos = chunk.IndexOf(']');
                        if (pos > -1)
                        {
                            sb.Append(GetSingleObjectProperty(source, chunk.Substring(0, pos), out res));
                            if (pos < chunk.Length-1)
                            {
                                sb.Append(chunk.Substring(pos + 1));
                            }
                        }
                        else
                        {
                            sb.Append(chunk);
                        }
                        // The check runs after each chunk, so a plain text chunk that follows a
                        // failed lookup is never reached.
                        if (res.HasFailed)
                            break;
                    }
                    if (res.IsSuccess)
                    {
                        result = sb.ToString();
                    }
                }
                else
                {
                    result = GetSingleObjectProperty(source, bind, out res);
                }
            }
            return result;
        }

        /// <summary>
        /// Walks a dotted path segment by segment. While no value has been found yet, an applet
        /// source first tries its component list and otherwise reads a property of the source
        /// through MethodSet. Each later segment reads a property of the previous value. For
        /// "order.customer.name" on an applet, this reads the order component, then its customer,
        /// then the name.
        /// </summary>
        private static object GetSingleObjectProperty(object source, string bind, out Result res)
        {
            object result = null;
            res = Result.NoDataFound;
            if (bind != null && bind.Length > 0)
            {
                string[] strs = bind.Split(new char[] { '.' });
                object val = null;
                foreach (string str in strs)
                {
                    if (val == null)
                    {
                        bool getFromRef = true;
                        if (source is Applet)
                        {
                            val = ((Applet)source).CompList.GetByID(str);
                            if (val != null)
                            {
                                getFromRef = false;
                                IComponent comp = val as IComponent;
                                if (comp != null)
                                {
                                    // An unloaded component with AutoLoad set is loaded on first
                                    // access, and a collection uses the two-flag Load overload. A
                                    // failed load leaves res failed, so the final check returns
                                    // null.
                                    if (!comp.IsLoaded && comp.AutoLoad)
                                    {
                                        if (comp is ComponentCollection)
                                        {
                                            res = ((ComponentCollection)comp).Load(true, true);
                                        }
                                        else
                                        {
                                            res = comp.Load();
                                        }
                                    }
                                }
                                else
                                {
                                    // List entries that are not components need no loading and
                                    // count as found.
                                    res = Result.Success;
                                }
                            }
                        }
                        if (getFromRef)
                        {
                            if (source is Applet)
                            {
                                val = MethodSet.GetObjectProperty(source, str, false);
                            }
                            else
                            {
                                val = MethodSet.GetObjectProperty(source, str);
                            }
                            res = Result.Success;
                        }
                    }
                    else
                    {
                        val = MethodSet.GetObjectProperty(val, str);
                        res = Result.Success;
                    }
                }
                // Only a successful, non-null value is returned. A path that resolves to null
                // returns null, and res stays at the last value the walk assigned.
                if (res.IsSuccess && val != null)
                {
                    result = val;
                    res = Result.Success;
                }
            }
            return result;
        }

        /// <summary>
        /// Sets a property on this object instance
        /// </summary>
        /// <param name="bind">
        /// The property to set in dot notation.
        /// Use. to acess subobjects, for instance component.property to set a property
        /// of a component in the componentist
        /// </param>
        /// <param name="val">The value to set the property to</param>
        public Result SetBindProperty(string bind, object val)
        {
            // Example: "order.customer.name" takes the order entry from the list, then reads
            // customer from it through MethodSet, then sets name on that object. For a single
            // segment, a component already in the list is replaced when val is an IComponent, an
            // entry found only by id is removed and re-added, and anything else is set as a
            // property of this applet.
            Result res = Result.NoDataFound;
            if (bind != null && bind.Length > 0)
            {
                string[] strs = bind.Split(new char[] { '.' });
                object cur = null;
                for (int pos = 0; pos < strs.Length; ++pos)
                {
                    string str = strs[pos];
                    if (cur == null)
                    {
                        if (pos == strs.Length - 1) // this is the final property set
                        {
                            IComponent comp = CompList != null ? this.CompList.GetByID(str) : null;
                            if (CompList != null && CompList[str] != null && val is IComponent)
                            {
                                CompList[str] = val as IComponent;
                                res = Result.Success;
                            }
                            else if (comp != null)
                            {
                                CompList.RemoveByID(str);
                                CompList.Add(str, val as IComponent);
                            }
                            else
                            {
                                res = MethodSet.SetObjectProperty(this, str, val);
                            }
                        }
                        else // get this value for next step
                        {
                            // The indexer is tried before GetByID, and the applet's own property
                            // is used only when neither finds the name.
                            if (CompList != null && CompList[str] != null)
                            {
                                cur = CompList[str];
                            }
                            else if (CompList != null && CompList.GetByID(str) != null)
                            {
                                cur = CompList.GetByID(str);
                            }
                            else
                            {
                                cur = MethodSet.GetObjectProperty(this, str);
                            }
                        }
                    }
                    else
                    {
                        if (pos == strs.Length - 1) // this is the final property set
                        {
                            res = MethodSet.SetObjectProperty(cur, str, val);
                        }
                        else // get this value for next step
                        {
                            cur = MethodSet.GetObjectProperty(cur, str);
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Wrapper to begin a transaction
        /// </summary>
        protected Result BeginTransaction(IComponent c)
        {
            // These three wrappers forward to the component's data provider, so begin, commit and
            // rollback must be called on components that share the same provider.
            return c.GetProvider().BeginTransaction();
        }

        /// <summary>
        /// Wrapper to commit a transaction
        /// </summary>
        protected Result Commit(IComponent c)
        {
            return c.GetProvider().Commit();
        }

        /// <summary>
        /// Wrapper to rollback a transaction
        /// </summary>
        protected Result Rollback(IComponent c)
        {
            return c.GetProvider().Rollback();
        }

        /// <summary>
        /// CreateInstance fills obj from the context. Init runs only when the context has state and
        /// the object is not yet initialized. Init may assign a new id through its ref parameter,
        /// so the id is written back to the context. The final cast throws if the created object is
        /// not an Applet.
        /// </summary>
        public static Result CreateApplet(out Applet applet, IAccessUser user, Context context)
        {
            Result res = Result.Success;
            applet = null;
            MethodSet obj = null;
            res = CreateInstance(context, ref obj);

            if (res.IsSuccess)
            {
                if (context.HasState && (!obj.Initialized))
                {
                    string id = context.InstanceId;
                    res = obj.Init(user, ref id);
                    context.InstanceId = id;
                }
                applet = (Applet)obj;
            }
            return res;
        }

        /// <summary>
        /// An incoming non-empty id means an existing instance whose settings are restored from
        /// storage. A null or empty id means a new instance that gets default values and then an
        /// initial save. Exceptions from setting up a new instance are added to the result as a
        /// fatal entry instead of being thrown.
        /// </summary>
        public override Result Init(IAccessUser usr, ref string id)
        {
            bool loaded = (id != null && id.Length > 0);
            Result res = Result.Success;
            LogSuccessEntry("Init", id);
            if (res.IsSuccess && (!Initialized))
            {
                res = base.Init(usr, ref id);
                if (loaded)
                {
                    res = RetrieveStateSettings();
                }
                if (!loaded)
                {
                    try
                    {
                        res = SetDefaultValues();
                        if (res.IsSuccess && !IsCleanedUp)
                        {
                            SaveStateSettings();
                        }
                    }
                    catch (Exception ee)
                    {
                        res += new Result(this, ResultCode.ERR_SetPropertyFailure, ResultSeverity.Fatal, "Exception processing applet initialization", ee);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Runs only when CleanUp drops the reference count to zero or below. It clears every
        /// stored setting and marks the applet as cleaned up.
        /// </summary>
        protected virtual void CleanUpApplet()
        {
            LogSuccessEntry("CleanUpApplet", string.Empty);
            CleanUpStateSettings();
        }

        /// <summary>
        /// Decrements the reference count and cleans up the applet once it is no longer referenced
        /// </summary>
        public virtual Result CleanUp()
        {
            // Example: a count of 2 becomes 1 and nothing is cleared; a count of 1 becomes 0 and
            // cleanup runs. The method always returns Success.
            Result result = Result.Success;
            m_RefCount--;
            if (m_RefCount <= 0)
            {
                CleanUpApplet();
            }
            return result;
        }

        /// <summary>
        /// Returns the same live collection as the ChildDelegates property, not a copy.
        /// </summary>
        protected internal VisualDelegateCollection GetChildDelegates()
        {
            return m_ChildDelegates;
        }

        /// <summary>
        /// Children should implement this method to 
        /// return some state based data as a key
        /// </summary>
        protected virtual object GetChildKey(string bind, string mkr, string src)
        {
            // The base version uses only bind, looking it up as a component or
            // "component.property" through GetComponentProperty. mkr and src are not read here.
            object key = null;
            if (bind != null && bind.Length > 0)
            {
                key = GetComponentProperty(bind);
            }
            return key;
        }

        /// <summary>
        /// Returns the first child whose moniker contains monk as an ordinal substring, or null
        /// when no child matches.
        /// </summary>
        public VisualDelegate FindChildContaining(string monk)
        {
            VisualDelegate res = null;
            this.InChildEnum = true;
            foreach (VisualDelegate vd in m_ChildDelegates)
            {
                if (vd.Moniker.Contains(monk))
                {
                    res = vd;
                    break;
                }
            }
            this.InChildEnum = false;
            return res;
        }

        /// <summary>
        /// An empty apid counts as absent. With an apid, a child must match it, plus the moniker
        /// when monk is given. Without an apid, monikers must match exactly except in the asset
        /// special case below. The first match wins.
        /// </summary>
        public VisualDelegate FindChild(string monk, string apid)
        {
            VisualDelegate res = null;
            this.InChildEnum = true;

            if (apid != null && apid.Length > 0)
            {
                if (monk != null && monk.Length > 0)
                {
                    foreach (VisualDelegate vd in m_ChildDelegates)
                    {
                        if (vd.AppletID == apid && vd.Moniker == monk)
                        {
                            res = vd;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (VisualDelegate vd in m_ChildDelegates)
                    {
                        if (vd.AppletID == apid)
                        {
                            res = vd;
                            break;  // get out of here
                        }
                    }
                }
            }
            else if (monk == "Welririx.AssetManagement.Asset")
            {
                // special case for Asset browser on the map.
                // The applet will not know the moniker of the viewer that opens it.
                // If it is any kind of Asset, then we want it
                foreach (VisualDelegate vd in m_ChildDelegates)
                {
                    if (vd.Moniker.StartsWith("Welririx.AssetManagement.AssetControl_", StringComparison.InvariantCulture)
                        && vd.Moniker.EndsWith("Applet", StringComparison.InvariantCulture))
                    {
                        res = vd;
                        break;  // get out of here
                    }
                }
            }
            else
            {
                foreach (VisualDelegate vd in m_ChildDelegates)
                {
                    if (vd.Moniker == monk)
                    {
                        res = vd;
                        break;  // get out of here
                    }
                }
            }
            this.InChildEnum = false;
            return res;
        }

        /// <summary>
        /// Only the first child matching both moniker and applet id is used. Its bind string, for
        /// example "order.customerId", names where val is written in this applet's own components.
        /// The method returns Success whether or not a match was found or the set worked.
        /// </summary>
        public Result SetChildAppletValue(string mkr, string aid, object val)
        {
            Result res = Result.Success;
            foreach (VisualDelegate vd in m_ChildDelegates)
            {
                if (vd.Moniker == mkr && vd.AppletID == aid)
                {
                    if (vd.Bind != null && vd.Bind.Length > 0)
                    {
                        SetComponentProperty(vd.Bind, val);
                    }
                    break; // get out of here
                }
            }
            return res;
        }

        /// <summary>
        /// Prefixes the given id with this instance's id through SessionUtils, so keys from
        /// different applet instances stay apart.
        /// </summary>
        protected internal string MakeIDString(string id)
        {
            return SessionUtils.CreateSessionIdString(this.Context.InstanceId, id);
        }

        /// <summary>
        /// An already-assigned component list is kept, and storage is read only when none exists.
        /// After the list step, the parent delegate, state flags, non-view flag, tracked ids and
        /// child list are restored only if that step succeeded.
        /// </summary>
        protected virtual Result RetrieveStateSettings()
        {
            Result res = Result.Success;

            LogSuccessEntry("RetrieveStateSettings", string.Empty);
            if (CompList == null)
                CompList = GetStateValue(m_StateID_CompList) as ComponentList;
            if (GetStateValue(m_StateID_RefCount) != null)
            {
                m_RefCount = (short)GetStateValue(m_StateID_RefCount);
            }
            if (this.CompList != null)
            {
                #region fix for lazy-loading

                res = Result.Success;
                IDictionaryEnumerator iter = (IDictionaryEnumerator)CompList.GetEnumerator();
                while (iter.MoveNext())
                {
                    Component comp = iter.Value as Component;
                    if (comp != null)
                    {
                        // Every restored component is given the current request's user, so
                        // components read from storage do not keep the user object of the request
                        // that saved them.
                        if (comp.UserInfo == null || comp.UserInfo != this.Context.CurrentUser)
                            comp.UserInfo = this.Context.CurrentUser;
                    }
                }
                #endregion fix for lazy-loading
            }
            else if (ValidateComponentListExists)
            {
                res = new Result(GetType(), ResultCode.ERR_SessionTimeout, ResultSeverity.Fatal, "Session has been lost");
            }

            if (res.IsSuccess)
            {
                string monk = (string)GetStateValue(m_StateID_ParentMoniker);
                if (monk != null && monk.Length > 0)
                {
                    m_ParentDelegate = new VisualDelegate((string)GetStateValue(m_StateID_ParentAppID), monk, (string)GetStateValue(m_StateID_ParentMethod));
                }

                string inum = (string)GetStateValue(m_StateID_AppletState);
                if (inum != null && inum.Length > 0)
                {
                    // The state was saved as a decimal string; for example "5" restores Clean plus
                    // MapDrawerPending. A non-numeric value makes int.Parse throw.
                    this.State = (AppletState) int.Parse(inum);
                }
                object val = GetStateValue(m_StateID_IsNonViewApplet);
                if (val != null)
                {
                    IsNonViewApplet = (bool) val;
                }
                // Always replaced, with an empty collection when nothing was stored, so
                // TrackStateData never sees null after a restore.
                m_StorageDataList = (StringCollection)GetStateValue(m_StateID_SessionDataList);
                if (m_StorageDataList == null)
                {
                    m_StorageDataList = new StringCollection();
                }

                // The children are replaced only when a stored list exists; otherwise the current
                // collection is kept.
                VisualDelegateCollection aryChildren = (VisualDelegateCollection)GetStateValue(m_StateID_ChildList);
                if (aryChildren != null)
                {
                    m_ChildDelegates = aryChildren;
                }
            }
            return res;
        }

        protected virtual void SaveStateSettings()
        {
            SaveStateSettings(false);
        }

        /// <summary>
        /// Does nothing once the applet is cleaned up, so a save after CleanUp cannot bring its
        /// keys back. Parent keys are cleared when there is no parent, and the child key is cleared
        /// when there are no children, so a restore never sees stale links. The non-view flag is
        /// written only when true.
        /// </summary>
        protected virtual void SaveStateSettings(bool final)
        {
            LogSuccessEntry("SaveStateSettings", string.Format("RefCount = {0}", m_RefCount));
            if (!m_CleanedUp)
            {
                if (this.CompList == null)
                {
                    LogSuccessEntry("SaveStateSettings", "Saving a null complist.");
                }

                SaveReservedStateValue(m_StateID_CompList, CompList);
                SaveReservedStateValue(m_StateID_RefCount, m_RefCount);
                if (m_ParentDelegate != null)
                {
                    SaveReservedStateValue(m_StateID_ParentAppID, m_ParentDelegate.AppletID);
                    SaveReservedStateValue(m_StateID_ParentMoniker, m_ParentDelegate.Moniker);
                    SaveReservedStateValue(m_StateID_ParentMethod, m_ParentDelegate.Method);
                }
                else
                {
                    ClearReservedStateValue(m_StateID_ParentAppID);
                    ClearReservedStateValue(m_StateID_ParentMoniker);
                    ClearReservedStateValue(m_StateID_ParentMethod);
                }
                // Saved as an int string to match the int.Parse in RetrieveStateSettings.
                SaveReservedStateValue(m_StateID_AppletState, ((int)this.State).ToString());
                if (IsNonViewApplet)
                {
                    SaveReservedStateValue(m_StateID_IsNonViewApplet, IsNonViewApplet);
                }
                // Make sure we remember our session data list!
                // for any objects stored in session memory under an id other than this
                SaveReservedStateValue(m_StateID_SessionDataList, m_StorageDataList);

                if (m_ChildDelegates.Count > 0)
                {
                    SaveReservedStateValue(m_StateID_ChildList, m_ChildDelegates);
                }
                else
                {
                    ClearReservedStateValue(m_StateID_ChildList);
                }
            }
        }
        /// <summary>
        /// Null, empty and duplicate ids are ignored, and the result is always Success. The list is
        /// persisted on the next SaveStateSettings.
        /// </summary>
        public Result TrackStateData(string id)
        {
            Result res = Result.Success;
            if (id != null && id.Length > 0 && !m_StorageDataList.Contains(id))
            {
                m_StorageDataList.Add(id);
            }
            return res;
        }
        /// <summary>
        /// Resets the count, clears all reserved keys and every tracked id, then sets IsCleanedUp.
        /// That flag stops SaveStateSettings from writing anything afterward.
        /// </summary>
        protected virtual void CleanUpStateSettings()
        {
            LogSuccessEntry("CleanUpStateSettings", string.Empty);
            m_RefCount = 0;
            ClearReservedStateValue(m_StateID_CompList);
            ClearReservedStateValue(m_StateID_ParentAppID);
            ClearReservedStateValue(m_StateID_ParentMoniker);
            ClearReservedStateValue(m_StateID_ParentMethod);
            ClearReservedStateValue(m_StateID_AppletState);
            ClearReservedStateValue(m_StateID_ChildList);
            ClearReservedStateValue(m_StateID_RefCount);
            ClearReservedStateValue(m_StateID_IsNonViewApplet);
            foreach (string id in m_StorageDataList)
            {
                ClearReservedStateValue(id);
            }
            ClearReservedStateValue(m_StateID_SessionDataList);

            IsCleanedUp = true;
        }

        /// <summary>
        /// Gets the "reserved" session identifiers.  
        /// </summary>
        /// <returns>List of identifiers (strings)</returns>
        protected internal static Hashtable GatherReservedStorageIdentifiers()
        {
            // Every key maps to the same value, so only the keys carry meaning; the table works as
            // a set of the reserved names.
            return new Hashtable{
                {m_StateID_CompList, "1"},
                {m_StateID_ParentAppID, "1"},
                {m_StateID_ParentMoniker, "1"},
                {m_StateID_ParentMethod, "1"},
                {m_StateID_AppletState, "1"},
                {m_StateID_ChildList, "1"},
                {m_StateID_RefCount, "1"},
                {m_StateID_IsNonViewApplet, "1"},
                {m_StateID_SessionDataList, "1"},
                };
        }

        /// <summary>
        /// Does nothing unless Info logging is on, and then writes at Debug severity. The category
        /// reads like "[process identity][user][instance](Init) message"; the user and instance
        /// parts are skipped when empty.
        /// </summary>
        protected internal void LogSuccessEntry(string method, string msg)
        {
            if (ServerApplication.IsLogging(ResultSeverity.Info))
            {
                StringBuilder category = new StringBuilder();

                category.AppendFormat("[{0}]", System.Security.Principal.WindowsIdentity.GetCurrent().Name);
                if (this.Context != null)
                {
                    if (this.Context.CurrentUser != null && this.Context.CurrentUser.UserName != string.Empty)
                        category.AppendFormat("[{0}]", this.Context.CurrentUser.UserName);
                    if (this.Context.InstanceId != null && this.Context.InstanceId != string.Empty)
                        category.AppendFormat("[{0}]", this.Context.InstanceId);
                }
                if (method != null && method!=string.Empty) {
                    category.AppendFormat("({0})", method);
                }
                category.AppendFormat(" {0}", msg);
                ServerApplication.LogEntry("Applet", ResultSeverity.Debug, 0, category.ToString());
            }
        }

        public string LoadLocalString(string id, params string[] args)
        {
            // Passes the runtime type, so a subclass looks up strings under its own type rather
            // than Applet.
            return LoadLocalString(id, this.GetType(), args);
        }

        public string LoadLocalString(string id, Type appletType, params string[] args)
        {
            if (ServerApplication.Strings != null)
            {
                return ServerApplication.Strings.LoadLocalString(id, appletType, args);
            }
            else
            {
                // Without a string source, the id is returned wrapped in "![" and "]!" so the
                // missing string is visible on screen.
                return "![" + id + "]!";
            }
        }


        /// <summary>
        /// Retreives a string from a resource file using the current language of the current user in session
        /// </summary>
        /// <param name="dest">The string to set with the contents of the resource string</param>
        /// <param name="ident">Identifier of the resource string</param>
        /// <param name="fileName">Name of the resource file</param>
        /// <param name="args">Any arguments to be passed to the string using formating instructions in the resource file</param>
        public Result LoadStringFromResourceFile(ref string dest, string ident, string fileName, params string[] args)
        {
            // Without a string source, dest gets the same "![id]!" marker and a fatal result is
            // returned. In the message, placeholder {1} is the ident and {0} is the file name.
            if (ServerApplication.Strings != null)
            {
                return ServerApplication.Strings.LoadStringFromResourceFile(ref dest, ident, fileName, args);
            }
            else
            {
                dest = "![" + ident + "]!";
                return new Result(15001, ResultSeverity.Fatal, string.Format("Failed to find a resource string '{1}' for file '{0}'", fileName, ident));
            }
        }

        /// <summary>
        /// Checks the access right against this applet instance through AccessUtils.
        /// </summary>
        protected bool HasRight(int accid)
        {
            return AccessUtils.HasRight(this, accid);
        }
    }
}
