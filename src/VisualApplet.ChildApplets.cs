using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Xml;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Prefs;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Storage;

namespace Welririx.UI.Web
{
	public abstract partial class VisualApplet : Applet, IBusinessObjectPages
	{
    ///<summary>
		/// Call this method to launch the info viewer
		///</summary>
		///<param name="moniker">moniker of the object to launch</param>
		///<param name="key">Unique key to identify this instance uniquely</param>
		///<param name="source">Caller's name. Could be "ImportListDetailsApplet" or "VisualApplet"</param>
		protected Result OpenInfoViewer(string moniker, object key, string source)
		{
			Result result;
			object methodName;
			result = ServerApplication.GetMonikerAssociatedData(out methodName, moniker, Association.ROUTINE);

            // No command is queued when the moniker has no associated routine; the lookup result
            // is still returned.
            if (result.IsSuccess && methodName != null)
			{
				result = Page.AddCommand(new CmdZoom(methodName.ToString(), key, source));
			}

            return result;
		}
        /// <summary>
        /// This method will take a possible object array and unpack it if it is an array of size one.
        /// This is mostly to combat the new behavior of arrays after converting speificly our mapping help but can be
        /// helpful in a number of ways.
        /// </summary>
        /// <param name="obj">Could be an array</param>
        /// <returns>returns the whole array or the single item in the array</returns>
	    protected object UnwrapArray(object obj)
	    {
	        // Only a one-element array is unwrapped, so empty and longer arrays are returned as
	        // they are. A null obj throws.
	        if (obj.GetType().IsArray)
	        {
                Array typedArray = obj as Array;
	            if (typedArray.Length == 1)
	            {
	                obj = typedArray.GetValue(0);
	            }
	        }
	        return obj;
	    }

        public DataTable ConvertDateTimeToDate(DataTable dTable, params object[] args)
        {
            DataTable newTable = new DataTable();

            //Loop dTable columns to build newTable schema
            for (int i = 0; i < dTable.Columns.Count; i++)
            {
                //create a new column object for each column
                DataColumn newColumn = newTable.Columns.Add();
                DataColumn oldColumn = dTable.Columns[i];

                //Keep the column name
                newColumn.ColumnName = oldColumn.ColumnName;

                //Check to see if a column has been marked as a DateTime column
                bool isDateTimeColumn = false;
                // args must all be strings; a non-string argument throws on the cast. Column names
                // are compared case-sensitively.
                for (int j = 0; j < args.Length; j++)
                {
                    if (oldColumn.ColumnName == (string)args[j])
                    {
                        isDateTimeColumn = true;
                        break;
                    }
                }

                //If not, keep the default dataType of the column
                if (!isDateTimeColumn)
                {
                    newColumn.DataType = oldColumn.DataType;
                }
                //else override with a string dataType
                else
                {
                    // Listed columns become strings so that they can hold the short date text.
                    newColumn.DataType = System.Type.GetType("System.String");
                }
            }

            //Loop dTable row to build newTable data
            for (int i = 0; i < dTable.Rows.Count; i++)
            {
                DataRow oldRow = dTable.Rows[i];
                DataRow newRow = newTable.NewRow();

                //Loop column to find the ones with date time and convert to date.
                for (int j = 0; j < dTable.Columns.Count; j++)
                {
                    DataColumn theColumn = dTable.Columns[j];

                    //Check to see if a column has been marked as a DateTime column
                    bool isDateTimeColumn = false;
                    for (int k = 0; k < args.Length; k++)
                    {
                        if (theColumn.ColumnName == (string)args[k])
                        {
                            isDateTimeColumn = true;
                            break;
                        }
                    }

                    //If not just move the data over
                    if (!isDateTimeColumn)
                    {
                        newRow[theColumn.ColumnName] = oldRow[theColumn.ColumnName];
                    }
                    //if so, parse the datetime and create a new date string
                    else
                    {
                        //Dont saving something that does not exist.
                        if (!Convert.IsDBNull(oldRow[theColumn.ColumnName]))
                        {
                            DateTime dateValue = Convert.ToDateTime(oldRow[theColumn.ColumnName]);
                            // The short date format follows the current thread culture. For
                            // example, 2024-03-05 14:30 becomes "3/5/2024" under en-US.
                            newRow[theColumn.ColumnName] = dateValue.ToShortDateString();
                        }
                    }
                }

                newTable.Rows.Add(newRow);
            }
            return newTable;
        }

