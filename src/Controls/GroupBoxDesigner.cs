/*
 * Builds the design-time preview markup for a GroupBox as an HTML string: a fieldset, then an
 * outer div, a header table with label, header buttons and collapse image, a hidden body wrapper,
 * and a custom h:GroupBox element. HtmlTextWriter queues attributes and styles until the next
 * RenderBeginTag, so each AddAttribute or AddStyleAttribute belongs to the next tag opened. Header
 * buttons are real child controls: each is detached from the GroupBox, rendered into a header
 * cell, then put back at its old index with its old position styles.
 */
using System;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.ComponentModel;


namespace Welririx.UI.Web.Controls
{
    public class GroupBoxDesigner : ControlDesigner
    {
        public override string GetDesignTimeHtml()
        {
            GroupBox gBox = Component as GroupBox;

            System.Text.StringBuilder b = new System.Text.StringBuilder();
            System.IO.StringWriter s = new System.IO.StringWriter(b);
            HtmlTextWriter output = new HtmlTextWriter(s);

            // The fieldset tag is opened here and closed at the end of this method.
            output.AddAttribute("class", "inforFieldSet");			
			// Attributes queued before this call go on the fieldset; the styles queued after it go
			// on the outer DIV opened below.
			output.RenderBeginTag("fieldset");

			//position stuff
			if(gBox.Style["POSITION"]!=null && gBox.Style["POSITION"].Length>0)
			{
				// Position styles are copied only when POSITION is non-empty, so a box without a
				// POSITION style gets no LEFT, TOP or Z-INDEX on its outer div.
				output.AddStyleAttribute("POSITION",gBox.Style["POSITION"]);
				output.AddStyleAttribute("LEFT",gBox.Style["LEFT"]);
				output.AddStyleAttribute("TOP",gBox.Style["TOP"]);
				output.AddStyleAttribute("Z-INDEX",gBox.Style["Z-INDEX"]);
			}

            output.AddStyleAttribute("WIDTH", gBox.Width.ToString());
            output.AddAttribute("class", "GroupBoxMinimize");
			// A box that starts collapsed and can be minimized is drawn 18 high, the header
			// height; for example Height 200 with StartMaximized false and CanMinimize true gives
			// HEIGHT 18, while CanMinimize false gives 200.
			if(!gBox.StartMaximized && gBox.CanMinimize)
			{
                output.AddStyleAttribute("HEIGHT", "18");
			}
			else
			{
                output.AddStyleAttribute("HEIGHT", gBox.Height.ToString());
			}
            output.AddStyleAttribute("OVERFLOW", "visible");
            output.AddAttribute("id", gBox.ClientID + "_main");
            output.AddAttribute("ms_positioning", "GridLayout");
            output.AddAttribute("isGroupBoxOuter", "true");
            output.RenderBeginTag("DIV"); //outer div

            // The header table is always written, with DISPLAY none when HasHeader is false, so
            // its element ids still exist in the output.
            output.AddAttribute(HtmlTextWriterAttribute.Id, "groupBoxHeader");
            output.AddAttribute("class", "inforFieldSetLabel");
            output.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            output.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            output.AddAttribute(HtmlTextWriterAttribute.Border, "0");
            output.AddStyleAttribute("HEIGHT", "18");
            output.AddStyleAttribute("WIDTH", "100%");
            output.AddStyleAttribute("BORDER-COLLAPSE", "collapse");
            output.AddStyleAttribute("POSITION", "relative");
			output.AddStyleAttribute("Z-INDEX",gBox.Style["Z-INDEX"]);
            if (!gBox.HasHeader)
            {
                output.AddStyleAttribute("DISPLAY", "none");
            }
            output.RenderBeginTag(HtmlTextWriterTag.Table);

            output.RenderBeginTag(HtmlTextWriterTag.Tr);

            output.AddStyleAttribute("WIDTH", "100%");
            output.AddStyleAttribute("TEXT-OVERFLOW", "ellipsis");
            output.AddStyleAttribute("OVERFLOW", "hidden");
			output.AddStyleAttribute("POSITION", "relative");
			output.AddStyleAttribute("Z-INDEX",gBox.Style["Z-INDEX"]);

            output.AddAttribute(HtmlTextWriterAttribute.Id, gBox.ClientID + "_LabelHolder");
            output.AddAttribute(HtmlTextWriterAttribute.Nowrap, "true");
            output.AddAttribute(HtmlTextWriterAttribute.Class, "Text");
            output.RenderBeginTag(HtmlTextWriterTag.Td);

            // The label written after this space stays empty; only its id is emitted.
            output.WriteLine("&nbsp;");

            output.AddAttribute(HtmlTextWriterAttribute.Id, gBox.ClientID + "_headerText");
            output.RenderBeginTag(HtmlTextWriterTag.Label);
            output.RenderEndTag();
            output.RenderEndTag();

            output.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "#FFFEF6");
            output.RenderBeginTag(HtmlTextWriterTag.Td);
            output.RenderEndTag();

