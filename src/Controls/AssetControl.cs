/*
 * Builds, during pre-render, a composite asset picker: a label, a type selector when more than one
 * asset type applies, a hidden type-code edit box, and a user control container that hosts the
 * chosen type's applet. GetAssets resolves an IAssetList from the list ID plus any extra type
 * numbers and returns its purchased asset types. LoadAssetContent reads that list and creates the
 * child controls, passing layout widths to AddUserControlContainer so the container sits beside or
 * below the label or selector. Render then posts the control's ID and position to the page as a
 * command bag. LoadAssetContent runs at most once per instance, guarded by m_IsLoaded, and
 * GetDropDownItem looks up its child controls by ID, so it only acts after loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Text;

using System.Drawing.Design;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;

using System.ComponentModel;


using Welririx.Core;

using Welririx.Core.Business;
using Welririx.Core.Logging;

using Welririx.UI.Web.Controls;
using Welririx.AssetManagement;



namespace Welririx.UI.Web.Controls
{
    [
        PersistChildren(false),
        ParseChildren(false),
        DefaultProperty("AssetListID"),
        Designer(typeof(AssetControlDesigner)),
        ToolboxData("<{0}:AssetControl runat=server></{0}:AssetControl>")
    ]
    public partial class AssetControl : WebControl, ITabStop, IContainerControl
    {
        public new const string ElementName = "ASSETCONTROL";
        /// <summary>
        /// Public static and mutable, so a change applies to every instance in the application
        /// domain; LoadAssetContent uses it as the selector's pixel width, and it enters the
        /// container's left offset in the multi-type layout.
        /// </summary>
        public static int DropDownListWidth = 215;

        private Unit m_LabelOffset;
        private bool m_AssetRequired = false;
        private bool m_AssetTypeRequired = false;
        private bool m_DisabledCanEdit = false;
        private bool m_HasBuilding = false;
        private bool m_HasRoadway = false;
        private bool m_HasLinearDistance = false;
        private bool m_HasDescriptionDisplay = false;
        private bool m_RoadwayHasFeatures = false;
        private bool m_AlwaysDisplayDDB = false;
        /// <summary>
        /// Set at the end of LoadAssetContent so that OnPreRender builds the child controls only
        /// once per instance.
        /// </summary>
        private bool m_IsLoaded = false;
        private bool m_ManualSearch = false;
        /// <summary>
        /// AssetTypeValue is the type number used to preselect the selector and to pick the
        /// container's moniker; the single-type path of LoadAssetContent overwrites it with that
        /// type's number.
        /// </summary>
        public int AssetKeyValue = 0;
        public int AssetTypeValue = 0;


        // defaults
        private string m_AssetListID = "*";
        /// <summary>
        /// Comma-separated type numbers; when non-blank it takes precedence over AssetTypeCode in
        /// GetAssets.
        /// </summary>
        private string m_AssetTypeList = "";
        private string m_UCCID = "";
        private string m_LabelText = "";
        private string m_OnTypeSelectRule = "";
        private string m_OnReturnFromPopupRule = "";
        private string m_OnTextChangedRule = "";

        private bool m_IsEnabled = true;
        private int m_AssetTypeCode = 1;
        private short m_DDBMaxRows = 20;
        private bool m_EnableViewer = true;
        /// <summary>
        /// Pixel height used for the container and the design-time table when HasDescriptionDisplay
        /// is true, in place of the control's own Height.
        /// </summary>
        protected int m_HeightWithDescription = 90;

        private string m_Bind_Asset = "";
        private string m_Bind_Moniker = "";
        private string m_Bind_AssetTypeCode = "";
        private string m_Bind_FeatType = "";
        private string m_Bind_FeatKey = "";
        /// <summary>
        /// Placeholder moniker for "no type chosen": the blank selector item's value, the
        /// selector's default when AssetTypeValue is 0, and the container's moniker until a type is
        /// resolved.
        /// </summary>
        private string m_NullApplet = "Welririx.AssetManagement.AssetControl_NULLApplet";
        private string m_DefaultUnitTypes = "";
        private string m_ViewLicense = "";

        private bool m_Visible = true;

        [
            Category("Appearance"),
            Description("Whether this control is initially visible.")
        ]
        public new bool Visible
        {
            // Hides WebControl.Visible, so setting it stores only this flag without changing the
            // base property; OnPreRender and IsTabStop read this flag.
            get { return m_Visible; }
            set { m_Visible = value; }
        }


        [
            Category("Data"),
            Description("Bind of the asset object."),
            Editor("Welririx.UI.Web.Controls.BindingEditor", "System.Drawing.Design.UITypeEditor")
        ]
        public string Bind_Asset
        {
            // Binding path of the asset object; ".AssetKey" is appended to it for the container
            // bind and for the selector's client arguments.
            get { return m_Bind_Asset; }
            set { m_Bind_Asset = value; }
        }

        [
            Category("Data"),
            Description("Bind for the Asset Type."),
            Editor("Welririx.UI.Web.Controls.BindingEditor", "System.Drawing.Design.UITypeEditor")
        ]
        public string Bind_AssetTypeCode
        {
            get { return m_Bind_AssetTypeCode; }
            set { m_Bind_AssetTypeCode = value; }
        }

        [
            Category("Data"),
            Description("Moniker."),
            Editor("Welririx.UI.Web.Controls.BindingEditor", "System.Drawing.Design.UITypeEditor")
        ]
        public string Bind_Moniker
        {
            // When empty, LoadAssetContent, AddTypeCodeEditBox and AddUserControlContainer fall
            // back to "Welririx.AssetManagement.Asset".
            get { return m_Bind_Moniker; }
            set { m_Bind_Moniker = value; }
        }

        [
            Category("Asset Type"),
            DefaultValue("*"),
            Bindable(false),
            Description("ID of an Asset List or Asset Family.")
        ]
        public virtual string AssetListID
        {
            get { return m_AssetListID; }
            set
            {
                // Null and empty both collapse to "*", so the stored value is never empty: setting
                // "" or null gives "*", while "Pumps" is kept as given.
                if (value == null)
                {
                    value = "";
                }

                if (value.Length > 0)
                {
                    m_AssetListID = value;
                }
                else
                {
                    m_AssetListID = "*";
                }
            }
        }

        [
            Category("Asset Type"),
            DefaultValue("*"),
            Bindable(false),
            Description("List of Asset Keys for the Asset List.")
        ]
        public virtual string AssetTypeList
        {
            get { return m_AssetTypeList; }
            set { m_AssetTypeList = value; }
        }

        [
            Category("Asset Type"),
            Description("The type code for this asset.  To be used by child assets only."),
            DefaultValue(1),
            Bindable(false)
        ]
        public virtual int AssetTypeCode
        {
            // Used by GetAssets only when AssetTypeList is blank, and then only if greater than 1,
            // so the default of 1 adds no extra type.
            get { return m_AssetTypeCode; }
            set { m_AssetTypeCode = value; }
        }

        [
            Category("Asset Type"),
            Description("Whether an asset type must be selected at runtime."),
            Bindable(false),
            DefaultValue(false)
        ]
        public bool AssetRequired
        {
            get { return m_AssetRequired; }
            set { m_AssetRequired = value; }
        }

        [
            Category("Asset Type"),
            Description("Whether an asset type must be selected at runtime."),
            Bindable(false),
            DefaultValue(false)
        ]
        public bool AssetTypeRequired
        {
            get { return m_AssetTypeRequired; }
            set { m_AssetTypeRequired = value; }
        }

        [
            Category("Asset Type"),
            Description(""),
            Bindable(false),
            DefaultValue(false)
        ]
        public bool DisabledCanEdit
        {
            // When true, LoadAssetContent disables the type selector while still passing the flag
            // to the selector, the container and the client arguments.
            get { return m_DisabledCanEdit; }
            set { m_DisabledCanEdit = value; }
        }
        [
            Category("Asset Type"),
            Description("true if this asset list contains the Building Asset, sets the Floor and Room properties."),
            Bindable(false),
            DefaultValue(false)
        ]
        public bool HasBuilding
        {
            get { return m_HasBuilding; }
            set { m_HasBuilding = value; }
        }
        [
            Category("Asset Type"),
            Description("true if the linear asset has the distances properties."),
            Bindable(false),
            DefaultValue(false)
        ]
        public bool HasLinearDistance
        {
            get { return m_HasLinearDistance; }
            set { m_HasLinearDistance = value; }
        }
        [
            Category("Asset Type"),
            Description("true if this asset list contains the Roadway Asset, sets the From and To properties."),
            Bindable(false),
            DefaultValue(false)
        ]
        public bool HasRoadway
        {
            get { return m_HasRoadway; }
            set { m_HasRoadway = value; }
        }

        [
            Category("Asset Type"),
            Description("The rule to run when an Asset Type is selected"),
            Bindable(false)
        ]
        public string OnTypeSelectRule
        {
            get { return m_OnTypeSelectRule; }
            set { m_OnTypeSelectRule = value; }
        }
        [
            Category("Asset Type"),
            Description("The rule to run after an Asset is selected from the popup."),
            Bindable(false)
        ]
        public string OnReturnFromPopupRule
        {
            get { return m_OnReturnFromPopupRule; }
            set { m_OnReturnFromPopupRule = value; }
        }
        [
            Category("Asset Type"),
            Description("The rule to run after an Asset ID is changed manually"),
            Bindable(false)
        ]
        public string OnTextChangedRule
        {
            get { return m_OnTextChangedRule; }
            set { m_OnTextChangedRule = value; }
        }

        [
            Category("Asset Type"),
            Bindable(false),
            Description("Enable or disable the Asset Control")
        ]
        public bool AssetControlEnabled
        {
            // Combined with DisabledCanEdit to decide whether the type selector is enabled.
            get { return m_IsEnabled; }
            set { m_IsEnabled = value; }
        }

        [Category("Welririx")]
        public string LabelText
        {
            get { return m_LabelText; }
            set { m_LabelText = value; }
        }

        [Category("Welririx")]
        public Unit LabelOffset
        {
            // Horizontal layout anchor: label width, selector left edge and container left edge
            // are all derived from this value in pixels.
            get { return m_LabelOffset; }
            set { m_LabelOffset = value; }
        }

        [
            Category("Welririx"),
            Description("The maximum number of rows to show at one time"),
            DefaultValue("20")
        ]
        public short MaxDropDownRows
        {
            get { return m_DDBMaxRows; }
            // Passed to the selector's MaxRows.
            set { m_DDBMaxRows = value; }
        }
        [
            Category("Welririx"),
            Description("true if this asset will show roadway feature selections when the asset type is Roadway"),
            Bindable(false),
            DefaultValue(false)
        ]
        public bool RoadwayHasFeatures
        {
            get { return m_RoadwayHasFeatures; }
            set { m_RoadwayHasFeatures = value; }
        }
        [
            Category("Welririx"),
            Description("true if this asset control has a display area for the asset description"),
            Bindable(false),
            DefaultValue(false)
        ]
        public bool HasDescriptionDisplay
        {
            get { return m_HasDescriptionDisplay; }
            set { m_HasDescriptionDisplay = value; }
        }

        [
            Category("Welririx"),
            DefaultValue(false),
            Bindable(false),
            Description("Binding for the Roadway Feature Type: Element-Lane-Marking")
        ]
        public string Bind_FeatureType
        {
            get { return m_Bind_FeatType; }
            set { m_Bind_FeatType = value; }
        }
        [
            Category("Welririx"),
            DefaultValue(false),
            Bindable(false),
            Description("Binding for the Roadway Feature Key")
        ]
        public string Bind_FeatureKey
        {
            get { return m_Bind_FeatKey; }
            set { m_Bind_FeatKey = value; }
        }
        [
            Category("Welririx"),
            DefaultValue(true),
            Bindable(false),
            Description("If set to true, enables the information viewer zoom property on the label.")
        ]
        public bool EnableInfoViewer
        {
            get { return m_EnableViewer; }
            set { m_EnableViewer = value; }
        }

        [
            Category("Welririx"),
            DefaultValue(""),
            Bindable(false),
            Description("The license required to view this control.")
        ]
        public string ViewLicense
        {
            get { return m_ViewLicense; }
            set { m_ViewLicense = value; }
        }

        [
            Category("Welririx"),
            DefaultValue(false),
            Bindable(false),
            Description("Search fields will not be pre-decorated if ManualSearch is set to true.")
        ]
        public bool ManualSearch
        {
            // When false on a page whose type name contains "CustomSearch", the selector and edit
            // box get search-prefixed IDs; it is also sent to the client as one of the selector's
            // arguments.
            get { return m_ManualSearch; }
            set { m_ManualSearch = value; }
        }

        [
            Category("Welririx"),
            DefaultValue(false),
            Bindable(false),
            Description("Default UnitType for Lookup search.")

        ]
        public string DefaultUnitTypes
        {
            get { return m_DefaultUnitTypes; }
            set { m_DefaultUnitTypes = value; }
        }

        [
            Category("Asset Type"),
            DefaultValue(false),
            Bindable(false),
            Description("Flag indicating if the drop down box is displayed when there is only 1 asset available.")]

        public bool AlwaysDisplayDDB
        {
            // When false and exactly one asset type is returned, LoadAssetContent skips the
            // selector and binds that type directly.
            get { return m_AlwaysDisplayDDB; }
            set { m_AlwaysDisplayDDB = value; }
        }

        [
             Category("Welririx"),
             DefaultValue(AssetControlRenderMode.Standard),
             Bindable(false),
             Description("Mode to render the asset control in.  Standard is horizontal, Vertical places each control on a new line")
        ]
        public AssetControlRenderMode DisplayMode { get; set; }

        /// <summary>
        /// Set only in Vertical mode, to the width the label or selector occupies, when
        /// AddUserControlContainer runs.
        /// </summary>
        public double ColumnWidthWhenRendered { get; private set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// Mutates state: a "*" list ID is replaced permanently with "AllAssets". Each explicit
        /// entry in AssetTypeList goes through int.Parse, so "3, 7" gives types 3 and 7
        /// (surrounding spaces are accepted), while an empty or non-numeric entry such as "3,,7"
        /// throws a FormatException. The result is the purchased types from CreateAssetTypeList.
        /// </summary>
        public IEnumerable<IAssetType> GetAssets()
        {
            // figure out a good list name if it is not set from the listhandler
            if (m_AssetListID == "*")
            {
                m_AssetListID = "AllAssets";
            }

            IAssetList assetList = ServerApplication.Resolve<IAssetList>();
            assetList.ListId = m_AssetListID;

            // If provided Asset Types isn't specified explicitly use the Asset Type Code
            if (m_AssetTypeList.Trim().Length > 0)
            {
                string[] assets = m_AssetTypeList.Split(',');
                var types = assets.Select(x => int.Parse(x));
                assetList.AdditionalTypeIds.AddRange(types);
            }
            else
            {
                if (AssetTypeCode > 1)
                {
                    assetList.AdditionalTypeIds.Add(AssetTypeCode);
                }
            }

            // create the asset list, which can be used to get info about the assets
            return assetList.CreateAssetTypeList().PurchasedAssetTypes;
        }

        // Called just before the object is rendered
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // If there is a View License and the license has not been purchased,
            // render the layout only
            var purchasedViewLicense = false;
            // License is checked only outside the designer, so at design time content is never
            // loaded and only the outer layout renders.
            if (Visible && !DesignMode && this.HasPurchasedLicense(m_ViewLicense))
            {
                purchasedViewLicense = true;
            }

            if (Visible)
            {
                // m_IsLoaded keeps a second pre-render of the same instance from adding the child
                // controls again.
                if (purchasedViewLicense && !m_IsLoaded)
                {
                    Result rc = LoadAssetContent();
                    if (!rc.IsSuccess)
                    {
                        // A failed load is reported through the page's error box rather than
                        // thrown, and the page continues rendering.
                        VisualApplet.OpenErrorBox(rc, (IWelririxPage)Page);
                    }
                }
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The bag must read POSITION, LEFT and TOP before the next lines clear them, so the
            // client receives the position through the command rather than through the rendered
            // style.
            IBag b = new ControlBag(APPLET_MONIKER);
            string url = "";
            if (Page != null) {
                url = Page.Request.Path;
            }
            b.Add("id", this.ClientID).Add("position", this.Style["POSITION"]).Add("left", this.Style["LEFT"]).Add("top", this.Style["TOP"]).Add("url", url).Add("agency", true);

            // Clearing LEFT, TOP and Z-INDEX keeps them out of the rendered style attribute,
            // leaving the command bag as the source of those values.
            Style["LEFT"] = null;
            Style["TOP"] =(String)null;
            Style["Z-INDEX"] =(String)null;
            // AddAttribute applies to the next tag opened, so it must come before base.Render to
            // land on the control's outer element.
            writer.AddAttribute("isAssetControl", "true");
            // The page is cast to IWelririxPage to queue the command, so this control assumes its
            // host page implements that interface.
            base.Render(writer);
            ((IWelririxPage)Page).Commands.Add(b);
        }

        /// <summary>
        /// Dynamically loads the Asset controls.
        /// </summary>
        public Result LoadAssetContent()
        {
            // The control's tooltip moves to the label and is cleared from the outer control so it
            // is not shown on both.
            string toolTip = this.ToolTip;
            this.ToolTip = "";

            m_UCCID = this.ID;  // calling this in the constructor, causes the NamingContainer to name the control wrongly.

            string appletMoniker = m_NullApplet;
            double ddlWidth = 0;
            double ddlHeight = 0;
            Result rc = Result.Success;

            IEnumerable<IAssetType> assets = GetAssets();
            // TOP and LEFT are normalized with pixel units before any child control copies the
            // style.
            Style["TOP"] = ServerControlUtils.AddPixels(Style["TOP"]);
            Style["LEFT"] = ServerControlUtils.AddPixels(Style["LEFT"]);

            // With no asset types, no children are added at all, though m_IsLoaded is still set
            // below.
            if (rc.IsSuccess && assets.Count() > 0)
            {
                if (m_Bind_Moniker == null || m_Bind_Moniker.Length == 0)
                {
                    m_Bind_Moniker = "Welririx.AssetManagement.Asset";
                }

                // add the label first
                Label lbl = new Label();
                lbl.ID = m_UCCID + "_lbl";

                // With the info viewer on, the label is 8 pixels narrower: a LabelOffset of 100
                // gives a label width of 92, otherwise 100.
                double newLabelOffset = (this.EnableInfoViewer ? m_LabelOffset.Value-8: m_LabelOffset.Value);
                lbl.Width = new Unit(newLabelOffset, UnitType.Pixel);
                lbl.Style.Add("POSITION", this.Style["POSITION"]);
                lbl.Text = m_LabelText;
                lbl.TextAlignmentOverride = Label.OverrideTextAlignment.right;
                lbl.ToolTip = toolTip;
                if (this.EnableInfoViewer)
                {
                    // Client script maps the label ID to its container ID by replacing "_lbl" with
                    // "_UCC", relying on the naming used in AddUserControlContainer, and queues
                    // the info viewer event for that container.
                    lbl.ClientRule = "var UccID = this.options.id.replace(/_lbl/g, \"_UCC\"); \n queueEvent( 'OnAssetInfoViewer', UccID, null, null, true );";
                }
                else
                {
                    lbl.CssClass = "AssetControlLabel";
                }
                this.Controls.Add(lbl);

                // If there is only one asset, then drop the drop down list
                if (assets.Count() == 1 && !m_AlwaysDisplayDDB)
                {

                    // bind to the first and only session
                    foreach (IAssetType curType in assets)
                    {
                        // The single type's moniker goes straight to the container and its number
                        // into AssetTypeValue, so nothing needs choosing at runtime.
                        appletMoniker = curType.AppletMoniker;
                        AssetTypeValue = curType.AssetType;

                        // ddlWidth here is the container's left anchor minus 3. With LabelOffset
                        // 100, a required asset gives 91 and a container left of 94, otherwise 97
                        // and 100.
                        if (m_AssetRequired)
                        {
                            ddlWidth = m_LabelOffset.Value - 9;
                        }
                        else
                        {
                            ddlWidth = m_LabelOffset.Value - 3;
                        }
                    }
                }
                else
                {
                    // The label is excluded from print when the selector is shown; the selector
                    // carries the same LabelText with its own label hidden.
                    lbl.IncludeInPrint = false;
                    string ddlID = m_UCCID + "_ddl";
                    string uniquePrefix = "";
                    DropDownBox ddDropDownLookup = new DropDownBox();
                    ddDropDownLookup.Width = new Unit(DropDownListWidth, UnitType.Pixel);
                    ddDropDownLookup.Style.Add("POSITION", this.Style["POSITION"]);
                    ddDropDownLookup.LabelText = m_LabelText;
                    ddDropDownLookup.HideLabel = true;
                    // A required selector is shifted 6 pixels left: LabelOffset 100 puts it at
                    // 94px, otherwise at 100px.
                    if (this.AssetRequired || this.AssetTypeRequired)
                    {
                        ddDropDownLookup.Style.Add("LEFT", this.m_LabelOffset.Value - 6 + "px");
                    }
                    else
                    {
                        ddDropDownLookup.Style.Add("LEFT", this.m_LabelOffset.Value + "px");
                    }
                    ddDropDownLookup.LabelOffset = new Unit(0, UnitType.Pixel);
                    ddDropDownLookup.MaxRows = m_DDBMaxRows;
                    ddDropDownLookup.Required = m_AssetRequired || m_AssetTypeRequired;
                    ddDropDownLookup.DisabledCanEdit = m_DisabledCanEdit;
                    // DisabledCanEdit disables the selector even when the control itself is
                    // enabled.
                    ddDropDownLookup.Enabled = this.AssetControlEnabled && !m_DisabledCanEdit;
                    ddDropDownLookup.OnSelectRule = m_OnTypeSelectRule;
                    ddDropDownLookup.IsSorted = true;

                    StringBuilder sbValueChangedJavaScript = new StringBuilder();

                    // On a page whose type name contains "CustomSearch", unless ManualSearch is
                    // on, the selector gets a "SearchCombo_" ID, and the client-side ID gains the
                    // parent's UniqueID up to the first ':' or '$', or all of it when it has
                    // neither.
                    if (this.Parent.Page != null && this.Parent.Page.ToString().IndexOf("CustomSearch") > -1 && this.ManualSearch.Equals(false))
                    {
                        // Example: a parent UniqueID of "Panel1$Search" gives the prefix
                        // "Panel1_", the selector ID "SearchCombo_Asset1_ddl" and ddlID
                        // "Panel1_SearchCombo_Asset1_ddl".
                        int sepIndex = this.Parent.UniqueID.IndexOfAny(new char[] { ':', '$' });
                        uniquePrefix = ((sepIndex > -1 ? this.Parent.UniqueID.Substring(0, sepIndex) : this.Parent.UniqueID) + "_");
                        ddDropDownLookup.ID = "SearchCombo_" + ddlID;
                        ddlID = uniquePrefix + "SearchCombo_" + ddlID;

                    }
                    else
                    {
                        ddDropDownLookup.ID = ddlID;
                    }
                    // Multi-type layout width: LabelOffset 100 plus the selector width of 215
                    // gives 315, so a horizontal container starts at 318px.
                    ddlWidth = LabelOffset.Value + ddDropDownLookup.Width.Value;
                    ddlHeight = ddDropDownLookup.Height.Value;
                    sbValueChangedJavaScript.Append("var selval = this.getSelectedValue();\n");
                    // The client derives the container ID by replacing "_ddl" in the selector's ID
                    // with "_UCC".
                    sbValueChangedJavaScript.Append("var UccID = this.options.id.replace(/_ddl/g, \"_UCC\");\n");
                    // The args string is a positional list of PARAM elements built from the
                    // control's settings, in a fixed order: container ID, an empty value, the
                    // selected value, the asset key bind, a literal true, the asset key bind
                    // again, the moniker, and then the flags and strings below. Inserting or
                    // reordering entries shifts what every later position carries. Values are
                    // inserted without escaping, so they must not contain quote characters.
                    sbValueChangedJavaScript.AppendFormat("var args = \"<PARAM val='{0}_UCC'/>" +
                        "<PARAM val=''/> " +
                        "<PARAM val='\" + selval + \"'/>" +
                        "<PARAM val='{1}.AssetKey'/>", this.ClientID, m_Bind_Asset);
                    sbValueChangedJavaScript.AppendFormat("<PARAM val='true' type='System.Boolean'/>" +
                        "<PARAM val='{0}.AssetKey'/>" +
                        "<PARAM val='{1}'/>" +
                        "<PARAM val='{2}' type='System.Boolean'/>", m_Bind_Asset, m_Bind_Moniker, m_DisabledCanEdit);
                    // Booleans are formatted by .NET, so they appear as "True" or "False".
                    sbValueChangedJavaScript.AppendFormat("<PARAM val='{0}' type='System.Boolean'/>" +
                        "<PARAM val='{1}' type='System.Boolean'/>" +
                        "<PARAM val='{2}' type='System.Boolean'/>" +
                        "<PARAM val='{3}' type='System.Boolean'/>" +
                        "<PARAM val='{4}' type='System.Boolean'/>", m_AssetRequired, m_HasBuilding, m_HasRoadway, m_HasLinearDistance, m_HasDescriptionDisplay);
                    sbValueChangedJavaScript.AppendFormat("<PARAM val='{0}' type='System.Boolean'/>" +
                        "<PARAM val='{1}' type='System.String'/>" +
                        "<PARAM val='{2}' type='System.String'/>" +
                        "<PARAM val='{3}' type='System.Boolean'/>" +
                        "<PARAM val='{4}' type='System.String'/>" +
                        "<PARAM val='{5}' type='System.String'/>" +
                        "<PARAM val='{6}' type='System.String'/>",
                        m_RoadwayHasFeatures, m_Bind_FeatType, m_Bind_FeatKey, m_ManualSearch, m_DefaultUnitTypes, m_OnReturnFromPopupRule, m_OnTextChangedRule);
                    // The render mode and the computed width are appended only for non-Standard
                    // modes, so a Standard control sends two fewer arguments.
                    if (DisplayMode != AssetControlRenderMode.Standard)
                    {
                        sbValueChangedJavaScript.AppendFormat("<PARAM val='{0}' type='Welririx.UI.Web.Controls.AssetControlRenderMode'/>", this.DisplayMode);
                        sbValueChangedJavaScript.AppendFormat("<PARAM val='{0}' type='System.Int32'/>", ddlWidth);
                    }
                    sbValueChangedJavaScript.Append("\";\n");
                    // The change event is queued only when the selected value is non-empty.
                    sbValueChangedJavaScript.Append("if(selval != \"\" ){");
                    bool hasRule = !string.IsNullOrWhiteSpace(this.OnTypeSelectRule);

                    // Without an OnTypeSelectRule the last queueEvent argument is true; with a
                    // rule it is left undefined.
                    if (hasRule)
                    {
                        sbValueChangedJavaScript.Append("queueEvent( 'ChangeAssetContainerChild', this.options.id , null, args, undefined, undefined, undefined );}");
                    }
                    else
                    {
                        sbValueChangedJavaScript.Append("queueEvent( 'ChangeAssetContainerChild', this.options.id , null, args, undefined, undefined, true );}");
                    }
                    ddDropDownLookup.OnValueChangedClientJavascript = sbValueChangedJavaScript.ToString();

                    // Only add if we have at least one asset returned
                    if (assets.Count() > 0)
                    {
                        // A blank first item whose value is the null applet moniker lets the user
                        // clear the selection and matches the selector default used when
                        // AssetTypeValue is 0.
                        DropDownItem blankItem = new DropDownItem("", m_NullApplet, "");
                        ddDropDownLookup.AddItem(blankItem);

                        foreach (IAssetType curType in assets)
                        {
                            // Types lacking a display name or an applet moniker are left out of
                            // the selector. Each item's value is the type number as text, for
                            // example "12", not the moniker.
                            if (!string.IsNullOrEmpty(curType.FullDisplayName) && !string.IsNullOrEmpty(curType.AppletMoniker))
                            {
                                DropDownItem newitem = new DropDownItem(curType.FullDisplayName, curType.AssetType.ToString(), "");
                                ddDropDownLookup.AddItem(newitem);
                            }
                        }

                        // Load the asset type the user wants to use from the AssetTypeCode
                        IAssetType currentType = ServerApplication.NewComponent<IAssetType>();
                        currentType.AssetType = AssetTypeValue;

                        if (!string.IsNullOrEmpty(currentType.AppletMoniker))
                        {
                            appletMoniker = currentType.AppletMoniker;
                        }

                        if (AssetTypeValue != 0)
                        {
                            // we need to provide the drop down box with a default 
                            // or it will not auto-filter
                            // when the list is loaded
                            ddDropDownLookup.DefaultValue = AssetTypeValue.ToString();
                        }
                        else
                        {
                            ddDropDownLookup.DefaultValue = m_NullApplet;
                        }
                    }
                    this.Controls.Add(ddDropDownLookup);
                }


                // set the asset type code, which is a hidden edit box
                // which is only used to drive the Image view
                if (rc.IsSuccess)
                {
                    AddTypeCodeEditBox();
                }

                // add the user control container
                if (rc.IsSuccess)
                {
                    AddUserControlContainer(ddlWidth, ddlHeight, appletMoniker);
                }
            }

            m_IsLoaded = true;

            return rc;
        }

        /// <summary>
        /// Adds a hidden 1x1 edit box that carries the asset type code binding. Its ID is
        /// "SearchEdit_" plus the control ID plus "typecodeEB" on CustomSearch pages with
        /// ManualSearch off (this check ignores case), otherwise the control ID plus "typecodeEB";
        /// the starting ID of the new box is placed in front of it.
        /// </summary>
        private void AddTypeCodeEditBox()
        {
            // Reassigned from ID so the edit box is named consistently even if this runs without
            // LoadAssetContent.
            m_UCCID = this.ID;
            EditBox eb = new EditBox();
            eb.Visible = false;
            if(this.Parent.Page != null && this.Parent.Page.ToString().ToLower().IndexOf("customsearch") > -1 && this.ManualSearch.Equals(false))
            {
                eb.ID = eb.ID + "SearchEdit_" + m_UCCID + "typecodeEB";
            }
            else
            {
                eb.ID = eb.ID + m_UCCID + "typecodeEB";
            }
            eb.Width = new Unit(1, UnitType.Pixel);
            eb.Height = new Unit(1, UnitType.Pixel);

            // If there is no existing bind, we will bind to the AssetType only
            if (m_Bind_AssetTypeCode != null && m_Bind_AssetTypeCode.Length > 0)
            {
                eb.Bind = m_Bind_AssetTypeCode;
            }
            if (m_Bind_Moniker != null && m_Bind_Moniker.Length > 0)
            {
                eb.Moniker = m_Bind_Moniker;
            }
            else
            {
                eb.Moniker = "Welririx.AssetManagement.Asset";
            }

            Controls.Add(eb);
        }

        /// <summary>
        /// Adds the User Control Container.
        /// </summary>
        /// <param name="labelOrDDLWidth">The label or ddl width.</param>
        /// <param name="labelOrDDLHeight">The label or ddl height.</param>
        /// <param name="subAppletMoniker">The applet moniker of the contained control.</param>
        private void AddUserControlContainer(double labelOrDDLWidth, double labelOrDDLHeight, string subAppletMoniker)
        {
            UserControlContainer ucc = new UserControlContainer();
            ucc.Style.Add("POSITION", this.Style["POSITION"]);
            ucc.Width = this.Width;
            // Height is the control's Height, or m_HeightWithDescription (90) when a description
            // area is shown; Vertical mode overrides both below.
            if (m_HasDescriptionDisplay == false)
            {
                ucc.Height = new Unit(this.Height.Value, UnitType.Pixel);
            }
            else
            {
                ucc.Height = new Unit(m_HeightWithDescription, UnitType.Pixel);
            }
            if (this.DisplayMode == AssetControlRenderMode.Vertical)
            {
                // Vertical mode stacks the container under the selector: with a selector height of
                // 20 it sits at TOP 30px, flush left, starting 10 pixels tall and resizing to its
                // content.
                ucc.Style.Add("TOP", labelOrDDLHeight + 10 + "px");
                ucc.Style.Add("LEFT", "0px");
                ucc.ResizesToContent = true;
                ucc.Height = Unit.Pixel(10);
                this.ColumnWidthWhenRendered = labelOrDDLWidth;
            }
            else
            {
                ucc.Style.Add("TOP", "0px");
                // Horizontal modes place it 3 pixels to the right of the given width: 315 gives
                // LEFT 318px.
                ucc.Style.Add("LEFT", (labelOrDDLWidth + 3).ToString() + "px");
                if (this.DisplayMode == AssetControlRenderMode.HorizontalCompact)
                {
                    // prevents overflow from narrow containers with the HorizontalCompact setting
                    if (ucc.Width.Value > 600)
                    {
                        ucc.Width = Unit.Pixel(650);
                    }
                }
            }
            // The container binds to the asset key under Bind_Asset, the same path the selector's
            // client arguments use.
            ucc.Bind = m_Bind_Asset + ".AssetKey";
            ucc.ID = m_UCCID + "_UCC";
            ucc.AppletMoniker = subAppletMoniker;
            ucc.Required = this.m_AssetRequired;
            ucc.DisabledCanEdit = this.m_DisabledCanEdit;

            // If there is no existing bind, we will bind to the AssetType only
            if (m_Bind_Moniker != null && m_Bind_Moniker.Length > 0)
            {
                ucc.Moniker = m_Bind_Moniker;
            }
            else
            {
                ucc.Moniker = "Welririx.AssetManagement.Asset";
            }
            Controls.Add(ucc);
        }

        #region IWizardable Members

        /// <summary>
        /// Builds the designer's placeholder table at the control's LEFT/TOP, sized from Width and
        /// either Height or m_HeightWithDescription. It reports "Asset list:" when the list ID
        /// resolves to a configured list; otherwise it loads the type numbered AssetTypeCode and
        /// reports either "Single asset:" or an invalid-ID error. Any exception is caught and its
        /// message and stack trace are written into the table so the designer still renders.
        /// </summary>
        public string GetDesignTimeHtml()
        {
            string style = "style = 'position: absolute;left:{0};top:{1};'";
            style = string.Format(style, Style["LEFT"], Style["TOP"]);
            string design = "<table {0} border='1' width='" + Width + "' height='";
            design = string.Format(design, style);
            if (HasDescriptionDisplay == true)
            {
                design = design + m_HeightWithDescription;
            }
            else
            {
                design = design + Height;
            }
            design = design + "'><tr><td valign=top>";
            try
            {
                // The AssetListID setter keeps this value non-empty, so in practice the list
                // branch is taken.
                if (AssetListID.Length > 0)
                {
                    IAssetList l1 = ServerApplication.Resolve<IAssetList>();
                    l1.ListId = AssetListID;
                    if (l1.ListConfiguration != null)
                    {
                        design = design + "Asset list: " + AssetListID;
                    }
                    else
                    {
                        IAssetType t1 = ServerApplication.NewComponent<IAssetType>();
                        t1.AssetType = AssetTypeCode;
                        if (!t1.Load().IsSuccess)
                        {
                            design = design + "<font color='red'>" +
                                     "Error: AssetListID \"" + AssetListID + "\" is not valid." +
                                     "</font>";
                        }
                        else
                        {
                            design = design + "Single asset: " + AssetListID;
                        }
                    }
                }
                else
                {
                    design = design + "<font color='red'>Error: No asset specified.</font>";
                }
            }
            catch (Exception e)
            {
                design = design + "<font color='red'>" +
                         "Exception rendering control: " + e.Message + "\n" + e.StackTrace +
                         "</font>";
            }

            design = design + "</td></tr></table>";

            return design;
        }

        /// <summary>
        /// Only with more than one type does this set the selector to the matching type number and
        /// the container to the moniker of the type matching AssetTypeValue; otherwise it just
        /// returns the null applet.
        /// </summary>
        public Result GetDropDownItem(out string ddiValue)
        {
            // Remains the null applet unless a matching type with a number above 1 is found.
            string ddiV = m_NullApplet;

            // try to use Asset Type Code property
            IEnumerable<IAssetType> types = GetAssets();
            // With zero or one type, no child controls are touched and the null applet moniker is
            // returned.
            if (types.Count() > 1)
            {
                if (AssetTypeValue > 1)
                {
                    // Example: with AssetTypeValue 12 and a returned type 12, that type's applet
                    // moniker becomes the result; with no type 12, the result stays the null
                    // applet.
                    IAssetType assetType = types.FirstOrDefault(x => x.AssetType == AssetTypeValue);
                    if(assetType != null)
                    {
                        ddiV = assetType.AppletMoniker;
                    }
                }

                // set ddl value based on success of determining ddi value
                DropDownBox ddl = (DropDownBox)FindControl(ID + "_ddl");
                if (ddl != null)
                {
                    // The selector's default is the type number when a moniker was found,
                    // otherwise the null applet value of the blank item.
                    ddl.DefaultValue = ddiV == m_NullApplet ? ddiV : AssetTypeValue.ToString();
                }
                // Set UCC's AppletMoniker value
                UserControlContainer ucc = (UserControlContainer)FindControl(ID + "_UCC");
                if (ucc != null)
                {
                    ucc.AppletMoniker = ddiV;
                }
            }

            ddiValue = ddiV;
            // Always returns Success; the outcome is carried by ddiValue.
            return Result.Success;
        }

        public Result CreateDropDownList()
        {
            Result rc = Result.Success;
            IEnumerable<IAssetType> assets = GetAssets();
            // First tries FindControl with the client ID, then falls back to scanning the direct
            // children.
            DropDownBox ddl  = (DropDownBox)FindControl(ClientID + "_ddl");

            // try to find the drop down list based on the naming conventions 
            // (when called from recursion type lookups find control does not work)
            if (ddl == null && ClientID.LastIndexOf("_") > -1) 
            {
                // Example: a ClientID of "ctl00_Main_Asset1" gives the suffix "_Asset1_ddl",
                // matched against the end of each direct child's ID; the first match is used.
                string itemID = this.ClientID.Substring(this.ClientID.LastIndexOf("_")) + "_ddl";
                foreach (Control c in this.Controls)
                {
                    if (c.ID.EndsWith(itemID))
                    {
                        ddl = (DropDownBox)c;
                        break;
                    }
                }
            }

            if (ddl != null)
            {
                // Items added here use applet monikers as values and " " as the blank text, unlike
                // LoadAssetContent, which uses type numbers; calling this after LoadAssetContent
                // appends these items to the ones already present.
                DropDownItem blankItem = new DropDownItem(" ", m_NullApplet, "");
                ddl.AddItem(blankItem);
                foreach (IAssetType s in assets)
                {
                    DropDownItem newitem = new DropDownItem(s.FullDisplayName, s.AppletMoniker, "");
                    ddl.AddItem(newitem);
                }
            }
            return Result.Success;
        }

        #endregion

       

        #region ITabStop Members

        public bool IsTabStop()
        {
            // Uses this class's Visible flag together with the inherited Enabled and TabIndex; a
            // negative TabIndex removes the control from tab order.
            return (Enabled && Visible && TabIndex >= 0);
        }

        #endregion
    }
}