        protected Result SaveStateValueToParent(string id, object val)
		{
			Result result = Result.Success;
			VisualApplet parent;
			// A null parent is not an error here; the value is then simply not saved.
			if ((result = RetrieveParentApplet(out parent)).IsSuccess)
			{
				if (parent != null)
				{
					parent.SaveReservedStateValue(id, val);
				}
			}

			return result;
		}

		protected Result RetrieveParentApplet(out VisualApplet parent)
		{
			parent = null;
			Result result = Result.Success;
			// A parent is looked up only for a visual context whose delegate has a non-empty
			// applet id. Otherwise the result is success with a null parent, which callers must
			// check.
			if (ParentDelegate != null && !string.IsNullOrEmpty(ParentDelegate.AppletID) && Context is VisualContext)
			{
				VisualContext context = new VisualContext("", ((VisualContext)Context).Page, null, ParentDelegate.AppletID, ParentDelegate.Moniker);
				result = GetAppletInstance(out parent, context, false);
			}
			
			return result;
		}


        /// <summary>
        /// This methid change the view on an applet from <applet.aspx to <applet>.ascx
        /// </summary>
		///<param name="userControlId">Container id of one's applet in which one would like the old hangemup from messing up their day and changing their view.</param>
		///<param name="url">url of one's user control that one would like the old hangemup from messing up their day and changing their view to.</param>
        protected Result LoadUserContol(string userControlId, string url)
        {
            Result result = Result.Success;
            UserControlContainer uc = FindControl(userControlId) as UserControlContainer;
            if (uc != null)
            {
                uc.RemoteSource = url;
                // Preloading happens only when the container exists; an unknown id returns success
                // with nothing changed.
                result = uc.PreLoad(Context);
            }

            return result;
        }

        /// <summary>
        /// Binds the outputs of a component to web pages controls.
        /// The control, control_id+".Component", is searched for on the page and the id attribute of it specifies the component (moniker)
        /// </summary>
        /// <param name="ctrl"></param>
        /// <returns></returns>
        public Result BindControl(Control ctrl)
        {
            Result result = InitialLoad(ctrl.ID);
            if (result.IsSuccess)
            {
                // += is used so that a failure from an override is kept together with the load
                // result.
                result += AfterInitialLoad(); // overriden method might return failure...therefore Result.Plus is used.
            }
            if (result.IsSuccess)
            {
                result = ToWindowObjects(ctrl);
            }
            return result;
        }

        /// <summary>
        /// Handles initial load of a Component -> IHtmlObject[]
        /// </summary>
		protected virtual Result InitialLoad() { return InitialLoad(null); }

        protected virtual Result AfterInitialLoad()
        {
            PublishMessages(this, "InitialLoad", null, null);
            return ApplyPreferences();
        }

        protected virtual Result ApplyPreferences()
        {
            var service = (ControlPreferenceService)PreferenceService;

            CmdAddModuleSettingsCommands personalizationCmd =
                service.ApplyPreferences(Page.ViewPage, id =>
                {
                    Control ctrl = GetByID(id);

                    // Controls that are not personalisable are reported as null so the service
                    // skips them.
                    if (!(ctrl is IPersonalizable))
                        return null;

                    return (IPersonalizable)ctrl;
                });

            if (personalizationCmd != null)
                Page.AddCommand(personalizationCmd);

            return Result.Success;
        }

        /// <summary>
        /// Handles initial load of a Component -> HtmlObject
        /// </summary>
		protected virtual Result InitialLoad(string id)
		{
			return Result.Success;
		}

        public virtual Result InitView()
		{
            Result result = Result.Success;
            string url = PageUrl;
            if (url == null)
            {
                return result;
            }

			// The leading '/' is dropped so that the path is relative to the virtual application
			// path.
			if (url.StartsWith("/"))
			{
				url = url.Substring(1); // adjusting for the virtual app path.
			}

			// User controls are swapped into the current source; anything else opens as a window.
			if (url.EndsWith(".ascx"))
			{
				result = SwapView(VContext.SourceID, url);
			}
			else
			{
				result = OpenWindow(url);
			}

			return result;
		}

		// Calls the InitView event in another Applet (window). Use only sparsely and only if you really
		// need to save some preciouse tear bus...or something like that.
		public virtual Result InitViewDelegate(string appletid, string moniker, string method, params object[] args)
		{
			return CallEventProcDelegate(VContext, InitViewMethodName, new VisualDelegate(appletid, moniker, method), args);
		}