            if (gBox.HeaderButtons != null && gBox.HeaderButtons.Count > 0)
            {
                Button header_button = null;
                // This assignment sets the component's own HeaderButtonOffset, not only the
                // output, whenever it is zero or negative.
                if (gBox.HeaderButtonOffset <= 0)
                {
                    gBox.HeaderButtonOffset = 15;
                }
                foreach (string btn in gBox.HeaderButtons)
                {
					// This markup is written once for each listed name, whether or not a matching
					// button is found below.
					output.Write("<div style='position:relative;top:-3px;' class='inforModuleHeaderRight'><div style='display:none;' class='inforModuleDropDownButton' id='menuButton_"+gBox.ClientID+"'></div></div>");
                    header_button = null;
                    // The first child whose ID or ClientID equals the listed name is taken; a
                    // match that is not a Button gives null and no cell is rendered for it.
                    foreach (Control child_ctrls in gBox.Controls)
                    {
                        if (child_ctrls.ID == btn || child_ctrls.ClientID == btn)
                        {
                            header_button = child_ctrls as Button;
                            break;
                        }
                    }
                    if (header_button != null)
                    {
                        // The button is taken out of the child collection while it renders in the
                        // header, and is put back with its styles afterwards.
                        int header_index = gBox.Controls.IndexOf(header_button);
                        string[] saved_pos = { header_button.Style["LEFT"], header_button.Style["TOP"], header_button.Style["POSITION"] };
                        gBox.Controls.Remove(header_button);
                        header_button.Style["LEFT"] = "";
                        header_button.Style["TOP"] = "";
                        // Clearing LEFT and TOP and using relative positioning makes the button
                        // flow inside the header cell instead of keeping its absolute place in the
                        // body.
                        header_button.Style["POSITION"] = "RELATIVE";

                        output.AddAttribute(HtmlTextWriterAttribute.Valign, "middle");
                        output.AddAttribute("isHeaderButton", "true");
                        output.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "#FFFEF6");
                        output.AddStyleAttribute("CURSOR", "hand");
                        output.AddAttribute(HtmlTextWriterAttribute.Id, gBox.ClientID + "_headerImageCell");
                        output.RenderBeginTag(HtmlTextWriterTag.Td);

                        header_button.RenderControl(output);
                        // Re-inserting at the saved index keeps the children in their original
                        // order.
                        gBox.Controls.AddAt(header_index, header_button);
                        RestoreStyle(header_button, "LEFT", saved_pos[0]);
                        RestoreStyle(header_button, "TOP", saved_pos[1]);
                        RestoreStyle(header_button, "POSITION", saved_pos[2]);

                        output.RenderEndTag();

                        output.RenderBeginTag(HtmlTextWriterTag.Td);
                        // This style follows the Td's RenderBeginTag, so it goes on the spacer
                        // DIV; an offset of 15 gives a 15px wide div after each button.
                        output.AddStyleAttribute("width", gBox.HeaderButtonOffset.ToString() + "px");
                        output.RenderBeginTag("DIV");
                        output.RenderEndTag();
                        output.RenderEndTag();
                    }
                }                
            }

