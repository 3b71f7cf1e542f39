/*
 * Produces the design-time preview for SearchRange. It builds an absolutely positioned table at
 * the control's LEFT and TOP style values. When exactly two boxes exist, each gets a cell rendered
 * by EditBoxDesigner. Otherwise the row holds an empty nested table of the same size. Before
 * building the HTML, it enlarges the component's own Width so the two boxes fit, so opening the
 * preview can change the control.
 */
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	public class SearchRangeDesigner : ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			SearchRange searchRange = this.Component as SearchRange;

			StringBuilder sb = new StringBuilder();

			// Fix an instance when the width is too small. 
			// The control on the page should be about
			// the size when adjusted in the Properties window

			double width = searchRange.Items.Count == 2 ? searchRange.Items[0].Width.Value + searchRange.Items[1].Width.Value : 0;

			// Boxes of 200 and 250 give 450. A Width of 400 is then set to 450px, with any
			// fraction truncated by the int cast.
			if (searchRange.Width.Value < width)
			{
				searchRange.Width = Unit.Pixel((int)width);
			}

			sb.Append("<table style = 'position:absolute; left:");
			sb.Append(searchRange.Style["LEFT"]);
			sb.Append(";top:");
			sb.Append(searchRange.Style["TOP"]);
			sb.Append(";' width='");
			// Unit's string form already carries its unit, for example "450px", so no suffix is
			// appended here, unlike the height below.
			sb.Append(searchRange.Width);
			sb.Append("' height='");
			sb.Append(searchRange.Height.Value);
			sb.Append("px' nowrap><tr>");

			if (searchRange.Items.Count == 2)
			{
				// Fix for rounding errors
				double firstBoxWidth = searchRange.Width.Value - searchRange.Items[1].Width.Value;
				// The first cell gets whatever the second box does not use. For example, Width 500
				// and a 250px second box leave 250 for the first cell.
				sb.Append("<td width = '");
				sb.Append(firstBoxWidth);
				sb.Append("px'>");

				EditBoxDesigner editBoxDesigner = new EditBoxDesigner();
				sb.Append(editBoxDesigner.GetDesignTimeHtml(searchRange.Items[0]));
				sb.Append("</td>");

				sb.Append("<td width = '");
				sb.Append(searchRange.Items[1].Width.Value);
				sb.Append("px'>");
				editBoxDesigner = new EditBoxDesigner();
				sb.Append(editBoxDesigner.GetDesignTimeHtml(searchRange.Items[1]));
				sb.Append("</td>");
			}
			else
			{
				sb.Append("<table style = 'position:absolute; left:");
				sb.Append(searchRange.Style["LEFT"]);
				sb.Append(";top:");
				sb.Append(searchRange.Style["TOP"]);
				sb.Append(";' width='");
				sb.Append(searchRange.Width.Value);
				sb.Append("px' height='");
				sb.Append(searchRange.Height.Value);
				sb.Append("px' ><tr height='10px'></tr></table>");
			}

			sb.Append("</tr></table>");

			return sb.ToString();
		}
	}
}
