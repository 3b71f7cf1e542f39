using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welririx.Core;
using Welririx.Core.Attachments;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web.Events;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Newtonsoft.Json;


using System.Web.UI;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
	/// <summary>
	/// The VisualApplet is the abstract base class for all PCS applets.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The VisualApplet provides all the common functionality required by PCS applets and does all the heavy
	/// lifting to manage the user interface, hide implementation details for interactions with the server
	/// and browser interaction.
	/// </para>
	/// <para>
	/// VisualApplet should be overridden and additional fields, controls and events added if needed to
	/// implement customizable business object queries.
	/// </para>
	/// <para>
	/// <b>NOTE</b>: Although VisualApplet provides generic functionality for the four primary application
	/// lifecycle methods, it does not impellent any of the them.  <see cref="Applet.InitView"/>,
	/// <see cref="Applet.LoadPrimaryKey"/>, <see cref="Applet.Validate"/>, and <see cref="Applet.Save"/> must
	/// be implemented in the derived applets alongside any additional customized methods, such as defining
	/// custom queries with <see cref="WhereClause.AddCondition"/> to be used in <see
	/// cref="Applet.QueryForNewPrimaryKey"/>.
	/// </para>
	/// </remarks>
	public abstract partial class VisualApplet : Applet, IBusinessObjectPages
	{

    #region Core Methods
    /// <summary>
		/// Opens a message box on the client with specified parameters.
		/// </summary>
		/// <param name="title">Title to display on message box.</param>
		/// <param name="msgText">Text to display in message box</param>
		/// <param name="page">The page in which the message is opening from.  Can be found in <see
		/// cref="VisualContext.Page"/> via <see cref="Applet.Context"/>.</param>
		/// <param name="useConfigFiles">true to allow the style sheets to override the client side values</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected static Result OpenMessageBox(string title, string msgText, IWelririxPage page, bool useConfigFiles)
		{
			Result res;
			res = page.AddCommand(new CmdShowMessageBox(CmdShowMessageBox.MessageBoxType.Message,
                                                  title, msgText, null, -1, -1, false, useConfigFiles));
			return res;
		}

		/// <summary>
		/// Opens a message box on the client with specified parameters.
		/// </summary>
		/// <param name="msgText">Text to display in message box</param>
		/// <param name="msgType">See <see cref="CmdShowMessageBox.MessageBoxType"/></param>
		/// <param name="width">Width of the message box</param>
		/// <param name="height">Height of the message box</param>
		/// <param name="resizable">true if the client can resize the message box; otherwise, false</param>
		/// <param name="title">Title to display on message box.</param>
		/// <param name="icon">Sets the icon displayed in the upper left corner of the message box</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected Result OpenMessageBox(string msgText, CmdShowMessageBox.MessageBoxType msgType,
																		int width, int height, bool resizable, string title, string icon)
		{
			IWelririxPage page = VContext.Page;
			Result res;
			res = page.AddCommand(new CmdShowMessageBox(msgType, title, msgText, icon, width, height, resizable));
			return res;
		}

		/// <summary>
		/// Swaps view contents a called child applet into a container with a given id on the currently loaded page.
		/// </summary>
		/// <param name="id">The id of the container where the child is to be swapped.</param>
		/// <param name="url">The url of the child content to be loaded.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected virtual Result SwapView(string id, string url)
		{
			CmdSwapView cmd;
			return SwapView(id, url, out cmd);
		}

		/// <summary>
		/// Swaps view contents of the right hand side of the standard Welririx Page.  Not to be used for any custom
		/// pages.
		/// </summary>
		/// <param name="id">The id of the container where the child is to be swapped.</param>
		/// <param name="url">The url of the child content to be loaded.</param>
		/// <param name="cmd">An out parameter of the of the <see cref="Welririx.UI.Web.Controls.CmdSwapView"/> that is sent to the
		/// client</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected virtual Result SwapView(string id, string url, out CmdSwapView cmd)
		{
			if (id == null)
				throw new ArgumentNullException("id", "Control ID is a required parameter");
			
			ServerApplication.LogEntry("VisualApplet.SwapView", ResultSeverity.Debug, 0, id + "(" + url + ")");

			// Each swap sends the command first, then loads the child and builds its window
			// objects. Every step after AddCommand runs only while the result is still a success,
			// so one failure skips all the later steps.
			cmd = new CmdSwapView(id, url, Context.Moniker.MonikerName, Context.InstanceId);
			Result res = Page.AddCommand(cmd);
			// Child controls are preloaded only when the context asks for contents. Otherwise
			// InitialLoad below runs against whatever controls the page already holds.
			if (res.IsSuccess && VContext.LoadContents)
				res = cmd.PreloadChildControls();
			if (res.IsSuccess)
			{
				res = InitialLoad(id);
				// AfterInitialLoad is added to the InitialLoad result, not used in place of it. A
				// failure from InitialLoad therefore still shows in the combined result.
				res += AfterInitialLoad();
			}
			if (res.IsSuccess)
				res = InitialAgencyLoad(cmd);
			if (res.IsSuccess)
				res = AddReportsButton(cmd);
			if (res.IsSuccess)
			{
				res = ToWindowObjects(cmd);
				if (res.IsSuccess)
					res = AgencyToWindowObjects(cmd);
				//Make a mark NOT ready since CompList have been reset
				if (VContext.Page is Controls.Page == false)
				{
					m_ToWindow = false;
				}
				
				this.ViewMethod = AppletViewMethod.Swap;
			}
			return res;
		}
		
		/// <summary>
		/// The URL has been retrieved.  Make note so Continue() can call it back.
		/// </summary>
		/// <param name="url">The url to swap content to.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected Result SetViewPage(string url)
		{
      return SetViewPage(url, true);
		}

    /// <summary>
    /// The URL has been retrieved.  Make note so Continue() can call it back.
    /// </summary>
    /// <param name="url">The url to swap content to.</param>
    /// <param name ="validate">Validate this applet?</param>
    /// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
    protected Result SetViewPage(string url, bool validate)
    {
      return SetViewPage(url, validate, true);
    }

    /// <summary>
    /// The URL has been retrieved.  Make note so Continue() can call it back.
    /// </summary>
    /// <param name="url">The url to swap content to.</param>
    /// <param name ="validate">Validate this applet?</param>
    /// <param name="viewExists">default is true</param>
    /// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
    protected Result SetViewPage(string url, bool validate, bool viewExists)
    {
      // if the caller is from the portal page, then we need to save the cmd for later use
      if (Page is Controls.Page)
      {
        // The portal form must carry a "fromMenu" attribute. ToLower is called on its value, so a
        // missing attribute throws here.
        var hidFromMenu = ((Controls.Page)Page).Form.Attributes["fromMenu"];
        // initialize the ActualPageUrl. The Url can be different in initial load
        ((Controls.Page)Page).ActualPageUrl = url; // Fixes a problem with correct Action name
        // Opened from the menu: the url is only recorded in RedirectUrl and the method returns
        // early. No validation, navigation command or view-state save happens on this path.
        if (hidFromMenu.ToLower() == "true")
        {
          RedirectUrl = url;
          // fixes a problem of the reference count not being 1, this way the dialog only closes once.
          ReferenceCount += 1;
          return Result.Success; // don't proceed
        }
      }
      
			Result res = Result.Success;
			string viewId = VContext.ViewID;
			// An empty ViewID is treated the same as null and falls back to the id derived from
			// the page.
			if (viewId == null || viewId.Length == 0)
				viewId = GetViewId(VContext.Page);
			
			ServerApplication.LogEntry("VisualApplet.SetViewPage", ResultSeverity.Debug, 0, url);
			
      if (validate)
        res = ValidateChildApplets();
      
      // A warning blocks the view change just as a failure does. The url is kept pending so that
      // Continue can retry it.
      if (res.IsSuccess && res.Severity != ResultSeverity.Warning)
			{
				ViewMethod = AppletViewMethod.Swap;
				// During InitView the whole view is navigated, and the reference count goes up to
				// match a later close. Outside InitView only the tab view changes and the count
				// stays the same.
				if (m_InInitView)
				{
					ReferenceCount += 1;
					CmdNavigateView cmd = new Controls.CmdNavigateView(url, Context.Moniker.MonikerName,
						Context.InstanceId, viewId);
					if (viewExists)
					{
						res = Page.AddCommand(cmd);
					}
					else
					{
						res = Page.AddCommand(new Controls.CmdRenderViewIndependentScript(cmd.Script));
					}
				}
				else
					res = Page.AddCommand(new Controls.CmdChangeTabView(url, Context.Moniker.MonikerName,
						Context.InstanceId, viewId));
				IsViewPending = false;
				m_ToWindow = false;
			}
			else
			{
				IsViewPending = true;
				// The pending url is stored in m_StateValue. Continue casts it back to a string
				// and calls SetViewPage again, this time validating by default.
				m_StateValue = url;
			}
			
			// The current view url is saved whether the swap happened or stayed pending.
			SaveReservedStateValue(m_StateID_CurrentViewUrl, url);
			return res;
		}

		/// <summary>
		/// Returns the client browser to the home page of the Welririx InSite implementation.
		/// </summary>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected Result ReturnToHomePage()
		{
			Result res = Result.Success;
			
			// CleanUpApplet runs before the close command is queued. res is never changed before
			// the check below, so the close command is always added.
			CleanUpApplet();
			
			if (res.IsSuccess)
        {
          res = Page.AddCommand(new Controls.CmdCloseTaskView());
          m_ToWindow = false;
        }
      
			return res;
		}

		/// <summary>
		/// Calls the return delegate provided by the parent application passing the given args.
		/// </summary>
		/// <param name="args">Array of objects to pass with the return delegate</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected Result CallAppletReturnDelegate(params object[] args)
		{
			Result res = Result.Success;
			if (ParentDelegate != null && !String.IsNullOrEmpty(ParentDelegate.Method))
				res = VContext.Page.AddCommand(new Controls.CmdCallEventDelegate(ParentDelegate.Method, ParentDelegate, this.Context.InstanceId, args));
			return res;
		}

		/// <summary>
		/// Closes the currently running view and returns to any parent view.
		/// </summary>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected Result CloseView()
		{
      return CloseView(null);
		}
		
		/// <summary>
		/// Closes the currently running view and returns to any parent view.
		/// </summary>
		/// <param name="vals">The values to return.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected Result CloseView(params object[] vals)
		{
			return CloseView(true, vals);
		}
		
		/// <summary>
		/// Closes the currently running view and returns to any parent view.
		/// </summary>
		/// <param name="clean">if set to <c>true</c>, clean up applets.</param>
		/// <param name="vals">The values to return.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected virtual Result CloseView(bool clean, params object[] vals)
		{
			Result res = Result.Success;

			// Every close lowers ReferenceCount by one. It is never checked against zero here, so
			// an extra close can drive it negative.
			ReferenceCount -= 1;
			
			if (res.IsSuccess)
      {
        res = Page.AddCommand(new Controls.CmdCloseTaskView());
        m_ToWindow = false;
      }
      

			// Cleanup comes after the close command is queued, so the client-side close is
			// requested even if cleanup has side effects.
			if (clean)
				CleanUpApplet();
			
			return res;
		}

		/// <summary>
		/// Closes the modal view..
		/// </summary>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
    protected Result CloseModalView()
    {
      return CloseModalView(true, new object[0]); // default clean, pass no values
    }

    /// <summary>
    /// Closes the modal view..
    /// </summary>
    /// <param name="vals">The vals.</param>
    /// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
    protected Result CloseModalView(params object[] vals)
    {
      return CloseModalView(true, vals);
    }
    
    /// <summary>
    /// Closes the modal view..
    /// </summary>
    /// <param name="clean">if set to <c>true</c>, clean up applets.</param>
    /// <param name="vals">The vals to return.</param>
    /// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
    protected virtual Result CloseModalView(bool clean, params object[] vals)
    {
      // The values are wrapped in a CloseEventInfo that is not passed on. Only the plain close
      // command goes to the client.
      ReferenceCount -= 1;

      CloseEventInfo info = new CloseEventInfo(vals);

      Result res = Result.Success;
      if (res.IsSuccess)
        res = Page.AddCommand(new Controls.CmdCloseModalView());
      
      if (clean)
        CleanUpApplet();
      
      return res;
    }
    
    protected Result CloseModalView(string method, params object[] vals)
    {
      return CloseModalView(VContext.InstanceId, VContext.Moniker.MonikerName, method, vals);
    }
    
    protected Result CloseModalView(string appletid, string moniker, string method, params object[] vals)
    {
      return CloseModalView(new VisualDelegate(appletid, moniker, method), vals);
    }
    
    /// <summary>
    /// This overload hands the values to the delegate's method on the client and never runs
    /// CleanUpApplet.
    /// </summary>
    protected Result CloseModalView(VisualDelegate dlgt, params object[] vals)
    {
      ReferenceCount -= 1;

      return Page.AddCommand(new CmdCloseModalView(dlgt.Method, dlgt, vals));
    }
    
    /// <summary>
		/// Closes the window.
		/// </summary>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
    protected Result CloseWindow()
    {
      ReferenceCount -= 1;
      
      return Page.AddCommand(new Controls.CmdRenderScript("closeWindow();"));
    }

		/// <summary>
		/// Sets the view tab title.
		/// </summary>
		/// <param name="title">The title displayed on the view.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected Result SetViewTabTitle(string title)
		{
			Result res;
			// A tab title needs a view id. Without one, error 30134 is returned and no command is
			// sent.
			if (VContext.ViewID != null && VContext.ViewID.Length > 0)
			{
				res = VContext.Page.AddCommand(new Controls.CmdSetViewTabTitle(title, VContext.ViewID));
			}
			else
			{
				res = new Result(30134, ResultSeverity.Error, "Cannot set tab title without a view id");
			}
			return res;
		}

		/// <summary>
		/// Changes the container child.
		/// </summary>
		/// <param name="id">The id of the container where the child is to be swapped.</param>
		/// <param name="apid">The generated UUID for the applet.</param>
		/// <param name="monk">The name of the Moniker.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		public Result ChangeContainerChild(string id, string apid, string monk)
		{
      return ChangeContainerChild(id, apid, monk, null);
		}

		/// <summary>
		/// Changes the container child.
		/// </summary>
		/// <param name="id">The id of the container where the child is to be swapped.</param>
		/// <param name="apid">The generated UUID for the applet.</param>
		/// <param name="monk">The name of the Moniker.</param>
		/// <param name="bind">The member that the current business object will bind the child object to</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		public Result ChangeContainerChild(string id, string apid, string monk, string bind)
		{
			return ChangeContainerChild(id, apid, monk, bind, true);
		}
		
		/// <summary>
		/// Changes the container child.
		/// </summary>
		/// <param name="id">The id of the container where the child is to be swapped.</param>
		/// <param name="apid">The generated UUID for the applet.</param>
		/// <param name="monk">The name of the Moniker.</param>
		/// <param name="bind">The member that the current business object will bind the child object to</param>
		/// <param name="clean">Receives a value indicating whether the applet should
		/// be cleaned if it already exists and should be removed.  In most cases this
		/// should be true.</param>
		/// <param name="args">Covienence paraments that are added to the end of the arguments of
		/// <see ref="AddChild"/>.  These parameters must be optional to work correctly.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		public Result ChangeContainerChild(string id, string apid, string monk, string bind,
			bool clean, params object[] args)
		{
			string monkName, appName;
			VisualDelegate del = null;
			Applet applet = null;
			
      Result res = FindChildAppletBase(out appName, out monkName, id);
      if (res.IsSuccess && !res.IsNoDataFound)
      {
      
        del = FindChild(monkName, appName);
        if (del == null)
          {
            // ParentDelegate is dereferenced without a null check. This path is reached only when
            // the child is not found locally.
            res = CreateApplet(out applet, VContext.Page.CurrentUser, new VisualContext(VContext.SourceID, VContext.Page, null, ParentDelegate.AppletID, ParentDelegate.Moniker, null));
            if (res.IsSuccess)
              del = applet.FindChild(monkName, appName);
          }
        }
			if (res.IsSuccess)
			{
        if (del == null)
          del = AssetControlFindAppletHack(id);
        

				if (del != null)
				{
					if (clean)
						res = CallChildApplet(del, "OnCleanup");
					else
						res = CallChildApplet(del, "OnValidate");
					// An Information result from OnCleanup or OnValidate means the child may be
					// removed. Any other successful severity is turned into error 30118 so that a
					// busy child is not replaced.
					if (res.Severity == ResultSeverity.Information)
						RemoveChild(del.AppletID);
					else if (res.IsSuccess)
              res = new Result(30118, ResultSeverity.Error, "Child applet " + monkName + " not ready: " + res.Description);
				}
			}
      
			if (res.IsSuccess)
			{
				// When the child had to be looked up through a newly created applet, that applet
				// adds the new child if it is a ChildVisualApplet. Otherwise this applet adds it.
				if ((applet != null) && applet is ChildVisualApplet)
					res = ((ChildVisualApplet)applet).AddChildAppletEx(apid, monk, id, bind, args);
				else
					res = AddChildAppletEx(apid, monk, id, bind, args);
			}

			return res;
		}

		/// <summary>
		/// Changes the container child.
		/// </summary>
		/// <param name="id">The id of the container where the child is to be swapped.</param>
		/// <param name="apid">The generated UUID for the applet.</param>
		/// <param name="assetTypeCode">The asset type code used to find the correct AppletMoniker</param>
		/// <param name="bind">The member that the current business object will bind the child object to</param>
		/// <param name="clean">Receives a value indicating whether the applet should
		/// be cleaned if it already exists and should be removed.  In most cases this
		/// should be true.</param>
		/// <param name="args">Covienence paraments that are added to the end of the arguments of
		/// <see ref="AddChild"/>.  These parameters must be optional to work correctly.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		public virtual Result ChangeAssetContainerChild(string id, string apid, string assetTypeCode,
                                                    string bind, bool clean, params object[] args)
		{
			Result res = Result.Success;

			// This default moniker is used when the asset type has no AppletMoniker. If
			// assetTypeCode is empty, nothing is changed at all.
			string monk = "Welririx.AssetManagement.AssetControl_NULLApplet";
			if (!string.IsNullOrEmpty(assetTypeCode))
			{
				// Load the configuration data for this moniker
				AssetManagement.IAssetType assetType = NewComponent<AssetManagement.IAssetType>();
				assetType.AssetType = Converter.CastToInt(assetTypeCode);


				if (!string.IsNullOrEmpty(assetType.AppletMoniker))
					monk = assetType.AppletMoniker;
				if (args != null)  //  prevents exception handling
				{
					// The asset type number is appended as the last argument. For example, args
					// {a, b} becomes {a, b, assetType}.
					object[] newargs = new object[args.Length + 1];
					args.CopyTo(newargs, 0);
					newargs[newargs.Length - 1] = assetType.AssetType;
					res += ChangeContainerChild(id, apid, monk, bind, clean, newargs);
				}
				else
					res += ChangeContainerChild(id, apid, monk, bind, clean, args);
			}

			// Failures from ChangeContainerChild are added into res but not returned. Callers
			// always receive Success.
			return Result.Success; // always return something so the operation is successful  
		}
		
    /// <summary>
    /// Returns the single child whose moniker contains "asset" (case-insensitive). If two or more
    /// match, it returns null rather than picking one.
    /// </summary>
    private VisualDelegate AssetControlFindAppletHack(string id)
    {
      VisualDelegate found = null;
      if (id.ToLower().Contains("acasset"))
      {
        bool foundAsset = false;
        
				foreach (VisualDelegate del in ChildDelegates)
				{
          if (del.Moniker.ToLower().Contains("asset"))
            if (foundAsset)
              return null;
            else
            {
              found = del;
              foundAsset = true;
            }
        }
      }
      return found;
    }

		/// <summary>
		/// Swaps view contents of one or more parts of a content tab.
		/// </summary>
		/// <param name="dest">The id of the <see cref="Welririx.UI.Web.Controls.TabPane"/> in which to modify the content.</param>
		/// <param name="tabid">The TabID.</param>
		/// <param name="url">The target URL of the <see cref="Welririx.UI.Web.Controls.TabPage"/>.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected Result FillTab(string dest, string tabid, string url)
		{
			CmdFillTab cmd = new CmdFillTab(dest, tabid, url, false, "");
			return FillTab(dest, cmd);
		}

		/// <summary>
		/// Swaps view contents of one or more parts of a content tab.
		/// </summary>
		/// <param name="dest">The id of the <see cref="Welririx.UI.Web.Controls.TabPane"/> in which to modify the content.</param>
		/// <param name="tabid">The TabID.</param>
		/// <param name="cont">The control that is to be shown on the tab.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected Result FillTab(string dest, string tabid, Control cont, string childControls = "")
		{
			CmdFillTab cmd = new CmdFillTab(dest, tabid, cont, false, childControls);
			return FillTab(dest, cmd);
		}

		/// <summary>
		/// Swaps view contents of one or more parts of a content tab.
		/// </summary>
		/// <param name="dest">The id of the <see cref="Welririx.UI.Web.Controls.TabPane"/> in which to modify the content.</param>
		/// <param name="cmd">The command to send to the client.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected Result FillTab(string dest, CmdFillTab cmd)
		{
			ServerApplication.LogEntry("VisualApplet.FillTab", ResultSeverity.Debug, 0,
				dest + "[" + cmd.TabID + "]=(" + cmd.Destination +")");
			
			Result res = Result.Success;
			cmd.Moniker = VContext.Moniker.MonikerName;
			cmd.AppletID = VContext.InstanceId;
			// tabNotFound starts true, so error 30804 is reported if neither branch below clears
			// it.
			bool tabNotFound = true;
			// Inside a view page the TabPane is filled directly on the server. Otherwise a command
			// is sent and the full load sequence runs, the same way as SwapView.
			if (m_InViewPage)
			{
				// GetByID's result is cast straight to TabPane. A control with this id of another
				// type throws InvalidCastException instead of giving error 30133.
				TabPane tabpane = (TabPane)GetByID(dest);
				if (tabpane != null)
				{
					foreach (TabPage page in tabpane.Pages)
					{
						// A tab matches on either its client id or its title, and the first match
						// wins.
						if (page.ClientID == cmd.TabID || page.Title == cmd.TabID)
						{
							// The command's Destination decides between loading content from a URL
							// and using the supplied control. The FillTab overloads feed these two
							// cases.
							if (cmd.Destination != null && cmd.Destination.Length > 0)
							{
								res = page.LoadContent(cmd.URL);
								if (ServerApplication.IsLogging(ResultSeverity.Debug, "VisualApplet.FillTab"))
									ServerApplication.LogEntry("VisualApplet.FillTab", ResultSeverity.Debug, 0, "Finished LoadContent(" + cmd.Destination + ")");
							}
              else
              {
                page.Content = cmd.Content;
                res = Result.Success;
              }
							tabNotFound = false;
							break;
						}
					}
					if (tabNotFound)
					{
            res = new Result(30132, ResultSeverity.Error, "Could not find tab page " + cmd.TabID);
					}
				}
				else
				{
					res = new Result(30133, ResultSeverity.Error, "Could not find tab control " + dest);
				}
			}
			else
			{
				tabNotFound = false;
				res = Page.AddCommand(cmd);
				if (res.IsSuccess)
					res = cmd.PreloadChildControls();
				if (res.IsSuccess)
					res = InitialLoad(dest);
				if (res.IsSuccess)
					res += AfterInitialLoad();
				if (res.IsSuccess)
				{
					res = ToWindowObjects(cmd);
					if (res.IsSuccess)
						res = AgencyToWindowObjects(cmd);
					
					this.ViewMethod = AppletViewMethod.Swap;
				}
			}
			if (res.IsSuccess)
			{
				if (tabNotFound)
					res = new Result(30804, ResultSeverity.Error, "Result of Fill Tab operation was never assigned.");
			}
			return res;
		}

    /// <summary>
    /// Sets the current tab.
    /// </summary>
    /// <param name="ctrlid">The id for the TabControl on the page.</param>
    /// <param name="tab">The tab that is to be set to the current tab.</param>
    /// <returns></returns>
    protected Result SetCurrentTab(string ctrlid, string tab)
    {
      return Page.AddCommand(new CmdSetCurrentTab(ctrlid, tab));
    }

		/// <summary>
		/// Finds the specified agency applet and sets up the implementation.
		/// </summary>
		/// <param name="moniker">The moniker to find.</param>
		/// <param name="method">The method to call immediately after getting/firing up the agency applet.</param>
		/// <param name="welririxRule">The rule the execute after the agency applet method is called</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		public Result CallAgencyApplet(string moniker, string method, string welririxRule)
		{
			Result res = CallAgencyApplet(moniker, method);
			// Code 49024 from the agency method is a success that still stops the rule from
			// running. That case is logged at Debug level.
			if (res.IsSuccess && res.Code != 49024)
				res = Execute(welririxRule);
			else
				ServerApplication.LogEntry(ResultSeverity.Debug, String.Format("Welririx Rule {0} was not excuted because agency method {1} returned code {2} with message {3}", welririxRule, method, res.Code, res.Description));
			return res;
		}

		/// <summary>
		/// Finds the specified agency applet and sets up the implementation.
		/// </summary>
		/// <param name="moniker">The moniker to find.</param>
		/// <param name="method">The method to call immediately after getting/firing up the agency applet.</param>
		/// <param name="welririxRule">The rule the execute after the agency applet method is called</param>
		/// <param name="args">The args to pass to the specified method</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		public Result CallAgencyApplet(string moniker, string method, string welririxRule, params object[] args)
		{
			// Call the original method
			Result res = CallAgencyAppletWithParam(moniker, method, args);
			//Only execute the welririxRule if i am allowed to since it needs the computation 
			// done by the agency method already in the Component list
			if (!String.IsNullOrEmpty(welririxRule) && res.IsSuccess && res.Code != 49024)
				res = Execute(welririxRule);
			else
				ServerApplication.LogEntry(ResultSeverity.Debug, String.Format("Welririx Rule {0} was not excuted because agency method {1} returned code {2} with message {3}", welririxRule, method, res.Code, res.Description));
			return res;
		}

		/// <summary>
		/// The rule runs first this time, and the agency applet runs only if the rule succeeded.
		/// </summary>
		public Result CallAgencyAppletAfterRule(string moniker, string agencyMethod, string welririxRule)
		{
			// perform welririx rule first
			Result res = Execute(welririxRule);
			if (res.IsSuccess)
				res = CallAgencyApplet(moniker, agencyMethod);  // perform agency applet after welririx ruleb
			return res;
		}

		/// <summary>
		/// Finds the specified agency applet and sets up the implementation.
		/// </summary>
		/// <param name="moniker">The moniker to find.</param>
		/// <param name="method">The method to call immediately after getting/firing up the agency applet.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		public Result CallAgencyApplet(string moniker, string method)
		{
			return CallAgencyAppletWithParam(moniker, method, null);
		}

		/// <summary>
		/// Finds the specified agency applet and sets up the implementation.
		/// </summary>
		/// <param name="moniker">The moniker to find.</param>
		/// <param name="method">The method to call immediately after getting/firing up the agency applet.</param>
		/// <param name="args">The args to pass to the specified method</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		public Result CallAgencyApplet(string moniker, string method, params object[] args)
		{
			return CallAgencyAppletWithParam(moniker, method, args);
		}

		/// <summary>
		/// Finds the specified agency applet and sets up the implementation.
		/// </summary>
		/// <param name="moniker">The moniker to find.</param>
		/// <param name="method">The method to call immediately after getting/firing up the agency applet.</param>
		/// <param name="args">The args to pass to the specified method</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		public Result CallAgencyAppletWithParam(string moniker, string method, params object[] args)
		{
			VisualApplet app = null;
			Result res = GetChildApplet(moniker, out app);
			// If the child is not registered yet, it is added once and looked up again. The new
			// instance gets this applet as its ParentDelegate.
			if (app == null )
			{
				string id = String.Empty;
				// Add the child applet only for the first time since we do not want it to show and be registered
				res = AddChildApplet(moniker, ref id);
				if (res.IsSuccess && id != string.Empty)
				{
					res = GetChildApplet(moniker, out app);
					app.ParentDelegate = new VisualDelegate(VContext.InstanceId, VContext.Moniker.MonikerName, null);
				}
			}
			
			if (res.IsSuccess && app != null)
			{
        // The child shares this applet's component list, so its method works on the same
        // components and its changes show up here.
        app.CompList = CompList;
				res = app.Execute(method, args);
      }
			else//something went wrong or no good because a child applet couldn't be created.
				res += new Result(-1, ResultSeverity.Critical, String.Format("Calling PLP rule {0} on applet {1} was not successful because we could not get a valid child applet.", method, moniker));
			return res;
		}

		/// <summary>
		/// Initiates a call from the parent applet to the child applet.
		/// </summary>
		/// <param name="moniker">The moniker of the child applet.</param>
		/// <param name="event">Method signature of an event procedure for the parent applet.</param>
		/// <param name="args">The args to pass to InitView</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected Result CallChildApplet(string moniker, EventDelegate @event, params object[] args)
		{
			// The event delegate lets the child call back into this applet. For example, the
			// attachment popups return through UpdateAttachmentsAfterPopup.
			return CallEventProc(null, moniker, "InitView", VContext.Data, VContext.SourceID,
                           VContext.Page, @event, args);
		}

		/// <summary>
		/// Initiates a call from the parent applet to the child applet.
		/// </summary>
		/// <param name="moniker">The moniker of the child applet.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected Result CallChildApplet(string moniker)
		{
			return CallEventProc(null, moniker, InitViewMethodName, VContext.Data, VContext.SourceID,
                           VContext.Page, null);
		}

		/// <summary>
		/// Initiates a call from the parent applet to the child applet..
		/// </summary>
		/// <param name="child">Declared delegate containing a moniker and effiliate info.</param>
		/// <param name="method">The method name to call.</param>
		/// <param name="args">The args to pass to the child method.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected Result CallChildApplet(VisualDelegate child, string method, params object[] args)
		{
			if (child != null)
			{
				// A null or empty method name falls back to InitViewMethodName.
				if (method != null && method.Length > 0)
					return CallEventProc(child.AppletID, child.Moniker, method,
										VContext.Data, VContext.SourceID, VContext.Page, null, args);
				else //probably want to call this method...have no idea why you wouldn't
					return CallEventProc(child.AppletID, child.Moniker, InitViewMethodName,
										VContext.Data, VContext.SourceID, VContext.Page, null, args);
			}
			else
				return new Result((object)this, 30162, ResultSeverity.Error,
				  String.Format("Missing a delegate to call child method {0}()", ((method != null && method.Length > 0) ? method : InitViewMethodName)));
		}

		/// <summary>
		/// Defines the application action following an application event.
		/// </summary>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		public Result Continue()
		{
			Result res;
			
			// Continue handles at most one pending step. A pending view takes priority over a
			// pending map drawer, and CheckContinue runs only when neither is pending.
			if (IsViewPending)
				res = SetViewPage((string)m_StateValue);
			else if (IsMapDrawerPending)
			{
				IsMapDrawerPending = false;
				string mapID = (string)GetStateValue(m_StateID_MapID);
				ClearReservedStateValue(m_StateID_MapID);
				// OpenMapWindow's result is overwritten, so a failed map open still counts as
				// success.
				res = OpenMapWindow(mapID);
				res = Result.Success;
			}
			else
				res = CheckContinue();

			return res;
		}

		/// <summary>
		/// Checks to see if the child event has completed.  This method is a hook method that provides an abstract
		/// method meant to be implemented in the child applet.
		/// </summary>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		protected virtual Result CheckContinue()
		{
			return Result.Success;
		}

		/// <summary>
		/// Sets ChildDelegate PrimaryKeys into component list.
		/// </summary>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		public Result ToChildApplets()
		{
			Result res = Result.Success;
			// InChildEnum is set while children are enumerated. A break on failure still reaches
			// the reset below.
			InChildEnum = true;
			foreach (VisualDelegate del in ChildDelegates)
			{
				if (del.Bind != null && del.Bind.Length > 0)
				{
					// Each bound child receives the value of its Bind member through
					// LoadPrimaryKey. Children without a Bind are skipped.
					object ret = this.GetComponentProperty(del.Bind);
					res = CallChildApplet(del, "LoadPrimaryKey", new object[] { ret });
					if (res.HasFailed)
						break;
				}
			}
			InChildEnum = false;
			return res;
		}

		/// <summary>
		/// Gets PrimaryKey from each delegate in Collection and sets them in the CompList.
		/// </summary>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		public Result FromChildApplets()
		{
			Result res = Result.Success;
			InChildEnum = true;
			foreach (VisualDelegate del in ChildDelegates)
			{
				res = CallEventProc(del.AppletID, del.Moniker, "OnValidate", VContext.Data, null, VContext.Page, null);
				// A warning from any child's OnValidate stops the loop. Its result is returned,
				// and later children are neither validated nor copied back.
				if(res.HasFailed || res.Severity == ResultSeverity.Warning)
					break;

				if (del.Bind != null && del.Bind.Length > 0)
                  //Don't check for Successfull SET result
                  //This must be done in CallChildApplet();
                  SetComponentProperty(del.Bind, GetDelegateProperty(del, "PrimaryKey"));
			}
			InChildEnum = false;
			return res;
		}

		/// <summary>
		/// Gets the child applet, setting in/out params
		/// </summary>
		/// <param name="moniker">Moniker of the child applet</param>
		/// <param name="visualApplet">Out Param the of Applet requested</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		public Result GetChildApplet(string moniker, out VisualApplet visualApplet)
		{
			// The default result is NoDataFound, so an unregistered moniker leaves visualApplet
			// null without an error.
			Result res = Result.NoDataFound;
			visualApplet = null;
			VisualDelegate del = FindChild(moniker);
			if (del != null)
			{
				Applet applet = null;
        res = CreateApplet(out applet, VContext.Page.CurrentUser, new VisualContext(VContext.SourceID, VContext.Page, null, del.AppletID, del.Moniker, (string)null));
				if (res.IsSuccess)
					visualApplet = applet as VisualApplet;
			}
			return res;
		}
		
		public virtual bool ShouldExecuteToWindow()
		{
			// Window objects are produced only when the component list is non-empty and m_ToWindow
			// has not been cleared by a view change or close.
			return CompList != null && CompList.Count > 0 && m_ToWindow;
		}
		
		public virtual Result GetSearchParams(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection order, bool keysOnly)
		{
			// An applet gives no search parameters unless it overrides this overload.
			return Result.Success;
		}

		public Result GetSearchParams(DBOperativeCollection select, DBOperativeCollection where, bool keysOnly)
		{
			// The parameters come from the virtual four-argument overload, without an order.
			return GetSearchParams(select, where, null, keysOnly);
		}

		public virtual Result GetSearchParams(string strFamily, string strPrefix, DBOperativeCollection oSelect, DBOperativeCollection oWhere,
                                DBOperativeCollection oOrder, bool bKeysOnly)
		{
			return Result.Success;
		}

		public virtual Result GetSearchParams(IDictionaryEnumerator id, string strFamily, string strPrefix, DBOperativeCollection oSelect, DBOperativeCollection oWhere,
                                DBOperativeCollection oOrder, bool bKeysOnly)
		{
			return GetSearchParams(strFamily, strPrefix, oSelect, oWhere, null, bKeysOnly);
		}

		/// <summary>
		/// Executes the search.
		/// </summary>
		/// <param name="dset">The dset.</param>
		/// <param name="select">The select.</param>
		/// <param name="where">The where.</param>
		/// <returns>A <see cref="Welririx.Core.Result"/> indicating the result of the call.</returns>
		public Result GetSearchResults(out DataSetPager dset, DBOperativeCollection select, DBOperativeCollection where)
		{
			string sql;
			return GetSearchResults(out dset, out sql, select, where, null);
		}
		
		public Result GetSearchResults(out DataSetPager dset, DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection orderby)
		{
			string sql;
			return GetSearchResults(out dset, out sql, select, where, orderby);
		}

		public Result GetSearchResults(out DataSetPager dset, out string sql
      , DBOperativeCollection select
      , DBOperativeCollection where
      , DBOperativeCollection orderby)
		{
       return GetSearchResults(out dset, out sql, null,null, select, where, orderby);
		}

    public Result GetSearchResults(out DataSetPager dset, out string sql
      , int? startRecord, int? maxRecords
      , DBOperativeCollection select
      , DBOperativeCollection where
      , DBOperativeCollection orderby)
    {
      // Null startRecord and maxRecords are passed through to DataSource, and the generated SQL is
      // returned to the caller.
      return DataSource.GetSearchResults(out dset, out sql, startRecord, maxRecords, select, where, orderby,
                                         CurrentUser.GetProvider());
    }
    #endregion Core Methods
    #region Util Methods

    [Obsolete("Use Applet.LoadLocalString(string, string[]) instead")]
    protected Result LoadLocalString(ref string dest, string id, params string[] args)
    {
      return LoadLocalString(ref dest, id, GetType(), args);
    }

    [Obsolete("Use Applet.LoadLocalString(string, Type, string[]) instead")]
    protected Result LoadLocalString(ref string dest, string id, Type targetType, params string[] args)
    {
      if (ServerApplication.Strings != null)
      {
        // Strings is null when no string resource is loaded. dest is then left unchanged and
        // NoDataFound is returned.
        return ServerApplication.Strings.LoadLocalString(ref dest, targetType, id, args);
      }
      else
      {
        return Result.NoDataFound;
      }
    }
    #endregion
    #region Attachment Methods

    public AttachmentInfo GetAttachmentInfo()
    {
      AttachmentInfo res;
      res = new AttachmentInfo();

      AttachmentService service = new AttachmentService(); res = service.GetAttachmentInfo(VContext.Data);

      return res;
    }

    public Result AddAttachment(params object[] vals)
    {
      Result res = Result.Success;
      string applet = "Welririx.Core.Attachments.AttachmentApplet";
      // vals must have at least one element. A first value of exactly "true" (case-sensitive)
      // picks the catalog popup instead of the plain attachment applet.
      if (vals[0].ToString().CompareTo("true") == 0)
      {
        applet = "Welririx.Core.Attachments.CatalogPopupApplet";
      }

      AttachmentService service = new AttachmentService();
      res = service.AddAttachment(this.VContext.Data, (string id, bool useCompList) =>
      {
        // The service resolves components either through this applet's component properties or by
        // id from CompList, depending on its flag.
        return !useCompList ? (IComponent)GetComponentProperty(id) : CompList.GetByID(id);
      }, (object[] args) =>
      {
        // The callback assigns res, so the popup call's result is returned only if the service
        // runs the callback before it returns. The value is then overwritten by the service's own
        // result on return.
        res = this.CallChildApplet(applet, new EventDelegate(UpdateAttachmentsAfterPopup), args);
      }
      );

      return res;
    }

    public Result AddExistingCatalog(params object[] vals)
    {
      string applet = "Welririx.Core.Attachments.ExistingCatalogsPopupApplet";
      Result res = Result.Success;

      AttachmentService service = new AttachmentService();
      res = service.AddExistingCatalog(this.VContext.Data, (string id, bool useCompList) =>
      {
        return !useCompList ? (IComponent)GetComponentProperty(id) : CompList.GetByID(id);
      }, (object[] args) =>
      {
        res = this.CallChildApplet(applet, new EventDelegate(UpdateAttachmentsAfterPopup), args);
      }
      );

      return res;
    }

    public Result UpdateAttachmentsAfterPopup(params object[] args)
    {
      // Setting this request item marks the attachment inquiry to run later in the current HTTP
      // request.
      System.Web.HttpContext.Current.Items[TriggerAttachmentEDMSInquireKey] = true;
      Result res = Result.Success;
      return res;
    }

    /// <summary>
    /// Shows a list of uploaded attachments for the given CPE. Invoked from landdev and CPE screens.
    /// </summary>
    /// <param name="vals"></param>
    /// <returns></returns>
    public Result ShowCatalogAttachments(params object[] vals)
    {
      Result res = Result.Success;
      string applet = "Welririx.Core.Attachments.ExistingCatalogsPopupApplet";
      AttachmentService service = new AttachmentService();
      res = service.ShowCatalogAttachments(this.VContext.Data, (string id, bool useCompList) =>
      {
        return !useCompList ? (IComponent)GetComponentProperty(id) : CompList.GetByID(id);
      }, (object[] args) =>
      {
        res = this.CallChildApplet(applet, new EventDelegate(UpdateAttachmentsAfterPopup), args);
      }, vals);

      return res;
    }

    public Result AttachmentInquire(params object[] vals)
    {
      Result res = Result.Success;
      System.Web.HttpContext.Current.Items[TriggerAttachmentEDMSInquireKey] = true;
      // An empty script command is queued, most likely so the response goes back through the
      // command pipeline. Its result is ignored.
      var _script = new CmdRenderScript( "" );
      Page.AddCommand(_script);
      return res;
    }

    /// <summary>
    /// Marks the selected Attachment to be Deleted later.
    /// </summary>
    /// <param name="vals"></param>
    /// <returns></returns>
    public virtual Result DeleteAttachment(params object[] vals)
    {
      Result res = Result.Success;
      AttachmentService service = new AttachmentService();
      res = service.DeleteAttachment(this.VContext.SourceID, this.VContext.Data, this.Page, (string id, bool useCompList) =>
      {
        return !useCompList ? (IComponent)GetComponentProperty(id) : CompList.GetByID(id);
      }, vals);
      return res;
    }

    /// <summary>
    /// Shows the information about missing file.
    /// </summary>
    /// <param name="vals">The vals.</param>
    public Result DisplayMissingFileInfo(params object[] vals)
    {
      Result res = Result.Success;
      string applet = "Welririx.Core.Attachments.MissingFileApplet";
      AttachmentService service = new AttachmentService();
      service.DisplayMissingFileInfo((int AttachmentKey) =>
      {
        // The missing-file applet is opened with no callback delegate, and the attachment key is
        // its only argument.
        res = CallChildApplet(applet, null, AttachmentKey);
      }, vals);

      return res;
    }

    #endregion Attachment Methods

    #region InfoViewer Methods
    
    /// <summary>
		/// Checks if the item has an info viewer associated with it
		/// </summary>
		/// <param name="comp">The component to check</param>
		/// <param name="source">The source that the component is from</param>
		/// <returns>True if the component has an infoviewer, otherwise False</returns>
    protected bool HasInfoViewer(IComponent comp, string source)
    {
      return HasInfoViewer(comp.MonikerName, source);
    }

    /// <summary>
    /// Checks if the item has an info viewer associated with it
    /// </summary>
    /// <param name="moniker">The moniker to check</param>
    /// <param name="source">The source that the component is from</param>
    /// <returns>True if the component has an infoviewer, otherwise False</returns>
    protected bool HasInfoViewer(string moniker, string source)
    {
      // The source argument is not used. Only the moniker's InformationViewer association decides
      // the result.
      bool res = false;
      object ret;
      Result r = ServerApplication.GetMonikerAssociatedData(out ret, moniker, Association.InformationViewer);
      if (r.IsSuccess && ret != null)
      {
        res = true;
      }
      return res;
    }

    /// <summary>
    /// Opens the specified comp's infoviewer
    /// </summary>
    /// <param name="comp">The component to open</param>
    /// <param name="source">The source of the component</param>
    /// <returns>A result indicating success or failure of the operation</returns>
    protected Result OpenInfoViewer(IComponent comp, string source)
    {
      return OpenInfoViewer(comp.MonikerName, comp.PrimaryKey, source);
    }
    #endregion InfoViewer Methods

	}
}
