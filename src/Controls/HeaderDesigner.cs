using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.ComponentModel;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Designer preview that shows a fixed header image in the top left corner.
	/// </summary>
	public class HeaderDesigner : ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			Header ctrl = Component as Header;

			string imageFile = "Header.gif";

			// Reads the image path from the page, so the designed page must implement
			// IWelririxPage.
			return "<img style=\"position:absolute;top:0px;left:0px\" align=top src=\""+((IWelririxPage)ctrl.Page).ImagePath + imageFile+"\">";
		}
	}
}
