using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Configuration;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.Extensions;
using Welririx.Core.Logging;
using Welririx.Core.Security;
using Welririx.UI.Web.ContentManager;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;


namespace Welririx.UI.Web
{
	#region VisualApplet - Abstract base class for all visual applets

	/// <summary>
	/// Summary description for VisualApplet.
	/// </summary>
	public abstract partial class VisualApplet : Applet, IBusinessObjectPages
	{
		private bool m_ToWindow = true;

		#region Private Methods

		/// <summary>
		/// Gets the name of the calling web form - Used to SetLocalStyle's PageName value
		/// </summary>
		/// <returns></returns>
		private string GetPageName()
		{
			var sessionPage = Page as System.Web.UI.Page;
			// Takes the text after the last '/' of the request path, e.g. "/app/Forms/Edit.aspx"
			// gives "Edit.aspx". A path with no '/' gives the whole path, because LastIndexOf
			// returns -1 and the substring starts at 0.
			string pageName = sessionPage.Request.FilePath.Substring(sessionPage.Request.FilePath.LastIndexOf("/") + 1);

			// The comparison ignores case. A page served through this form reports the page it
			// redirected from, taken from the "Redirect-page" session value, so the name matches
			// the page the layout belongs to.
			if (pageName.ToLower() == "newview.aspx")
			{
				// Throws if the "Redirect-page" session value is missing, because ToString is
				// called on null.
				pageName = Page.Session["Redirect-page"].ToString();
				if (pageName.IndexOf("?") > -1)
				{
					pageName = pageName.Substring(0, pageName.IndexOf("?")); // Remove querystring
				}
				// Keeps only the file name, e.g. "/app/Forms/Edit.aspx?id=3" gives "Edit.aspx".
				pageName = pageName.Substring(pageName.LastIndexOf("/") + 1);
			}

			// For browsers, we have to handle a few special cases to get the real moniker
			if (pageName.ToLower() == "customsearch.aspx" ||
				pageName.ToLower() == "cblock.aspx")
			{
				// If the stored current view URL is present, the name comes from its "path="
				// argument. Otherwise it comes from the "Redirect-page" session value.
				pageName = (string)GetStateValue(m_StateID_CurrentViewUrl); 
			
				if (pageName != null) // CustomSearch.aspx
				{
					// If there is no '?', IndexOf returns -1 and Substring(0) keeps the whole URL.
					// That whole URL is then split as if it were a query string.
					int index = pageName.IndexOf("?");

					// Lower-casing here means the resulting page name is always lower case on this
					// branch. It also lets the "path=" test match regardless of the case used in
					// the URL.
					pageName = pageName.Substring(index + 1).ToLower();

					string[] querystrings = pageName.Split('&');

					foreach (string qArgs in querystrings)
					{
						// Only the first "path=" argument is used. If there is none, pageName
						// stays as the whole lower-cased query string, and the last-'/' trim is
						// applied to that.
						if (qArgs.StartsWith("path="))
						{
							pageName = qArgs.Substring("path=".Length);
							break;
						}
					}

					// For example, "path=/forms/orders.ascx" ends as "orders.ascx".
					pageName = pageName.Substring(pageName.LastIndexOf("/") + 1);
				}
				else
				{
					// CBlock.aspx
					pageName = Page.Session["Redirect-page"].ToString(); // This is always the "browser.aspx?path=" format
					// This takes the span from '?' up to the first '&'. For
					// "browser.aspx?path=/a/b.ascx&x=1" that is "?path=/a/b.ascx", and the trim
					// below leaves "b.ascx". The span keeps the leading '?' and "path=" when the
					// value has no '/'.
					int startIndex = pageName.IndexOf("?");
					int endIndex = pageName.IndexOf("&");

					// Without an '&' after the '?', the whole redirect URL is kept, so any query
					// string survives the last-'/' trim.
					if (startIndex >= 0 && endIndex > startIndex)
					{
						pageName = pageName.Substring(startIndex, endIndex - startIndex);
					}

					pageName = pageName.Substring(pageName.LastIndexOf("/") + 1); 
				}
			}

			return pageName;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Saves the position, size and label offset of a control on a page
		/// </summary>
		public void SavePageChanges(string containerUrl, string id, string left, string top, string width, string height, string labelOffset)
		{
			// The container URL drives both the page lookup and the modifier. The same URL is
			// passed again to each modify call.
			PageContainer pageContainer = new PageContainer(new HttpPageLocator(containerUrl));
			PageEditor pageEditor = new PageEditor(pageContainer, new ControlIdDescovery(), new ControlModifier(pageContainer));
			pageEditor.ModifyPosition(containerUrl, id, left, top, width, height);

            // The client sends the string "false" when there is no label offset to save. Any other
            // value must parse as an int, or int.Parse throws after the position has already been
            // saved.
            if (labelOffset != "false")
            {
                pageEditor.ModifyLabelOffset(containerUrl, id, int.Parse(labelOffset));
            }            
		}

		#endregion
	}
	#endregion

