using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Multi-line rich-text comments box whose visibility and editability also depend on view and
	/// edit access rights.
	/// </summary>
	[
	DefaultProperty("Text"), 
	ToolboxData("<{0}:HTMLComments runat=server></{0}:HTMLComments>"),
	Designer(typeof(HtmlCommentsDesigner))
	]
	public class HTMLComments : TextBox, ITabStop, IHostable, IWelririxControl, IBinding
	{
		
		public const string ElementName = "HTMLCOMMENTS";
		private string m_Moniker="";
		private string m_Bind;
		private bool m_DisabledCanEdit = false;
		private bool m_Visible = true;
		private bool m_FollowsRightEdge;
		private bool m_FollowsBottomEdge;
		private bool m_Required;
		private int m_ViewAccessId;
		private int m_EditAccessId;

		/// <summary>
		/// The width and height are cleared so Render falls back to its 100 by 50 pixel defaults.
		/// </summary>
		public HTMLComments()
		{
			base.TextMode = TextBoxMode.MultiLine;
			m_DisabledCanEdit = false;
			m_FollowsRightEdge = true;
			m_FollowsBottomEdge = false;
			this.Width = Unit.Empty;
			this.Height = Unit.Empty;
		}

		[
		Category("Access"),
		Description("The access id required to view this control.")
		]
		public int ViewAccessId
		{
			get { return m_ViewAccessId; }
			set { m_ViewAccessId = value; }
		}

		[
		Category("Access"),
		Description("The access id required for this edit box to be editable")
		]
		public int EditAccessId
		{
			get { return m_EditAccessId; }
			set { m_EditAccessId = value; }
		}

		[Browsable(false)]
		public string ViewId
		{
			get { return ((IWelririxPage) Page).ViewId; }
		}
        [Browsable(false), Category("Behavior"), Description("Whether to enable the client script based HTML editor."), DefaultValue(true)]
		public bool EnableClientScript
		{
			// Always reports true, and any value assigned is ignored.
			get { return true; }
			set { }
		}

		/// <summary>
		/// Rather than writing the editor markup, this queues its settings as a command on the page
		/// and writes only a placeholder div.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{

			ControlBag cb = new ControlBag("ipsRichTextEditor");

			// Visible includes the view right, so a user without it gets only an empty placeholder
			// div with the same ID.
			if(!Visible)
			{
				writer.AddAttribute("id", this.ClientID);
				writer.RenderBeginTag(HtmlTextWriterTag.Div);
				writer.RenderEndTag();

				return;
			}


			// An unset size falls back to 50px high and 100px wide; the same values are sent as
			// both size and minimum size.
			string height = Height != Unit.Empty ? Height.ToString() : Unit.Pixel(50).ToString();
			string width = Width != Unit.Empty ? Width.ToString() : Unit.Pixel(100).ToString();


			cb.Add(HtmlTextWriterAttribute.Id.ToString(), ClientID);
			cb.Add(HtmlTextWriterAttribute.Name.ToString(), UniqueID);
			cb.Add("ImagePath", ((IWelririxPage)Page).BasePath + "HTMLComments/");
			cb.Add("position", Style["POSITION"]);
			cb.Add("left", ServerControlUtils.AddPixels(Style["LEFT"]));
			cb.Add("top", ServerControlUtils.AddPixels(Style["TOP"]));
			cb.Add("min-width", width);
			cb.Add("min-height", height);

			// Right-edge following defaults to true in the constructor, while bottom-edge
			// following defaults to false.
			if(FollowsRightEdge)
				cb.Add("followRightEdge", "true");

			if(m_FollowsBottomEdge)
				cb.Add("followBottomEdge", "true");

			cb.Add("width", width);
			cb.Add("height", height).Add("id", ClientID);
            cb.Add("vid", ((IWelririxPage)Page).ViewId);

			if(m_Moniker.Length > 0)
			{
				cb.Add("moniker", m_Moniker);
			}

			if(m_Required)
			{
				cb.Add("required", true);
			}

			// This branch always sends true here, because the invisible case returned earlier.
			if(!Visible)
			{
				cb.Add("visible", false);
			}
			else
			{
				cb.Add("visible", true);
			}

			// Enabled includes the edit right, so a user without it gets a disabled editor.
			if(!Enabled)
			{
				cb.Add("enabled", false);
				// DisabledCanEdit is only sent for a disabled box.
				if(DisabledCanEdit)
				{
					cb.Add("disabledCanEdit", true);
				}
			}
			else
			{
				cb.Add("enabled", true);
			}

			// A tab index of 0 is treated as unset and not sent.
			if(base.TabIndex != 0)
			{
				cb.Add("tabIndex", (object) base.TabIndex);
			}

			if(!String.IsNullOrEmpty(m_Bind))
			{
				cb.Add("bind", m_Bind); 
			}

			if(!String.IsNullOrEmpty(Text))
			{
				// HTML comments are removed, including ones that span lines, and the stripped text
				// is written back to Text.
				Regex regEx = new Regex(@"<!--.*?-->", RegexOptions.Singleline);
				Text = regEx.Replace(Text, string.Empty);
				cb.Add("initVal", Text);
			}

			writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderEndTag();

			((IWelririxPage) Page).Commands.Add(cb);				
		}


		[
		Browsable(false),
		Obsolete("This Property is not available for this control"),
		Bindable(false)
		]
		public override string AccessKey
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.AccessKey = value;
			}
		}

		[
		Browsable(false), 
		Obsolete("This Property is not available for this control"), 
		Bindable(false)
		]
		public override bool AutoPostBack
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.AutoPostBack = value;
			}
		}

		[
		Browsable(false),
		Obsolete("This Property is not available for this control"),
		Bindable(false)
		]
		public override Color BackColor
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.BackColor = value;
			}
		}

		[
		Browsable(false),
		Obsolete("This Property is not available for this control"),
		Bindable(false)
		]
		public override Color BorderColor
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.BorderColor = value;
			}
		}

		[
		Browsable(false),
		Obsolete("This Property is not available for this control"),
		Bindable(false)
		]
		public override BorderStyle BorderStyle
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.BorderStyle = value;
			}
		}

		[
		Browsable(false),
		Obsolete("This Property is not available for this control"),
		Bindable(false)
		]
		public override Unit BorderWidth
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.BorderWidth = value;
			}
		}

		[
		Browsable(false),
		Obsolete("This Property is not available for this control"),
		Bindable(false)
		]
		public override int Columns
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.Columns = value;
			}
		}

		[
		Browsable(false), 
		Obsolete("This Property is not available for this control"), 
		Bindable(false)
		]
		public override string CssClass
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.CssClass = value;
			}
		}

		[
		Browsable(false),
		Obsolete("This Property is not available for this control"),
		Bindable(false)
		]
		public override bool EnableViewState
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.EnableViewState = value;
			}
		}

		[
		Browsable(false),
		Obsolete("This Property is not available for this control"),
		Bindable(false)
		]
		public override FontInfo Font
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			get
			{
				return base.Font;
			}
		}

		[
		Browsable(false),
		Obsolete("This Property is not available for this control"),
		Bindable(false)
		]
		public override Color ForeColor
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.ForeColor = value;
			}
		}

		[
		Browsable(false),
		Obsolete("This Property is not available for this control"),
		Bindable(false)
		]
		public override int MaxLength
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.MaxLength = value;
			}
		}

		[
		Browsable(false), 
		Obsolete("This Property is not available for this control"), 
		Bindable(false)
		]
		public override bool ReadOnly
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.ReadOnly = value;
			}
		}

		[
		Browsable(false),
		Obsolete("This Property is not available for this control"),
		Bindable(false)
		]
		public override int Rows
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.Rows = value;
			}
		}

		[
		Browsable(false),
		Obsolete("This Property is not available for this control"),
		Bindable(false)
		]
		public override string ToolTip
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.ToolTip = value;
			}
		}

		[
		Browsable(false),
		Obsolete("This Property is not available for this control"),
		Bindable(false)
		]
		public override bool Wrap
		{
			// Overrides the base class so this property is not available at design time. Don't remove.
			set
			{
				base.Wrap = value;
			}
		}

		//We are reselecting the values of visible and enabled again as the are now handled by the client widget also.		
		[
		Category("Appearance"),
		Description("Whether the control is initially visible when the page is rendered."),
		DefaultValue(true)
		]
		public new bool Visible
		{
			// The view access right is checked every time the value is read, so it can change
			// within a request.
			get
			{
                return (this.m_Visible && AccessUtils.HasRight(this, m_ViewAccessId));
			}
			set
			{
				m_Visible = value;
			}
		}
		
		/// <summary>
		/// The edit access right is combined with the base flag on each read; the setter stores
		/// only the base flag.
		/// </summary>
		public override bool Enabled
		{
			get
			{
                return (base.Enabled && AccessUtils.HasRight(this, m_EditAccessId));
			}
			set
			{
				base.Enabled = value;
			}
		}

		[
		Category("Behavior"),
		Description("If disabled on pages such as the inforviewer this control can be edited by running the appropriate button rule")
		]
		public bool DisabledCanEdit
		{
			get{ return m_DisabledCanEdit; }
			set{ m_DisabledCanEdit = value; }
		}


		[
		Browsable(false), 
		EditorBrowsable(EditorBrowsableState.Never), 
		DefaultValue(TextBoxMode.MultiLine)
		]
		public override TextBoxMode TextMode
		{
			get
			{
				return base.TextMode;
			}
			// Only MultiLine is accepted; any other mode throws.
			set
			{
				if (value != TextBoxMode.MultiLine)
				{
					throw new ArgumentOutOfRangeException("value");
				}

				base.TextMode = value;
			}
		}
		
		//We need to make these two properties editable from the property grid since they are generic control properties
		[
		Category("Appearance"),
		Description("Whether the control follows the right edge of its parent.")
		]
		public bool FollowsRightEdge
		{
			get { return m_FollowsRightEdge; }
			set { m_FollowsRightEdge = value; }
		}
		
		[
		Category("Appearance"),
		Description("Whether the control follows the bottom edge of its parent.")
		]
		public bool FollowsBottomEdge
		{
			get { return m_FollowsBottomEdge; }
			set { m_FollowsBottomEdge = value; }
		}

		[
		Category("Data"),
		Description("the product family of the binding component")
		]
		public string Moniker
		{
			get{ return (m_Moniker); }
			set{ m_Moniker = value; }
		}

		[
		Category("Data"),
		Description("Component to bind the value to")
		]
		public string Bind
		{
			get { return m_Bind; }
			set { m_Bind = value; }
		}

		[
		Category("Behavior"),
		Description("Whether entry in this control is required.")
		]
		public bool Required
		{
			get{ return m_Required; }
			set{ m_Required = value; }
		}


		/// <summary>
		/// A tab stop has to be enabled, visible, writable and have a tab index that is not
		/// negative.
		/// </summary>
		public bool IsTabStop()
		{
			return Enabled && this.Visible && !this.ReadOnly && !(this.TabIndex<0);
		}
	}
}
