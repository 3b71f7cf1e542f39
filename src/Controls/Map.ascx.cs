/*
 * Provides a map placeholder whose content is built on the client. Render writes an empty div with
 * the control's ClientID and, when the map license check passes, registers a command bag
 * describing the map with the page. That bag carries display flags, a configuration object from
 * GetConfiguration and, if State is set, the state converted to a string by its type converter.
 * Value exposes State so the control can be read and set as a value control. A static helper turns
 * configured map drawer items into menu commands, and MapDesigner draws a placeholder box at
 * design time.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Security;
using Welririx.GIS;
using System.Web.UI.Design;
using Welririx.Core.Logging;
using Welririx.Core.ConfigurationNew.Derived.GIS;

namespace Welririx.UI.Web.Controls
{
    [ToolboxData("<{0}:Map runat=server></{0}:Map>")]
    [Designer(typeof(MapDesigner))]
    public class Map : WebControl, IValueControl
    {
        public const string ElementName = "DIV";
        private const string LICENSENAME = "GIS Map Drawer";
        private const string MAP_VISUALAPPLETRULE = "OpenMapWindow";

        /// <summary>
        /// Compact legend and compact navigation bar start on, searching starts off, and the map
        /// initialises immediately.
        /// </summary>
        public Map()
        {
            HasCompactLegend = true;
            HasCompactNavBar = true;
            AllowsSearching = false;
            InitMode = InitMapMode.Immediate;
        }

        private bool m_bHasHeader = true;
        /// <summary>
        /// Display map header
        /// </summary>
        [Obsolete("This Property is not available for this control")]
        [Bindable(false)]
        [DefaultValue(true)]
        [Category("MapDrawer")]
        [Description("Display map header")]
        public bool HasHeader
        {
            get { return m_bHasHeader; }
            set { m_bHasHeader = value; }
        }

        private bool m_bHasTitle = true;
        /// <summary>
        /// Display map title
        /// </summary>
        [Obsolete("This Property is not available for this control")]
        [Bindable(false)]
        [DefaultValue(true)]
        [Category("MapDrawer")]
        [Description("Display map title")]
        public bool HasTitle
        {
            get { return m_bHasTitle; }
            set { m_bHasTitle = value; }
        }
        /// <summary>
        /// Allow the map to perform interactive searching
        /// </summary>
        [Bindable(false)]
        [Category("MapDrawer")]
        [DefaultValue(false)]
        [Description("Allow the map to perform interactive searching")]
        public bool AllowsSearching { get; set; }

        /// <summary>
        /// Display compact navigation controls
        /// </summary>
        [Bindable(false)]
        [Category("MapDrawer")]
        [DefaultValue(false)]
        [Description("Display compact navigation controls")]
        public bool HasCompactNavBar { get; set; }
        /// <summary>
        /// Display compact legend contents
        /// </summary>
        [Bindable(false)]
        [Category("MapDrawer")]
        [DefaultValue(false)]
        [Description("Display compact legend contents")]
        public bool HasCompactLegend { get; set; }
        /// <summary>
        /// Mode the map will initialize in. Defaults to immediate
        /// <see cref="InitMapMode"/>
        /// </summary>
        [Bindable(false)]
        [Category("MapDrawer")]
        [DefaultValue(false)]
        [Description("Mode the map will initialize in. Defaults to immediate")]
        public InitMapMode InitMode { get; set; }

        /// <summary>
        /// Read and written through Value; when non-null, GetControl sends it to the client as a
        /// string.
        /// </summary>
        [Browsable(false)]
        public MapState State { get; set; }

        protected override void OnInit(EventArgs ea)
        {
            base.OnInit(ea);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        /// <summary>
        /// Only checks that the MapDrawerDatasets configuration can be obtained and is the expected
        /// type. GetConfiguration calls it before reading the same configuration with a direct
        /// cast, so a missing section surfaces here as InvalidProgramException rather than as a
        /// failed cast.
        /// </summary>
        private void InitializeContentLocation()
        {
            // make sure the config context is up to date by initializing the content location configs
            MapDrawerDatasetsConfig oMapDrawerDatasetsConfig = ServerApplication.ConfigContext.GetConfig("MapDrawerDatasets") as MapDrawerDatasetsConfig;
            if (oMapDrawerDatasetsConfig == null)
            {
                throw new InvalidProgramException("Unable to obtain the map drawer datasets configuration");
            }
        }

        private JSONObject GetConfiguration(IWelririxPage ihp)
        {
            // Returns null when the current user lacks the map license, and that null is still
            // added to the bag under config by GetControl.
            if (!HasLicense(UserSecurityService.CurrentUser))
            {
                return null;
            }

            InitializeContentLocation();

            JSONObject config = new JSONObject();

            MapDrawerDatasetsConfig oMapDrawerDatasetsConfig = (MapDrawerDatasetsConfig)ServerApplication.ConfigContext.GetConfig("MapDrawerDatasets");
            // The pre.js path is built from the page's BasePath followed by Map; for example, a
            // BasePath of /app/ gives /app/Map/pre.js.
            string sPreJSPath = $"{ihp.BasePath}Map";
            // oPage must be a Page; a page that only implements IWelririxPage would cause a
            // NullReferenceException at ResolveUrl.
            Page oPage = ihp as Page;

            config
                .Add("url", $"{sPreJSPath}/pre.js")
                .Add("mapDrawerDatasets", oMapDrawerDatasetsConfig.Config)
                .Add("appPath", oPage.ResolveUrl("~/"))
                .Add("root", oPage.ResolveUrl("~/Client/Map"))
                ;

            return config;
        }

        private IBag GetControl(IWelririxPage ihp, string id)
        {
            // Builds the client description: the view id, the element id shared with the rendered
            // div, the client constructor name, the state type name, the three display flags and
            // the configuration object.
            IBag baseObj = new ControlBag("ipsMap")
            .Add("vid", ihp.ViewId)
            .Add("id", id)
            .Add("className", "MAP") // client side map constructor to use
            .Add("dataType", typeof(MapState).FullName)
            .Add("HasCompactNavBar", HasCompactNavBar)
            .Add("HasCompactLegend", HasCompactLegend)
            .Add("AllowSearching", AllowsSearching)
            .Add("config", GetConfiguration(ihp))
            ;
            if (State != null)
            {
                // The string form comes from MapState's TypeConverter and is only sent when State
                // is set.
                System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(MapState));
                object vsMapConfig = converter.ConvertTo(State, typeof(string));
                baseObj.Add("state", vsMapConfig);
            }
            return baseObj;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // add the div with the valueId as the id since the data will be set within that div from the client

            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();

            // The placeholder div is written even without a license, so the page layout is kept
            // and only the client map registration is skipped.
            if (!HasLicense(this))
                return;

            // Assumes the page implements IWelririxPage; otherwise ihp is null and this fails.
            IWelririxPage ihp = this.Page as IWelririxPage;
            //generate Map Control
            IBag control = GetControl(ihp, ClientID);
            // The page must implement IWelririxPage, because ihp is used here and in
            // GetConfiguration without a null check.
            ihp.Commands.Add(control);
        }

        /// <summary>
        /// Builds one menu command per item of the named map drawer, each running the OpenMapWindow
        /// server rule. Problems are reported through the returned Result rather than thrown, and
        /// oMCColl is always assigned, even on failure.
        /// </summary>
        public static Result GetMapDrawerItems(string p_sMapDrawerID, out MenuCommandCollection oMCColl)
        {
            Result oResult = Result.Success;
            oMCColl = new MenuCommandCollection();
            try
            {
                //Get Map Drawer Items from Config
                MapDrawerConfig oMapDrawerConfig = ServerApplication.ConfigContext.GetConfig("MapDrawer") as MapDrawerConfig;
                // A missing MapDrawer section is not reported: the result stays Success and the
                // collection stays empty. An unknown drawer id adds an error result instead.
                if (oMapDrawerConfig != null)
                {
                    MapDrawerConfigElement oMapDrawer = oMapDrawerConfig.MapDrawers.GetMapDrawer(p_sMapDrawerID);
                    if (oMapDrawer != null)
                    {
                        foreach (MapDrawerItemConfigElement oItem in oMapDrawer.Items.Items)
                        {
                            MenuCommand oCmd = new MenuCommand();
                            if (oItem.AccessId.HasValue)
                                oCmd.ViewAccessId = oItem.AccessId.Value;
                            if (!String.IsNullOrEmpty(oItem.License))
                                oCmd.ViewLicense = oItem.License;

                            oCmd.DisplayText = oItem.Text;
                            oCmd.ServerRule = MAP_VISUALAPPLETRULE;
                            // Joins the drawer id and item id with -_-; for example, drawer D1 and
                            // item 7 give D1-_-7.
                            oCmd.ServerRuleParameter = p_sMapDrawerID + "-_-" + oItem.ID;
                            oMCColl.Add(oCmd);
                        }
                    }
                    else
                    {
                        oResult += new Result(0, ResultSeverity.Error, String.Format("Config Error. MapDrawerID: {0} not found.", p_sMapDrawerID));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is folded into the result with its message; commands added before
                // the failure remain in oMCColl.
                oResult += new Result(0, ResultSeverity.Error, String.Format("Exception in GetMapDrawerItems. Possible config error for MapDrawerID: {0}. {1}", p_sMapDrawerID, ex.Message));
            }
            return oResult;
        }

        /// <summary>
        /// Render uses this overload, which checks through AccessUtils for a given control;
        /// GetConfiguration uses the overload below, which asks the current user directly.
        /// </summary>
        public static bool HasLicense(Control oCtrl)
        {
            return AccessUtils.HasLicense(oCtrl, LICENSENAME);
        }

        public static bool HasLicense(IAccessUser CurrentUser)
        {
            return CurrentUser.HasLicense(LICENSENAME);
        }

        [Browsable(false)]
        public object Value
        {
            get
            {
                return this.State;
            }
            set
            {
                // The setter casts, so assigning an object that is not a MapState throws
                // InvalidCastException.
                this.State = (MapState)value;
            }
        }
    }

    public class MapDesigner : ControlDesigner
    {
        public override string GetDesignTimeHtml()
        {
            // Draws an absolutely placed bordered table at the control's LEFT and TOP style values
            // and its width and height, showing the ClientID in its single cell.
            Map c = Component as Map;
            return $"<table style='position:absolute; left:{c.Style["LEFT"]};top:{c.Style["TOP"]};' border=1 cellpadding=0 cellspacing=0 width={c.Width} height={c.Height}><tr><td width={c.Width} height={c.Height}>{c.ClientID}</td></tr></table>";
        }
    }
}