		/// <summary>
		/// Use this method to find the unique id of a child applet, based on the id that the child has in it's parent's "Bases" xml field
		/// </summary>
		/// <param name="apid">the id of the child applet</param>
		/// <param name="monk">the moniker of the child applet</param>
		/// <param name="id">the id of the child applet</param>
		/// <returns></returns>
		protected Result FindChildAppletBase(out string apid, out string monk, string id)
		{
			Result result = Result.NoDataFound;
			apid = null; // make the compiler happy.
			monk = null; // make the compiler happy.

			// Bases is XML whose NODE elements carry id, apid and monk attributes. The element
			// name is matched case-insensitively, the id exactly. The first match wins; without
			// one the result is NoDataFound.
			if (VContext.Bases != null && VContext.Bases.Length > 0)
			{
				XmlTextReader xml = XmlUtils.ReadXml(VContext.Bases);
				while (!xml.EOF)
				{
					if (xml.IsStartElement() && xml.Name.ToUpper() == "NODE" && xml.GetAttribute("id") == id)
					{
						apid = xml.GetAttribute("apid");
						monk = xml.GetAttribute("monk");
						result = Result.Success;
						break;
					}
					else
					{
						xml.Read();
					}
				}
			}

			return result;
		}

		public Result AddChildApplet(string mkr, ref string aid, string bind = null, string src = null, params object[] args)
		{
			object[] argList = args;
            Result result = AssertChildContextId(aid);

            if (result.IsSuccess)
            {
                if (bind != null && bind.Length > 0)
                {
                    // With a bind, the child key is prepended as argument 0, so the child sees the
                    // key first and the caller's args shift by one. Without a bind, args pass
                    // through unchanged.
                    argList = new object[args.Length + 1];
                    argList[0] = GetChildKey(bind, mkr, src);

                    args.CopyTo(argList, 1);
                }

                result = CallEventProc(ref aid, mkr, InitViewMethodName, VContext.Data, src, VContext.Page, new Welririx.UI.Web.Events.EventDelegate(ChildClosed), argList);
                if (result.IsSuccess)
                {
                    // A delegate is added only if no child with this moniker and id is already
                    // recorded, which avoids duplicates when an existing child is re-initialised.
                    if (FindChild(mkr, aid) == null)
                    {
                        ChildDelegates.Add(new VisualDelegate(aid, mkr, null, bind));
                    }
                }
            }

			return result;
		}

        private Result AssertChildContextId(string aid)
        {
            // A child must never share the parent's instance id. This check runs before any child
            // is created or refreshed.
            bool contextIdsAreEqual = (VContext.InstanceId == aid);
            if (contextIdsAreEqual)
            {
                // It is an attempt to create an applet child instance with the same ContextId
                // Create exception.
                return new Result(
                    0L,
                    ResultSeverity.Critical,
                    "Attempt to add a child applet with the same identifier as the parent.");
            }

            return Result.Success;
        }

        public virtual Result AddChildApplet(string mkr, string aid, string bind, string src)
		{
			return AddChildApplet(mkr, ref aid, bind, src, new object[0]);
		}

		public Welririx.UI.Web.VisualDelegate FindChild(string monk)
		{
			return FindChild(monk, null);
		}

		/// <summary>
		/// Internal method used to find the child applet base of a control.
		/// </summary>
		/// <param name="ControlID"></param>
		/// <returns></returns>
		private VisualDelegate FindChildFromControlID(string ControlID)
		{
			VisualDelegate ret = null;

			string id = GetChildDecoratedName(ControlID);
			if (id != null)
			{
				string apid, monk;
				Result result = FindChildAppletBase(out apid, out monk, id);
                // Both attributes must be present, because a NODE without apid or monk cannot
                // identify a child.
                if (result.IsSuccess && apid != null && monk != null)
                {
                    ret = FindChild(monk, apid);
                }
			}

			return ret;
		}