	#region SubVisualApplet - primarily VisualApplets that will be used as a swapped view

	/// <summary>
	/// Base class for Visual Applets intended to be placed into a view 
	/// </summary>
	public abstract class SubVisualApplet : VisualApplet
	{
		#region State Handling Items

		private const string m_StateID_PrimaryKey	= "_CVA_PRIMKEY";

		#endregion

		#region Protected Members

		/// <summary>
		/// A primary primary key to be passed to child views
		/// </summary>
		private object m_PrimaryKey;

		/// <summary>
		/// Call a delegate method of the parent applet
		/// </summary>
		/// <param name="method">The method name on the parent applet</param>
		/// <param name="args">The arguments to be passed to the parent method</param>
		/// <returns></returns>
		protected abstract Result CallParentDelegate(string method, params object[] args); 

		/// <summary>
		/// Indicates if contmanagement editing is available
		/// This setting depends on the swapping context
		/// </summary>
		protected bool m_AllowContManagementEdit = true;
		/// <summary>
		/// Returns the protected field, which derived classes can change depending on how the view
		/// is swapped in.
		/// </summary>
		public virtual bool AllowContManagementEdit
		{
			get { return m_AllowContManagementEdit; }
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the current primary key
		/// </summary>
		public object PrimaryKey
		{
			get { return m_PrimaryKey; }
			set { m_PrimaryKey = value; }
		}

		#endregion

		#region Public Methods
		
		/// <summary>
		///  EventProc to load a component based on a user selection
		/// </summary>
		/// <param name="key">The key of the object to be loaded</param>
		/// <returns></returns>
		public virtual Result InitView(object key)
		{
			// The key is set before InitView runs, so the initialisation can read it through
			// PrimaryKey.
			m_PrimaryKey = key;
			return InitView();
		}
		
		#endregion

		#region Protected Methods

		/// <summary>
		/// Closes the applet and call an event delegate to the parent with the current primary key
		/// </summary>
		/// <param name="clean">True to do a clean on the applet; False otherwise</param>
		/// <param name="vals">The event arguments to pass on to the parent applet</param>
		/// <returns>A Success Result instance if the call went successfully, otherwise it's a Result instance
		/// with detailed information about the failure.</returns>
		protected Result CloseApplet(bool clean, params object[] vals)
		{
			Result res = Result.Success;

			object[] args;
			
			// One extra slot is added for the swap flag. Callers' values keep their positions, and
			// the flag is always last. With no values the array is just [swapped].
			if(vals != null)
			{
				args = new object[vals.Length + 1];
				vals.CopyTo(args, 0);
			}
			else args = new object[1];
			// True only when the applet was shown by swapping. The parent uses this last argument
			// to tell a swapped close from a window close.
			args[args.Length - 1] = (ViewMethod == AppletViewMethod.Swap);

			res = CallEventDelegate(new CloseEventInfo(args));

			// Cleanup happens after the parent is notified, so the notification still runs with
			// this applet's state intact.
			if(clean) CleanUpApplet();

			return res;
		}
		/// <summary>
		/// Protected method to sort out the stack
		/// </summary>
		/// <param name="ei">Event information to pass back to the parent applet</param>
		/// <returns></returns>
		protected Result CallEventDelegate(EventInfo ei)
		{
			Result res = Result.Success;
			
			if(ParentDelegate != null)
			{
				// The parent's component list is read from shared state by its applet ID. A null
				// here means the parent's state has been cleared, and the call is skipped with
				// only a warning, still returning Success.
				ComponentList listOfObject = GetStateValue<Welririx.Core.Business.ComponentList>(ParentDelegate.AppletID, m_StateID_CompList);	// Get component list from the 'parent' applet.

				// See if the parent applet is still there
				if(listOfObject != null)
				{
					// If we have anything to send, check to see if there is any stuff to send to
					// the 'parent' applet.
					if(ei is SelectionEventInfo)
					{
						// An explicit selection takes priority over the current primary key. The
						// key is sent only when no selection event was given.
						res = CallParentDelegate(ParentDelegate.Method, ((SelectionEventInfo) ei).Keys);
					}
					else if(PrimaryKey != null)						// A selection was not supplied but we have a current primary key
					{
						res = CallParentDelegate(ParentDelegate.Method, PrimaryKey);
					}
					else
					{
						res = CallParentDelegate(ParentDelegate.Method);
					}
				}
				else
				{
					ServerApplication.LogEntry(ResultSeverity.Warning, "Unable to call parent delegate because the parent applet's comp list is null. The parent may have already been cleaned up and is no longer accessible.");
				}
			}

			return res;
		}

		/// <summary>
		/// Handles validating the data
		/// </summary>
		/// <returns>Success if valid</returns>
		public virtual Result OnValidate()
		{
			return Result.Success;
		}

		/// <summary>
		/// Unload/destroy the applet
		/// </summary>
		public void OnCleanup()
		{
			CleanUpApplet();
		}

		/// <summary>
		/// Load a component by using a primary key
		/// </summary>
		/// <param name="key">A string value or array of strings representing the primary key of the Component</param>
		/// <returns>Success Result if successfull load</returns>
		public Result LoadPrimaryKey(object key)
		{
			m_PrimaryKey = key;
			// The key is stored first because LoadPrimaryComponent assigns m_PrimaryKey to the
			// component.
			return LoadPrimaryComponent();
		}

		/// <summary>
		/// Searches for the primary Component in the the component list and loads it
		/// </summary>
		/// <returns>Success if component found and loaded, NoDataFound if no primary component is found</returns>
		protected virtual Result LoadPrimaryComponent()
		{
			Result res = Result.NoDataFound;

			// With an empty component list nothing is loaded and NoDataFound is returned.
			if(CompList.Count > 0)
			{
				// Only the first entry from the enumerator is loaded. Which component that is
				// depends on the enumeration order of CompList.
				IDictionaryEnumerator itor = (IDictionaryEnumerator) CompList.GetEnumerator();

				// Use the first component in the list
				if(itor.MoveNext())
				{
					IComponent comp = (IComponent) itor.Value;
					((IReadOnlyComponent)comp).Clear();
					comp.PrimaryKey = m_PrimaryKey;
					res = comp.LoadByKey();
				}
				// The grid states are refreshed whenever the list is non-empty, even when the load
				// failed.
				UpdateGridStates();
			}
			
			return res;
		}

		#endregion

		#region State Handling Methods

		/// <summary>
		/// Protected method to declare the acquirement of state through the state provider.
		/// Do not use the key behind the scenes.
		/// </summary>
		/// <returns>Result to indicate success</returns>
		protected override Result RetrieveStateSettings()
		{
			Result res = base.RetrieveStateSettings();
			
			// Restored even if the base retrieval failed. A missing value yields null.
			m_PrimaryKey = GetStateValue(m_StateID_PrimaryKey);
			
			return res;
		}

		/// <summary>
		/// Save the current state
		/// </summary>
		protected override void SaveStateSettings(bool final)
		{
			base.SaveStateSettings(final);
			
			// Only save a value if it's filled in and valid
			if (m_PrimaryKey != null)
			{
				SaveStateValue(m_StateID_PrimaryKey, m_PrimaryKey);
			}
			else
			{
				ClearStateValue(m_StateID_PrimaryKey);
			}
		}

		/// <summary>
		/// Cleans up the current state
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			
			ClearStateValue(m_StateID_PrimaryKey);
		}

