/*
 * Produces design-time HTML: a raised threedface box at the control's LEFT and TOP style values,
 * holding a small swatch filled with the current Value.
 */
using System.Web.UI;
using System.Web.UI.Design;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for ColorSelectorDesigner.
	/// </summary>
	public class ColorSelectorDesigner : ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			// Value goes straight into background-color, so the default Transparent shows an empty
			// swatch.
			ColorSelector control = this.Component as ColorSelector;
			return string.Format("\r\n<div style='position:absolute;left:{0};top:{1};padding:2px;background-color:threedface;border:outset threedface 2px'>\r\n<div style='width:22px;height:13px;border:solid black 1px; background-color:{2};'>\r\n</div></div>", control.Style["LEFT"], control.Style["TOP"], control.Value);
		}
	}
}
