/*
 * Makes a whole control tree read-only by recursing depth-first through every child. Each EditBox,
 * CheckBox, RadioButtonArray, DropDownBox or HTMLComments found gets DisabledCanEdit set before it
 * is disabled.
 */
namespace Welririx.UI.Web.Controls
{
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	// can be used as a template for read-only info pages.

	public class InfoViewerPage : Page
	{
		public static void InitControlForInfoViewer (Control cont)
		{
         if (cont.HasControls())
         {
            foreach (Control control in cont.Controls)
            {
               InitControlForInfoViewer(control);
            }
         }

         // Children are handled before the control itself; other control types are left unchanged,
         // though their children are still visited.
         if (cont is EditBox)
			{
				EditBox editor = cont as EditBox;
				editor.DisabledCanEdit = true;
				editor.Enabled = false;
			}
				
			else if (cont is CheckBox)
			{
				CheckBox chk = cont as CheckBox;
				chk.DisabledCanEdit = true;
				chk.Enabled = false;
			}
				
			else if (cont is RadioButtonArray)
			{
				RadioButtonArray rba = cont as RadioButtonArray;
				rba.DisabledCanEdit = true;
				rba.Enabled = false;
			}
				
			else if (cont is DropDownBox)
			{
				DropDownBox ddb = cont as DropDownBox;
				ddb.DisabledCanEdit = true;
				ddb.Enabled = false;
			}
				
			else if (cont is HTMLComments)
			{
				HTMLComments fck = cont as HTMLComments;
				fck.DisabledCanEdit = true;
				fck.Enabled = false;
			}
		}
	}
}
