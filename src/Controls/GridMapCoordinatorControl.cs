/*
 * A container control that takes the Grid and GroupBox it was authored with and, at pre-render,
 * rebuilds its child tree as a single TabPane. The pane holds a Criteria tab (only when a criteria
 * ID was recorded), a List tab with the grid, and a Map tab unless HideMapTab is set or
 * Map.HasLicense fails. OnLoad runs before OnPreRender in the page lifecycle. It records the grid,
 * criteria and map IDs into the fields behind the read-only properties, and registers this control
 * as a child applet of an enclosing applet. Render writes only the rebuilt children.
 */
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.Design.WebControls;

using Welririx.Core;
using Welririx.UI.Web.Events;


namespace Welririx.UI.Web.Controls
{
	[
	ToolboxData("<{0}:GridMapCoordinatorControl style='WIDTH: 200px; HEIGHT: 200px;overflow:visible;' "
        + "ms_positioning='GridLayout' BorderWidth='1px' BorderStyle='Solid' BorderColor='Black' BackColor='#FFFEF6' runat=server></{0}:GridMapCoordinatorControl>"),
	ControlBuilder(typeof(ControlBuilder)),
	ParseChildren(false),
	PersistChildren(true),
	Designer(typeof(PanelDesigner))
	]
	public class GridMapCoordinatorControl : UserControlContainer
	{
        /// <summary>
        /// Set from the GroupBox's ID in OnLoad. OnPreRender adds the Criteria tab only when this
        /// is non-empty, so it stays "" when no GroupBox child exists or OnLoad returned early.
        /// </summary>
        private string m_CriteriaID = "";
        private string m_GridID = "";
        /// <summary>
        /// Set in OnLoad and again in OnPreRender, both times as the grid ID plus "Map". For
        /// example, grid "Orders" gives "OrdersMap".
        /// </summary>
        private string m_MapID = "";
        /// <summary>
        /// Passed as the moniker to AddChildAppletEx and set on the List and Map tab pages.
        /// </summary>
        public const string APPLETMONIKER = "Welririx.GIS.GridMapCoordinatorApplet";

        public string GridID
        {
            get
            {
                return m_GridID;
            }
        }

        public string MapID
        {
            get
            {
                return m_MapID;
            }
        }

        public string CriteriaID
        {
            get
            {
                return m_CriteriaID;
            }
        }

        [
        Category("MapDrawer"),
        DefaultValue(false),
        Description("When tabbing back to grid to sync the selections in the Map to the Grid."),
        Bindable(false)
		]
        public bool SyncMapSelectionsToGrid { get; set; }

        [
        Category("MapDrawer"),
        DefaultValue(false),
        Description("Hide the Map tab")
        ]
        public bool HideMapTab { get; set; }

        /// <summary>
        /// We brute force everything in OnPreRender since we are changing the layout of the original controls. 
        /// That means we have to do this before any child controls have gone through "Load" etc.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            Grid grid = null;
            GroupBox criteria = null;

            //find the grid and criteria control
            for (int i = 0; i < this.Controls.Count; i++)
            {
                // When more than one Grid or GroupBox child exists, the last one found is kept.
                if (this.Controls[i] is Grid)
                    grid = (Grid)this.Controls[i];
                else if(this.Controls[i] is GroupBox)
                    criteria = (GroupBox)this.Controls[i];
            }

            // The originals are detached here before being reparented into tab pages below.
            if (Controls != null)
                this.Controls.Clear();

            string gridID = grid.ID;
            
            //place the grid
            grid.Style["LEFT"] = "5px";
            grid.Style["TOP"] = "30px";
            // The grid is inset by 5px at each side and 30px at the top, so a 200px by 200px
            // container gives a 190px by 165px grid in the same unit type.
            grid.Width = new Unit(this.Width.Value - 10, this.Width.Type);
            grid.Height = new Unit(this.Height.Value - 35, this.Height.Type);
            grid.FollowsBottomEdge = true;
            grid.FollowsRightEdge = true;
            grid.ShowFilter = true;

            //Create the Tab control
            TabPane tabPane1 = new TabPane();
            tabPane1.Width = this.Width;

            // The pane copies the container's own bottom-edge setting and its absolute TOP/LEFT
            // position, so it sits where the container was placed.
            tabPane1.FollowsBottomEdge = FollowsBottomEdge;            
            tabPane1.Height = this.Height;
            tabPane1.EnablePreferences = false;
            tabPane1.Style["TOP"] = this.Style["TOP"];
            tabPane1.Style["LEFT"] = this.Style["LEFT"];
            tabPane1.Style["POSITION"] = "absolute";

            //Setup the List tab page
            string sListTabTitle = "";
            Welririx.Core.ServerApplication.Strings.LoadLocalString(ref sListTabTitle, null, "GridMapCoordinatorControl_ListTabTitle");
            tabPane1.Orientation = TabOrientation.Top;
            // The pane and page IDs are derived from the grid ID, for example "OrdersTabPane" and
            // "OrdersTabPage1".
            tabPane1.ID = gridID + "TabPane";
            // The localized title is stored on the grid first and then copied to the List tab's
            // title further down.
            grid.Title = sListTabTitle;

