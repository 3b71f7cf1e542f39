/*
 * Panel that hosts applet content and passes its layout and behaviour to client code through an
 * "ipsPlaceholder" command bag. Content arrives in one of two ways. PreLoad loads a user control
 * from RemoteSource and records the applet id and moniker. OnLoad calls LoadAppletContent once,
 * and when Bind is set, that method asks the applet base found by
 * ServerControlUtils.FindAppletBase to add a child applet for this container. Render first renders
 * the children into a side buffer to capture their client init commands and fills the bag. It then
 * writes the panel tag around either the children or, when nothing is loaded yet, a lazy flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Welririx.Core;

using System.Security.Principal;
using Welririx.UI;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;

#region UseControlContainer

namespace Welririx.UI.Web.Controls
{
	[PersistChildren(false)]
	[ParseChildren(true)]
	[Designer(typeof(UserControlContainerDesigner))]
	[ControlBuilderAttribute(typeof(UCCBuilder))]
	public class UserControlContainer : Panel, IContainerControl
	{
		public const string ElementName = "USERCONTROLCONTAINER";

		/// <summary>
		/// Set by PreLoad from RemoteSource and sent to the client under url.
		/// </summary>
		public string UrlContent { get; set; }

		private string m_RemoteSource;
		[Description("Determines the file used to fill the container (normally determined by an applet)")]
		[DefaultValue("")]
		[Category("Behavior")]
		public string RemoteSource {
			get{ return this.m_RemoteSource;}
			set{ this.m_RemoteSource = value;}
		}

		[Description("Moniker of the applet that is running the contents")]
		[Category("Behavior")]
		[DefaultValue("")]
		public string AppletMoniker {
			// Kept in Attributes under "monk", so the moniker is written as an HTML attribute on
			// the panel tag and is also what IsLazyLoaded checks.
			get { return Attributes["monk"]; }
			set { Attributes["monk"] = value; }
		}

		[Browsable(false)]
		public string AppletId {
			// Stored the same way under "apid"; PreLoad fills it from the context's instance id.
			get { return Attributes["apid"]; }
			set { Attributes["apid"] = value; }
		}

		private bool m_AgencyContainer;
		
		[DefaultValue(false)]
		[Description("Flag to indicate if this is an agency container")]
		[Category("Data")]
		public bool AgencyContainer
		{
			get {return this.m_AgencyContainer;}
			set {this.m_AgencyContainer = value;}
		}

		private string m_Bind;
		[Category("Data")]
		[DefaultValue("")]
		[Description("Location of the parent business object property that is associated with the contained object")]
		public string Bind
		{
			get {return this.m_Bind;}
			set {this.m_Bind = value;}
		}

		private bool m_FollowRightEdge;
		[Category("Behavior")]
		[DefaultValue(false)]
		[Description("Sets the grid width to fill the view width")]
		public bool FollowsRightEdge
		{
			get { return this.m_FollowRightEdge; }
			set {this.m_FollowRightEdge = value;}
		}

		private bool m_FollowBottomEdge;
		[Category("Behavior")]
		[DefaultValue(false)]
		[Description("Sets the grid width to fill the view height")]
		public bool FollowsBottomEdge
		{
			get { return this.m_FollowBottomEdge; }
			set {this.m_FollowBottomEdge = value;}
		}

		private string m_Label = string.Empty;
		
		[Browsable(false)]
		public string Label {
			get { return this.m_Label; }
			set { this.m_Label = value; }
		}

		private string m_IsEmptyScript;
		[Browsable(false)]
		public string IsEmptyScript
		{
			get {return this.m_IsEmptyScript;}
			set {this.m_IsEmptyScript = value;}
		}

		private bool m_Required;
		[Description("Determines whether the data in the contained form should be required")]
		[Category("Behavior")]
		[DefaultValue(false)]
		public bool Required {
			get {return this.m_Required;}
			set {this.m_Required = value;}
		}

		private bool m_DisabledCanEdit;
		[Category("Behavior")]
		[Description("Determines whether the contained form should become enabled when the parent form is switched into edit mode")]
		[DefaultValue(false)]
		public bool DisabledCanEdit
		{
			get {return this.m_DisabledCanEdit;}
			set {this.m_DisabledCanEdit = value;}
		}

		private UCCBindOverrideCollection m_Overrides; 
		[NotifyParentProperty(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[Category("Data")]
		[Description("List of parent overrides for control binds")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UCCBindOverrideCollection Overrides
		{
			// Once this control is tracking view state, each read also starts tracking on the
			// collection, so changes made after that point are recorded.
			get 
			{
				if(IsTrackingViewState)
					m_Overrides.TrackViewState();
				return m_Overrides;
			}
		}

		private string m_Moniker;
		[Description("Determines the moniker of the parent business object")]
		[DefaultValue("")]
		[Category("Data")]
		public string Moniker
		{
			get { return this.m_Moniker; }
			set { this.m_Moniker = value; }
		}

		private bool m_SuppressFollowsEdge = false;
		/// <summary>
		/// When true, FollowsEdge returns false even if an edge flag is set.
		/// </summary>
		internal bool SuppressFollowsEdge 
		{
			get { return this.m_SuppressFollowsEdge; }
			set { this.m_SuppressFollowsEdge = value; }
		}

		/// <summary>
		/// Set at the end of LoadAppletContent so that OnLoad loads content at most once per
		/// instance.
		/// </summary>
		private bool m_IsLoaded = false;
		
		[Browsable(false)]
		public string Decorator
		{
			get
			{
				// Uses the first child as the decorator: reads return its ClientID, and writes set
				// its ID. With no children, reads return an empty string and writes are ignored.
				if (this.Controls.Count>0)
					return this.Controls[0].ClientID;
				else
					return string.Empty;
			}

			set
			{
				if (this.Controls.Count>0)
					this.Controls[0].ID = value;
			}
		}

		private bool m_ResizesToContent = false;
		[Description("Whether the UCC should resize to fit whatever content is presented within it.")]
		[Category("Layout")]
		public bool ResizesToContent
		{
			get { return this.m_ResizesToContent; }
			set { this.m_ResizesToContent = value; }
		}

        private bool _sizeByScrollHeight = true;
        [Description("Size the control by the scroll height of the element.")]
        [Category("Layout")]
        public bool SizeByScrollHeight
        {
            get { return _sizeByScrollHeight; }
            set { _sizeByScrollHeight = value; }
        }

		public UserControlContainer ()
		{
			// The integer cast gives pixel units, so a new container is 100px by 100px until
			// markup sets a size.
			this.Width = (Unit)100;
			this.Height = (Unit)100;
			// Both attributes start with empty values, so AppletId and AppletMoniker read as empty
			// rather than null until they are set.
			this.Attributes.Add("apid", ""); 
			this.Attributes.Add("monk", ""); 

			m_Overrides = new UCCBindOverrideCollection();
		}

		#region Methods

		public virtual Result PreLoad(Context context)
		{
			// The result stays NoDataFound when RemoteSource is empty or LoadControl returns null.
			Result pResult=Result.NoDataFound;

			if(m_RemoteSource != null && m_RemoteSource.Length > 0)
			{
				try
				{
					Control ctlAppletContents = Page.LoadControl(this.m_RemoteSource);

					UrlContent = m_RemoteSource; // to avoid the timestamp
					if(ctlAppletContents != null)
					{
						// The loaded control is added before the context is checked, so with a
						// null context it stays in place while error 30450 is returned.
						Controls.Add(ctlAppletContents);

						if(context != null)
						{
							AppletId = context.InstanceId;
							AppletMoniker = context.Moniker.MonikerName;
							pResult=Result.Success;
						}
						else
							pResult = new Result(30450, ResultSeverity.Error, "A valid applet instance must be provided for pre-loading ucc contents");
					}
				}
				catch (Exception e)
				{
					// Any load failure becomes a SystemError result that carries the path and the
					// exception; the exception is not rethrown.
					pResult = new Result(30450, ResultSeverity.SystemError, "Exception attempting to load contents " + m_RemoteSource, e);
				}
			}

			return pResult;
		}

		// locates the corresponding applet base down the visual tree
		protected Result FindAppletBase(out string apid, out string moniker)
		{
			return ServerControlUtils.FindAppletBase(out apid, out moniker, this);
		}

		#endregion Methods

		/// <summary>
		/// LoadAppletContent
		/// </summary>
		protected override void OnLoad(EventArgs ea)
		{			
			// Base OnLoad runs first. Content is then loaded only if it has not been loaded
			// already, and a failed result is shown in the page's error box.
			base.OnLoad(ea);

			if(!m_IsLoaded)
			{
				Result lResult=LoadAppletContent();
				if(!lResult.IsSuccess)
					VisualApplet.OpenErrorBox(lResult, (IWelririxPage)Page);
			}
		}

		/// <summary>
		/// On the framework Page this marks the page as holding swappable items. On a page of
		/// neither page type it only logs an error, and loading carries on.
		/// </summary>
		public Result LoadAppletContent()
		{
			// check that hte parent page is an IWelririxPage - if it is not, legacy repaints might break
			if(Page is Welririx.UI.Web.Controls.Page)
				((Welririx.UI.Web.Controls.Page)Page).ContainsSwappableItems = true;
			else if(!(Page is IWelririxPage))
				Welririx.Core.ServerApplication.LogEntry(ResultSeverity.Error, 
					"UCC encountered on a page that is not a Welririx.UI.Web.Controls.Page or a IWelririxPage");

			Result lResult = Result.Success;

			// Without Bind, the method only marks the container as loaded and returns Success.
			// With Bind, a page whose Proceed is false causes an early return that leaves
			// m_IsLoaded false.
			if (this.m_Bind != null && this.m_Bind.Length > 0)
			{
				// if the Page is not Proceed then do not load the applet contents
				// This happens when animated applets are refreshed
				if (this.Page != null && this.Page is Page && !((Page) Page).Proceed)
					return lResult;

				string apid, moniker;
				lResult = FindAppletBase(out apid, out moniker);
				// AddChildAppletEx is called only when a base was found; the call passes this
				// container and its AppletMoniker.
				if (lResult.IsSuccess && !lResult.IsNoDataFound)
					lResult = VisualApplet.CallEventProc(apid, moniker, 
						"AddChildAppletEx", null, ClientID, (IWelririxPage)this.Page, null, 
						new object[]{string.Empty, this.AppletMoniker, this});
			}

			this.m_IsLoaded = true;
			return lResult;
		}

		private bool FollowsEdge()
		{
			// Example: FollowsBottomEdge true with SuppressFollowsEdge false gives true, while
			// SuppressFollowsEdge true gives false whatever the edge flags are.
			return !m_SuppressFollowsEdge && (FollowsBottomEdge || m_FollowRightEdge);
		}

		protected virtual bool IsLazyLoaded()
		{
			// True when no content is loaded yet but a moniker is known; Render then sends lazy
			// instead of rendering children.
			return Controls.Count == 0 && !string.IsNullOrEmpty(AppletMoniker);
		}


		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{			
			ServerControlUtils.CheckForPercentageSize(this);

			IWelririxPage currentPage = Page as IWelririxPage;
			ControlBag objBag = new ControlBag("ipsPlaceholder");
			StringBuilder sb = new StringBuilder();
			StringWriter stringWriter = new StringWriter(sb);
			HtmlTextWriter htw = new HtmlTextWriter(stringWriter);
			string strInitChildren = "";

			// Children are first rendered into a throwaway buffer inside ControlInitWithinContext
			// so that their init commands come back as the string sent under controls. Without a
			// parent or a framework page, that string stays empty.
			if (Parent != null && currentPage != null)
				strInitChildren = currentPage.Commands.ControlInitWithinContext(() => RenderChildren(htw), false);                
			
			// Handle the ZIndex 
			Style.Remove(HtmlTextWriterStyle.ZIndex);
			// Both spellings are removed so the panel tag carries no z-index.
			Style.Remove("z-index");
			objBag.Add("top", ServerControlUtils.AddPixels(Style["TOP"]), true);
			objBag.Add("left", ServerControlUtils.AddPixels(Style["LEFT"]), true);
			// A missing position defaults to relative, and that value goes to both the bag and the
			// tag's style.
			if (string.IsNullOrWhiteSpace(Style["POSITION"]))
				Style["POSITION"] = "relative";
			objBag.Add("position", Style["POSITION"], true);
			objBag.Add("width", Width.ToString(), true);
			objBag.Add("height", Height.ToString(), true);

			// The bag is registered here, and the keys below are added to that same object
			// afterwards.
			if (currentPage != null)
				currentPage.Commands.Add(objBag);

			objBag.Add("agency", m_AgencyContainer, true);
			if (!string.IsNullOrEmpty(m_IsEmptyScript))
			{
				objBag.Add("emptyScript", m_IsEmptyScript, true);
			}
			
			objBag.Add("followsEdge", FollowsEdge(), true);
			objBag.Add("resizeToContent", ResizesToContent, true);
			objBag.Add("followsBottomEdge", FollowsBottomEdge, true);
			objBag.Add("followsRightEdge", m_FollowRightEdge, true);
            objBag.Add("sizeByScrollHeight", _sizeByScrollHeight, true);
			objBag.Add("controls", strInitChildren, false);
			if (currentPage != null)
				objBag.Add("vid", currentPage.ViewId, true);
			objBag.Add("url", UrlContent, true);
			objBag.Add("bind", m_Bind, true);
            objBag.Add("id", this.ClientID, true);

			// Dont render the size of this control
			Height = System.Web.UI.WebControls.Unit.Empty;
			// Width and height are cleared only after they were copied into the bag, and they stay
			// cleared on the control afterwards.
			Width = System.Web.UI.WebControls.Unit.Empty;

            writer.AddAttribute("id", this.ClientID);
			RenderBeginTag(writer);

			// Without a request, only a text marker naming RemoteSource is written. Otherwise the
			// children render a second time, this time into the page output, unless the container
			// is lazy.
			if (Context.Request == null)
				writer.Write("UserControlContainer({0})", m_RemoteSource);
            else if(IsLazyLoaded())
                objBag.Add("lazy", true, true);
            else
                RenderChildren(writer);

            RenderEndTag(writer);
		}


	}
}

#endregion
