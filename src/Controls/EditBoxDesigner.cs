/*
 * Renders the design-time HTML preview of an EditBox as an absolutely positioned table holding a
 * label cell and a text input. It also carries a small argument type made of a data source and a
 * range. The override reads the control from the designer's Component, while the public overload
 * takes the EditBox directly and builds the same markup. Both choose a side-by-side or stacked
 * layout from LabelAboveEditArea. They then fill positional format placeholders from the control's
 * size, label, Required and MultiLine flags, and its LEFT and TOP style entries.
 */
using System;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    public class EditBoxDesigner : ControlDesigner
    {
        /// <summary>
        /// Returns the preview for the designed component: Required shows the label bold red
        /// instead of normal black, and MultiLine lets the input fill the table height instead of a
        /// fixed 22.
        /// </summary>
        public override string GetDesignTimeHtml()
        {
            EditBox control = Component as EditBox;

            if (!control.LabelAboveEditArea)
            {
                string labelWidth;
                // The label cell width defaults to the offset in pixels, e.g. an offset of 80
                // gives "80px".
                labelWidth = control.LabelOffset.Value + "px";

                if ((control.LabelText != null) && (control.LabelText.Length > 0))
                {
                    // A non-empty label with an empty or zero offset gets 50px rather than "0px".
                    // For example, label "Name" with offset 0 yields "50px", while an empty label
                    // with offset 0 keeps "0px".
                    if ((control.LabelOffset.IsEmpty) || (control.LabelOffset.Value == 0))
                    {
                        labelWidth = "50px";
                    }
                }

                // Placeholders are positional: here {2} is the label width, so LEFT and TOP sit at
                // {7} and {8}, and adding an argument means renumbering every later index.
                return String.Format(
                    "<table style = 'position:absolute;left:{7};top:{8};' border=0 cellpadding=0 cellspacing=0 width={0} height={1}>" +
                    "<tr><td width={2} style='font-Size:9pt;font-weight:{3}'nowrap=true><font face='Arial' color={4}>{5}</font></td>" +
                    "<td width=100%><input type=text style='width:100%; height:{6}' /></td></tr></table>",
                    control.Width, control.Height, labelWidth,
                    control.Required ? "bold" : "normal",
                    control.Required ? "Red" : "Black",
                    control.LabelText,
                    control.MultiLine ? "100%" : "22",
                    control.Style["LEFT"],
                    control.Style["TOP"]
                    );
            }

            // Stacked layout: a 14px label row spanning the table, then the input row. With no
            // label-width argument the indices shift down by one, so LEFT and TOP are {6} and {7}.
            return String.Format(
                "<table style = 'position:absolute;left:{6};top:{7};' border=0 cellpadding=0 cellspacing=0 width={0} height={1}>" +
                "<tr><td height='14px' width='100%' colspan=2 style='font-Size:9pt;font-weight:{2}' nowrap=true><font face='Arial' color={3}>{4}</font></td></tr>" +
                "<tr><td width=100%><input type=text style='width:100%; height:{5}' /></td></tr></table>",
                control.Width, control.Height,
                control.Required ? "bold" : "normal",
                control.Required ? "Red" : "Black",
                control.LabelText,
                control.MultiLine ? "100%" : "22",
                control.Style["LEFT"],
                control.Style["TOP"]
                );

        }

        /// <summary>
        /// Builds the same markup as the override for a given EditBox, so any change to either
        /// layout has to be made in both methods to keep them in step.
        /// </summary>
        public string GetDesignTimeHtml(EditBox ctrl)
        {
            if (!ctrl.LabelAboveEditArea)
            {
                string labelWidth;
                labelWidth = ctrl.LabelOffset.Value + "px";

                if ((ctrl.LabelText != null) && (ctrl.LabelText.Length > 0))
                {
                    if ((ctrl.LabelOffset.IsEmpty) || (ctrl.LabelOffset.Value == 0))
                    {
                        labelWidth = "50px";
                    }
                }

                return String.Format(
                    "<table style = 'position:absolute;left:{7};top:{8};' border=0 cellpadding=0 cellspacing=0 width={0} height={1}>" +
                    "<tr><td width={2} style='font-Size:9pt;font-weight:{3}'nowrap=true><font face='Arial' color={4}>{5}</font></td>" +
                    "<td width=100%><input type=text style='width:100%; height:{6}' /></td></tr></table>",
                    ctrl.Width, ctrl.Height, labelWidth,
                    ctrl.Required ? "bold" : "normal",
                    ctrl.Required ? "Red" : "Black",
                    ctrl.LabelText,
                    ctrl.MultiLine ? "100%" : "22",
                    ctrl.Style["LEFT"],
                    ctrl.Style["TOP"]
                    );
            }

            return String.Format(
                "<table style = 'position:absolute;left:{6};top:{7};' border=0 cellpadding=0 cellspacing=0 width={0} height={1}>" +
                "<tr><td height='14px' width='100%' colspan=2 style='font-Size:9pt;font-weight:{2}' nowrap=true><font face='Arial' color={3}>{4}</font></td></tr>" +
                "<tr><td width=100%><input type=text style='width:100%; height:{5}' /></td></tr></table>",
                ctrl.Width, ctrl.Height,
                ctrl.Required ? "bold" : "normal",
                ctrl.Required ? "Red" : "Black",
                ctrl.LabelText,
                ctrl.MultiLine ? "100%" : "22",
                ctrl.Style["LEFT"],
                ctrl.Style["TOP"]
                );
        }
    }

    /// <summary>
    /// Pairs a data source with From and To bounds, and the private setters fix all three at
    /// construction.
    /// </summary>
    public class RecordSelectionArgs
    {
        public object DataSource { get; private set; }
        public int From { get; private set; }
        public int To { get; private set; }

        public RecordSelectionArgs(object source, int from, int to)
        {
            DataSource = source;
            From = from;
            To = to;
        }

    }
}
