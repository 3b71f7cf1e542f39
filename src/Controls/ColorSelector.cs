/*
 * Server control for picking a color on the client. It keeps the selection as a web color name
 * string, defaulting to Transparent, and ColorValue converts between that string and a Color
 * through WebColorConverter. Render writes only an empty input carrying the client id and queues a
 * ControlBag describing the client picker's settings on the hosting page's command list; the page
 * must implement IWelririxPage. Many inherited styling and layout properties are hidden from
 * designers and marked obsolete.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A server control which provides a color selector on the client using a simple UI.
	/// </summary>
	[ToolboxData("<{0}:ColorSelector runat=server></{0}:ColorSelector>"),
	Designer(typeof(ColorSelectorDesigner))]
	public class ColorSelector : WebControl, IBinding, IWelririxControl
	{
		public const string ElementName = "COLORSELECTOR";
		private string m_Bind;
		/// <summary>
		/// Kept as the string that is sent to the client and shown in the designer swatch.
		/// </summary>
		private string m_Value = "Transparent";

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ColorSelector()
		{
		}

		/// <summary>
		/// The current ViewStateId for the page.
		/// </summary>
		[Browsable(false)]
		public string ViewId
		{
			get
			{
				// The cast throws InvalidCastException when the page does not implement
				// IWelririxPage.
				IWelririxPage page = (IWelririxPage)this.Page;
				return page.ViewId;
			}
		}

		/// <summary>
		/// The web color name of the selected color.
		/// </summary>
		[Description("The web color name of the selected color."), Category("Data")]
		public string Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}

		/// <summary>
		/// The color value of the selected color.
		/// </summary>
		public Color ColorValue
		{
			// Parses the stored string on every read, so a name such as Red gives Color.Red.
			get { return (Color)(new WebColorConverter().ConvertFromString(m_Value)); }
			// Writes back the converter's string form; a named color such as Color.Red is stored
			// as Red.
			set { m_Value = new WebColorConverter().ConvertToString(value); }
		}

		[Category("Data"), Editor("Welririx.UI.Web.Controls.BindingEditor", "System.Drawing.Design.UITypeEditor")]
		public string Bind
		{
			get
			{
				return m_Bind;
			}
			set
			{
				m_Bind = value;
			}
		}

		#region Unsupported
		/// <summary>
		/// Overrides in this region forward to WebControl unchanged; their attributes only hide
		/// them from property grids and flag use at compile time.
		/// </summary>
		[Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
		public override bool EnableViewState
		{
			get
			{
				return base.EnableViewState;
			}
			set
			{
				base.EnableViewState = value;
			}
		}
		
		[Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
		public override string AccessKey
		{
			get
			{
				return base.AccessKey;
			}
			set
			{
				base.AccessKey = value;
			}
		}

		[Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
			}
		}

		[Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
		public override BorderStyle BorderStyle
		{
			get
			{
				return base.BorderStyle;
			}
			set
			{
				base.BorderStyle = value;
			}

		}

		[Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
		public override Unit BorderWidth
		{
			get
			{
				return base.BorderWidth;
			}
			set
			{
				base.BorderWidth = value;
			}
		}

		[Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
		public override System.Web.UI.WebControls.FontInfo Font
		{
			get
			{
				return base.Font;
			}
		}

		[Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor = value;
			}
		}

		[Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
		public override Color BorderColor
		{
			get
			{
				return base.BorderColor;
			}
			set
			{
				base.BorderColor = value;
			}
		}

		[Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
		public override short TabIndex
		{
			get
			{
				return base.TabIndex;
			}
			set
			{
				base.TabIndex = value;
			}
		}

		[Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
		public override String CssClass
		{
			get
			{
				return base.CssClass;
			}
			set
			{
				base.CssClass = value;
			}
		}

		[Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				base.Visible = value;
			}
		}

		[Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
		public override Unit Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				base.Width = value;
			}
		}

		[Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
		public override Unit Height
		{
			get
			{
				return base.Height;
			}
			set
			{
				base.Height = value;
			}
		}
		#endregion

		#region Client Rendering
		/// <summary>
		/// The override has an empty body, so WebControl's own pre-render step is not run for this
		/// control.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
		}

		protected override void Render(HtmlTextWriter output)
		{
			// Each Add pairs a client property name with a value; the settings travel to the
			// client in this bag rather than as attributes of the input.
			ControlBag b = new ControlBag("ipsColorPicker");

			b.Add("bind", m_Bind, true, "");
			b.Add("value", m_Value, true, "");
			b.Add("enabled", this.Enabled, true, "");
			b.Add("id", this.ClientID, true, "");
			b.Add("vid", this.ViewId, true, "");
			// Position comes from the Style collection, so LEFT and TOP set in the designer place
			// the client picker.
			b.Add("position", Style["POSITION"], true, "");
			b.Add("left", ServerControlUtils.AddPixels(Style["LEFT"]), true, "");
			b.Add("top", ServerControlUtils.AddPixels(Style["TOP"]), true, "");
			// dataType tells the client side that the bound value is a System.Drawing.Color.
			b.Add("dataType", "System.Drawing.Color", true, "");

			// The input is written empty with just the client id, which matches the id placed in
			// the bag.
			output.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
			output.RenderBeginTag(HtmlTextWriterTag.Input);
			output.RenderEndTag();
			((IWelririxPage)this.Page).Commands.Add(b);
		}
		#endregion
	}
}
