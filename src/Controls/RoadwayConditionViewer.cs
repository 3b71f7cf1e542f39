/*
 * Sets up the condition viewer for roadways by supplying the asset moniker and a localised display
 * name for the asset type.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls.LinearAsset;

namespace Welririx.UI.Web.Controls
{
	[ToolboxData("<{0}:RoadwayConditionViewer runat=server></{0}:RoadwayConditionViewer>")]
	public class RoadwayConditionViewer : LinearAssetConditionViewer
	{
		#region Overrides

		protected override string GetAssetMoniker()
		{
			return "Welririx.AssetManagement.Roadway.Roadway";
		}

		protected override string GetAssetTypeDisplayName()
		{
			string str = "";
			
			// str is passed by reference starting empty, and whatever the lookup leaves in it is
			// returned.
			Welririx.Core.ServerApplication.Strings.LoadLocalString(ref str, null, 
				"LinearAssetViewer_AssetDisplayName_Roadway");
				
			return str;
		}

		#endregion
	}
}