		public Result AddChildAppletEx(string apid, string monk, UserControlContainer ucc)
		{
            Result ret = AssertChildContextId(apid);

            if (ret.IsSuccess)
			{
				bool refreshed = false;
                // The container name is view id + moniker + "." + container id. For example, view
                // "V1", moniker "Addr" and container "uc1" give "V1Addr.uc1". A match means this
                // child is already hosted in this view, so it is re-initialised rather than added
                // a second time.
                string contName = LocalStorage.Storage.ViewId + monk + "." + ucc.ID;
				foreach (VisualDelegate vd in ChildDelegates)
				{
					if (vd is ContainedVisualDelegate)
					{
						ContainedVisualDelegate cvd = vd as ContainedVisualDelegate;
						if (contName.CompareTo(cvd.UniqueName) == 0)
						{
							VisualContext vctx = new VisualContext(VContext.SourceID, VContext.Page, null, cvd.AppletID, cvd.Moniker, VContext.Data);
							if (vctx != null)
							{
								// On a match the existing instance is re-initialised with
								// "InitViewEx". Only when no existing instance succeeds is a new
								// instance created and recorded below.
								ret = CallEventProc(vctx, "InitViewEx", new Welririx.UI.Web.Events.EventDelegate(ChildClosed), new object[] { GetChildKey(ucc.Bind, monk, ucc.ClientID), ucc });
                                if (ret.IsSuccess)
								{
									refreshed = true;
									break;
								}
							}
						}
							
					}
				}

				if (!refreshed)
				{
					ret = CallEventProc(ref apid, monk, "InitViewEx", VContext.Data, ucc.ClientID, VContext.Page, new Welririx.UI.Web.Events.EventDelegate(ChildClosed), new object[] { GetChildKey(ucc.Bind, monk, ucc.ClientID), ucc });
                    if (ret.IsSuccess)
					{
						// The delegate is recorded only after a successful init, so a failed
						// creation leaves no stale entry.
						ChildDelegates.Add((VisualDelegate)new ContainedVisualDelegate(apid, monk, null, ucc.Bind, LocalStorage.Storage.ViewId, ucc.ID));
					}
				}
			}

			return ret;
		}

