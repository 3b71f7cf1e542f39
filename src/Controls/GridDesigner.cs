/*
 * Produces the design-time HTML preview of a Grid: a bordered table at the grid's size and
 * position, with one header cell per column and a full-height empty row below. Building the
 * preview also sets each column's ParentGrid to the grid.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.Design.WebControls;
using System.Text;
using System.Web.UI.WebControls;


using System.Web;
using System.Web.UI.HtmlControls;

namespace Welririx.UI.Web.Controls
{
    public class GridDesigner:System.Web.UI.Design.ControlDesigner
    {
        /// <summary>
        /// Smallest pixel width a header cell may get before the preview starts a new header row.
        /// </summary>
        private const int MIN_COL_WIDTH = 60;

        public override string GetDesignTimeHtml()
        {
            Grid grid = this.Component as Grid;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("<TABLE cellspacing='1' cellpadding='2' border='1' align='center' width='{0}' height='{1}' ",
                grid.Width, grid.Height);
            sb.AppendFormat("style='POSITION:{0};LEFT:{1};TOP:{2};'><TR>",
                grid.Style["POSITION"], grid.Style["LEFT"], grid.Style["TOP"]);
            if (grid.Columns.Count > 0)
            {
                int colwrap = 0;
                foreach (GridColumn col in grid.Columns)
                {
                    sb.Append("<TD align='center'");
                    if (col.Width != System.Web.UI.WebControls.Unit.Empty)
                        sb.AppendFormat(" width='{0}'", col.Width);
                    // Columns that are always hidden are drawn on a grey background in italics.
                    if (col.HideAlways)
                        sb.Append(" bgcolor='#A0A0A0'><I");
                    if (col.DisplayName != null && col.DisplayName.Length > 0)
                        sb.AppendFormat(">{0}</TD>", col.DisplayName);
                    else
                        sb.AppendFormat(">&nbsp;</TD>");

                    colwrap++;
                    // Wrapping applies only to pixel grid widths. With a width of 300, 300/5 is 60
                    // and not below the limit, but 300/6 is 50, so each row holds six headers
                    // before a new row starts.
                    if (grid.Width.Type == UnitType.Pixel)
                    {
                        if ((grid.Width.Value / colwrap) < MIN_COL_WIDTH)
                        {
                            sb.Append("</TR><TR>");
                            colwrap = 0;
                        }
                    }

                    col.ParentGrid = grid;
                }
                // The blank body row spans the total column count, not the width of one wrapped
                // row.
                sb.AppendFormat("</TR><TR height='100%'><TD colspan='{0}'>&nbsp;</TD></TR></TABLE>",
                    grid.Columns.Count);
            }
            else
            {
                // With no columns, a single placeholder cell labelled Grid is shown.
                sb.Append("<TD align='center'>Grid</TD></TR><TR height='100%'><TD>&nbsp;</TD></TR></TABLE>");
            }

            return sb.ToString();
        }
    }
}
