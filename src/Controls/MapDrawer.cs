/*
 * Defines a toolbar button control that opens a map drawer window only for users holding its
 * license, along with a plain data holder for map call items and string constants used when
 * generating map images. The constructor fixes the click rule, the single image used for all
 * states and the tooltip, while many inherited button properties are overridden only to hide them
 * from designers and binding, passing straight through to the base. During rendering the license
 * is checked each time: licensed requests get the normal button, others get an empty div and a
 * logged warning. Static helpers save an agency XML document to the configured customization file
 * and build linear viewer image URLs.
 */
using System;
using System.Xml;
using System.Configuration;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Design;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.Design;
using System.Web.UI.Design.WebControls;
using System.Web.UI.Adapters;
using System.Web.Mail;
using System.Web.Caching;
using System.Web.Configuration;
using System.Net.Mail;
using Welririx.Core;
using Welririx.Core.AccessControl;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Plain field holder with no behaviour; the location defaults are half of double.MaxValue or
    /// double.MinValue, so the from-distance starts hugely positive and the offset and to-distance
    /// start hugely negative until a caller sets them.
    /// </summary>
    public class DirectMapDrawerCallItem
    {
        public object Key;
        public string Moniker;

        public double LocationFromDistance    = double.MaxValue / 2;
        public double LocationOffset          = double.MinValue / 2;
        public double LocationToDistance      = double.MinValue / 2;
    }

    [ToolboxData("<{0}:MapDrawer runat=server></{0}:MapDrawer>")]
    [ParseChildren(true)]
    [Designer(typeof(ButtonDesigner))]
    [PersistChildren(false)]
    [DefaultProperty("Text")]
    [ToolboxItem(false)]
    public class MapDrawer : Button
    {
        public MapDrawer()
        {
            // The click rule is set only here; the ClickRuleId override below just forwards to the
            // base, so this value stays unless code assigns it later.
            this.ClickRuleId = "OpenMapDrawerWindow";

            // All three image states use the same picture, so hovering or pressing does not change
            // the button's look.
            this.OverImageUrl = "MapDrawer.gif";
            this.UpImageUrl = "MapDrawer.gif";
            this.DownImageUrl = "MapDrawer.gif";

            this.PredefinedType = PredefinedButtons.NotAPredefinedButton;
            this.TooltipText = "MapDrawer";
        }

        #region implementation detail

        /// <summary>
        /// Looks up the customization file name registered under "MapDrawer" and prefixes a slash
        /// so it can be appended to an application path, e.g. "drawer.xml" becomes "/drawer.xml"; a
        /// null or empty name yields null.
        /// </summary>
        private static string CustomFile
        {
            get
            {
                string result = (ServerApplication.SysConfig.GetConfigurationCustomizationFileName("MapDrawer"));

                if (result != null && result.Length > 0)
                    result = "/" + result;
                else
                    result = null;

                return result;
            }
        }

        #endregion

        #region public properties

        /// <summary>
        /// Starts empty and is stored without any checks.
        /// </summary>
        private string m_MapDrawerID = "";
        [Bindable(false)]
        [Category("MapDrawer")]
        [DefaultValue("GiveMeAUniqueID")]
        [Description("Unique map drawer ID - must be supported in the map drawer configuration file.")]
        public string MapDrawerID
        {
            get { return m_MapDrawerID; }
            set { m_MapDrawerID = value; }
        }

        /// <summary>
        /// Reads always return an empty string and assigned values are discarded, so nothing is
        /// kept between requests.
        /// </summary>
        [Category("MapDrawer")]
        [Description("Extended properties for the MapDrawers.")]
        public string ExtendedSettings
        {
            get { return ""; }
            set { return; }
        }

        #endregion

        /// <summary>
        /// String concatenation treats a null CustomFile as empty, so when no customization file is
        /// configured the save target is AppFilePath itself. Success is returned whenever Save
        /// returns; exceptions from Save are not caught here.
        /// </summary>
        public static Result UpdateAgencyExtentionDOM(string AppFilePath, XmlDocument AgencyDOM)
        {            
            Result resultMess = Result.Success;

            string inCustomFile = AppFilePath + CustomFile;

            AgencyDOM.Save(inCustomFile);

            return resultMess;
        }
        
        /// <summary>
        /// Builds path + viewer page + query string; e.g. path "/app", key "A1", begin 0, end 1.5,
        /// width 200, height 50, thumbnail true gives
        /// "/app/Core/MapDrawerApplet/LinearViewerImage.aspx?assetid=A1&amp;begin=0&amp;end=1.5&amp;width=200&amp;height=50&amp;thumb=True".
        /// </summary>
        internal static string GetLinearAssetViewerMapURL(string path,
                                                          string m_AssetKey,
                                                          double imageBeginLineage,
                                                          double imageEndLineage,
                                                          float imageWidth,
                                                          float imageHeight,
                                                          bool thumbnail)
        {
            return string.Format("{5}{6}?assetid={0}&begin={1}&end={2}&width={3}&height={4}&thumb={7}",
                           m_AssetKey, imageBeginLineage, imageEndLineage,
                           imageWidth, imageHeight, path, LinearViewerGeneratorPath, thumbnail
                           );
        }

        /// <summary>
        /// Both overloads check the same license name; this one resolves the user through the
        /// control, the next asks the given user directly.
        /// </summary>
        public static bool HasLicense(System.Web.UI.Control oCtrl)
        {
            return AccessUtils.HasLicense(oCtrl, LICENSENAME);
        }
        public static bool HasLicense(IAccessUser CurrentUser)
        {
            return CurrentUser.HasLicense(LICENSENAME);
        }

        /// <summary>
        /// The license is checked on every render, so losing it takes effect on the next request
        /// without reloading the control.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {         
            if (HasLicense(this))
            {
                base.Render(output);
            }
            else
            {
                // Writing the control's ClientID on the empty div keeps an element with that id in
                // the page even when the button itself is not rendered.
                output.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
                output.RenderBeginTag(HtmlTextWriterTag.Div);                
                output.RenderEndTag();

                // Logged on each unlicensed render, so a page shown repeatedly without the license
                // adds one warning per request.
                ServerApplication.LogEntry("MapDrawer", ResultSeverity.Warning, 0, "License not found or No MapDrawerPreference is defined (no user preference and no product preference).");
            }
                
        }

        #region not defined

        /// <summary>
        /// Each override in this region forwards directly to the base; Browsable(false) and
        /// Bindable(false) hide it from designers and data binding, and Obsolete without the error
        /// flag makes outside use a compiler warning rather than an error.
        /// </summary>
        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override String Text
        {
            get { return base.Text; } set { base.Text = value; }
        }
        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override String UpImageUrl
        {
            get { return base.UpImageUrl; } set { base.UpImageUrl = value; }
        }
        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override String DownImageUrl
        {
            get { return base.DownImageUrl; } set { base.DownImageUrl = value; }
        }
        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override String OverImageUrl
        {
            get { return base.OverImageUrl; } set { base.OverImageUrl = value; }
        }
        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override String InactiveImageUrl
        {
            get { return base.InactiveImageUrl; } set { base.InactiveImageUrl = value; }
        }
        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override String FocussedImageUrl
        {
            get { return base.FocussedImageUrl; } set { base.FocussedImageUrl = value; }
        }
        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override String FocussedOverImageUrl
        {
            get { return base.FocussedOverImageUrl; } set { base.FocussedOverImageUrl = value; }
        }
        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override String ClickRuleId
        {
            get { return base.ClickRuleId; } set { base.ClickRuleId = value; }
        }
        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override String JavaScriptRule
        {
            get { return base.JavaScriptRule; } set { base.JavaScriptRule = value; }
        }
        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override Boolean ValidatesPageControls
        {
            get { return base.ValidatesPageControls; } set { base.ValidatesPageControls = value; }
        }
        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override Button.PredefinedButtons PredefinedType
        {
            get { return base.PredefinedType; } set { base.PredefinedType = value; }
        }
        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override MenuCommandCollection ContextMenu
        {
            // Only a getter is exposed, matching the base member, so the menu collection cannot be
            // replaced through this control.
            get { return base.ContextMenu; }
        }
        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override String ServerRuleParameter
        {
            get {  return base.ServerRuleParameter; } set { base.ServerRuleParameter = value; }
        }
        #endregion

        public const string ElementName = "MAPDRAWER";
        /// <summary>
        /// Delimiter string used to separate values packed into a server rule parameter.
        /// </summary>
        public static string SERVERRULEPARAMDEL = "@@@@";
        /// <summary>
        /// Page paths are relative to the application root; GetLinearAssetViewerMapURL prepends the
        /// caller's path to the viewer path.
        /// </summary>
        protected static string MAPDRAWERMAPGENERATORPATH = "/Core/MapDrawer/MapDrawerImage.aspx";
        protected static string LinearViewerGeneratorPath = "/Core/MapDrawerApplet/LinearViewerImage.aspx";
        public static string MAPDRAWERCONFIGFILE = "MapDrawer Configuration File";
        public static string ADDEDPATHTOICONS = "MapDrawer/MapIcons/";

        /// <summary>
        /// Single license name shared by both HasLicense overloads, so renaming it changes the
        /// check everywhere in this control.
        /// </summary>
        private static readonly string LICENSENAME = "GIS Map Drawer";
    }

    /// <summary>
    /// Static names only; the private constructor prevents creating instances. They name the
    /// generator's parameter collection, its PARAM element and that element's id and val
    /// attributes.
    /// </summary>
    public class MapDrawerMapGenerationConstants
    {
        private MapDrawerMapGenerationConstants(){}
        public static string GENERATORPARAMID = "params";
        public static string GENERATORPARAMNODE = "PARAM";
        public static string GENERATORPARAMNODEIDATTR = "id";
        public static string GENERATORPARAMNODEVALATTR = "val";
    }
}
