namespace Welririx.UI.Web.Controls{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.IO;
    using System.Web.UI;
    using System.Web.UI.Design;
    using System.Web.UI.WebControls;
    using System.Text;
    using System.Collections.Generic;
    using Welririx.Core.Prefs;
    using Welririx.Core;

    /// <summary>
    /// The TabPage object allows web applications to associate applets with controls embedded
    /// in TabPane objects.
    /// </summary>
    [Serializable]
    [ToolboxItem(false)]
    public class TabPage : WebControl {
        string 	m_Name;
        string  m_AppId;
        string  m_Moniker;
        string  m_Method;
        string  m_PreLoadUrl;
        Control m_Content;
        string  m_IconUrl;
        int     m_AccessID;
        string  m_LicenseID;
        string  m_SelectRule;
        bool    m_ForceReload;
        string m_TabId = "";
        bool m_BkgndLoad = true;
        private string _changedTitle = string.Empty;

        /// <summary>
        /// Id that indicates which applet contains the method that will fill this TabPage
        /// </summary>
        [Browsable(false)]
        public string AppletId {
            get { return m_AppId; }
            set {m_AppId = value; }
        }
        /// <summary>
        /// Returns the (potentially) changed title that is displayed to the user
        /// </summary>
        public string VisibleTitle {
            // An empty or null retitle from a preference falls back to Title, so a preference
            // cannot blank out a tab's heading.
            get { if (!string.IsNullOrEmpty(_changedTitle)) return _changedTitle; return this.Title;}
        }

        /// <summary>
        /// Url used to access the file that contains the content for the TabPage.  One alternative
        /// to this is to create a control and set the Content property of the TabPage.
        /// </summary>
        [Browsable(false)]
        public string PreLoadUrl {
            get { return m_PreLoadUrl; }
            set {m_PreLoadUrl = value; }
        }

        /// <summary>
        /// Title for the tab
        /// </summary>
        [Description("Title for the tab")]
        [Category("Welririx")]
        [DefaultValue("")]
        public string Title {
            get {return m_Name; }
            set {m_Name=value; }
        }

        /// <summary>
        /// Id for the tab
        /// </summary>
        [Description("Tab Id")]
        [Category("Welririx")]
        public string TabId
        {
            get { return m_TabId; }
            set { this.m_TabId = value; }
        }

        /// <summary>
        /// Url for the icon that is displayed on the TabPage heading
        /// </summary>
        [Description("Relative URL for the tab icon")]
        [Category("Welririx")]
        [DefaultValue("")]
        public string Icon {
            get {return m_IconUrl; }
            set {m_IconUrl=value; }
        }

        /// <summary>
        /// Moniker for the applet responsible for filling the tab contents
        /// </summary>
        [Category("Welririx")]
        [DefaultValue("")]
        [Description("Moniker for the applet responsible for filling the tab contents")]
        public string Moniker {
            get {return m_Moniker; }
            set {m_Moniker=value; }
        }

        /// <summary>
        /// Name of the method (on the applet) responsible for filling the tab contents
        /// </summary>
        [Description("Applet method responsible for filling the tab contents")]
        [Category("Welririx")]
        [DefaultValue("")]
        public string Method {
            get {return m_Method; }
            set {m_Method=value; }
        }

        /// <summary>
        /// Reference to the control contained in this tab.  Setting this property
        /// automatically adds the control.
        /// </summary>
        [Browsable(false)]
        public Control Content
        {
            get { return m_Content; }
            set { 
                m_Content = value;
                // A null assignment clears the reference but leaves any previously added control
                // in Controls.
                if(m_Content != null)
                    Controls.Add(m_Content);
            }
        }


        /// <summary>
        /// Indicates whether the tab should reload itself when clicked or only when the tab switches from being hidden to being shown.
        /// </summary>
        [Browsable(false)]
        public bool ForceReload
        {
            get { return m_ForceReload; }
            set { m_ForceReload = value; }
        }
        /// <summary>
        /// Associated rights for the tab
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(0)]
        [Description("Allows the tab to display based on user rights")]
        public int AccessID {
            get {return m_AccessID; }
            set {m_AccessID=value; }
        }