		public Result AddChildEnhAppletEx(string apid, string monk, string linkedPageContName, AgencyExtensionContainer aec)
		{
			//We need to handle cases where the parent component may not be populated in the auto load.
			//Unlike edit layouts where the parent works on a set of selected components, in the modal layout component, 
			//there is only one parent component that gets populated automatically. As a result on clear 
			//the parent component usually gets nulled out. Thus in that case, we going to try to find the parent based on the
			//the provided moniker and ComplistId. Not the sunniest solution but its what we have got to be the most fool 
			//resistant vs having to update otehr parts of the code.
			IComponent parentComponent = null;
			if (aec.ParentComponent != null)
			{
				parentComponent = aec.ParentComponent;
			}
			else
			{
				// When the extension has no parent component, one is searched for in CompList. The
				// key must end with ":<ParentComplistId>" compared case-insensitively, and the
				// entry must have the matching moniker. The text before the last ':' is ignored; a
				// key with no ':' is compared whole.
				foreach (DictionaryEntry entry in CompList)
				{
					IComponent componentEntry = entry.Value as IComponent;
					string keyString = entry.Key as string;
					keyString = keyString.Substring(keyString.LastIndexOf(":") + 1);
					if (componentEntry != null && componentEntry.MonikerName == aec.ParentMoniker && aec.ParentComplistId.ToUpper() == keyString.ToUpper())
					{
						parentComponent = componentEntry;
						break;
					}
				}

				// The lookup result is cached on the container, even when it is null, so later
				// calls skip the search only if a component was found.
				aec.ParentComponent = parentComponent;
			}

			// A missing parent is only logged. Processing continues, but a new instance is created
			// only when a parent exists (see below).
			if (parentComponent == null)
			{
				ServerApplication.LogEntry(ResultSeverity.Error, "Parent component for agency page extension was not found");
			}

			Result ret = AssertChildContextId(apid);

			if (ret.IsSuccess)
			{
				bool refreshed = false;
                string contName = LocalStorage.Storage.ViewId + monk + "." + linkedPageContName;
				foreach (VisualDelegate vd in ChildDelegates)
				{
					if (vd is EnhancedVisualDelegate)
					{
						EnhancedVisualDelegate evd = vd as EnhancedVisualDelegate;
						if (parentComponent != null && contName.CompareTo(evd.UniqueName) == 0)
						{
							VisualContext vctx = new VisualContext(VContext.SourceID, VContext.Page, null, evd.AppletID, evd.Moniker, VContext.Data);
							if (vctx != null)
							{
								// The key passed to the child is the parent property named after
								// the first '.' of Bind. For example, "Comp.AddrId" gives
								// "AddrId". A Bind with no '.' is used whole.
								ret = CallEventProc(vctx, "InitViewEx", new Welririx.UI.Web.Events.EventDelegate(ChildClosed), new object[] { parentComponent.GetProperty(aec.Bind.Substring(aec.Bind.IndexOf(".") + 1)), aec, parentComponent});
                                if (ret.IsSuccess)
								{
									refreshed = true;
									break;
								}
							}
						}
					}
				}

				// Without a parent component no new extension instance is created, because its key
				// cannot be read.
				if (!refreshed && parentComponent != null)
				{
					ret = CallEventProc(ref apid, monk, "InitViewEx", VContext.Data, aec.ClientID, VContext.Page, new Welririx.UI.Web.Events.EventDelegate(ChildClosed), new object[] { parentComponent.GetProperty(aec.Bind.Substring(aec.Bind.IndexOf(".") + 1)), aec, parentComponent });
                    if (ret.IsSuccess)
					{
						ChildDelegates.Add((VisualDelegate)new EnhancedVisualDelegate(apid, monk, null, aec.Bind, linkedPageContName, LocalStorage.Storage.ViewId));
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Adds a delegate applet that is contained in a container on the visual applet.
		/// </summary>
		/// <param name="apid"></param>
		/// <param name="monk"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		public Result AddChildAppletEx(string apid, string monk, string id)
		{
			return AddChildAppletEx(apid, monk, id, null);
		}

		/// <summary>
		/// Adds a delegate applet that is contained in a container on the visual applet.
		/// </summary>
		/// <param name="apid"></param>
		/// <param name="monk"></param>
		/// <param name="id"></param>
		/// <param name="bind"></param>
		/// <returns></returns>
		public Result AddChildAppletEx(string apid, string monk, string id, string bind, params object[] args)
		{
			Result ret = AssertChildContextId(apid);

            if (ret.IsSuccess)
			{
				bool refreshed = false;
				object key = null;
				if (bind != null && bind.Length > 0)
				{
					key = GetChildKey(bind, monk, id);
				}

				// Argument layout for InitViewEx: [0] is the bound key (null when there is no
				// bind), [1] is the container id, and the caller's args follow from index 2. For
				// example, two extra args give an array of length 4.
				object[] argList = new object[args.Length + 2];
				argList[0] = key;
				argList[1] = id; // the unique value to be stored in the URI
				args.CopyTo(argList, 2);

                string contName = LocalStorage.Storage.ViewId + monk + "." + id;
				foreach (VisualDelegate vd in ChildDelegates)
				{
					if (vd is ContainedVisualDelegate)
					{
						ContainedVisualDelegate cvd = vd as ContainedVisualDelegate;
						if (contName.CompareTo(cvd.UniqueName) == 0)
						{
							VisualContext vctx = new VisualContext(VContext.SourceID, VContext.Page, null, cvd.AppletID, cvd.Moniker, VContext.Data);
							if (vctx != null)
							{
								ret = CallEventProc(vctx, "InitViewEx", new Welririx.UI.Web.Events.EventDelegate(ChildClosed), argList);
                                if (ret.IsSuccess)
								{
									refreshed = true;
									break;
								}
							}
						}

					}
				}

				if (!refreshed)
				{
					ret = CallEventProc(ref apid, monk, "InitViewEx", VContext.Data, id, VContext.Page, new Welririx.UI.Web.Events.EventDelegate(ChildClosed), argList);
                    if (ret.IsSuccess)
					{
						ChildDelegates.Add((VisualDelegate)new ContainedVisualDelegate(apid, monk, null, bind, LocalStorage.Storage.ViewId, id));
					}
				}
			}

			return ret;
		}

		public virtual Result ChildClosed(params object[] keys)
		{
			Result result = Result.Success;
			// While a parent is walking its children (validate or cancel), closing notifications
			// do not touch ChildDelegates, so the enumeration is not invalidated. keys[0] is taken
			// as the child's applet id.
			if (keys.Length > 0 && this.InChildEnum == false)
			{
				// The child is matched by id alone, with any moniker.
				VisualDelegate found = FindChild(null, keys[0].ToString());
                if (found != null)
				{
					ChildDelegates.Remove(found);
				}

				// If the final validation parameter is set to True indicating that the applet
				// should reinit itself, then do that. We can only Init children for applets.
				if (keys.Length > 1)
				{
					// The reinit flag is read only from the last argument and only when it is a
					// boxed bool true, so a trailing non-bool value never triggers a reload. With
					// one argument, the last argument is the id itself, so no reinit is possible.
					if (keys[keys.Length - 1] is bool == true)
					{
						if ((bool)keys[keys.Length - 1] == true)
						{
							result = SetViewPage(PageUrl);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Cleans up a child applet, and then calls a delegate on the parent to
		/// let it know whats going on.
		/// </summary>
		/// <param name="childId">unique id of the applet</param>
		/// <param name="childMon">moniker of the child applet.</param>
		/// <param name="method">method to call on the parent when the applet has finally been killed.</param>
		/// <returns></returns>
		public Result KillAppletInstance(string childId, string childMon, string method)
		{
			VisualApplet vap;
			Result result = GetAppletInstance(out vap, new VisualContext(VContext.SourceID, VContext.Page, VContext.ControlValues, childId, childMon, VContext.Data));
			// Cleanup runs even if fetching the instance failed. The results are combined, so
			// either failure skips the parent callback.
			result += CallEventProc(childId, childMon, Welririx.UI.Web.VisualApplet.CleanUpMethodName, null, VContext.SourceID, VContext.Page);
			
			if (result.IsSuccess)
			{
				// The parent's method is called only after the child reports that it is cleaned
				// up; otherwise the success result is returned with no callback.
				if (vap.IsCleanedUp)
				{
					result = CallEventProc(VContext, method);
				}
			}

			return result;
		}

        /// <summary>
        /// Goes through each child applet and calls OnValidate.
        /// </summary>
        /// <returns></returns>
        protected Result ValidateChildApplets()
        {
            return ValidateChildApplets(this.ChildDelegates);
        }

		/// <summary>
		/// Goes through each child applet in the passed in delegates and calls OnValidate.
		/// </summary>
		/// <returns></returns>
		protected Result ValidateChildApplets(IEnumerable<VisualDelegate> delegates)
		{
			Result result = Result.Success;
			// InChildEnum is set before and cleared after the loop so ChildClosed does not modify
			// the list during validation. An exception thrown inside the loop leaves it set.
			this.InChildEnum = true;
			foreach (VisualDelegate vd in delegates)
			{
				// Enhanced delegates, meaning agency extensions, are skipped entirely; they are
				// neither validated nor have their keys copied back.
				if( !(vd is EnhancedVisualDelegate) )
				{
					result = CallEventProc(vd.AppletID, vd.Moniker, "OnValidate", VContext.Data, null, VContext.Page);
					
					// A Warning result stops validation just as a failure does. The remaining
					// children are not validated, and the bound key is not copied for the child
					// that warned.
					if (result.HasFailed || result.Severity == ResultSeverity.Warning)
					{
						// Severity.Warning mean that "Records must be in sync at this point"
						break;
					}
                    
                    if (vd.Bind != null && vd.Bind.Length > 0)
					{
						// The child's PrimaryKey is copied into the parent's bound property only
						// after that child validates, so the parent sees keys in step with the
						// children validated so far.
						SetComponentProperty(vd.Bind, this.GetDelegateProperty(vd, "PrimaryKey"));
					}
				}
			}
			this.InChildEnum = false;

			return result;
		}

        /// <summary>
        /// Goes through each child applet in the ChildDelegates and calls OnCleanup. (Returns on failure or exception)
        /// </summary>
        /// <returns></returns>
        protected Result CancelChildApplets()
        {
            return this.CancelChildApplets(null);
        }

        /// <summary>
        /// Goes through each child applet in the ChildDelegates and calls OnCleanup. (Returns on failure or exception)
        /// </summary>
		/// <param name="needToRemove">A predicate that determines if a delegate needs to be cancelled. If null all delegates are cancelled.</param>
        /// <returns></returns>
		protected Result CancelChildApplets(Func<VisualDelegate, bool> needToRemove)
		{
            Result result = Result.Success;

            // Need to save the children that will be removed here because calling OnCleanup 
            // can cause child applets to be removed recursively and modify ChildDelegates 
            // so that the enumeration is invalidated.
			VisualDelegateCollection childrenToRemove = new VisualDelegateCollection();

            this.InChildEnum = true;
			// Children are only queued while enumerating, because OnCleanup can remove children
			// recursively and change ChildDelegates mid-loop. InChildEnum stays true for the whole
			// pass so ChildClosed leaves the list alone until the loop ends.
			foreach (VisualDelegate vd in this.ChildDelegates)
			{
				if (needToRemove == null || needToRemove(vd))
				{
					result = CallEventProc(vd.AppletID, vd.Moniker, "OnCleanup", VContext.Data, null, VContext.Page);
					if (result.HasFailed)
					{
						break;
					}

					childrenToRemove.Add(vd);
				}
			}
            this.InChildEnum = false;

            // Removal runs only after InChildEnum is reset; otherwise ChildClosed would skip its
            // own bookkeeping. If a cleanup fails, the loop breaks and only the children already
            // cleaned are removed.
            foreach (VisualDelegate vd in childrenToRemove)
            {
                RemoveChild(vd.AppletID);
            }

			return result;
		}

        protected void RemoveChild(string appid)
        {
            // remove the child applet from valiation list
            VisualDelegate vd = FindChild(null, appid);
            if (vd != null)
            {
                CallChildApplet(vd, "OnCleanup");
            }
        }

		protected object GetDelegateProperty(VisualDelegate src, string prop)
		{
			object value = null; // make the compiler happy

			Applet tempApp = null;
			VisualContext ctx = new VisualContext(null, VContext.Page, null, src.AppletID, src.Moniker);
			Result result = Applet.CreateApplet(out tempApp, VContext.Page.CurrentUser, ctx);
			if (result.IsSuccess)
			{
				Type tempType = tempApp.GetType();
				PropertyInfo prp = tempType.GetProperty(prop);
				if (prp != null)
				{
					// The value is read from a fresh applet instance built from the delegate's id
					// and moniker. A missing property or a failed creation throws instead of
					// returning a Result.
					value = prp.GetValue(tempApp, null);
				}
				else
				{
					throw new Exception(string.Format("Could not find property {0} in applet {1}", prop, src.Moniker));
				}
			}
			else
			{
				throw new Exception(string.Format("Could not create instance of applet {0}({1}): {2}", src.Moniker, src.AppletID, result.Description));
			}

			return value;
		}

		protected Result SetDelegateProperty(VisualDelegate target, string prop, object val)
		{
			VisualContext ctx = new VisualContext(null, VContext.Page, null, target.AppletID, target.Moniker);
			Applet tempApp = null;
			Result result = Applet.CreateApplet(out tempApp, VContext.CurrentUser, ctx);
			if (result.IsSuccess)
			{
				result = MethodSet.SetObjectProperty(tempApp, prop, val);
			}

			return result;
		}

        /// <summary>
        /// return maximun length of bind property for UI element.
        /// </summary>
        /// <param name="bind">bind property</param>
        /// <returns>maximun length</returns>
        internal int GetMaxLength(string bind, out object val)
        {
            int maxLen = 0;
            val = null;

            // Only "object.property" binds have a schema length; the part before the last '.'
            // names the component. A bind without a dot yields 0 and just returns the value.
            if (bind.Contains("."))
            {
                var idx = bind.LastIndexOf('.');
                string objName = bind.Substring(0, idx);
                string property = bind.Substring(idx + 1);

                var comp = GetComponentProperty(objName) as IComponent;
                if (comp != null)
                {
                    SchemaColumn col = comp.GetTheSchemaTable().Columns.GetByCommonId(property);
                    val = comp.GetProperty(property);
                    if (col != null)
                    {
                        // Enum values report length 0 because the column length does not describe
                        // them.
                        if (val != null && val is System.Enum)
                        {
                            maxLen = 0;
                        }
                        else
                        {
                            maxLen = col.Length;
                        }
                    }
                }
            }
            else
            {
                val = GetComponentProperty(bind);
            }

            return maxLen;
        }

        protected internal virtual Result ToWindowObjects(Control ctrl)
        {
            Result ret = Result.Success;
            InitiateAutoCompleteSetup(ctrl);

            if (ret.IsSuccess)
            {
                ret += BindToWindowObjects(ctrl);
            }

            return ret;
        }

        protected void InitiateAutoCompleteSetup(Control ctrl)
        {
            AutoCompleteSetupService service = new AutoCompleteSetupService(ctrl,
                moniker =>
                {
                    object comp = GetComponentProperty(moniker);
                    return comp as Welririx.Core.Business.IComponent;
                });
            service.Attach();
        }

        /// <summary>
        /// Sets the page state once per request.
        /// If a Save type command like Save or Finish happened
        /// everything is saved and the page is no longer dirty
        /// </summary>
        /// <returns></returns>
        protected virtual Result SetPageState()
        {
            Result result = Result.Success;

            if (_hasProcessedState == false)
            {
                // Any CmdUpdateRecordSuccess queued in this request means a save or finish
                // happened, so the page is forced clean whatever IsClean held before.
                bool isPageClean = Page.Commands.Items.Cast<Command>().Any(cmd => cmd is CmdUpdateRecordSuccess);
                
                if (isPageClean)
				{
					result = SetPageStateCommand(true); // a save type command definately clears the dirty flag
					IsClean = true;
				}
				else if (PageValidationMode == PageValidationMode.Applet)
                {
                    // here CmdSetPageState should only be applied when the page is ready to be closed. 
                    // The CmdSetPageState for current page is applied twice: one in InitializePageState method with
                    // page validation mode equal PageValidationMode.Page; another when OnClose event is triggered for the applet.
                    result = SetPageStateCommand(IsClean);
                }

                if (result.IsSuccess)
                {
                    // Add a command that tells us last what state the page was in
                    // if we have a command that logs lists right now then it will be undone because
                    // CmdLogTableChanges saves the list to the database which will set the clean flag if not here
                    result += Page.AddInitCommand(new CmdSetValidatePageState(PageValidationMode != PageValidationMode.Disabled));
                }
                
                // The flag is set even when adding commands failed, so the state is never
                // processed twice in one request.
                _hasProcessedState = true;
            }
            return result;
        }

        private Result SetPageStateCommand(bool clean)
        {
            Result result = Result.Success;
            // Only one CmdSetPageState is ever queued. Later calls update its IsClean in place so
            // the last value wins.
            if (_pageStateCommand == null)
            {
                _pageStateCommand = new CmdSetPageState(clean);
                result += Page.AddInitCommand(_pageStateCommand);
            }
            else
            {
                _pageStateCommand.IsClean = clean;
            }

            return result;
        }

        /// <summary>
        /// Sets the page validation state from current set of components on the page
        /// It should not matter if a command has already been added because we now 
        /// get the status at the initial load of the page instead of after the save.
        /// </summary>
        /// <returns></returns>
        private Result InitializePageState()
        {
            Result result = Result.Success;

            // If m_PageValidationMode has not been set yet by developers,
            // set values depending on whether or not the page can save or finish
            if (m_PageValidationMode == null)
            {
                // Get all buttons defined on the page using extension method
                IEnumerable<Button> buttons = this.FindControlsByType<Button>();

                // Go through all buttons on page and see if it can save or finish
                var canSaveOrFinish = buttons.Any(x =>
                    x.PredefinedType == Button.PredefinedButtons.Save
                        ||
                    x.PredefinedType == Button.PredefinedButtons.Finish);

                if (canSaveOrFinish)
                {
                    m_PageValidationMode = PageValidationMode.Page;
                }
            }

            result += SetPageState();

            return result;
        }

        /// <summary>
        /// Default page state validation is triggered by modification of components on a 'Page',
        /// irregardless of the number of applets on the page
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual Result ProcessPageValidation(params object[] args)
        {
            // args[0], when given, is a string key that is localised before display. Without it
            // the default close-message key is used.
            string lstrMessage = ((args != null) && (args.Length > 0)) ? args[0].ToString() : "VisualApplet_CloseMessage";
            lstrMessage = ServerApplication.Strings.LoadLocalString(lstrMessage);

            return OpenMessageBox(lstrMessage, CmdShowMessageBox.MessageBoxType.Question, new Welririx.UI.Web.Events.EventDelegate(this.OnConfirmPageValidation), CmdShowMessageBox.MessageBoxButton.YesNo);
        }

        public virtual Result OnConfirmPageValidation(params object[] args)
        {
            Result result = Result.Success;
            // Only a "YES" answer, in any case, queues the close delegate. Any other answer, or no
            // answer, leaves the page open.
            if ((args != null) && (args.Length > 0) && (args[0].ToString().ToUpper().Equals("YES")))
            {
                result += Page.AddCommand(new CmdRunCloseDelegate());
            }
            return result;
        }

        private bool HasFocusCommand()
        {
            bool result = false;

            if (Page != null)
            {
                if (Page.Commands != null)
                {
                    if (Page.Commands.Controls != null)
                    {
                        foreach (object cmd in Page.Commands.Controls)
                        {
                            if (cmd is CmdSetFocus || cmd is CmdSetFocusFirst)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }
  }
}