            // header image

            output.AddAttribute(HtmlTextWriterAttribute.Width, "20px");
            // Attributes for the cell that holds the collapse image.
            output.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "#FFFEF6");
            output.RenderBeginTag(HtmlTextWriterTag.Td);

            // These attributes are added for the header image tag opened below.
            output.AddAttribute(HtmlTextWriterAttribute.Onclick, gBox.ClientID + ".collapseGroupBox()");
            output.AddAttribute(HtmlTextWriterAttribute.Id, gBox.ClientID + "_imageRight");
            output.AddAttribute(HtmlTextWriterAttribute.Border, "0");
            output.AddStyleAttribute("MARGIN-RIGHT", "7px");
            output.RenderBeginTag(HtmlTextWriterTag.Img);
            output.RenderEndTag();

            // These three calls close the image cell, the row and the header table, in that order.
            output.RenderEndTag();

            output.RenderEndTag();

            output.RenderEndTag();

            // The body wrapper is written hidden, and the body div inside it is left empty.
            output.AddAttribute(HtmlTextWriterAttribute.Id, gBox.ClientID + "_bodyDivWrapper");
            output.AddStyleAttribute("VISIBILITY", "hidden");
            output.RenderBeginTag(HtmlTextWriterTag.Div);

            // The body's overflow follows the same collapsed test as the outer div's height.
            if (!gBox.StartMaximized && gBox.CanMinimize)
            {
                output.AddStyleAttribute("OVERFLOW", "none");
            }
            else
            {
                output.AddStyleAttribute("OVERFLOW", "visible");
            }

            output.AddAttribute(HtmlTextWriterAttribute.Id, gBox.ClientID + "_bodyDiv");
            output.AddAttribute("isGroupBoxBody", "true");
            output.RenderBeginTag(HtmlTextWriterTag.Div);

            output.RenderEndTag();

            output.RenderEndTag();
            // Attributes from here on go on the h:GroupBox element opened below.
            if (gBox.GroupBoxTitle != null && gBox.GroupBoxTitle.Length > 0)
            {
                output.AddAttribute("headerTitle", gBox.GroupBoxTitle);
            }
            // Upper-casing the bool gives TRUE or FALSE.
            output.AddAttribute("canMinimize", gBox.CanMinimize.ToString().ToUpper());
            if (!gBox.HasHeader)
            {
                output.AddAttribute("hasHeader", "FALSE");
            }
            if (!gBox.HeaderButtonsShowMinimized)
            {
                output.AddAttribute("showHeaderButtonsMinimized", "FALSE");
            }
            // totalHeight carries the full Height even when the outer div was written 18 high.
            output.AddAttribute("totalHeight", gBox.Height.ToString());
            if (gBox.CollapseTitleControl.Length > 0)
            {
                output.AddAttribute("collapseTitleControl", gBox.CollapseTitleControl);
            }
            output.AddAttribute("id", gBox.ClientID);
            output.AddAttribute("isGroupBox", "true");
			output.AddStyleAttribute("OVERFLOW", "visible");
            output.RenderBeginTag("h:GroupBox");
            output.RenderEndTag();
            // Closes the outer DIV, then the fieldset opened at the start.
            output.RenderEndTag();//outer div
            output.RenderEndTag();

            return b.ToString();
        }

        /// <summary>
        /// A null saved value means the style was not set before, so the key is removed rather than
        /// left as an empty string.
        /// </summary>
        private static void RestoreStyle(WebControl ctrl, string key, string value)
        {
            if (value == null)
                ctrl.Style.Remove(key);
            else
                ctrl.Style[key] = value;
        }
    }
}
