/*
 * Supplies the design-time preview for a LinearAssetViewer: an outlined table whose rows stand for
 * the title, GIS view, a spacer, schematic, rulers and feature view. It is sized from the viewer's
 * static heights and placed using the control's own style position, width and height.
 */
using System.Web;
using System.Web.UI.WebControls;

using System.Web.UI;
using System.Web.UI.Design;

namespace Welririx.UI.Web.Controls.LinearAsset
{
	public class LinearAssetViewerDesigner : ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
            // The designed component must be a LinearAssetViewer or this cast throws. In the
            // format string, {9} sizes both the title row and the spacer row, and {11} is the left
            // column width in every row.
            LinearAssetViewer lvc = (LinearAssetViewer)this.Component;
			return string.Format(@"
<table width='{3}' height='{4}' cellPadding='0' cellspacing='0' border=1 style='table-layout:fixed;overflow:hidden;word-wrap:break-word;position:{0};left:{1};top:{2};width:{3};height:{4};border:solid blue 2px;'>

<tr height='{9}px'>
<td width='{11}px'>&nbsp;</td>
<td width='100%'>{5}:{6}</td>
</tr>

<tr height='{7}px'>
<td width='{11}px'>&nbsp;</td>
<td width='100%'>GIS View</td>
</tr>

<tr height='{9}px'>
<td width='{11}px'>&nbsp;</td>
<td width='100%'>&nbsp;</td>
</tr>

<tr height='{8}px'>
<td width='{11}px'>&nbsp;</td>
<td width='100%'>Schematic View</td>
</tr>

<tr height='{10}px'>
<td width='{11}px'>&nbsp;</td>
<td width='100%'>Rulers</td>
</tr>

<tr height = '100%'>
<td width='{11}px'>&nbsp;</td>
<td width='100%'>Feature View</td>
</tr>

</table>

</div>
", 
				lvc.Style["POSITION"],
				lvc.Style["LEFT"],
				lvc.Style["TOP"],
				lvc.Width,
				lvc.Height,
				lvc.GetType().Name,
				lvc.ID,
                LinearAssetViewer.GISViewHeight,
				LinearAssetViewer.SchematicHeight,
				LinearViewer.TitleHeight,
				LinearViewer.RulerHeight,
				LinearViewer.LeftSideWidth);
		}
	}
}
