/*
 * Renders a link-style control as an empty anchor that carries only the client ID; everything else
 * goes into a ControlBag appended to the page's Commands collection. Render gathers the position,
 * left and top offsets, view id, client id and text, then adds one click action under the key
 * "clickRule". A non-empty ClickRule wins. Otherwise a ClickCommand is rendered to a string and
 * stored instead. WelririxPage supplies both the view id and the Commands list. The overridden
 * style properties only hide the base members from designers and binding.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	#region TextButton

	/// <summary>
	/// TextButton is a linkbutton but doesn't have any extra styles in it's HTML (i.e. underlined, blue text)
	/// </summary>
	/// <remarks>
	/// <p>For usage, see the <see cref="LinkButton"/> class.</p>
	/// </remarks>
	[ToolboxItem(false), Obsolete("Use Label or TextTemplate control instead")]
	public class TextButton : LinkButton, ITextControl
	{
		/// <summary>
		/// Server rule name. When it is non-null and non-empty, Render uses it and ignores
		/// m_ClickCommand.
		/// </summary>
		private string m_ClickRule;
		/// <summary>
		/// Used by Render only when m_ClickRule is null or empty. Render then adds it to this
		/// control's Controls before rendering it.
		/// </summary>
		private Command m_ClickCommand;

		/// <summary>
		/// The Server Rule to run when the item is clicked.
		/// </summary>
		[ System.ComponentModel.Description( "The Server Rule to run when the item is clicked." ),
			System.ComponentModel.Category( "Welririx Rules" )]
		public string ClickRule
		{
			get { return m_ClickRule; }
			set {m_ClickRule = value;}
		}

		/// <summary>
		/// The client script to run when the item is clicked.
		/// </summary>
		[ System.ComponentModel.Description( "The client script to run when the item is clicked." ),
			System.ComponentModel.Category( "Welririx Rules" )]
		public Command ClickCommand
		{
			get { return m_ClickCommand; }
			set {m_ClickCommand = value;}
		}

		/// <summary>
		/// Manipulates the style and Commands collections of the parent
		/// page.
		/// </summary>
		private IWelririxPage _welririxPage;
		public IWelririxPage WelririxPage
		{
			get
			{
				// Falls back to the hosting Page, which must implement IWelririxPage; any other
				// page type makes this cast throw InvalidCastException.
				if (_welririxPage != null) return _welririxPage;
				else return (IWelririxPage) Page;
			}
			// A non-null value set here replaces the Page fallback that Render uses for ViewId and
			// Commands.
			set { _welririxPage = value; }
		}

		#region unusuable properties

		/// <summary>
		/// Each override in this region forwards to the base member and marks it obsolete,
		/// non-browsable and non-bindable. Values set here still reach the base WebControl, but
		/// this Render writes none of them.
		/// </summary>
		[Browsable(false), Bindable(false), Obsolete("This property is not available")]
		public override System.Drawing.Color BackColor
		{
			get { return base.BackColor; }
			set { base.BackColor = value; }
		}

		[Browsable(false), Bindable(false), Obsolete("This property is not available")]
		public override System.Drawing.Color BorderColor
		{
			get { return base.BorderColor; }
			set { base.BorderColor = value; }
		}

		[Browsable(false), Bindable(false), Obsolete("This property is not available")]
		public override System.Web.UI.WebControls.BorderStyle BorderStyle
		{
			get { return base.BorderStyle; }
			set { base.BorderStyle = value; }
		}

		[Browsable(false), Bindable(false), Obsolete("This property is not available")]
		public override System.Web.UI.WebControls.Unit BorderWidth
		{
			get { return base.BorderWidth; }
			set { base.BorderWidth = value; }
		}

		[Browsable(false), Bindable(false), Obsolete("This property is not available")]
		public override System.Web.UI.WebControls.Unit Height
		{
			get { return base.Height; }
			set { base.Height = value; }
		}

		[Browsable(false), Bindable(false), Obsolete("This property is not available")]
		public override System.Web.UI.WebControls.Unit Width
		{
			get { return base.Width; }
			set { base.Width = value; }
		}

		[Browsable(false), Bindable(false), Obsolete("This property is not available")]
		public override string CssClass
		{
			get { return base.CssClass; }
			set { base.CssClass = value; }
		}

		/// <summary>
		/// Only a getter, matching the base, whose FontInfo is changed in place rather than
		/// replaced.
		/// </summary>
		[Browsable(false), Bindable(false), Obsolete("This property is not available")]
		public override System.Web.UI.WebControls.FontInfo Font
		{
			get { return base.Font; }
		}

		[Browsable(false), Bindable(false), Obsolete("This property is not available")]
		public override System.Drawing.Color ForeColor
		{
			get { return base.ForeColor; }
			set { base.ForeColor = value; }
		}

		[Browsable(false), Bindable(false), Obsolete("This property is not available")]
		public override string AccessKey
		{
			get { return base.AccessKey; }
			set { base.AccessKey = value; }
		}

		[Browsable(false), Bindable(false), Obsolete("This property is not available")]
		public override bool EnableViewState
		{
			get { return base.EnableViewState; }
			set { base.EnableViewState = value; }
		}

		[Browsable(false), Bindable(false), Obsolete("This property is not available")]
		public override bool Visible
		{
			get { return base.Visible; }
			set { base.Visible = value; }
		}

		[Browsable(false), Bindable(false), Obsolete("This property is not available")]
		public override short TabIndex
		{
			get { return base.TabIndex; }
			set { base.TabIndex = value; }
		}

		[Browsable(false), Bindable(false), Obsolete("This property is not available")]
		public override string ToolTip
		{
			get { return base.ToolTip; }
			set { base.ToolTip = value; }
		}

		#endregion 

		/// <summary>
		/// Override of the WebControl Render which actually outputs the HTML
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			// Position comes from the inline Style entries, not the Width, Height or Left
			// properties. Only LEFT and TOP go through ServerControlUtils.AddPixels, and POSITION
			// is passed as it is.
			ControlBag bag = new ControlBag("ipsTextButton");
			bag.Add( "position", Style[ "POSITION" ], true, "" ).Add( "left", ServerControlUtils.AddPixels(Style[ "LEFT" ]), true, "" ).Add( "top", ServerControlUtils.AddPixels(Style[ "TOP" ]), true, "" ).Add( "vid", WelririxPage.ViewId, true, "" ).Add( "id", ClientID, true, "" ).Add( "text", Text, true, "");
			
			// One click action at most: a non-empty rule name takes precedence. If both are unset,
			// the bag has no clickRule entry.
			if ((m_ClickRule != null) && (m_ClickRule.Length > 0))
			{
				bag.Add("clickRule", m_ClickRule, true, "");
			}
			else if (m_ClickCommand != null)
			{
				using(System.IO.StringWriter strWriter = new System.IO.StringWriter())
				{
					// The command's markup is captured as text so that it can become the bag's
					// clickRule value instead of being written to the page output.
					using(HtmlTextWriter writer2 = new HtmlTextWriter(strWriter))
					{
						// Adding the command as a child places it in this control's tree before
						// RenderControl runs. This happens on every call to Render.
						this.Controls.Add(m_ClickCommand);
						m_ClickCommand.RenderControl(writer2);
						bag.Add("clickRule", strWriter.ToString(), true, "");
					}
				}
			}

			// The anchor has no text or href; the text, position and click action travel only in
			// the bag.
			writer.AddAttribute( "id", ClientID );
			writer.RenderBeginTag( HtmlTextWriterTag.A );
			writer.RenderEndTag();
			// The bag is queued after the markup is written, and WelririxPage is read again here,
			// so an unsuitable Page fails at both uses.
			WelririxPage.Commands.Add(bag);
		}


	}

	#endregion
}
