/*
 * Renders the same grid-of-children area as ColorGroupArea and reuses its DoAutoLayout and
 * SetPositionedControlProperties steps, but with a tile panel structure. The master div is tagged
 * inforPanelItem, and the header can hold an icon, a title span and header buttons. The grid and
 * any children without a cell are wrapped in an inforPanelBody div. Header buttons are lifted out
 * of the children as in the base class and are also taken out of the tab order. The command bag is
 * registered only after all markup has been written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx;

namespace Welririx.UI.Web.Controls
{
    public class ipsTilePanelItem : Welririx.UI.Web.Controls.ColorGroupArea
    {
        protected override void Render(HtmlTextWriter writer)
        {
            this.DoAutoLayout();
            this.SetPositionedControlProperties();
            ControlBag bag = new ControlBag("ipsColorGroupArea");
            this.HasControls(this.PositionedControls);

            // Queued before WriteMasterDiv so that the next element opened, the one WriteMasterDiv
            // writes, carries this class.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "inforPanelItem");
            WriteMasterDiv(writer, bag, ((IWelririxPage)this.Page).ViewId, FollowsBottomEdge, FollowsRightEdge, Expands, Title, false, false);
            // Resolves the window.rctls problem with the ColorGroupArea control:
            // the client object's window.rctls is not getting populated because it was using the width and height mentioned in the css style
            if (LayoutStyle != AutoLayoutStyle.Absolute)
            {
                this.Height = Unit.Empty;
                this.Width = Unit.Empty;
            }

            // write header
            if (m_sTitle != null)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "inforPanelHeader");
                if (this.Width.IsEmpty)
                    writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
                else
                    writer.AddAttribute(HtmlTextWriterAttribute.Width, this.Width.ToString());
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                #region "header contents"
                // IconUrl is written as extra CSS class names on an empty div, not as an image
                // source; a null or whitespace value writes no icon.
                if (!string.IsNullOrWhiteSpace(IconUrl))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, $"inforIcon {IconUrl}");
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writer.RenderEndTag();
                }
                if (m_sTitle != null && m_sTitle != string.Empty)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "inforPanelHeaderText");
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                    writer.Write(HtmlUtils.EscapeText(m_sTitle));
                    writer.RenderEndTag();
                }
                if (m_HeaderButtons != null && m_HeaderButtons.Count > 0 && this.Controls.Count > 0)
                {
                    // The settings button starts hidden and is written once, before any header
                    // buttons.
                    writer.Write($"<button style='display:none;' tabIndex='0' class='inforPanelSettingsButton' id='menuButton_{this.ClientID}'><i></i></button>");
                    foreach (var headerButtonId in m_HeaderButtons)
                    {
                        Button theButton = null;
                        foreach (Control ctl in Controls)
                        {
                            if (ctl.ID == headerButtonId || ctl.ClientID == headerButtonId)
                            {
                                theButton = ctl as Button;
                            }
                        }
                        if (theButton != null)
                        {
                            // remove from the collection so it doesn't show up in the inner body
                            this.Controls.Remove(theButton);
                            theButton.Style["LEFT"] = "";
                            theButton.Page = this.Page;
                            theButton.Style["POSITION"] = "relative";
                            // make sure it works like a Design View too
                            theButton.TabIndex = -1;
                            theButton.ContainerId = ClientID;
                            writer.AddAttribute(HtmlTextWriterAttribute.Valign, "middle");
                            writer.AddAttribute("isHeaderButton", "true");
                            writer.AddAttribute("CLASS", "welririxColorGroupAreaButton");
                            writer.AddAttribute(HtmlTextWriterAttribute.Id, $"{this.ClientID}_headerImageCell");
                            writer.RenderBeginTag(HtmlTextWriterTag.Span);
                            theButton.RenderControl(writer);
                            writer.RenderEndTag();
                        }
                    }

                }
                #endregion
                writer.RenderEndTag();
            }

            // open inforItemPanelBody Div 
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "inforPanelBody");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // PositionedControls and m_Controls are the same collection, so this table and the
            // loop below see one set of children, without the header buttons removed above.
            WriteChildControlTable(this.ClientID, writer, this.PositionedControls);
            // write un-positioned controls
            foreach (Control c in m_Controls)
            {
                if (m_Controls.GetPositionOf(c) == null)
                {
                    c.RenderControl(writer);
                }
            }
            // close inforItemPanelBody Div
            writer.RenderEndTag();
            // close inforPanelItem Control
            writer.RenderEndTag(); // the end div   
            ((IWelririxPage)this.Page).Commands.Add(bag);
        }
    }
}
