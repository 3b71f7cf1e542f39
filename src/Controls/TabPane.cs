/*
 * Server control that holds a set of TabPage children and renders them as a tabbed pane driven by
 * client-side script. TabPage markup is collected into Pages, CreateChildControls copies those
 * pages into Controls once, and OnPreRender fills in a missing applet or moniker on each page
 * before rendering. Render sends settings, one JSON entry per permitted tab and each tab's
 * rendered content to the client through a ControlBag registered with the hosting page's Commands,
 * and writes one shown-or-hidden div per tab. Preference sets passed to ApplyPreferences are only
 * held until Render, which may use one of them to pick the collection of tabs it emits.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Xml.Serialization;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Provides for a Tab Set with a background pane that consists of a series of
    /// Tab Controls.
    /// </summary>
    [ToolboxData("<{0}:TabPane runat=server></{0}:TabPane>")]
    [PersistChildren(false)]
    [Designer(typeof(TabPaneDesigner))]
    [ControlBuilder(typeof(TabControlBuilder))]
    [ParseChildren(true)]
    public class TabPane : Panel, IContainerControl, IPersonalizable
    {
        /// <summary>
        /// Except for m_ShowIcons, these defaults equal the DefaultValue attributes on the matching
        /// properties, so the designer persists only values that differ from them.
        /// </summary>
        private bool m_BtnVisible = true;
        private bool m_FollowsRightEdge = true;
        /// <summary>
        /// A non-empty value makes RenderTabPageInContentManager use TabValidateCurrent instead of
        /// TabSetCurrent as the click handler, and Render passes it to the client as Validate; it
        /// must stay non-null, since its Length is read directly.
        /// </summary>
        private string m_Validate = "";
        private bool m_ShowLines = true;
        protected bool m_ShowIcons = true;
        private bool m_SetFocusCurrentTab = true;
        /// <summary>
        /// The first letter of its name builds the pane's CSS class in RenderTabButtons, and Top or
        /// Left chooses the markup layout in RenderTabPageInContentManager.
        /// </summary>
        private TabOrientation m_Orientation = TabOrientation.Top;

        /// <summary>
        /// Element Name constant used in Template Syntax
        /// </summary>
        public const string ElementName = "TABPANE";

        /// <summary>
        /// Returns a static value indicating this is a tabs control
        /// </summary>
        public string ControlName
        {
            get { return "Tabs"; }
        }

        /// <summary>
        /// m_Pages is created in the constructor and never replaced; m_Current, when set, names the
        /// tab that Render shows first.
        /// </summary>
        TabPageCollection m_Pages;
        TabPage m_Current;
        /// <summary>
        /// Sent to the client as RefVal after conversion by ObjectToParamTag, or as an empty string
        /// when null.
        /// </summary>
        object m_RefValue;
        /// <summary>
        /// Unlike FollowsRightEdge, the bottom edge is off by default; both flags are only passed
        /// to the client in Render.
        /// </summary>
        bool m_FollowsBottomEdge = false;

        /// <summary>
        /// Basic Constructor for a Tab Control
        /// </summary>
        public TabPane()
        {
            // The collection gets this pane as its owner. The size set here is a default that
            // markup can override, and the absolute position feeds the position choice in Render.
            m_Pages = new TabPageCollection(this);
            Style[System.Web.UI.HtmlTextWriterStyle.Position] = "absolute";
            Width = new Unit(400, UnitType.Pixel);
            Height = new Unit(100, UnitType.Pixel);
        }

        [Browsable(false)]
        public object ReferenceValue
        {
            set { m_RefValue = value; }
            get { return m_RefValue; }
        }

        [Description("Definition of individual tabs shown")]
        [Category("Layout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TabPageCollection Pages
        {
            get { return m_Pages; }
        }

        /// <summary>
        /// Filled by ApplyPreferences and read only in Render, where the first matching entry wins;
        /// entries are never removed.
        /// </summary>
        private IList<TabPreferences> _prefs = new List<TabPreferences>();
        private bool _enablePreferences = true;

        [Description("Flag to indicate if the tabs can be reordered or if the title can be changed.")]
        [DefaultValue(true)]
        [Category("Behavior")]
        public bool EnablePreferences
        {
            get { return _enablePreferences; }
            set { _enablePreferences = value; }
        }

        [Description("Determines whether the tab pane buttons are visible")]
        [DefaultValue(true)]
        [Category("Layout")]
        public bool TabButtonsVisible
        {
            set { m_BtnVisible = value; }
            get { return m_BtnVisible; }
        }

        [Description("Sets the tab pane width to full-view-width")]
        [DefaultValue(true)]
        [Category("Layout")]
        public bool FollowsRightEdge
        {
            set { m_FollowsRightEdge = value; }
            get { return m_FollowsRightEdge; }
        }

        [Description("Sets the tab pane height to full-view-width")]
        [DefaultValue(false)]
        [Category("Layout")]
        public bool FollowsBottomEdge
        {
            set { m_FollowsBottomEdge = value; }
            get { return m_FollowsBottomEdge; }
        }

        [Description("Applet method responsible for validating the page")]
        [DefaultValue("")]
        [Category("Welririx")]
        public string Validate
        {
            set { m_Validate = value; }
            get { return m_Validate; }
        }

        [Browsable(false)]
        public TabPage Current
        {
            set { m_Current = value; }
            get { return m_Current; }
        }

        /// <summary>
        /// Delegates to the page collection; this is the ID Render compares with each preference's
        /// UniqueID, and the empty-string branch is only reached if Pages is null.
        /// </summary>
        public string UniquePreferenceID
        {
            get
            {
                if (Pages != null)
                    return Pages.UniquePreferenceID;

                return string.Empty;
            }
        }

        private string m_Title;
        [DefaultValue(null)]
        [Category("Layout")]
        public string Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        private string m_TitleIcon;
        [Description("Url of an image to use as an icon for the title")]
        [DefaultValue(null)]
        [Category("Layout")]
        public string TitleIcon
        {
            get { return m_TitleIcon; }
            set { m_TitleIcon = value; }
        }

        [Description("Determines whether to show lines between the tab buttons")]
        [DefaultValue(true)]
        [Category("Layout")]
        public bool UseLines
        {
            set { m_ShowLines = value; }
            get { return m_ShowLines; }
        }

        /// <summary>
        /// Controls whether icon images are written beside titles in RenderTabPageInContentManager
        /// and, for pages without content, whether the icon attribute is emitted at all.
        /// </summary>
        public bool ShowIcons
        {
            set { m_ShowIcons = value; }
            get { return m_ShowIcons; }
        }

        [Description("Determines where the tab buttons are placed in relation to the contents")]
        [DefaultValue(TabOrientation.Top)]
        [Category("Layout")]
        public TabOrientation Orientation
        {
            set { m_Orientation = value; }
            get { return m_Orientation; }
        }

        [Description("Determines if the focus should be on the current tab when rendered to the view")]
        [DefaultValue(true)]
        [Category("Layout")]
        public bool SetFocusToCurrentTab
        {
            get { return m_SetFocusCurrentTab; }
            set { m_SetFocusCurrentTab = value; }
        }
        [Description("Gets or sets the hotkeys used to set focus on the tab")]
        [Category("Behavior")]
        public string Hotkey { get; set; }

        [Description("Gets or sets the description for the hotkey")]
        [Category("Behavior")]
        public string HotkeyDescription { get; set; }

        #region Let's not advertise base attributes...
        /// <summary>
        /// These new members hide the inherited Panel properties from the designer's property grid
        /// through Browsable(false), while still forwarding to the base so code can keep using
        /// them.
        /// </summary>
        [Browsable(false)]
        public new System.Drawing.Color BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }
        [Browsable(false)]
        public new System.Drawing.Color BorderColor
        {
            get { return base.BorderColor; }
            set { base.BorderColor = value; }
        }
        [Browsable(false)]
        public new System.Drawing.Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }
        [Browsable(false)]
        public new string BackImageUrl
        {
            get { return base.BackImageUrl; }
            set { base.BackImageUrl = value; }
        }
        [Browsable(false)]
        public new string CssClass
        {
            get { return base.CssClass; }
            set { base.CssClass = value; }
        }
        [Browsable(false)]
        public new Unit BorderWidth
        {
            set { base.BorderWidth = value; }
            get { return base.BorderWidth; }
        }
        [Browsable(false)]
        public new BorderStyle BorderStyle
        {
            set { base.BorderStyle = value; }
            get { return base.BorderStyle; }
        }
        [Browsable(false)]
        public new FontInfo Font
        {
            get { return base.Font; }
        }
        [Browsable(false)]
        public new string AccessKey
        {
            get { return base.AccessKey; }
            set { base.AccessKey = value; }
        }
        [Browsable(false)]
        public new bool EnableViewState
        {
            get { return base.EnableViewState; }
            set { base.EnableViewState = value; }
        }
        [Browsable(false)]
        public new HorizontalAlign HorizontalAlign
        {
            get { return base.HorizontalAlign; }
            set { base.HorizontalAlign = value; }
        }
        [Browsable(false)]
        public new bool Visible
        {
            get { return base.Visible; }
            set { base.Visible = value; }
        }
        [Browsable(false)]
        public new bool Enabled
        {
            get { return base.Enabled; }
            set { base.Enabled = value; }
        }
        [Browsable(false)]
        public new string ToolTip
        {
            get { return base.ToolTip; }
            set { base.ToolTip = value; }
        }
        [Browsable(false)]
        public new short TabIndex
        {
            get { return base.TabIndex; }
            set { base.TabIndex = value; }
        }
        /// <summary>
        /// Fixed to TabBody with an ignored setter; RenderControlMid appends classDeco to this
        /// value, and a subclass can override it to change the body class.
        /// </summary>
        [Browsable(false)]
        public virtual string TabBodyClass
        {
            get { return "TabBody"; }
            set { }
        }
        /// <summary>
        /// Empty by default, so RenderControlMid writes no body text unless a subclass overrides
        /// this.
        /// </summary>
        [Browsable(false)]
        public virtual string BodyText
        {
            get { return ""; }
            set { }
        }
        #endregion Let's not advertise base attributes...

        #region ASP Control LifeCycle Methods Overrides
        /// <summary>
        /// Only TabPage children from the markup are kept, and they go into Pages rather than
        /// Controls; any other parsed object, such as literal text, is dropped because the base
        /// method is not called.
        /// </summary>
        protected override void AddParsedSubObject(object obj)
        {
            if (obj is TabPage)
            {
                m_Pages.Add((TabPage)obj);
            }
        }

        /// <summary>
        /// Builds the child controls as soon as the pane is on a page, so the tab pages are in
        /// Controls before the later lifecycle stages run.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (Page != null && !ChildControlsCreated)
            {
                this.CreateChildControls();
            }
        }
        /// <summary>
        /// Copies every page from Pages into Controls once; the ChildControlsCreated flag turns the
        /// repeat calls from OnInit, OnPreRender and Render into no-ops.
        /// </summary>
        protected override void CreateChildControls()
        {
            if (!ChildControlsCreated)
            {
                IEnumerator it = m_Pages.GetEnumerator();
                while (it.MoveNext())
                    Controls.Add((TabPage)it.Current);
            }
            ChildControlsCreated = true;
        }

        /// <summary>
        /// Called when control is about to rendered to view.
        /// Resolves the applet and moniker of pages that lack them.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            string m_applet;
            string m_moniker;
            Welririx.Core.Result result;

            // A page needs a lookup when either its AppletId or its Moniker is null or empty. Both
            // values are then replaced together from FindAppletBase, and after a failed result the
            // page keeps its existing values.
            foreach (TabPage p in Pages)
            {
                if (p.AppletId == null || p.AppletId.Length == 0 ||
                    p.Moniker == null || p.Moniker.Length == 0)
                {
                    result = ServerControlUtils.FindAppletBase(out m_applet, out m_moniker, p);

                    if (result.IsSuccess)
                    {
                        p.AppletId = m_applet;
                        p.Moniker = m_moniker;
                    }
                }
            }
            // Makes sure the children exist before the base pre-render runs; this does nothing
            // when OnInit already created them.
            this.CreateChildControls();
            base.OnPreRender(e);
        }
        #endregion ASP Control LifeCycle Methods Overrides

        #region Rendering Utility Methods

        /// <summary>
        /// Opens a full-size borderless table with one row and one top-aligned cell, then a ul.
        /// None of these tags are closed here, so whatever follows writes into the ul and must
        /// close them.
        /// </summary>
        public void RenderTabButtons(HtmlTextWriter writer, bool hasTitle, IWelririxPage ihp, string id)
        {
            // Takes the first letter of the orientation name, so Top gives the class TabPaneT and
            // Left gives TabPaneL.
            string orientation = m_Orientation.ToString().Substring(0, 1);
            string cssClass = "TabPane" + orientation;

            writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass + " FollowBottomEdge FollowRightEdge");

            writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "100%");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
            writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");// table border='0' 
            writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");// cellpadding='0' 
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");// cellspacing='0' 
            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");

            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.Write("<TR>");
            // HtmlTextWriter holds AddAttribute and AddStyleAttribute values until the next
            // RenderBeginTag, so valign and the optional display:none land on the td, not on the
            // raw TR written above.
            writer.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
            if (!m_BtnVisible)
            {
                writer.AddStyleAttribute("display", "none");
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Td);

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "inforTabset ui-helper-reset ui-helper-clearfix " + cssClass + " FollowBottomEdge");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "100%");

            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
        }

        /// <summary>
        /// Appends one JSON description of a tab to tabs for the client script; count is the tab's
        /// 1-based position among the tabs Render permits. isLoaded is set in edit mode, or when
        /// the page already has server content and is not forced to reload; a page with null
        /// Content outside edit mode gets no isLoaded key.
        /// </summary>
        protected void RenderTabPage(JSONArray tabs, bool Edit, TabPage tp,
            string buttonClass, IWelririxPage ihp, int count, bool isSelected)
        {
            JSONObject jsonTab = new JSONObject();
            tabs.Add(jsonTab);
            // Spaces are stripped from the client ID, the same form Render uses to build each
            // tab's div id.
            jsonTab.Add("id", tp.ClientID.Replace(" ", ""));
            jsonTab.Add("tabid", tp.TabId);
            jsonTab.Add("ServerSideId", tp.ID);
            jsonTab.Add("title", tp.Title);
            jsonTab.Add("appletId", tp.AppletId);
            jsonTab.Add("moniker", tp.Moniker);
            jsonTab.Add("method", tp.Method);
            jsonTab.Add("select", tp.OnSelectRule);
            jsonTab.Add("index", count);
            jsonTab.Add("VisibleTitle", tp.VisibleTitle);
            if (Edit)
            {
                jsonTab.Add("isLoaded", true);
            }
            if ((tp.Content != null) && (!Edit) && (!tp.ForceReload))
            {
                jsonTab.Add("isLoaded", true);
            }
            if (isSelected)
            {
                jsonTab.Add("isSelected", true);
            }
        }

        /// <summary>
        /// Writes one tab button directly as table-cell markup, where RenderTabPage describes the
        /// tab in JSON instead. x is the page's position among its parent's controls and picks the
        /// end pieces in Top orientation.
        /// </summary>
        protected void RenderTabPageInContentManager(HtmlTextWriter writer, bool Edit, TabPage tp,
            string buttonClass, IWelririxPage ihp)
        {
            int x = tp.Parent.Controls.IndexOf(tp);
            if (m_Orientation == TabOrientation.Top)
            {
                if (x == 0)
                {
                    writer.Write("<TD></TD>", ihp.ImagePath, "HTabs_Blue_Left.gif");
                }
                else // x > 0
                {
                    writer.Write("<TD></TD>", ihp.ImagePath, "HTabs_Blue_Together.gif");
                }
            }

            if (m_Orientation == TabOrientation.Left)
            {
                // In Left orientation each tab gets its own table row, which is closed at the end
                // of this method.
                writer.Write("<TR height='20px'>");

                // don't render a class if we are using lines
                if (!m_ShowLines)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, buttonClass);
                }
            }
            else // Orientation.Top
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, buttonClass);
            }

            writer.AddAttribute("id", tp.ClientID);
            writer.AddAttribute("tabid", tp.TabId);
            writer.AddAttribute("nowrap", "yes");
            // Either helper queues the onclick attribute on the writer, so it lands on the td
            // opened below.
            if (m_Validate.Length > 0)
            {
                OnValidatePageFunction(writer);
            }
            else
            {
                OnClickTabPageFunction(writer);
            }

            writer.AddAttribute("title", tp.Title);
            writer.AddAttribute("appletId", tp.AppletId);
            writer.AddAttribute("moniker", tp.Moniker);
            writer.AddAttribute("method", tp.Method);
            writer.AddAttribute("select", tp.OnSelectRule);

            writer.AddAttribute("unselectable", "on");
            // noBL marks a tab the client should not load in the background: pages that disallow
            // background loading, and every tab in edit mode.
            if (!tp.AllowBackgroundLoad || Edit)
            {
                writer.AddAttribute("noBL", "true");
            }
            if (Edit)
            {
                writer.AddAttribute("isLoaded", "true");
            }

            // With server content, the title and icon are written straight into the cell. Without
            // content, the icon name goes into an attribute instead, and the cell may show a wait
            // icon.
            if (tp.Content != null)
            {
                if (!Edit)
                    writer.AddAttribute("isLoaded", "true");

                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                // With lines in Left orientation, the first cell only holds the tab_end image and
                // is closed inline. A second cell with buttonClass and the click script follows,
                // and the RenderEndTag call further down closes it. Passing null to
                // OnClickTabPageFunction returns the script without queuing an attribute.
                if ((m_Orientation == TabOrientation.Left) && (m_ShowLines))
                {
                    writer.Write("<IMG src='{0}{1}'></TD><TD class='{2}' nowrap='yes' onclick='" + OnClickTabPageFunction(null) + "'>",
                        ihp.ImagePath, "tab_end.gif", buttonClass);
                }
                if (m_ShowIcons)
                {
                    if (tp.Icon != null && tp.Icon.Length > 0)
                    {
                        writer.Write("<IMG align=absmiddle src='{0}{1}'> {2}", ihp.ImagePath, tp.Icon, tp.Title);
                    }
                    else // tp.Icon == null)
                    {
                        writer.Write("<IMG align=absmiddle src='{0}Icon_Supplementary.gif'> {1}",
                            ihp.ImagePath, tp.Title);
                    }
                }
                else
                {
                    // In edit mode the icon image is still written but hidden with display:none;
                    // outside edit mode only the title is written.
                    if (Edit)
                    {
                        if (tp.Icon != null && tp.Icon.Length > 0)
                        {
                            writer.Write("<IMG align=absmiddle src='{0}{1}' style='display:none;'> {2}",
                                ihp.ImagePath, tp.Icon, tp.Title);
                        }
                        else // tp.Icon == null)
                        {
                            writer.Write("<IMG align=absmiddle src='{0}Icon_Supplementary.gif' style='display:none;'> {1}",
                                ihp.ImagePath, tp.Title);
                        }
                    }
                    else
                    {
                        writer.Write(tp.Title);
                    }
                }
            }
            else
            {
                if (m_ShowIcons)
                {
                    if (tp.Icon != null && tp.Icon.Length > 0)
                    {
                        writer.AddAttribute("icon", tp.Icon);
                    }
                    else // tp.Icon == null)
                    {
                        writer.AddAttribute("icon", "Icon_Supplementary.gif");
                    }
                }

                writer.RenderBeginTag(HtmlTextWriterTag.Td);

                if ((m_Orientation == TabOrientation.Left) && (m_ShowLines))
                {
                    writer.Write("<IMG src='{0}{1}'></TD><TD class='{2}' nowrap='yes' onclick='" + OnClickTabPageFunction(null) + "'>",
                        ihp.ImagePath, "tab_end.gif", buttonClass);
                }

                if (m_ShowIcons)
                {
                    // render icon next to title
                    if (tp.AllowBackgroundLoad && Welririx.Core.ServerApplication.SysConfig.TabBkgndLoad)
                    {
                        // The wait icon replaces the page icon only when both the page and the
                        // system configuration allow background loading.
                        writer.Write("<IMG align=absmiddle src='{0}Icon_Wait.gif'> {1}",
                            ihp.ImagePath, tp.Title);
                    }
                    else if (tp.Icon != null && tp.Icon.Length > 0)
                    {
                        writer.Write("<IMG align=absmiddle src='{0}{1}'> {2}", ihp.ImagePath,
                            tp.Icon, tp.Title);
                    }
                    else // tp.Icon == null)
                    {
                        writer.Write("<IMG align=absmiddle src='{0}Icon_Supplementary.gif'> {1}",
                            ihp.ImagePath, tp.Title);
                    }
                }
                else
                {
                    writer.Write(tp.Title);
                }
            }

            // Only the last control of the parent gets the right end image; with three pages, that
            // is the page at x == 2.
            if (m_Orientation == TabOrientation.Top && x == tp.Parent.Controls.Count - 1)
            {
                writer.Write("<TD><IMG src='{0}{1}'></TD>", ihp.ImagePath, "HTabs_Blue_Right.gif");
            }

            // Closes the td opened by RenderBeginTag above.
            writer.RenderEndTag();

            if (m_Orientation == TabOrientation.Left)
            {
                writer.Write("</TR>\n");
            }
        }

        /// <summary>
        /// Returns the client script and, when writer is non-null, also queues it as the onclick
        /// attribute of the next tag; subclasses can override this to change the handler.
        /// </summary>
        protected virtual string OnValidatePageFunction(HtmlTextWriter writer)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("TabValidateCurrent(this);");
            if (writer != null)
            {
                writer.AddAttribute("onclick", sb.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same contract as OnValidatePageFunction but with TabSetCurrent; it is used when Validate
        /// is empty and for the inline second cell in Left orientation.
        /// </summary>
        protected virtual string OnClickTabPageFunction(HtmlTextWriter writer)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("TabSetCurrent(this);");
            if (writer != null)
            {
                writer.AddAttribute("onclick", sb.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Opens a body row and a td of nearly full size, classed from TabBodyClass plus classDeco,
        /// and leaves both open for the caller. When the tab buttons are hidden, the border is
        /// removed.
        /// </summary>
        protected void RenderControlMid(HtmlTextWriter writer, string classDeco, string clientID, IWelririxPage ihp)
        {
            writer.Write("<TR>");
            writer.AddAttribute(HtmlTextWriterAttribute.Align, "left");
            writer.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, TabBodyClass + classDeco + " FollowBottomEdge FollowRightEdge");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "98%");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "98%");
            if (!m_BtnVisible)
            {
                writer.AddStyleAttribute("border", "none");
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Td);

            if (BodyText.Length > 0)
            {
                writer.Write(BodyText);
            }
        }

        /// <summary>
        /// Emits no tab-button HTML. It writes one outer div with one div per permitted tab and
        /// sends everything else to the client in a ControlBag named ipsTabset, registered with the
        /// page's Commands.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (Welririx.Core.ServerApplication.IsLogging(Welririx.Core.ResultSeverity.Debug, "TabPage.Render"))
                Welririx.Core.ServerApplication.LogEntry("TabPage.Render", Welririx.Core.ResultSeverity.Debug, 0, "Started Render");

            if (!ChildControlsCreated)
            {
                CreateChildControls();
            }

            ControlBag bag = new ControlBag("ipsTabset");

            ICollection renderControls = null;
            // The first preference whose UniqueID is blank or equals this pane's
            // UniquePreferenceID is applied; a blank ID matches any pane.
            foreach (TabPreferences p in _prefs)
            {
                if (string.IsNullOrWhiteSpace(p.UniqueID) || p.UniqueID == this.UniquePreferenceID)
                {
                    renderControls = Pages.ApplyPreferences(p);
                    break;
                }
            }

            // Falls back to Controls when no preference matched or the applied result is empty, so
            // every created tab is considered.
            if (renderControls == null || renderControls.Count == 0)
                renderControls = Controls;

            // All three client flags follow EnablePreferences together.
            bag.Add("enablePrefs", _enablePreferences);
            bag.Add("sortable", _enablePreferences);
            bag.Add("editable", _enablePreferences);

            bag.Add("followBottomEdge", m_FollowsBottomEdge);
            bag.Add("followRightEdge", m_FollowsRightEdge);
            bag.Add("Validate", m_Validate);

            IWelririxPage ihp = Page as IWelririxPage;

            // This needs the hosting page to implement IWelririxPage; ihp is used here without a
            // null check.
            bag.Add("vid", ihp.ViewId);
            // A hotkey is sent only when Hotkey has non-whitespace text; its parsed JSON form gets
            // the description added.
            if (!string.IsNullOrWhiteSpace(Hotkey))
            {
                JSONObject hotkey = ServerControlUtils.GetHotkey(Hotkey);
                hotkey.Add("description", HotkeyDescription);
                bag.Add("hotkey", hotkey);
            }

            // initialTab is the current page's client ID, otherwise the first page's, otherwise
            // empty. The tab whose ID matches it is marked selected in the JSON and is left
            // unhidden below.
            string initialTab = string.Empty;
            if (m_Current != null)
            {
                initialTab = m_Current.ClientID;
            }
            else if (m_Pages.Count > 0)
            {
                initialTab = m_Pages[0].ClientID;
            }
            bag.Add("initialTab", initialTab);

            bag.Add("setCurrentFocus", m_SetFocusCurrentTab);

            bag.Add("id", ClientID);
            ihp.Commands.Add(bag);
            bag.Add("ServerSideId", ID);
            bag.Add("height", Height.ToString());
            bag.Add("width", Width.ToString());
            // Left and top come from the inline style and are passed through AddPixels before
            // being sent.
            bag.Add("left", ServerControlUtils.AddPixels(Style[HtmlTextWriterStyle.Left]));
            bag.Add("top", ServerControlUtils.AddPixels(Style[HtmlTextWriterStyle.Top]));

            // An absolute pane with neither left nor top is sent as relative. With the
            // constructor's default absolute style and no location, the position becomes relative;
            // with left set to 10px, it stays absolute.
            bool isAbsolute = !string.IsNullOrEmpty(Style["position"]) && (Style["position"]).ToLower() == "absolute";
            bool hasLocation = !string.IsNullOrEmpty(Style[HtmlTextWriterStyle.Left]) || !string.IsNullOrEmpty(Style[HtmlTextWriterStyle.Top]);
            if (isAbsolute && !hasLocation)
              bag.Add("position", "relative");
            else
              bag.Add("position", Style[HtmlTextWriterStyle.Position]);
            string ActivityLogId = m_RefValue == null ? "" : Welririx.Core.Converter.ObjectToParamTag(m_RefValue);
            bag.Add("RefVal", ActivityLogId);

            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // count advances only for tabs that pass both checks, so indexes run from 1 without
            // gaps; with the second of three pages denied, the other two get 1 and 2.
            int count = 1;
            JSONArray tabs = new JSONArray();
            foreach (TabPage tp in renderControls)
            {
                // An AccessID of zero skips the right check, and a null or empty LicenseID skips
                // the license check. The second loop repeats the same test, so both loops cover
                // the same set of tabs.
                bool hasRight = tp.AccessID == 0 || AccessUtils.HasRight(this, tp.AccessID);
                bool hasLicense = string.IsNullOrEmpty(tp.LicenseID) || AccessUtils.HasLicense(this, tp.LicenseID);
                if (hasRight && hasLicense)
                    RenderTabPage(tabs, false, tp, "", ihp, count++, tp.ClientID == initialTab);
            }
            bag.Add("tabs", tabs);

            // Reset so that the div ids count permitted tabs from 1 again, matching the JSON
            // indexes; a page with client ID tp1 rendered first gets the div id tp1tab1.
            count = 1;
    
            JSONObject childControls = new JSONObject();
            foreach (TabPage tp in renderControls)
            {
                bool hasRight = (tp.AccessID == 0 || AccessUtils.HasRight(this, tp.AccessID));
                bool hasLicense = (tp.LicenseID == null || (tp.LicenseID == string.Empty) || AccessUtils.HasLicense(this, tp.LicenseID));
                if (hasRight && hasLicense)
                {
                    // tbt ties each content div back to its tab's client ID, and deco carries the
                    // content control's client ID when there is content.
                    writer.AddAttribute("tbt", tp.ClientID);
                    if (tp.Content != null)
                        writer.AddAttribute("deco", tp.Content.ClientID);
                    writer.AddAttribute("isTabPage", "true");
                    writer.AddAttribute("id", tp.ClientID.Replace(" ", "") + "tab" + count++);

                    // Every tab except the initial one starts hidden through the ui-tabs-hide
                    // class.
                    if (tp.ClientID != initialTab)
                        writer.AddAttribute("class", "ui-tabs-hide");

                    writer.AddAttribute("containerUrl", tp.PreLoadUrl);

                    writer.RenderBeginTag(HtmlTextWriterTag.Div); // hidetab

                    if (tp.Content != null)
                    {
                        // The content renders into this writer through ControlInitWithinContext,
                        // and the string that call returns is stored under the tab's client ID in
                        // childControls.
                        string cbRegister = ihp.Commands.ControlInitWithinContext(() => tp.Content.RenderControl(writer), true);
                        childControls.Add(tp.ClientID, cbRegister);
                    }
                    
                    writer.RenderEndTag(); // hide tab
                }
            }
            bag.Add("childControls", childControls);

            writer.RenderEndTag(); // tab set
        }

        /// <summary>
        /// Writes the client script that looks up the tab control with the given id, using
        /// ControlUtils with the tab kind.
        /// </summary>
        public static void StartTabChanges(HtmlTextWriter writer, string id)
        {
            ControlUtils.RenderFindControlScript(writer, "tab", id);
        }

        /// <summary>
        /// Function to apply stored user preferences to a set of controls.  Preferences
        /// will be consumed individually by the controls.
        /// </summary>
        /// <param name="prefs">Preferences to be applied</param>
        public bool ApplyPreferences(Welririx.Core.Prefs.PreferenceSet prefs)
        {
            // Any set that is not TabPreferences, including null, throws ArgumentException.
            // Accepted sets are only queued and always return true; Render later applies the first
            // one that matches this pane.
            TabPreferences tabPrefs = prefs as TabPreferences;
            if (tabPrefs == null)
                throw new ArgumentException("Preferences must be of type TabPreferences", "prefs");

            _prefs.Add(tabPrefs);
            return true;
        }
        #endregion Render Methods

    }
}
