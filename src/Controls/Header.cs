using System;
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Drawing;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Page header image rendered as a custom h:Header element, with its label and size set by
	/// inline script.
	/// </summary>
	[
	DefaultProperty("Text"), 
	ToolboxData("<{0}:Header runat=server></{0}:Header>"),
	Designer(typeof(HeaderDesigner))
	]
	public class Header : System.Web.UI.WebControls.Image
	{
		/// <summary>
		/// The chosen size is sent to the client by name, e.g. "Medium".
		/// </summary>
		public enum HeaderSizes{FullSize,Large,Medium,Small,Smallest}
		public const string ElementName = "HEADER";
		private HeaderSizes m_HeaderSize;
		private string m_Label = "";
		/// <summary>
		/// Always pinned to the top left corner of the page in absolute position.
		/// </summary>
		public Header()
		{
			Style["POSITION"] = "absolute";
			Style["LEFT"] = "0px";
			Style["TOP"] = "0px";
			m_HeaderSize = HeaderSizes.FullSize;
		}

		public string Label
		{
			get
			{
				return m_Label;
			}
			set
			{
				m_Label = value;
			}
		}
		public HeaderSizes HeaderSize
		{
			get
			{
				return m_HeaderSize;
			}
			set
			{
				m_HeaderSize = value;
			}
		}
        /// <summary>
        /// The style overrides below hide inherited properties from the designer; any value set in
        /// code still reaches the base.
        /// </summary>
        [Browsable(false), Obsolete("This Property is not available for this control"), Bindable(false)]
		public override Color BackColor
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.BackColor = value;
			}
		}

        [Obsolete("This Property is not available for this control"), Browsable(false), Bindable(false)]
        public override Color BorderColor
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.BorderColor = value;
			}
		}

        [Obsolete("This Property is not available for this control"), Browsable(false), Bindable(false)]
        public override BorderStyle BorderStyle
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.BorderStyle = value;
			}
		}

        [Obsolete("This Property is not available for this control"), Browsable(false), Bindable(false)]
        public override Unit BorderWidth
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.BorderWidth = value;
			}
		}

        [Browsable(false), Obsolete("This Property is not available for this control"), Bindable(false)]
        public override Unit Height
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.Height = value;
			}
		}

        [Browsable(false), Obsolete("This Property is not available for this control"), Bindable(false)]
        public override Unit Width
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.Width = value;
			}
		}

        [Browsable(false), Obsolete("This Property is not available for this control"), Bindable(false)]
        public override string CssClass
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.CssClass = value;
			}
		}
        [Obsolete("This Property is not available for this control"), Browsable(false), Bindable(false)]
        public override FontInfo Font
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			get
			{
				return base.Font;
			}
		}

        [Obsolete("This Property is not available for this control"), Browsable(false), Bindable(false)]
        public override Color ForeColor
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.ForeColor = value;
			}
		}

        [Browsable(false), Obsolete("This Property is not available for this control"), Bindable(false)]
        public override string AccessKey
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.AccessKey = value;
			}
		}

        [Browsable(false), Obsolete("This Property is not available for this control"), Bindable(false)]
        public override bool EnableViewState
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.EnableViewState = value;
			}
		}

        [Browsable(false), Obsolete("This Property is not available for this control"), Bindable(false)]
        public override bool Visible
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.Visible = value;
			}
		}

        [Browsable(false), Obsolete("Use TooltipText property instead of ToolTip "), Bindable(false)]
        public override string ToolTip
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.ToolTip = value;
			}
		}
			/// <summary>
			/// Requires the hosting page to implement IWelririxPage for BasePath.
			/// </summary>
			protected override void Render(HtmlTextWriter writer)
		{
            if (this.ID == null)
                writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            this.AddAttributesToRender(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "header");

			// Client images are looked up under the page's base path plus "Header/".
			writer.AddAttribute("ImagePath", ((IWelririxPage)(Page)).BasePath +"Header/");
			writer.AddAttribute("isHeader", "true");
			writer.RenderBeginTag("h:Header");
			writer.RenderEndTag();

			//Output Initialization Javascript
			writer.WriteLine("<script>");
			// The label is passed through JSUtils.Quote before being placed in the script.
			writer.WriteLine(("document.all."+ClientID + ".Label=" +JSUtils.Quote(m_Label)+";"));
			writer.WriteLine(("document.all."+ClientID + ".HeaderSize=" +JSUtils.Quote(m_HeaderSize.ToString())+";"));
			writer.WriteLine("</script>");

		}
	}
}