            //Setup the Criteria tab Page
            if (m_CriteriaID != null && m_CriteriaID != string.Empty)
            {
                string sCriteriaTabTitle = "";
                Welririx.Core.ServerApplication.Strings.LoadLocalString(ref sCriteriaTabTitle, null, "GridMapCoordinatorControl_CriteriaTabTitle");

                TabPage tabPageCriteria = new TabPage();
                tabPageCriteria.ID = "CriteriaTab";
                tabPageCriteria.TabId = "Criteria";
                tabPageCriteria.Title = sCriteriaTabTitle;
                tabPageCriteria.AppletId = AppletId;
                tabPageCriteria.Content = criteria;
                tabPane1.Pages.Add(tabPageCriteria);
                criteria.FollowsBottomEdge = true;
                criteria.FollowsRightEdge = true;
                
                criteria.Style["LEFT"] = "5px";
                criteria.Style["TOP"] = "30px";
            }

            //Setup the List tab page
            TabPage tabPage1 = new TabPage();
            tabPage1.ID = gridID + "TabPage1";
            tabPage1.TabId = "List";
            // Reads the title assigned to the grid above.
            tabPage1.Title = grid.Title;
            tabPage1.Moniker = APPLETMONIKER;
            tabPage1.AppletId = AppletId;
            tabPage1.Content = grid;
            tabPane1.Pages.Add(tabPage1);

            //Setup the Map tab Page
            if (!HideMapTab && Map.HasLicense(this))
            {
                string sMapTabTitle = "";
                Welririx.Core.ServerApplication.Strings.LoadLocalString(ref sMapTabTitle, null, "GridMapCoordinatorControl_MapTabTitle");

                TabPage tabPage2 = new TabPage();
                tabPage2.ID = gridID + "TabPage2";
                tabPage2.TabId = "Map";
                tabPage2.Title = sMapTabTitle;
                tabPage2.Moniker = APPLETMONIKER;
                tabPage2.AppletId = AppletId;
                tabPage2.OnSelectRule = "OnMapTabSelected";
                Map map1 = new Map();
                map1.HasCompactLegend = true;
                map1.HasCompactNavBar = true;
                map1.InitMode = InitMapMode.OnDemand;
                map1.ID = gridID + "Map";
                // Keeps the MapID property equal to the ID of the map actually created.
                m_MapID = map1.ID;
                // With Static mode the rendered client id equals map1.ID exactly, with no
                // naming-container prefix.
                map1.ClientIDMode = System.Web.UI.ClientIDMode.Static;
                
                // Must wrap the Map control inside a Div Panel if we do not want the map to pop out of the panel
                WebControl cntDivPanel = new WebControl(HtmlTextWriterTag.Div);
                cntDivPanel.Style["LEFT"] = "0px";
                cntDivPanel.Style["TOP"] = "0px";
                cntDivPanel.Style["position"] = "relative";
                cntDivPanel.Width = Unit.Percentage(100);
                cntDivPanel.Height = Unit.Percentage(100);
                cntDivPanel.Controls.Add(map1);

                tabPage2.Content = cntDivPanel;
                tabPane1.Pages.Add(tabPage2);
            }

            // After this call the tab pane is the only child.
            this.Controls.Clear();
            this.Controls.Add(tabPane1);
            // The grid writes its title into the tab strip. The pane's ClientID is read once the
            // pane is in the control tree, so it carries the naming container's prefix.
            grid.TitleContainerId = tabPane1.ClientID;
        }//END OnPreRender

        protected override void OnLoad(EventArgs ea)
        {
            // Holds the result of each step; any non-success at the end opens an error box.
            Result r = Result.Success;
            
            //Often being used to honour global button poroperty
            if (Page != null && Page is Page && !((Page)Page).Proceed)
                return;
            
            Grid grid = null;
            GroupBox criteria = null;

            //find the grid and criteria control
            for (int i = 0; i < this.Controls.Count; i++)
            {
                if (this.Controls[i] is Grid)
                    grid = (Grid)this.Controls[i];
                else if (this.Controls[i] is GroupBox)
                    criteria = (GroupBox)this.Controls[i];
            }

            // The map ID is derived from the grid ID in the same way as in OnPreRender, so MapID
            // is available before pre-render builds the map.
            m_GridID = grid.ID;
            if (criteria != null)
                m_CriteriaID = criteria.ID;

            m_MapID = m_GridID + "Map";

            string sVaAppletClientID;
            string sVaAppletId;

            // Looks for an enclosing applet. If none is found (IsNoDataFound), registration is
            // skipped but the result still counts as success.
            r = ServerControlUtils.FindAppletBase(out sVaAppletClientID, out sVaAppletId, this);

            if (r.IsSuccess && !r.IsNoDataFound)
            {
                // Registers this control with the enclosing applet, passing an empty string, the
                // moniker and the control itself as arguments.
                r = VisualApplet.CallEventProc(sVaAppletClientID, sVaAppletId, "AddChildAppletEx",
                                                null, this.ClientID, (IWelririxPage)(object)Page, null, new object[] { String.Empty, APPLETMONIKER, this });
            }

            // Success of either the lookup alone or the lookup plus the registration ends here.
            // Any failure falls through to the error box.
            if (r.IsSuccess)
                return;

            VisualApplet.OpenErrorBox(r, (IWelririxPage)(object)Page);
        }//END OnLoad

        /// <summary>
        /// Emits no markup of its own, so the output is just the tab pane built in OnPreRender.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            //render the control
            RenderChildren(writer);
        }
	}
}