		#endregion
	}

	#endregion 

	#region ContainedVisualAppletBase

	/// <summary>
	/// Summary description for ContainedVisualApplet
	/// </summary>
	public abstract class ContainedVisualApplet : SubVisualApplet
	{
		#region State Handling Items

		private const string m_StateId_Decorator		= "_CONTAINTED_DECORATOR";

		#endregion

		#region Protected Properties

		private bool _EnableSetPageState;

		/// <summary>
		/// Script assigned to the container when it is empty
		/// </summary>
		protected virtual string IsEmptyScript
		{
			get { return null; }
		}

		/// <summary>
		/// Gets or sets whether the page state is set by this applet
		/// </summary>
		protected bool EnableSetPageState
		{
			get { return _EnableSetPageState; }
			set { _EnableSetPageState = value; }
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Call a delegate procedure in a parent applet and validate that the 
		/// object passed is valid.
		/// </summary>
		/// <param name="method">The event method name</param>
		/// <param name="args">The event arguments</param>
		/// <returns>A Result instance that indicates success or failure and performs notification in case of a failure</returns>
		protected override Result CallParentDelegate(string method, params object[] args)
		{
			// This method delegates to the event proc, not the event delegate, because the contained page needs
			// to notify it's parent page.
			Result res;

			if (this.ParentDelegate != null)
			{
				// The new context copies the current one but targets the parent applet ID and
				// moniker, with a null hashtable. The parent's event proc is then called directly
				// within this request, not queued.
				VisualContext vc = new VisualContext(VContext.InstanceId, VContext.Page, (Hashtable)null, ParentDelegate.AppletID, ParentDelegate.Moniker, VContext.Data, VContext.Bases, VContext.ViewID);
				res = CallEventProc(vc, method, null, args);
			}
			else
			{
				// Returned when there is no parent delegate, so the caller gets an error result
				// rather than an exception.
				res = new Result(30200L, ResultSeverity.Error, "Could not find parent delegate");
			}

			return res;
		}		

		/// <summary>
		/// Reset all the components currently held in the component list
		/// </summary>
		/// <returns>Result Success/Failure</returns>
		public virtual Result ResetComponents()
		{
			Result res = Result.Success;

			// Clear all the existing components
			IComponent comp;
			foreach(DictionaryEntry de in this.CompList)
			{
				// This assumes every entry is an IComponent. Any other value gives a null and then
				// a NullReferenceException.
				comp = de.Value as IComponent;
				comp.Clear(false);
			}

			return res;
		}


		/// <summary>
		/// EventProc to initalize the applet's context while the applet is loading within a view
		/// </summary>
		/// <param name="key">The key of the object to be loaded</param>
		/// <param name="ucc">The UserControlContainer to load the view into</param>
		/// <returns></returns>
		public virtual Result InitViewEx(object key, UserControlContainer ucc)
		{
			Result res = Result.Success;

			// The second overload sets the key again, so setting it here is repeated.
			PrimaryKey = key;
			string url = PageUrl;
			res = InitViewEx(key, ucc, url);

			return res;
		}

        /// <summary>
        /// EventProc to initalize the applet's context while the applet is loading within a view
        /// </summary>
        /// <param name="key">The key of the object to be loaded</param>
        /// <param name="ucc">The UserControlContainer to load the view into</param>
        /// <param name="url">The url to load into the containter at</param>
        /// <returns></returns>
        public virtual Result InitViewEx(object key, UserControlContainer ucc, string url)
        {
            Result res = Result.Success;

            PrimaryKey = key;

            if (url != null && url.Length > 0)
            {
                // A URL whose only '/' is at index 0 or earlier, such as "~Page.ascx" or
                // "/Page.ascx", loses its first character. A URL like "~/a/b.ascx" is kept as it
                // is.
                if (url.LastIndexOf('/') < 1)
                {
                    url = url.Substring(1);
                }

                if (url != null)
                {
                    // User controls are loaded inside the container. Any other URL is opened in a
                    // window instead.
                    if (url.EndsWith(".ascx"))
                    {
                        try
                        {
                            Control ctrl = ucc.Page.LoadControl(url);
                            ucc.Controls.Add(ctrl);
                            ucc.AppletId = Context.InstanceId;
                            // The applet's own load runs at the container's PreRender, after the
                            // control tree has been built.
                            ucc.PreRender += new EventHandler(LoadContainedControl);
                            ucc.UrlContent = url;

                            // Check for an presentation child controls
							if (ucc.Controls.Count > 0)
							{
								// The decorator is the container ID plus "_Content". The stored
								// form has a trailing "_" so it can be prefixed to swap targets.
								// SwapView strips that "_" again when it sets a control ID.
								ucc.Decorator = ucc.ID + "_Content";
								
								// Set the value of the decorator
								m_Decorator = ucc.Decorator + "_";

                                // Process any overrides
                                res = ProcessParentOverrides(ucc);
							}

                            ucc.IsEmptyScript = IsEmptyScript; 
                        }
                        catch (Exception ex)
                        {
                            // A failure while loading is turned into a Critical result instead of
                            // propagating.
                            res = new Result(this, 30201L, ResultSeverity.Critical, "Exception attempting to load contents " + url, ex);
                        }
                    }
                    else
                    {
                        res = OpenWindow(url);
                    }
                }
            }

            return res;
        }

		/// <summary>
		/// Sets the page state only when enabled
		/// </summary>
		/// <returns>Success or failure</returns>
		protected override Result SetPageState()
		{
			// Off by default because the bool field starts as false, so derived classes must turn
			// it on to have the page state set.
			if (_EnableSetPageState)
			{
				return base.SetPageState();
			}

			return Result.Success;
		}

        /// <summary>
        /// Process any override bindings that have been assigned to the 
        /// UserControlContainer
        /// </summary>
        /// <param name="ucc">The container</param>
        /// <returns>Success or failure</returns>
        private Result ProcessParentOverrides(UserControlContainer ucc)
        {
            Result res = Result.Success;

            foreach(UCCBindOverride ubo in ucc.Overrides)
            {
                if (ubo.ControlID != null && ubo.ControlID.Length > 0)
                {
                    Control ctrl = (Control)VisualApplet.FindControlChild(ucc, ubo.ControlID);
                    if (ctrl is EditBox)
                    {
                        EditBox ebx = ctrl as EditBox;
                        // The bind is rewritten to point at the parent applet, e.g.
                        // "[17,Orders]Order.Total". The override then reads and writes the
                        // parent's data. Only EditBox controls are changed, and an empty ControlID
                        // is skipped.
                        ebx.Bind = string.Format("[{0},{1}]{2}", ParentDelegate.AppletID, ParentDelegate.Moniker, ubo.Bind);
                    }
                }
            }
            return res;
        }

		/// <summary>
		/// EventProc to initalize the applet's context while the applet is loading within a view
		/// </summary>
		/// <param name="key">The key to be passed to the contained view</param>
		/// <param name="id">The control ID of the swapview in the host page.</param>
		/// <returns></returns>
		public virtual Result InitViewEx(object key, string id)
		{
			Result res = Result.Success;

			string url = PageUrl;
			PrimaryKey = key;

			// We got something?
			if (url != null && url.Length > 0)
			{
				// Strip out the "~" if we get one.
				if (url.LastIndexOf('/') < 1)
				{
					url = url.Substring(1);
				}

				// Do we really?
				if (url != null)
				{
					// Do a page swap
					if (url.EndsWith(".ascx"))
					{
						res = SwapView(id, url);
					}
						// AND a popup, if its called for.
					else
					{
						res = OpenWindow(url);
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Handler to actually load the ascx file into the user control container
		/// </summary>
		/// <param name="sender">The usercontrolcontainer</param>
		/// <param name="ea">The event arguments for the prerender event</param>
		private void LoadContainedControl(object sender, EventArgs ea)
		{
			try
			{
				if (sender is Control)
				{
					// This is set before InitialLoad so the load runs in view-page mode.
					InViewPage = true;

					// The steps run in order and each runs only if the one before succeeded. The
					// first failure is shown in an error box, and exceptions are shown there too
					// rather than thrown out of PreRender.
					Result res = InitialLoad();

					if (res.IsSuccess)
						res += AfterInitialLoad();

					if (res.IsSuccess) res = ToWindowObjects((Control) sender);

					if (res.IsSuccess)
					{
						// get the name of the page
						string pageName = PageUrl.Substring(PageUrl.LastIndexOf("/") + 1);
						res = InitialAgencyLoad((Control)sender, pageName, Moniker.GetFamilyName(Context.Moniker.MonikerName), Context.Moniker.Label);

						if (res.IsSuccess) res = AgencyToWindowObjects((Control) sender);
					}

					if (res.HasFailed) OpenErrorBox(res);
				}
			}
			catch (Exception x)
			{
				OpenErrorBox(x);
			}
		}


		#endregion

		#region State Handling Methods

		/// <summary>
		/// Protected method to declare the acquirement of state through the state provider.
		/// Do not use the key behind the scenes.
		/// </summary>
		/// <returns>Result to indicate success</returns>
		protected override Result RetrieveStateSettings()
		{
			Result res = base.RetrieveStateSettings();

			// The decorator is restored only when the base state loaded. Otherwise it keeps its
			// current value.
			if (res.IsSuccess) m_Decorator = (string)GetStateValue(m_StateId_Decorator);

			return res;
		}

		/// <summary>
		/// Saves the applet state
		/// </summary>
		protected override void SaveStateSettings(bool final)
		{
			base.SaveStateSettings(final);

			// Saved even when null, so the value restored next time matches the current one.
			SaveStateValue(m_StateId_Decorator, m_Decorator);
		}
		/// <summary>
		/// Cleans up the applet state
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();

			ClearStateValue(m_StateId_Decorator);
		}

		#endregion

		#region MVP Swap-able View methods

		private string m_Decorator;
		/// <summary>
		/// Prepend this decoration ID to all swap view targets
		/// </summary>
		protected string ControlDecorator
		{
			get { return m_Decorator; }
			
		}

		/// <summary>
		/// Static, so it is shared by all instances in the process.
		/// </summary>
		private static int m_UCCIDCount = 0;

		/// <summary>
		/// Perform a swapview by asking the CmdSwapView 
		/// </summary>
		/// <param name="id">The destination id</param>
		/// <param name="url">The url to be loaded</param>
		/// <returns>Result of the swapview operation</returns>
		protected override Result SwapView(string id, string url)
		{
			CmdSwapView cmd;
			return SwapView(id, url, out cmd);
		}

		/// <summary>
		/// Perform a swap view.
		/// </summary>
		/// <param name="id">The id of the control to place this content into</param>
		/// <param name="url">The content url</param>
		/// <param name="cmd">the CmdSwapView created</param>
		/// <returns>Result instance that indicates success or failure</returns>
		protected override Result SwapView(string id, string url, out CmdSwapView cmd)
		{
			// The ID is required because the command needs a destination.
			if (id == null) throw new System.ArgumentNullException("id", "Control ID is a required parameter");

			ServerApplication.LogEntry("VisualApplet.SwapView", ResultSeverity.Verbose, 0, id + "(" + url + ")");
			cmd = new CmdSwapView(id, url, Context.Moniker.MonikerName, Context.InstanceId, false);
			// The command is added to the page before its controls are preloaded. Preloading
			// happens only when the context asks for contents to be loaded.
			Result res = Page.AddCommand(cmd);

			if (res.IsSuccess && VContext.LoadContents)
			{
				res = cmd.PreloadChildControls();
			}

			if (res.IsSuccess && cmd.Controls.Count > 0)
			{
				if (m_Decorator != null && m_Decorator.Length > 0)
				{
					// When a decorator already exists, the first control's ID is the decorator
					// without its trailing "_". Keeping that ID stable keeps client IDs consistent
					// across swaps.
					cmd.Controls[0].ID = m_Decorator.Substring(0, m_Decorator.Length - 1);
				}
				else
				{
					if (cmd.Controls[0].ID == null || cmd.Controls[0].ID.Length == 0) // No explicit ID set otherwise.
					{
						// Without a stored decorator, an existing control ID is kept and only a
						// blank one is replaced.
						cmd.Controls[0].ID = cmd.Destination + "_Content";
					}

					// The decorator comes from the ClientID, which includes the naming-container
					// prefixes, not just the plain ID.
					m_Decorator = cmd.Controls[0].ClientID + "_"; // Set Decorator
				}
			}

			if (res.IsSuccess)
			{
				InViewPage = true;

				res = InitialLoad();

				if (res.IsSuccess) res += AfterInitialLoad();

				if (res.IsSuccess) res = InitialAgencyLoad((CmdSwapContentBase)cmd);
			}

			if (res.IsSuccess)
			{
				res = ToWindowObjects(cmd);

				if (res.IsSuccess) res = AgencyToWindowObjects((Control)cmd);

				// Cleared because the objects were just written to the window here, so the normal
				// window pass must not write them a second time.
				PerformToWindow = false;
			}

			return res;
		}
		#endregion
	}
	#endregion

	#region BrowserDetailApplet

	/// <summary>
	/// Applet to handle the Browser Detail view
	/// </summary>
	public abstract class BrowserDetailApplet : ContainedVisualApplet
	{
	}
	#endregion

	#region BrowserSearchApplet
	/// <summary>
	/// The overridden applet controlling an API Browser.
	/// </summary>
	public abstract class BrowserSearchApplet : ContainedVisualApplet
	{
		/// <summary>
		/// Decides whether a control is left out of the search
		/// </summary>
		/// <param name="control">The control to check</param>
		/// <returns>True if the control is excluded</returns>
		public delegate bool ExcludeControlDelegate(Control control);

		#region Public methods

		/// <summary>
		/// Performs a search with the proper search parameters
		/// </summary>
		/// <param name="data">The DataSetPager to obtain the search results for or null.</param>
		/// <returns>A Success or failure Result.</returns>
		public virtual Result DoSearch(out DataSetPager data)
		{
			data = null;

			// Create a list to describe the search parameters.
			DBOperativeCollection where  = new DBOperativeCollection();
			DBOperativeCollection having = new DBOperativeCollection();

			// Get the search parameters from the data bridge.
			Result res = GetSearchParams(where, having, true);

			// If successful, perform the search.
			if (res.IsSuccess) res = GetSearchResults(out data, where, having);

			return res;
		}

		/// <summary>
		/// Handler to perform initial load tasks
		/// </summary>
		/// <returns>Success/Failure</returns>
		protected override Result InitialLoad(string id)
		{
			Result res = base.InitialLoad(id);

			// Action buttons are registered only after the base load succeeds.
			if (res.IsSuccess) res = RegisterActionButtons();

			return res;
		}

		/// <summary>
		/// Override to handle registering action buttons.
		/// </summary>
		/// <returns>A Result that does not HasFailed.</returns>
		protected virtual Result RegisterActionButtons()
		{
			return Result.Success;
		}

		/// <summary>
		/// Return whether the 'Order By' dropdown of the search controls
		/// should perform ordering by DisplayText or by Key
		/// </summary>
		public virtual bool OrderByDisplayText
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region Containedapplet overrides
		/// <summary>
		/// The default excludes nothing. Derived applets can override it and pass it as the
		/// exclusion delegate.
		/// </summary>
		public virtual bool ExcludeControl(Control control)
		{
			return false;
		}
		
        /// <summary>
        /// Adds the bound components to the list
        /// </summary>
        /// <param name="page">The page to look through</param>
        /// <param name="boundComponents">A list to be added to</param>
        /// <param name="excludeControl">Whether or not a particular control should be exluded from the search</param>
        /// <returns>Success/Failure result</returns>
		public virtual Result AddBoundComponentsToList(IWelririxPage page, IDictionary<string, IList<string>> boundComponents, ExcludeControlDelegate excludeControl)
		{
			Result res = Result.Success;
			// The page's own control tree is scanned first, then each command's controls. The scan
			// stops at the first failure.
			res = AddBoundComponentsToList((Control)page, boundComponents, excludeControl);

			if (res.IsSuccess)
			{
				// look in commands as well
				foreach (Control cmd in page.Commands.Items)
				{
					res = AddBoundComponentsToList(cmd, boundComponents, excludeControl);

					if (!res.IsSuccess) break;
				}
			}

			return res;
		}
		
        /// <summary>
		/// Adds all Components bound by the controls to the provided dictionary.
		/// Only looks at the top level of the hierarchy despite the recursion, b/c AddComponentParameters
		/// will assume that the collection prefix is only consistent for the top level of the hierarchy.
		/// </summary>
		/// <param name="boundComponents">A dictionary of bound components for usability</param>
		/// <param name="parent">The parent control to look through</param>
		/// <param name="excludeControl">The delegate to be performed for excluding controls</param>
		/// <returns>A Result representing whether or not the operation was successful</returns>
		private Result AddBoundComponentsToList(Control parent, IDictionary<string, IList<string>> boundComponents, ExcludeControlDelegate excludeControl)
		{
			Result res = Result.Success;

			try
			{
				// Loop through the controls to find any bound components.
				foreach (Control child in parent.Controls)
				{
					
					// check the exclusion first
					if (!excludeControl(child))
					{

						System.Type type = child.GetType();

						// Check the bind property if available
						System.Reflection.PropertyInfo pi = type.GetProperty("Bind");

						if (pi != null)
						{
							string bind = (string) pi.GetValue(child, null);

							// Check to see if we even got a bind statement.
							if (bind != null && bind.Length > 0)
							{
								// extract out the component id from the presence of the square brackets
								Match match = Regex.Match(bind, @"^[^\.]+(?=\.)");

								// We know we'll have the component, see if the collection already has it.
								IList<string> list;

								// Add it to the collection.
								if (boundComponents.TryGetValue(match.Value, out list))
								{
									list.Add(bind);
								}
								// Create a new one and throw the bind in it.
								else
								{
									list = new List<string>();
									list.Add(bind);
									// This goes through the ICollection Add of a KeyValuePair,
									// which is the same as adding the key with the new list.
									boundComponents.Add(new KeyValuePair<string, IList<string>>(match.Value, list));
								} // End bind management
							} // End we actually have a bind value
						} // End pi has a 'Bind' property
					} // End control is not excluded

					// Attempt to recurse
					res = AddBoundComponentsToList(child, boundComponents, excludeControl);
					// A failure in any subtree stops the scan of the remaining siblings.
					if (!res.IsSuccess) break;

				} // End looping through child controls
			} // End try
			catch (Exception e)
			{
				res = new Result(-1L, ResultSeverity.Alert, e);
			}

			return res;
		}

		/// <summary>
		/// Add the specified parameters to the component.
		/// </summary>
		/// <param name="componentId">The id of the component to add the parameters to.</param>
		/// <param name="collectionBindPrefix">The absolute collection binding that should be used.</param>
		/// <param name="boundComponents">The dictionary of components being maintained.</param>
		/// <param name="where">The collection of DBOperatives representing the where query.</param>
		/// <returns>A Result that is successful.</returns>
		public virtual Result AddComponentParameters(string componentId, string collectionBindPrefix, IDictionary<string, IList<string>> boundComponents, DBOperativeCollection where)
		{
			Result res = Result.Success;

			try
			{
				// The component is disposed when this call ends.
				using (Component comp = CompList.GetById<Component>(componentId))
				{
					IList<string> binds = null;
					string replacedCollection = "";
					
					if (boundComponents.TryGetValue(componentId, out binds))
					{
						foreach (string bind in binds)
						{
							// The part before the first '.' is replaced by the prefix, e.g.
							// "Order.Total" with prefix "[5,Orders]Order" gives
							// "[5,Orders]Order.Total".
							replacedCollection = Regex.Replace(bind, @"^[^\.]+(?=\.)", collectionBindPrefix);
							// The original bind and the rewritten one are both passed, so the
							// parameter can be matched by the control's bind while being read
							// through the absolute collection path.
							comp.GetParam(bind, replacedCollection, where);
						}
					}					
				}				
			}
			catch (Exception e)
			{
				res = new Result(-1L, ResultSeverity.Alert, e);
			}

			return res;
		}
		#endregion
	}
	#endregion

	#region ChildVisualApplet

	/// <summary>
	/// Base class for Visual Applets intended to be used by top level page aspx as a control (non-swap)
	/// </summary>
	public abstract class ChildVisualApplet : SubVisualApplet
	{
		#region Protected Methods

		/// <summary>
		/// Indicates to close the currently used view context without cleaning up the applet
		/// </summary>
		/// <param name="clean">True if the applet should be cleaned up too</param>
		/// <param name="vals">The arguments to be passed to the delegate in the parent applet</param>
		/// <returns>Result indicating whether or not this call was successful</returns>
		protected override Result CloseView(bool clean, params object[] vals)
		{
			// By default, Child VisualApplets are do not swap differently than view context
			return CloseView(clean, ViewMethod == AppletViewMethod.Swap, vals);
		}

		/// <summary>
		/// Closes the current view preserving the applet instance (WindowOpen and WindowSwap)
		/// </summary>
		/// <param name="clean">Whether the applet should be cleaned up</param>
		/// <param name="swapped">Whether the applet has been swapped in</param>
		/// <param name="vals">The values to be passed on the event delegate in the calling applet</param>
		/// <returns>Closes the view preserving the applet</returns>
		protected Result CloseView(bool clean, bool swapped, params object[] vals)
		{
			object[] args;

			if (vals != null)
			{
				args = new object[vals.Length + 1];
				vals.CopyTo(args, 0);
			}
			else
			{
				args = new object[1];
			}

			// The swap flag is always the last argument, after the caller's values.
			args[args.Length - 1] = swapped;

			Result res = CallEventDelegate(new CloseEventInfo(args));

			// Executes CLTV command in default web-application UIHandler to close TaskView
			if (res.IsSuccess && !swapped)
			{
				res = Page.AddCommand(new CmdCloseTaskView());
			}

			if (clean)
			{
				CleanUpApplet();
			}

			return res;
		}


		/// <summary>
		/// Protected method to close the current view context
		/// </summary>
		/// <param name="vals">The arguments to be passed to the delegate in the parent applet</param>		
		/// <returns>Result indicating whether or not this call was successful</returns>
		protected override Result CloseModalView(bool clean, params object[] vals)
		{
			Result res = Result.Success;

			// Can we tell someone we are done?
			if (ParentDelegate != null)
			{
				// Explicit values take priority over the primary key. With neither, the parent is
				// called with no arguments.
				if (vals != null && vals.Length > 0)
				{
					res = CloseModalView(ParentDelegate, vals);
				}
				else if (PrimaryKey != null)						// A selection was not supplied but we have a current primary key
				{
					res = CloseModalView(ParentDelegate, PrimaryKey);
				}
				else
				{
					res = CloseModalView(ParentDelegate);
				}
			}
			else
			{
				// Without a parent delegate, the base close handles it, and that call also
				// receives clean. When clean is true, cleanup then runs again below.
				res = base.CloseModalView(clean, vals);
			}

			if (clean)
			{
				CleanUpApplet();
			}
			return res;
		}
		#endregion

		#region Presentation/ContentManagement methods
		/// <summary>
		/// Calls the parent's event delegate by scheduling an command
		/// to be executed by the active window when the command is 
		/// next avaibale for handling 
		/// </summary>
		/// <param name="method">The method name to call</param>
		/// <param name="args">The arguments to be passed to the delegate</param>
		/// <returns></returns>
		protected override Result CallParentDelegate(string method, params object[] args)
		{
			Result res;

			if (ParentDelegate != null)
			{
				// The call is queued as a page command with this instance ID rather than run at
				// once. The parent handles it when the command is processed.
				res = VContext.Page.AddCommand(new CmdCallEventDelegate(method, ParentDelegate, Context.InstanceId, args));
			}
			else
			{
				res = new Result(30250L, ResultSeverity.Error, "Could not find parent delegate in " + VContext.Moniker);
			}

			return res;
		}

		/// <summary>
		/// Calls a base applet's delegate procedure. A base applet is any applet that instantiated
		/// this applet as a base applet via AddBaseApplet. 
		/// </summary>
		/// <param name="apid">The instance id of the base applet to call</param>
		/// <param name="moniker">The moniker of the base applet to call</param>
		/// <param name="method">The delegate method name to call in the base applet</param>
		/// <param name="args">Arguments passed to the base delegate method.</param>
		/// <returns>A Result object that indicates success or failure</returns>
		protected Result CallBaseDelegate(string apid, string moniker, string method, params object[] args)
		{
			// Queued in the same way as a parent delegate call, addressed by instance ID and
			// moniker.
			return VContext.Page.AddCommand(new CmdCallBaseDelegate(apid, moniker, method, args));
		}
		#endregion
	}
	#endregion
}
