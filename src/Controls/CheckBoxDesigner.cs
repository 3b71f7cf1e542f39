/*
 * Builds the HTML that a visual designer shows in place of a CheckBox or RadioButton. The result
 * is an absolutely positioned div, sized and placed from the control's own width, height and
 * LEFT/TOP style, holding a native input of the matching type followed by the control's text.
 * Everything is written into a string-backed HtmlTextWriter, and the buffer is returned as one
 * string.
 */
using System;
using System.Web.UI.Design;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for CheckBoxDesigner.
	/// </summary>
	public class CheckBoxDesigner : ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
           System.IO.StringWriter stringWriter;
           HtmlTextWriter writer;

            stringWriter = new System.IO.StringWriter();
            writer = new HtmlTextWriter(stringWriter);

            // get the button we are rendering out
            CheckBox button = this.Component as CheckBox;

            // The component is cast with as, so a component that is not a CheckBox leaves button
            // null and the first property read here throws.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, button.ClientID);
            writer.AddStyleAttribute("Width", button.Width.ToString());
            writer.AddStyleAttribute("Height", button.Height.ToString());
            writer.AddStyleAttribute("Border", "solid red 1px"); // red to show the design time
            writer.AddStyleAttribute("Font-Family", "Arial");
            writer.AddStyleAttribute("Font-Size", "9pt");
            writer.AddStyleAttribute("position", "absolute");
            writer.AddStyleAttribute("left", button.Style["LEFT"]);
            writer.AddStyleAttribute("top", button.Style["TOP"]);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // RadioButton derives from CheckBox, so this test must come before the checkbox
            // default; both types share the rest of the markup.
            if (button is RadioButton)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Type, "radio");
			}
			else
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
			}
			// Written only when set, since the attribute's presence alone marks the checked and
			// disabled state at design time.
			if (button.Checked) writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
			if (!button.Enabled) writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();

			writer.Write(button.Text);

            writer.RenderEndTag();
            writer.Close();
            stringWriter.Close();
            return (stringWriter.GetStringBuilder().ToString());
		}
	}
}
