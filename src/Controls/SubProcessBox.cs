/*
 * Web control that draws a titled box whose body is the raw Inner text, plus a builder for
 * tab-control markup. SubProcessBox first renders an outer tag carrying class names and an
 * optional fieldset header with the HTML-encoded title. When an edit rule is set, the header also
 * gets a drop-down button and an edit Button bound to that rule. A content DIV follows, whose
 * inner element holds Inner. If the box follows the right or bottom edge, it appends a script that
 * registers its outer element for client-side resizing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;

using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.Controls
{
	
	[ToolboxData("<{0}:SubProcessBox runat=server></{0}:SubProcessBox>"), DefaultProperty("Text")]
	public class SubProcessBox:  WebControl, IValueControl
	{
		/// <summary>
		/// HasHeader starts true, so the fieldset header appears unless markup turns it off.
		/// </summary>
		public SubProcessBox()
		{
			m_HasHeader = true;
			m_FollowsRightEdge = false;
			m_FollowsBottomEdge = false;
		}


        /// <summary>
        /// These overrides only pass values through to WebControl. Browsable(false) hides them from
        /// the designer, and Obsolete makes code that uses them through this type warn at compile
        /// time.
        /// </summary>
        [Bindable(false), Browsable(false), Obsolete("Use TooltipText property instead of ToolTip ")]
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
        [Bindable(false), Obsolete("Use TooltipText property instead of ToolTip "), Browsable(false)]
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
        [Bindable(false), Obsolete("Use TooltipText property instead of ToolTip "), Browsable(false)]
        public override System.Drawing.Color BorderColor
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
        [Bindable(false), Obsolete("Use TooltipText property instead of ToolTip "), Browsable(false)]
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
        [Obsolete("Use TooltipText property instead of ToolTip "), Browsable(false), Bindable(false)]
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
        [Browsable(false), Obsolete("Use TooltipText property instead of ToolTip "), Bindable(false)]
        public override string CssClass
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
        [Bindable(false), Obsolete("Use TooltipText property instead of ToolTip "), Browsable(false)]
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
            }
        }
        [Bindable(false), Browsable(false), Obsolete("Use TooltipText property instead of ToolTip ")]
        public override System.Web.UI.WebControls.FontInfo Font
        {
            get
            {
                return base.Font;
            }
        }
        [Browsable(false), Obsolete("Use TooltipText property instead of ToolTip "), Bindable(false)]
        public override System.Drawing.Color ForeColor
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
        [Obsolete("Use TooltipText property instead of ToolTip "), Bindable(false), Browsable(false)]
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
        [Browsable(false), Obsolete("Use TooltipText property instead of ToolTip "), Bindable(false)]
        public override string ToolTip
        {
            get
            {
                return base.ToolTip;
            }
            set
            {
                base.ToolTip = value;
            }
        }
        [Browsable(false), Obsolete("Use TooltipText property instead of ToolTip "), Bindable(false)]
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

		#region Properties

		/// <summary>
		/// The title text to show on the uppoer left
		/// </summary>
		[Category("Appearance"),
		Description("The text that appears in the title bar.")]
		public string Title
		{
			get
			{
				return m_Title;
			}

			set
			{
				m_Title = value;
			}
		}

		/// <summary>
		/// The URL of an icon (Usually 16x16) to show
		/// in the upper left corner of the SubProcessBox.
		/// </summary>
		[Category("Appearance"),
			Description("The url of the icon to show in the upper left")]
		public string IconUrl
		{
			get
			{
				return m_IconUrl;
			}
			set
			{
				m_IconUrl = value;
			}
		}

		/// <summary>
		/// The inner html of the SubProcessBox
		/// </summary>
		[Category("Appearance"),
			Description("The text to show in the box")]
		public string Inner
		{
			// RenderChildren writes this value into the output as is, without HTML encoding, so it
			// may carry markup.
			get
			{
				return m_Text;
			}

			set
			{
				m_Text = value;
			}
		}

		/// <summary>
		/// Specifies whether this form element has upper headers
		/// </summary>
		[Category("Appearance"),
			Description("True if header with title should be shown")]
		public bool HasHeader 
		{
			get
			{
				return m_HasHeader;
			}
			set
			{
				m_HasHeader = value;
			}
		}

		/// <summary>
		/// Specifies whether this form element follows the edge of its container.
		/// </summary>
		[Category("Appearance"),
			Description("Whether this control occupies the remainder of the horizontal space in its container.")]
		public bool FollowsRightEdge
		{
			get
			{
				return m_FollowsRightEdge;
			}
			set
			{
				m_FollowsRightEdge = value;
			}
		}

		/// <summary>
		/// Specifies whether this form element follows the edge of its container.
		/// </summary>
		[Category("Appearance"),
			Description("Whether this control occupies the remainder of the vertical space in its container.")]
		public bool FollowsBottomEdge 
		{
			get
			{
				return m_FollowsBottomEdge;
			}
			set
			{
				m_FollowsBottomEdge = value;
			}
		}

		/// <summary>
		/// The rule to call when the "Click to Edit" button is clicked
		/// </summary>
		[Category("Welririx Rules"),
			Description("The applet method to call when the \"Click To Edit\" is clicked.")]
		public string OnEditRuleId
		{
			get
			{
				// A non-empty value makes Render add the drop-down button and an edit Button whose
				// ClickRuleId is this value. It has an effect only while HasHeader is true.
				return m_OnEditRuleId;
			}
			set
			{
				m_OnEditRuleId = value;
			}
		}

		/// <summary>
		/// The applet to apply the rule id, since we need to fire the rule id
		/// in another applet context.
		/// </summary>
		[Category("Welririx Rules"),
			Description("If set, this applet becomes the target applet for this box and all its contents.")]
		public string AppletMoniker
		{
			get
			{
				return m_AppletMoniker;
			}
			set
			{
				m_AppletMoniker = value;
			}
		}
		#endregion

		private string m_IconUrl;
		private string m_OnEditRuleId;
		private string m_AppletMoniker;
		private string m_Text;
		private string m_Title = "";
		private bool m_HasHeader;
		private bool m_FollowsRightEdge;
		private bool m_FollowsBottomEdge;

        #region Public Members
        [Browsable(false)]
        public object Value
        {
            // Value is an alias for Inner. The setter casts, so a non-string value throws
            // InvalidCastException, while null passes through.
            get { return Inner; }
            set { Inner = (string)value; }
        }
        #endregion
        const string m_TitleBgUrl = "SubProcessBoxTitle.gif";
        const string m_EditImageUrl = "SubProcessEdit.gif";
        const string m_EditImageMouseOverUrl = "SubProcessEdit_mo.gif";
        const string m_FadeImageUrl = "SubProcessFade.gif";

        #region Overrides
        protected override void AddAttributesToRender(HtmlTextWriter output)
        {
            // The outer tag takes ClientID + "_1" because the inner element written by
            // RenderChildren uses the bare ClientID. The follow-edge script in Render finds the
            // box by this suffixed id.
            output.AddAttribute("id", ClientID + "_1");
            StringBuilder sbClass = new StringBuilder();
            sbClass.Append("SubProcessBoxMain");
            // Classes accumulate: with both flags set, the attribute reads "SubProcessBoxMain
            // FollowBottomEdge FollowRightEdge".
            if (FollowsBottomEdge)
            {
                sbClass.Append(" FollowBottomEdge");
            }
            if (FollowsRightEdge)
            {
                sbClass.Append(" FollowRightEdge");
            }
            output.AddAttribute("class", sbClass.ToString());
            base.AddAttributesToRender(output);
        }

        protected override void Render(HtmlTextWriter output)
        {
            string imagePath = ((IWelririxPage)Page).ImagePath;
            // RenderBeginTag calls AddAttributesToRender, so the outer tag gets the id and class
            // built above.
            RenderBeginTag(output);
            if (m_HasHeader)
            {
                output.RenderBeginTag(HtmlTextWriterTag.Div);
                // The fieldset is written as raw text rather than through RenderBeginTag, so the
                // writer's tag stack does not track it. The matching "</fieldset>" must therefore
                // be written by hand under the same HasHeader test below.
                output.Write("<fieldset class=\"inforFieldSet\" isgroupboxouter=\"true\">");
                output.AddAttribute(HtmlTextWriterAttribute.Class, "inforFieldSetLabel open");
                output.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_headerText");
                output.RenderBeginTag(HtmlTextWriterTag.Span);

                // Only the title text is HTML-encoded here; a title of "A & B" is written as "A
                // &amp; B".
                string imageStarterText = string.Format("<span id={0}_headerTextTitle>{1}</span>", ClientID, HttpUtility.HtmlEncode(m_Title));
                output.Write(imageStarterText);
                if (!string.IsNullOrEmpty(m_OnEditRuleId))
                {
                    // title imagecell 
                    output.Write(string.Format("<div class='inforModuleHeaderRight'><button type='button' class='inforModuleDropDownButton' id='menuButton_{0}'><i>Drop Down</i></button></div>", ClientID));

                    // The edit Button exists only for this render and is not added to Controls, so
                    // Page and ContainerId are assigned by hand.
                    Welririx.UI.Web.Controls.Button theEditButton = new Button();
                    // The label comes from the localized string table under the key
                    // "subProcessBox_Edit".
                    theEditButton.ButtonText = Welririx.Core.ServerApplication.Strings.LoadLocalString("subProcessBox_Edit");
                    theEditButton.Style["LEFT"] = "";
                    theEditButton.Style["TOP"] = "2px";
                    theEditButton.Width = new Unit(0, UnitType.Pixel);
                    theEditButton.Height = new Unit(0, UnitType.Pixel);
                    theEditButton.Page = Page;
                    theEditButton.Style["POSITION"] = "RELATIVE";
                    theEditButton.ContainerId = ClientID;
                    theEditButton.ClickRuleId = m_OnEditRuleId;
                    // These attributes and styles are queued on the writer and attach to the next
                    // tag begun on it, so they must stay immediately before RenderControl.
                    output.AddAttribute(HtmlTextWriterAttribute.Valign, "middle");
                    output.AddAttribute("isHeaderButton", "true");
                    output.AddStyleAttribute("CURSOR", "hand");
                    output.AddStyleAttribute("float", "right");
                    output.AddStyleAttribute("padding-right", "5px");
                    output.AddStyleAttribute("padding-top", "5px");
                    theEditButton.RenderControl(output);

                    // highlight imagecell 
                    output.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_headerImageCell");
                    output.RenderBeginTag("DIV");
                    output.RenderEndTag();
                }
                // Closes the header span opened above; the header DIV stays open until after the
                // body and the hand-written fieldset close.
                output.RenderEndTag();
            }

            output.AddAttribute(HtmlTextWriterAttribute.Class, "content");
            output.AddAttribute("isgroupboxbody", "true");
            output.RenderBeginTag(HtmlTextWriterTag.Div);
            // This calls the override below, which writes Inner rather than any child controls.
            RenderChildren(output);
            output.RenderEndTag();
            if (m_HasHeader)
            {
                output.Write("</fieldset>");
                output.RenderEndTag();
            }
            RenderEndTag(output);

            // The script binds the element with id ClientID + "_1" to a variable named subBox and
            // passes it to the client-side width and height functions. Those functions must
            // already exist on the page.
            if (FollowsRightEdge || FollowsBottomEdge)
            {
                output.Write("<SCRIPT>{0}",
                    ControlUtils.GetFindControlScript("subBox", ClientID + "_1", "document", "", ""));
                if (FollowsRightEdge)
                {
                    output.Write(string.Format("addExpressionWidthControl(subBox);"));
                }
                if (FollowsBottomEdge)
                {
                    output.Write(string.Format("addExpressionHeightControl(subBox);"));
                }
                output.Write("</SCRIPT>\n");
            }
        }

        protected override void RenderChildren(HtmlTextWriter output)
        {
            // These attributes are queued for the DIV begun further down, which carries the bare
            // ClientID.
            output.AddAttribute("isSubProcess", "true");
            output.AddAttribute("title", m_Title);
            string heightOfInner = string.Empty;
            string heightOfChildArea;

            // For non-percentage units, the height is reduced by 4 and written without a unit, so
            // 200px gives "196". A percentage height is kept as is, for example "50%".
            if (this.Height.Type != UnitType.Percentage)
            {
                heightOfChildArea = (this.Height.Value - 4).ToString();
            }
            else
            {
                heightOfChildArea = this.Height.ToString();
            }

            // With a header, the height is recomputed as the numeric value minus 22 plus "px",
            // whatever the unit type: 200px gives "178px", and 50% gives "28px".
            if (m_HasHeader)
            {
                output.AddStyleAttribute("top", "20px");
                heightOfChildArea = (Height.Value - 22) + "px";
            }
            else
            {
                output.AddStyleAttribute("top", "2px");
            }

            StringBuilder sbClass = new StringBuilder();
            sbClass.Append("inforLabel noColon LabelText");
            output.AddStyleAttribute("position", "relative");
            output.AddStyleAttribute("min-height", heightOfChildArea);
            output.AddStyleAttribute("height", heightOfInner);
            output.AddStyleAttribute("text-align", "left");
            output.AddAttribute("class", sbClass.ToString());
            output.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            output.AddAttribute("hasInnerValue", "true");
            output.RenderBeginTag(HtmlTextWriterTag.Div);
            output.Write(m_Text);
            output.RenderEndTag();
        }

        #endregion
    }

	/// <summary>
	/// Parser helper for tab-control markup: it picks the control type for each nested tag and
	/// discards the text between tags.
	/// </summary>
	public class TabControlBuilder : ControlBuilder
	{
		public override Type GetChildControlType(string tagName, System.Collections.IDictionary attributes)
		{

			// This is a case-sensitive suffix test, so a prefixed tag such as "cc1:TabPage"
			// matches; any other tag returns null.
			if(tagName.EndsWith("TabPage"))
			{
				return typeof(TabPage);
			}
			return null;
		}

		/// <summary>
		/// The empty body drops the literal text and whitespace between child tags, so it does not
		/// become child content.
		/// </summary>
		public override void AppendLiteralString(string s)
		{
			// do nothing
		}
	}
}