        /// <summary>
        /// Allows the background to load itself in the background when the page finishes loading.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(true)]
        [Description("Allows the tab to load itself in the background")]
        public bool AllowBackgroundLoad
        {
            get { return this.m_BkgndLoad; }
            set { this.m_BkgndLoad = value; }
        }
        /// <summary>
        /// Determines the name of the rule that is executed when this tab is selected.
        /// 'null' indicates that no rule will be called (default).
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(null)]
        [Description("Determines the rule that is called when the tab is selected")]
        public string OnSelectRule {
            get { return m_SelectRule; }
            set { m_SelectRule=value; }
        }

        // License required for this tab
        public string LicenseID {
            get { return m_LicenseID; }
            set { m_LicenseID=value; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same width as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new Unit Width
        {
            get {return base.Width; }
            set {base.Width=value; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same height as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new Unit Height {
            get {return base.Height; }
            set {base.Height=value; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same BackColor as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new Color BackColor {
            get {return base.BackColor; }
            set {base.BackColor=value; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same BorderColor as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new Color BorderColor {
            get {return base.BorderColor; }
            set {base.BorderColor=value; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same ForeColor as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new Color ForeColor {
            get {return base.ForeColor; }
            set {base.ForeColor=value; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same CssClass as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new string CssClass {
            get {return base.CssClass; }
            set {base.CssClass=value; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same BorderWidth as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new Unit BorderWidth {
            get {return base.BorderWidth; }
            set {base.BorderWidth=value; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same BorderStyle as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new BorderStyle BorderStyle {
            get {return base.BorderStyle; }
            set {base.BorderStyle=value; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same Font as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new FontInfo Font {
            get {return base.Font; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same AccessKey as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new string AccessKey {
            get {return base.AccessKey; }
            set {base.AccessKey =value; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same EnableViewState as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new bool EnableViewState {
            get {return base.EnableViewState; }
            set {base.EnableViewState=value; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same TabIndex as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new short TabIndex
        {
            get { return base.TabIndex; }
            set { base.TabIndex = value; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same Visibility as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new bool Visible {
            get {return base.Visible; }
            set {base.Visible=value; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same Enabled status as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new bool Enabled {
            get {return base.Enabled; }
            set {base.Enabled=value; }
        }

        /// <summary>
        /// This property is ignored.  All tabs have the same ToolTip as their
        /// containing TabPane.
        /// </summary>
        [Browsable(false)]
        public new string ToolTip {
            get {return base.ToolTip; }
            set {base.ToolTip=value; }
        }

        /// <summary>
        /// C-tor
        /// </summary>
        public TabPage() : base() {
            m_AppId = null;
            m_Moniker = null;
            m_Method = null;
            m_Name = null;
        }

        /// <summary>
        /// C-tor
        /// </summary>
        /// <param name="name">Name of the tab</param>
        public TabPage(string name) : base() {
            m_Name=name;
            m_AppId = null;
            m_Moniker = null;
            m_Method = null;
        }

        /// <summary>
        /// This function sets the ContainsSwappableItems of the containing Page object to true,
        /// so that it will appropriately respond to PostBack events.
        /// <seealso cref="Page.ContainsSwappableItems" />
        /// <param name="ea">EventArgs passed automatically by the framework</param>
        /// </summary>
        protected override void OnLoad(EventArgs ea) {
            base.OnLoad(ea);
            // When the hosting Welririx page has Proceed set to false, the page is not marked as
            // holding swappable items.
            if(Page!=null && Page is Welririx.UI.Web.Controls.Page && !((Welririx.UI.Web.Controls.Page) Page).Proceed)
                return;
            if (Page is Welririx.UI.Web.Controls.Page)
            {
                ((Welririx.UI.Web.Controls.Page)this.Page).ContainsSwappableItems = true;
            }
            else if (!(Page is IWelririxPage))
            {
                // A page that is neither type still gets the tab loaded, but the mismatch is
                // logged because Render casts the page to IWelririxPage.
                ServerApplication.LogEntry(ResultSeverity.Error , "TabPage encountered on a page that is not a Welririx.UI.Web.Controls.Page or a IWelririxPage");
            }
        }

        /// <summary>
        /// Creates an instance of the specified .ascx file so that
        /// the TabPage can be populated programatically (and cause minimal page refresh from client)
        /// </summary>
        /// <param name="url">Relative path to the .ascx file to instantiate</param>
        /// <returns>Result object</returns>
        public Result LoadContent(string url) {
            Result res=Result.Success;

            // Content loads at most once, so a second call with a different url is ignored and
            // returns Success while m_PreLoadUrl keeps the first url.
            if(m_Content==null) {
                try {
                    if (ServerApplication.IsLogging(ResultSeverity.Trace , "TabPage.LoadContent"))
                        ServerApplication.LogEntry("TabPage.LoadContent", ResultSeverity.Trace, 0, "Started LoadContent(" + url + ")");
                    // The url is stored before loading, so it stays set even when LoadControl
                    // throws or returns null.
                    m_PreLoadUrl = url;
                    m_Content = Page.LoadControl(url);
                    if (m_Content != null)
                        this.Controls.Add(m_Content);
                    if(m_Content==null)
                        res=new Result(30410, ResultSeverity.Error, "Could not load contents at " + url);
                    else
                        if(ServerApplication.IsLogging(ResultSeverity.Trace, "TabPage.LoadContent"))
                            ServerApplication.LogEntry("TabPage.LoadContent", ResultSeverity.Trace, 0, "Finished LoadContent(" + url + ")");
                }
                catch (Exception ex) {
                    // Exceptions are folded into the returned Result instead of propagating, so
                    // callers must check the result to see a failed load.
                    res=new Result(30410, ResultSeverity.Exception, "Exception attempting to load contents " + url , ex);
                }
            }

            return res;
        }

        public void ApplyPreference(TabPreference pref)
        {
           
           // Only the title is applied here, and it changes VisibleTitle, not Title, so the
           // original title stays available for matching in findTab.
           this._changedTitle = pref.title;
        }
        /// <summary>
        /// Writes a script to the client on order to call a Javascript library method which inserts the HTML for
        /// this TabPage object into the correct tab area. If any controls have been created via LoadContent(string),
        /// this method will also output an array of client string references for these controls.
        /// </summary>
        /// <param name="writer">HTML stream where script is rendered</param>
        protected override void Render(HtmlTextWriter writer) {
            // This cast yields null on a page that is not an IWelririxPage, and both page.Commands
            // and AddCommand then dereference it.
            IWelririxPage page = (Page as IWelririxPage); 

            StringBuilder sb = new StringBuilder();

            // AccessID 0 means no right is required. A tab the user lacks rights for emits no
            // script at all, though an empty command is still added.
            if (m_AccessID == 0 || AccessUtils.HasRight(this, m_AccessID)) {
                // Values go between single quotes, with the title and rule escaped for the
                // script string. The raw Title is sent, not VisibleTitle.
                sb.AppendFormat("tab.TabAdd('{0}','{1}','{2}','{3}','{4}','{5}','{6}');" ,
                    JSUtils.EscapeString(this.m_Name ?? "") , m_AppId , m_Moniker , m_Method , m_IconUrl , this.ClientID , JSUtils.EscapeString(this.m_SelectRule ?? ""));

                if (m_Content != null)
                {
                    StringBuilder contents = new StringBuilder();
                    TextWriter stringWriter = new StringWriter(contents);
                    HtmlTextWriter htw = new HtmlTextWriter(stringWriter);
                    // The content is rendered inside the command context so the init script for
                    // its child controls is captured and sent together with the HTML.
                    string controlInitScript = page.Commands.ControlInitWithinContext(() =>
                    {
                        m_Content.RenderControl(htw);
                    },false);
                    // The tab's name is passed as the id argument of GetTabContents. A tab with
                    // content but an empty name is still filled under an empty id.
                    sb.Append(GetTabContents(this.m_Name, contents.ToString(), controlInitScript, m_PreLoadUrl));
                }
            }

            (page).AddCommand(new CmdRenderScript(sb.ToString()));
        }

        /// <summary>
        /// Writes a script to the client in order to populate a tab control
        /// </summary>
        /// <param name="writer">HTML stream where scrip is rendered</param>
        /// <param name="id">Client ID to associate with the tab contents</param>
        /// <param name="content">HTML content to insert in the tab</param>
        /// <param name="controls">JS array that contains references to controls inside the newly added HTML</param>
        /// <param name="url">URL from which the tab was loaded</param>
        public static void FillTab(HtmlTextWriter writer, string id, string content, string controls , string url) {
            writer.WriteLine(GetTabContents(id, content, controls, url));
        }

        /// <summary>
        /// Builds the client script for one tab. Empty or null content gives an empty string, so no
        /// TabFill call is made.
        /// </summary>
        public static string GetTabContents(string id, string content, string controls, string url)
        {
            StringBuilder script = new StringBuilder();
            if (content != null && content.Length > 0)
            {
               String buff;
                StringCollection urls, tags;

                // The content is trimmed and escaped before parsing, so buff and the urls and tags
                // lists are already escaped for a single-quoted script string.
                JSUtils.ParseContent(out buff, out urls, out tags, JSUtils.EscapeString(content.Trim()));

                script.AppendFormat("tab.TabFill('{0}',\n'{1}'\n,{2}", JSUtils.EscapeString(id), buff, '[');
                // urls and tags are read by the same index, so ParseContent must return them with
                // equal counts.
                for (int i = 0; i < urls.Count; i++)
                {
                    if (i > 0)
                        script.Append("\n,");
                    // Each entry joins a url with its tag into one string, for example 'a.js' and
                    // '#x' give 'a.js#x'.
                    script.AppendFormat("'{0}{1}'", urls[i], tags[i]);
                }
                // controls is written as raw script, so it must already be a valid expression such
                // as a JS array. The url, by contrast, is quoted but not escaped.
                script.Append( "], " + controls + ", '" + url + "');");
                if (ServerApplication.SysConfig.TabBkgndLoad)
                {
                    // A system-wide setting starts background loading 100 ms after the fill. The
                    // per-tab AllowBackgroundLoad is not checked here.
                    script.AppendFormat("setTimeout('cview.TabLoadBackground('+GetCtrlStringRef(tab)+');',100);");
                }
            }

            return script.ToString();
        }

    }

    /// <summary>
    /// Serializable collection of TabPage objects
    /// This class is used to ensure that changes to the TabPane tabs are persisted across postbacks
    /// </summary>
    [Serializable]
    public class TabPageCollection : CollectionBase, IStateManager
    {
        // TabPane that owns this collection
        private TabPane m_Parent;

        // Flag is set to true when the page hosting the TabPane request its to start saving its ViewState
        private bool m_Track;

        public bool IsTrackingViewState
        {
            get { return m_Track; }
        }

        // Indexed operator
        public TabPage this[int idx] 
        {
            get { return (TabPage)List[idx]; }
            set { List[idx] = value; }
        }
        public TabPage this[string id]
        {
          get {
                TabPage tp = null;
                foreach (TabPage t in this.List)
                {
                    if (t.ID == id)
                    {
                        tp = t;
                        break;
                    }
                       
                }
                return tp;
            }
        }

        public string UniquePreferenceID
        {
            get
            {
                List<string> initIDs = new List<string>();
                foreach (TabPage tp in this)
                {
                    // TabId takes priority over the control ID. Changing either one changes the
                    // preference key and orphans any saved preferences.
                    initIDs.Add(string.IsNullOrWhiteSpace(tp.TabId) ? tp.ID : tp.TabId);
                }

                return ControlPreferenceService.GetUniqueID(initIDs);
            }
        }

        // Ctor for a tab collection associated with a TabPane
        public TabPageCollection(TabPane par)
        {
            m_Parent = par;
        }

        public int Add(TabPage tp)
        {
            if (m_Parent != null)
            {
                // The page is added to the parent's controls before its Title and ID are set.
                // ASP.NET records the ID when the control joins the tree, so a page added without
                // an ID gets an auto ID that is replaced below.
                m_Parent.Controls.Add(tp);

                if (tp.Title == null)
                        tp.Title = "Tab" + m_Parent.Pages.Count;

                if (string.IsNullOrWhiteSpace(tp.ID))
                {
                    string encodedTitle, id;
                    // Non-word characters are stripped, so "My Tab!" with pane "tp1" gives
                    // "MyTab_tp1". Tabs whose titles differ only in punctuation get the same ID.
                    encodedTitle = System.Text.RegularExpressions.Regex.Replace(tp.Title, @"\W", "");
                    id = encodedTitle + "_" + m_Parent.ID;
                    tp.ID = id;
                }
            }
            
            return List.Add(tp);
        }
        public void Remove(TabPage tp)
        {
            if (m_Parent != null)
                m_Parent.Controls.Remove(tp);
            List.Remove(tp);
        }

        public void TrackViewState()
        {
            m_Track = true;
        }

        public void LoadViewState(object state)
        {
            List.Clear();
            // Restored pages are re-added to the parent's controls so they render again after a
            // postback.
            foreach (TabPage tp in (IList)state)
            {
                if (m_Parent != null)
                    m_Parent.Controls.Add(tp);
                this.List.Add(tp);
            }
        }

        public object SaveViewState()
        {
            // The live inner list is returned, not a copy, so the state reflects later changes
            // until it is serialized.
            return List;
        }
       
        private TabPage findTab(String id,String title)
        {
            foreach (TabPage tp in List)
            {
                
                // Entries without an id never match, even when their title would.
                if (tp != null && id != null)
                {
                  bool somethingMatched = false;
                  String idFromPage = !String.IsNullOrEmpty(tp.TabId) ? tp.TabId : tp.ID;
                 
                    if (!String.IsNullOrEmpty(idFromPage))
                    {
                      // Ids from saved preferences may carry a prefix, so a match is also accepted
                      // when the saved id ends with "_" plus this page's control ID.
                      if(idFromPage==id || id.EndsWith("_" + tp.ID)) //identifier may be encoded in id, so check that too
                        somethingMatched = true;
                    }
                    // Title matching is tried only after id matching fails, so with duplicate
                    // titles the first page in list order wins.
                    if (!somethingMatched) //check title if identifier matching failed
                    {
                       if (tp.Title == title)
                       somethingMatched = true;
                    }
                    if (somethingMatched)
                      return tp;
                }
            }
            return null;
        }
     


       /// <summary>
       /// Returns null when prefs is null. Otherwise it returns the matched pages in preference
       /// order, followed by any unmatched pages in their current order. The collection itself is
       /// not reordered.
       /// </summary>
       public ICollection ApplyPreferences(TabPreferences prefs)
       {
           List<TabPage> reorderedPages = null;

           if (prefs != null)
           {
               reorderedPages = new List<TabPage>();
               foreach (TabPreference pref in prefs.Tabs)
               {
                   TabPage page = findTab(pref.id,pref.title);
                   // A preference for a page that no longer exists is dropped. A page matched by
                   // two preferences is added twice and has the later title applied.
                   if (page != null)
                   {
                       page.ApplyPreference(pref);
                       reorderedPages.Add(page);
                   }
               }

               // in case there are stale entries in tab list
               foreach (TabPage page in this.List)
               {
                   // Pages with no preference entry, such as newly added tabs, are appended so
                   // none are lost.
                   if (!reorderedPages.Contains(page))
                       reorderedPages.Add(page);
               }
           }

           return reorderedPages;
       }
    }
}
