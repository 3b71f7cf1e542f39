/*
 * Specialises the feature viewer for roadways. Intersections become schematic nodes, each
 * IntersectionType maps to a CSS class for its icon, and the legend lists the IntersectionType
 * values. The asset moniker and a localized display name identify the roadway asset type.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Resources;

using System.Web;
using System.Web.UI;
using System.Web.SessionState; 
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;

using Welririx.UI.Web;
using Welririx.UI.Web.Controls.LinearAsset;


namespace Welririx.UI.Web.Controls
{
    #region RoadwayViewer

	[ToolboxData("<{0}:RoadwayViewer runat=server></{0}:RoadwayViewer>")]
	public class RoadwayViewer : LinearAssetFeatureViewer
    {
        public RoadwayViewer() : base()
		{
		}

		/// <summary>
		/// Draws the intersection with a border.
		/// </summary>
		public void AddIntersection(double lineage, IntersectionType type, NodeSide side, string displayName)
        {
			this.AddIntersection(lineage, type, side, displayName, true);
        }

		public void AddIntersection(double lineage, IntersectionType type, NodeSide side, string displayName, bool hasBorder)
		{
			this.AddNode(lineage, type, displayName, side, hasBorder);
		}

		/// <summary>
		/// Maps each listed IntersectionType to its icon's CSS class name; any other value yields
		/// an empty class. The page cast runs before the switch, so the host page must implement
		/// IWelririxPage.
		/// </summary>
		string GetNodeImageUrl(IntersectionType intersectionType)
		{
			string basePath = ((IWelririxPage)Page).BasePath;
			switch( intersectionType )
			{
				case (IntersectionType.Intersection):
                    return "imgIntersection";
				case (IntersectionType.Interchange):
                    return "imgInterchange";
				case (IntersectionType.Overpass):
                    return "imgOverpass";
				case (IntersectionType.Underpass):
                    return "imgUnderpass";
				case (IntersectionType.SignalizedIntersection):
                    return "imgSignalizedIntersection";
				case ( IntersectionType.Roundabout):
                    return "imgRoundabout";
				case ( IntersectionType.Boundary ):
                    return "imgBoundary";
				case ( IntersectionType.Exit ):
                    return "imgExit";
				case ( IntersectionType.Facility ):
                    return "imgFacility";
				case ( IntersectionType.Miscellaneous ):
                    return "imgMiscellaneous";
				case ( IntersectionType.RailroadCrossing ):
                    return "imgRailroadCrossing";
				case ( IntersectionType.Waterway ):
                    return "imgWaterway";
				default:
                    return "";
			}
		}
	
		/// <summary>
		/// Nodes added through AddIntersection carry IntersectionType values, which this cast
		/// expects.
		/// </summary>
		protected override string GetNodeImageUrl(Enum nodeType)
		{
			return this.GetNodeImageUrl((IntersectionType)nodeType);
		}
		/// <summary>
		/// Legend covering the IntersectionType values, in two columns.
		/// </summary>
		protected override Control RenderSchematicHeaders()
		{
			return this.RenderSchematicHeadersFromEnum(typeof(IntersectionType));
		}

		/// <summary>
		/// Identifier string for the roadway asset type, returned as is.
		/// </summary>
		protected override string GetAssetMoniker()
		{
			return "Welririx.AssetManagement.Roadway.Roadway";
		}

        /// <summary>
        /// Looks up the localized roadway name by resource key into a variable that starts as an
        /// empty string.
        /// </summary>
        protected override string GetAssetTypeDisplayName()
            {                
            string myAssetDisplayName = "";
			Welririx.Core.ServerApplication.Strings.LoadLocalString(ref myAssetDisplayName, null, "LinearAssetViewer_AssetDisplayName_Roadway");
			return myAssetDisplayName;
		}
		
    }

    #endregion RoadwayViewer

}
