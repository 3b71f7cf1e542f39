/*
 * Renders a check box, or a radio button when m_IsRadioButton is set, as an empty div plus a
 * property bag added to the page's Commands collection. Render first checks the view right and
 * falls back to a bare div with only id and vid. It then applies the edit right, which can switch
 * off Enabled and DisabledCanEdit before they are written. Properties set from markup or code feed
 * the bag directly, with many keys sent only when they differ from their defaults. SetInitialValue
 * separately turns a matching data operation into a command that sets the control's value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	[
	    ToolboxData("<{0}:CheckBox runat=server></{0}:CheckBox>"),
        Designer(typeof(CheckBoxDesigner))
    ]
	public class CheckBox : WebControl, ITabStop, IWelririxControl, ISearchableControl, IBinding, ITextControl, IValueControl
	{
        public const string ElementName = "CHECKBOX";

	    /// <summary>
	    /// The binding path is sent as "bind" when non-empty; SetInitialValue also compares it with
	    /// the operation's QualifiedCommonID.
	    /// </summary>
	    string m_Bind;
	    string m_CaptionBind;
		/// <summary>
		/// Backing value for Checked and Value; Render sends it as both value and OriginalValue, so
		/// the bag carries the same starting state twice.
		/// </summary>
		bool m_IsInitiallyChecked;
	    /// <summary>
	    /// Protected so derived types can turn on radio-button mode and set a group; nothing in
	    /// this class assigns them, and an empty group name becomes "defaultGroup" at render time.
	    /// </summary>
	    protected string m_GroupName;
	    protected bool m_IsRadioButton;
        string m_DeselectRuleId = "";
		private string m_Moniker;
        string m_OnChangeScript;
        string m_SelectionChangeRuleId = "";
        string m_SelectRuleId="";
        string m_Text="";
		/// <summary>
		/// Only forwarded as valueInverted; the checked state itself is sent as is, not flipped.
		/// </summary>
		bool m_IsValueInverted; 
        private string m_ToolTip;
        bool m_DisabledCanEdit;
        int m_ViewAccessId;
        int m_EditAccessId;
        bool m_IsVisible=true;
        /// <summary>
        /// Backs PrintWhenUnchecked; Render sends PrintWhenNull only when this is false.
        /// </summary>
        bool m_bPrintWhenNull = true;
        bool m_bTrackDirty = true;
        String m_sPrintLabel;
        bool m_HideLabel;

	    /// <summary>
	    /// Default height is 20 in pixel units, so Render always has a height to send.
	    /// </summary>
	    public CheckBox()
		{
            m_DisabledCanEdit = false;
            // Set defaults for this control.
            Height=new Unit(20);
		}

		//	Whether to track if check box is dirty.
		//
		[
		    Category("Appearance"),
		    Description("Whether to track if the check box is dirty.")
		]
        public bool TrackDirty
        {
			get{return m_bTrackDirty;}		
			set{m_bTrackDirty=value;}
        }

		[
		    Category("Data"),
		    Description("The data binding property for the value."),
		    Editor("Welririx.UI.Web.Controls.BindingEditor", typeof(UITypeEditor))
		]
	    public string Bind
	    {
			get{return m_Bind;}
			set{m_Bind = value;}
	    }

		[
		    Category("Data"),
		    Description("The data binding property for the label."),
		    Editor("Welririx.UI.Web.Controls.BindingEditor", typeof(UITypeEditor))
		]
        public string CaptionBind
        {
			get{return m_CaptionBind;}
			set{m_CaptionBind = value;}
        }

		[
		    Category("Data"),
		    Description("Whether or not the control is initially selected.")
		]
		public bool Checked
		{
			get {return this.m_IsInitiallyChecked;}
			set {this.m_IsInitiallyChecked = value;}
		}

        [
		    Category("Behavior"),
		    Description("If disabled on pages such as the inforviewer this control can be edited by running the appropriate button rule")
		]
		public bool DisabledCanEdit
		{
			get {return this.m_DisabledCanEdit;}
			set {this.m_DisabledCanEdit = value;}
		}

		[
		    Category("Appearance"),
		    Description("The display label on the checkbox.  (This may be HTML rich text)")
		]
		public string Text
		{
			get{return this.m_Text;}
			set{this.m_Text = value;}
		}

		[
		    Category("Appearance"),
		    Description("Flag to indicate if the label should be hidden")
		]
		public bool HideLabel
		{
			get{return this.m_HideLabel;}
			set{this.m_HideLabel = value;}
		}
		

		[
		    Category("Welririx Rules"),
		    Description("The rule method to call when the checkbox changes state.")
		]
		public string SelectionChangeRuleId
		{
			get {return this.m_SelectionChangeRuleId;}
			set {this.m_SelectionChangeRuleId = value;}
		}

		[
		    Category("Welririx Rules"),
		    Description("The rule method to call when the checkbox is checked.")
		]
		public string SelectRuleId
		{
			get {return this.m_SelectRuleId;}
			set {this.m_SelectRuleId = value;}
		}

		[
		    Category("Welririx Rules"),
		    Description("The rule method to call when the checkbox is cleared.")
		]
        public string DeselectRuleId
        {
        	get {return this.m_DeselectRuleId;}
        	set {this.m_DeselectRuleId = value;}
        }
		
		[
		    Category("Data"),
		    Description("The moniker for the binded component.")
		]
        public string Moniker
        {
            get{return this.m_Moniker;}
            set{this.m_Moniker = value;}
        }

		[
		    Category("Behavior"),
		    Description("The client script to run when the value of this checkbox changes.")
		]
		public string OnChangeScript
		{
			get {return this.m_OnChangeScript;}
			set {this.m_OnChangeScript = value;}
		}

		[
		    Category("Data"),
		    Description("Whether the server value (and binding) is inverted from the appearance on the client.")
		]
		public bool IsValueInverted
		{
			get{return m_IsValueInverted;}
			set{m_IsValueInverted = value;}
		}

		[
		    Category("Access"),
		    Description("The access id required to see this control.")
		]
		public int ViewAccessId
		{
			get {return this.m_ViewAccessId;}
			set {this.m_ViewAccessId = value;}
		}

		[
		    Category("Access"),
		    Description("The access id required for this control to be enabled for user input.")
		]
        public int EditAccessId
        {
            get{return this.m_EditAccessId;}
            set{this.m_EditAccessId = value;}
        }

        [
            Category("Appearance"),
            Description("Whether this control is intially visible.")
            ]
        public bool IsVisible
        {
            get{return m_IsVisible;}
            set{m_IsVisible = value;}
        }
		
		[
		    Category("Appearance"),
		    Description("The tool tip text for this control.")
		]
        public override string ToolTip
        {
            get{return m_ToolTip;}
            set{m_ToolTip = value;}
        }
		
		[
		    Category("Printing"),
		    Description("The label to use when printing.  Null to use Text")
        ]
		public string PrintLabel
		{
			get{return m_sPrintLabel;}
			set{m_sPrintLabel = value;}
		}

		[
		    Category("Printing"),
		    Description("Whether to print this control when it is unchecked.")
		]
        public bool PrintWhenUnchecked
        {
            get{return m_bPrintWhenNull;}
            set{m_bPrintWhenNull = value;}
        }

		[
		    Browsable(false)
		]
        public object Value
        {
            get{return Checked;}
            set{Checked = (bool)value;}
        }

		/// <summary>
		/// The appearance overrides from here on only pass through to the base class. They are
		/// hidden from the designer and marked Obsolete, and Render never writes their values into
		/// the bag.
		/// </summary>
		[
		    Browsable(false),
		    Bindable(false),
		    Obsolete("This Property is not available for this control")
		]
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

		[
		    Browsable(false),
		    Bindable(false),
		    Obsolete("This Property is not available for this control")
		]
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

		[
		    Browsable(false),
		    Bindable(false),
		    Obsolete("This Property is not available for this control")
		]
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

		[
		    Browsable(false),
		    Bindable(false),
		    Obsolete("This Property is not available for this control")
		]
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
		
		[
		    Browsable(false),
		    Bindable(false),
		    Obsolete("This Property is not available for this control")
		]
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

		[
		    Browsable(false),
		    Bindable(false),
		    Obsolete("This Property is not available for this control")
		]
        public override FontInfo Font
        {
            get
            {
                return base.Font;
            }
        }

		[
		    Browsable(false),
		    Bindable(false),
		    Obsolete("This Property is not available for this control")
		]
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

		[
		    Browsable(false),
		    Bindable(false),
		    Obsolete("This Property is not available for this control")
		]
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
		
		[
		    Browsable(false),
		    Bindable(false),
		    Obsolete("This Property is not available for this control")
		]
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

		/// <summary>
		/// Stored in the TOP style entry, which Render reads and passes through
		/// ServerControlUtils.AddPixels.
		/// </summary>
		[
	    Category("Layout"),
	    Description("The \"top\" position of this control.")
		]
        public string Top
        {
            get
            {
                return Style["TOP"];
            }
            set
            {
                Style["TOP"]= value;
            }
        }

		[
		    Category("Layout"),
		    Description("The left position of this control.")
		]
        public string Left
        {
            get{return Style["LEFT"];}
            set{Style["LEFT"]= value;}
        }

		[
	    Browsable(false)
		]
        public string ViewId
        {
            get
            {
                return ((IWelririxPage)Page).ViewId;
            }
        }

        public string SearchPrefix
        {
            get { return "SearchCheck_"; }
        }

        public bool DisableAutoComplete
        {
            get { return false;}
        }

        /// <summary>
        /// Returns at most one command. It is added only when Moniker and Bind are both set, the
        /// family name of Moniker equals the product family of the first entry of
        /// op.ProductFamilyAndTableArray, and Bind equals op.QualifiedCommonID; the command targets
        /// this ClientID with op.Value as text. Any mismatch gives an empty list, not null.
        /// </summary>
        public IList<CmdSetControlValue> SetInitialValue(Welririx.Core.Data.IDOperativeByCommonID op)
        {
            IList<CmdSetControlValue> retVal = new List<CmdSetControlValue>();

            if ((!String.IsNullOrEmpty(this.Moniker)
                    && op.ProductFamilyAndTableArray[0].sProductFamily == Welririx.Core.Business.Moniker.GetFamilyName(this.Moniker))
                && (!String.IsNullOrEmpty(this.Bind)
                    && op.QualifiedCommonID == this.Bind))
            {
                retVal.Add(new CmdSetControlValue(this.ClientID, op.Value.ToString()));
            }

            return retVal;
        }
        /// <summary>
        /// Nothing to prepare; it always reports success.
        /// </summary>
        public Welririx.Core.Result Initialize()
        {
            return Welririx.Core.Result.Success;
        }

        /// <summary>
        /// A negative TabIndex opts out: a visible, enabled box with TabIndex -1 returns false,
        /// while the default 0 counts as a tab stop.
        /// </summary>
        public bool IsTabStop()
        {
            return this.Enabled && this.Visible && this.TabIndex >= 0;
        }

	    /// <summary>
	    /// Rights are checked before anything else: without the view right only an empty div
	    /// carrying id and vid is written and nothing is queued, so no bag exists for the control.
	    /// </summary>
	    protected override void Render(HtmlTextWriter output)
	    {
            //	Return nothing if the the security right is not set	
            if (! AccessUtils.HasRight(this,m_ViewAccessId))
            {
                output.AddAttribute("id",this.ClientID);
                output.AddAttribute("vid",this.ViewId);
                output.RenderBeginTag(HtmlTextWriterTag.Div);
                output.RenderEndTag();
                return;
            }
            ControlBag json;
            // Radio mode uses a different bag type and sets both flags; check-box mode never sends
            // isRadioButton.
            if (m_IsRadioButton)
            {
                json = new ControlBag("ipsRadioButton");
                json.Add("isCheckBox", false);
                json.Add("isRadioButton", true);
            }
            else
            {
                json = new ControlBag("ipsCheckBox");
                json.Add("isCheckBox", true);
            }

            // A missing edit right disables the control and clears DisabledCanEdit on the object
            // itself, before the enabled and disabledCanEdit keys are written below.
            if (! AccessUtils.HasRight(this,m_EditAccessId)) 
            {
                this.Enabled = false;
                this.DisabledCanEdit = false;
            }

            // The alert is only a warning. A page that is not an IWelririxPage still fails on the
            // casts for ViewId and Commands below.
            if (! (Page is IWelririxPage))
                output.Write("<SCRIPT>alert('Page is not part of the IPS System');</SCRIPT>");

            // Radio buttons always get a group: a null or empty name becomes "defaultGroup", which
            // is then sent as groupName.
            if (m_IsRadioButton)
            {
                if (m_GroupName == null || m_GroupName.Length == 0)
                    m_GroupName = "defaultGroup";
            }
            
            json.Add("vid", this.ViewId);
            json.Add("id", this.ClientID);
            Unit w = Width;

            // An unset Width is Unit.Empty, whose text is empty, so the WIDTH style entry is used
            // instead; Width 120 sends "120px".
            if (! string.IsNullOrWhiteSpace(w.ToString()))
            {
                json.Add("width", Width.ToString());
            }
            else
            {
                    json.Add("width", ServerControlUtils.AddPixels(Style["WIDTH"]));
            }

            json.Add("height", this.Height.ToString()); 
            json.Add("top", ServerControlUtils.AddPixels(Style["TOP"]));
            json.Add("left", ServerControlUtils.AddPixels(Style["LEFT"]));
            // Position falls back to absolute when the style has none, to match the top and left
            // values sent just above.
            json.Add("position", this.Style["POSITION"] ?? "absolute");
            json.Add("Text", this.m_Text);
            json.Add("hideLabel", this.m_HideLabel);
            json.Add("value", this.m_IsInitiallyChecked);
            json.Add("OriginalValue", this.m_IsInitiallyChecked);

            // Tooltip, disabledCanEdit, groupName and bind follow the same rule: the key is left
            // out when the value is empty or false.
            if (this.m_ToolTip != null && this.m_ToolTip.Length > 0)
                json.Add("tooltip", this.m_ToolTip);

            // A TabIndex of 0 is the default and is left out of the bag; -1 is still sent.
            if (this.TabIndex != 0)
                json.Add("tabIndex", this.TabIndex);

            if (this.DisabledCanEdit)
                json.Add("disabledCanEdit", true);

            json.Add("enabled", this.Enabled);
            json.Add("valueInverted", this.m_IsValueInverted);
            json.Add("dataType", "System.Boolean");
            if (m_GroupName != null && m_GroupName.Length > 0)
                json.Add("groupName", this.m_GroupName);

            if (this.m_Bind != null && this.m_Bind.Length > 0)
                json.Add("bind", this.m_Bind);

            // A server rule takes precedence: when SelectionChangeRuleId is set, OnChangeScript is
            // not sent at all.
            if (!string.IsNullOrEmpty(this.m_SelectionChangeRuleId))
                json.Add("changeRule", this.m_SelectionChangeRuleId);
            else if (!string.IsNullOrEmpty(this.m_OnChangeScript))
                json.Add("changeClientRule", this.m_OnChangeScript);

            if (!string.IsNullOrEmpty(this.m_SelectRuleId))
                json.Add("selectRule", this.m_SelectRuleId);

            if (!string.IsNullOrEmpty(this.m_DeselectRuleId))
                json.Add("deselectRule", this.m_DeselectRuleId);

            // Sent only when false, so an absent key means the control starts visible.
            if (!this.m_IsVisible)
                json.Add("visible", this.m_IsVisible);

            // The moniker is sent even when null.
            json.Add("moniker", this.m_Moniker);

            if (!string.IsNullOrEmpty(this.m_sPrintLabel))
                json.Add("PrintLabel", this.m_sPrintLabel);

            if (! this.m_bPrintWhenNull)
                json.Add("PrintWhenNull", this.m_bPrintWhenNull);

            // TrackDirty is always sent, unlike the optional keys above.
            json.Add("trackDirty", this.m_bTrackDirty);
		    
            // The div is only a placeholder located by ClientID; its content is described by the
            // bag queued below.
            output.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
		    output.RenderBeginTag(HtmlTextWriterTag.Div);
		    output.RenderEndTag();
			
            //Add the javascript to the collection to be output at the end of the page. 
		    ((IWelririxPage)Page).Commands.Add(json);

	    }
	}

    
}
