/*
 * Builds a positioned text box that writes no input element of its own: it puts out an empty div
 * carrying its client ID and queues a ControlBag of settings on the page's Commands list, from
 * which client script builds the widget. OnPreRender runs first. It orders the date bounds, sets a
 * minimum height and prefixes the IDs of the range-bound controls. Render then calls GetControl,
 * which loads the phone masks, applies the view, edit and zoom access rights, turns
 * character-length limits on numeric formats into value ranges, and copies every setting into the
 * bag. Search-popup metadata is added by PopulateSystemPopups. The phone masks are static fields
 * shared by every instance and loaded once under a lock. Because GetControl changes the control's
 * own fields, the values it sends can differ from the ones the designer set.
 */
using Welririx.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Net.Mail;
using System.Text;
using System.Security;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.Core.AccessControl;
using Welririx.Core.CodeDefinitionAccess;

namespace Welririx.UI.Web.Controls
{
#pragma warning disable 0278

    /// <summary>
    /// Server control that acts only as a property holder: the page must implement IWelririxPage,
    /// because Render casts Page to it and hands the finished bag to its Commands list instead of
    /// writing TextBox markup.
    /// </summary>
    [ToolboxData("<{0}:EditBox runat=server></{0}:EditBox>")]
    [DefaultProperty("Text")]
    [Designer(typeof(EditBoxDesigner))]
    public class EditBox : TextBox, IHostable, ITabStop, IWelririxControl, IBinding, IValueControl, IControlSize, IAutoCompleteControl, ISearchableControl
    {
        public const string ElementName = "EDITBOX";

        /// <summary>
        /// General is 0 and the rest follow in order. FormatType.ToString() is sent as
        /// "formatType", so the names themselves reach the client. The numeric members Integer,
        /// Decimal, Currency and Long also get their length limits rewritten as value ranges.
        /// </summary>
        public enum TextFormats { General = 0, Integer, Decimal, Date, Time, Phone, AlphaNum, Mask, Currency, DateAndTime, Long, Short };

        /// <summary>
        /// The phone masks are shared by all instances. They stay null until
        /// PopulateStaticConstants has read them from SysConfig, and they are sent only when
        /// FormatType is Phone.
        /// </summary>
        private static string szAreaMask;
        private static string szPrefixMask;
        private static string szSuffixMask;
        private static string szExtensionMask;
        /// <summary>
        /// 0 means no minimum, and in that case the "minPhoneDigits" entry is left out of the bag.
        /// </summary>
        private static int m_MinPhoneDigits = 0;

		/// <summary>
		/// Both range bounds are kept as strings, and an empty string means no bound.
		/// RemoveNumericLengthLimits can fill them in from MaxLength when the designer left them
		/// empty.
		/// </summary>
		private string m_RangeMinValid = "";
		private string m_RangeMaxValid = "";
        /// <summary>
        /// Together with Bind, this names the data field the box belongs to. SetInitialValue
        /// matches on it, and the system search popup resolves its table from it.
        /// </summary>
        private string m_Moniker = "";
        private int m_MinLength;
        private bool m_Required;
        private string m_Bind;
        private string m_LabelBind;
        private string m_EditAreaTipBind;
        private Label m_Label;
        private string szMaskFormat = "";
		/// <summary>
		/// Defaults to 4 places and is sent unchanged as "decimalPlaces".
		/// </summary>
		private short nDecPlaces = 4;
		private string szValDataType = "";
        private Button m_PopupButton;
        private string szOnPopupSelectedRule = "";
        private string m_RangeOperation = "";
        private bool bHasPopupButton;
        /// <summary>
        /// Starts as General (0) until FormatType is set.
        /// </summary>
        private TextFormats m_FormatType;
        private bool _hideLabel;
        private string szOnTextChangedRule = "";
        private string szOnTextChangedImmedateJavaScript = "";
        private string szLabelTip = "";
        private string szEditAreaTip = "";
        private string m_PopupTitle = "";

        private bool m_DisabledCanEdit;
        private bool m_AllowSearchCharacters = false;
        private bool m_TextChangeSilent;
        private bool m_bPrintWhenNull = true;
        /// <summary>
        /// Backs the Visible property declared in this class, which hides Control.Visible. Setting
        /// it changes only this field, the "visible" bag entry and IsTabStop, not whether ASP.NET
        /// renders the control.
        /// </summary>
        private bool m_Visible = true;
        bool bMultiValid = false;

        private bool bLabelAboveEditArea = false;
        private bool bMultiPopup = false;
        private bool m_ShowPopupWhenDisabled;
        private int m_ViewAccessId;
        private int m_EditAccessId;
        private int m_ZoomAccessId;
        private string m_ViewLicenseRequired;

        private string m_LabelCSSclass = "";
        private string m_TextAreaCSSclass = "";
        private string m_sPrintLabel;
        private ScriptManager m_ScriptManager;
        private bool m_passwordMasked;
        private string m_InfoViewer = "";
        private bool m_ConvertNullRecs;

        /// <summary>
        /// A Unit left empty is sent as a label offset of 0. Otherwise only its numeric Value is
        /// sent and the unit type is dropped.
        /// </summary>
        private Unit m_labelOffset;
        /// <summary>
        /// These hold the server IDs of other controls until OnPreRender adds the naming-container
        /// prefix taken from this control's ClientID.
        /// </summary>
        string m_RngLowerBoundCtrlID = "";
        string m_RngUpperBoundCtrlID = "";
        /// <summary>
        /// DateTime.MinValue, the default, means the bound is not set. Neither OnPreRender's swap
        /// nor GetControl's output touches an unset bound.
        /// </summary>
        private DateTime m_MinValidDate;
        private DateTime m_MaxValidDate;

        /// <summary>
        /// Stays null until Value is assigned, and the Value getter falls back to Text while it is
        /// null.
        /// </summary>
        private object m_Value;

        private bool _DontClear;
        private string _screenReaderLabelText = "";
        private bool m_SuppressValuePostBack;

        /// <summary>
        /// Initializes a new instance of the EditBox class.
        /// </summary>
        public EditBox()
        {
            // LabelText reads and writes m_Label.Text, so the label must exist before any designer
            // property is applied.
            m_Label = new Label();
            m_PopupButton = new Button();

            m_Bind = "";
            m_LabelBind = "";
		    // Goes through the overridden Font getter, which returns base.Font, to set the default
		    // face.
		    Font.Name = "Arial";
            // Default size of 100 by 20 pixels. OnPreRender later raises the height to at least 24
            // pixels, or 40 when the label sits above.
            Width = new Unit("100px");
            Height = new Unit("20px");
		    // GetControl sends this style value as "position" and falls back to "absolute" only
		    // when the style entry has been removed.
		    this.Style["POSITION"] = "absolute";
		    bLabelAboveEditArea = false;

            // Single line by default. MultiLine switches this between SingleLine and MultiLine.
            TextMode = TextBoxMode.SingleLine;
        }

        [Browsable(false)]
        public string ViewId
        {
            // The explicit cast throws InvalidCastException when the page does not implement
            // IWelririxPage. A null Page gives a NullReferenceException instead.
            get { return ((IWelririxPage)Page).ViewId; }
        }

        public string SearchPrefix
        {
            // A fixed prefix, the same for every instance.
            get { return "SearchEdit_"; }
        }

        private static readonly object _StaticConstantsLock = new object();
        private static bool _StaticConstantsSet = false;
        /// <summary>
        /// Double-checked locking loads the system-wide phone settings once per application domain.
        /// The flag is set only after all five reads succeed, so after a failure the next
        /// GetControl tries again.
        /// </summary>
        private static void PopulateStaticConstants()
        {
            if(!_StaticConstantsSet)
            {
                lock(_StaticConstantsLock)
                {
                    if(!_StaticConstantsSet)
                    {
                        try
                        {
	                        // If one of these reads throws partway through, the masks already
	                        // assigned keep their new values and the remaining ones keep their old
	                        // values, which are null at first.
	                        szAreaMask = ServerApplication.SysConfig.PhoneAreaMask;
	                        szPrefixMask = ServerApplication.SysConfig.PhonePrefixMask;
	                        szSuffixMask = ServerApplication.SysConfig.PhoneSuffixMask;
	                        szExtensionMask = ServerApplication.SysConfig.PhoneExtensionMask;
                            m_MinPhoneDigits = ServerApplication.SysConfig.MinimumPhoneDigits;
                            // Set last, so that a failure in any earlier read leaves the settings
                            // marked as not loaded.
                            _StaticConstantsSet = true;
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
        }
		public int LabelTextLength
		{
			get
			{
				// A null label text counts as length 0, so callers never need to check for null.
				if(LabelText != null)
				return LabelText.Length;
				else
					return 0;
			}
		}

        [Category("Validation")]
        [Description("Determines minimum number of characters for this Edit box to be considered valid. Set to 0 to disable minimum length validation.")]
        public int MinLength
        {
            // Sent as "minLength". For numeric formats, RemoveNumericLengthLimits forces it to 0
            // before it is sent.
            get { return m_MinLength; }
            set 
            { 
                m_MinLength = value;
                // Raises MaxLength to keep MinLength <= MaxLength. A MaxLength of 0 means "no
                // limit" and stays 0.
                if(MaxLength > 0 && m_MinLength > MaxLength) 
                    MaxLength = m_MinLength;
            }
        }
        [Category("Validation")]
        [Description("Determines maximum number of characters for this Edit box to be considered valid. Set to 0 to disable minimum length validation.")]
        public override int MaxLength
        {
            get { return base.MaxLength; }
            set 
            { 
                base.MaxLength = value;
                // Pulls MinLength down so the minimum never exceeds the new maximum, unless the
                // new maximum is 0, "no limit".
                if (base.MaxLength > 0 && base.MaxLength  < m_MinLength)
                    m_MinLength = base.MaxLength;
            }
        }
        [Category("Validation")]
        [Description("Determines if this EditBox is a Required field")]
        public bool Required
        {
            // Sent as "required" for client-side validation.
            get { return m_Required; }
            set { m_Required = value; }
        }
        
        [Description("Determines minimum value for numerical field validation")]
        [Category("Validation")]
        public string RangeMinValid
        {
            // The bound is a string, so the client parses it in whatever number format FormatType
            // gives. For example, "-9999" can be set automatically from a MaxLength of 4.
            get { return m_RangeMinValid; }
            set { m_RangeMinValid = value; }
        }

        [Category("Validation")]
        [Description("Determines maximum value for numerical field validation")]
        public string RangeMaxValid
        {
            get { return m_RangeMaxValid; }
            set { m_RangeMaxValid = value; }
        }

        [Description("Determines minimum date for Date field validation")]
        [Category("Validation")]
        public DateTime MinDate
        {
            // OnPreRender swaps MinDate and MaxDate if both are set and reversed. Each bound is
            // sent with ToShortDateString, which follows the server thread's culture.
            get { return m_MinValidDate; }
            set { m_MinValidDate = value; }
        }

        [Description("Determines maximum date for Date field validation")]
        [Category("Validation")]
        public DateTime MaxDate
        {
            get { return m_MaxValidDate; }
            set { m_MaxValidDate = value; }
        }

        [Description("Whether search characters are permitted in the value.")]
        [Category("Validation")]
        public bool AllowSearchCharacters
        {
            // Sent as "allowSearchCharacters"; the value is always present in the bag, either true
            // or false.
            get { return m_AllowSearchCharacters; }
            set { m_AllowSearchCharacters = value; }
        }

        [Category("Validation")]
        [Description("The ID of the control which contains the lower bound of the range")]
        public string RangeLowerBoundID
        {
            // Takes the server ID of a sibling control. OnPreRender turns it into a client ID on
            // the assumption that the control shares this control's naming container.
            get { return m_RngLowerBoundCtrlID; }
            set { m_RngLowerBoundCtrlID = value; }
        }

        [Description("The ID of the control which contains the upper bound of the range")]
        [Category("Behavior")]
        public string RangeUpperBoundID 
        {
            get { return m_RngUpperBoundCtrlID; }
            set { m_RngUpperBoundCtrlID = value; }
        }

        // TextMode
		// **************************************************************************
		// Do not publish - multi-line textbox
		[Obsolete("This Property is not available for this control")]
        [Bindable(false), Browsable(false)]
		public override TextBoxMode TextMode
		{
			// Passes straight through to TextBox. MultiLine reads and writes it, so the
			// "multiLine" bag entry still depends on it even though it is hidden from the
			// designer.
			get
			{
				return base.TextMode;
			}
			set	
			{
				base.TextMode = value;
			}
		}

        // AutoPostBack
		// **************************************************************************
		// Do not publish - causes problems
		[Obsolete("This Property is not available for this control")]
        [Bindable(false), Browsable(false)]
		public override bool AutoPostBack
		{
			// Passes straight through. Render never calls base.Render and GetControl never sends
			// this value, so it has no effect on the output.
			get
			{
				return base.AutoPostBack;
			}
			set	
			{
				base.AutoPostBack = value;
			}
		}

        // EnableViewState
		// **************************************************************************
		// Do not publish - causes problems
        [Bindable(false), Browsable(false)]
		[Obsolete("This Property is not available for this control")]
		public override bool EnableViewState
		{
			// Passes straight through to the base control.
			get
			{
				return base.EnableViewState;
			}
			set	
			{
				base.EnableViewState = value;
			}
		}

        // ReadOnly
		// **************************************************************************
		// Do not publish - moved to VA
        [Bindable(false), Browsable(false)]
		[Obsolete("This Property is not available for this control")]
		public override bool ReadOnly
		{
			// Passes straight through. IsTabStop reads it, so setting it true removes the box from
			// the tab order unless the popup can still be opened.
			get
			{
				return base.ReadOnly;
			}
			set	
			{
				base.ReadOnly = value;
			}
		}

        // Rows
		// **************************************************************************
		// Do not publish - multi-line
        [Bindable(false), Browsable(false)]
		[Obsolete("This Property is not available for this control")]
		public override int Rows
		{
			// Passes straight through. The bag carries no row count.
			get
			{
				return base.Rows;
			}
			set	
			{
				base.Rows = value;
			}
		}


        // BackColor
		// **************************************************************************
		// Do not publish - moved to VA
		[Obsolete("This Property is not available for this control")]
        [Bindable(false), Browsable(false)]
		public override Color BackColor
		{
			// This and the other hidden style overrides below pass straight through. Render writes
			// none of them, because it skips base.Render.
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
			}
		}

        // BorderColor
		// **************************************************************************
		// Do not publish - moved to VA
		[Obsolete("This Property is not available for this control")]
        [Bindable(false), Browsable(false)]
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

        // BorderStyle
		// **************************************************************************
		// Do not publish - moved to VA
        [Bindable(false), Browsable(false)]
		[Obsolete("This Property is not available for this control")]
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

        // BorderWidth
		// **************************************************************************
		// Do not publish - moved to VA
        [Bindable(false), Browsable(false)]
		[Obsolete("This Property is not available for this control")]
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

        // CssClass
		// **************************************************************************
		// Do not publish - moved to VA
        [Bindable(false), Browsable(false)]
		[Obsolete("This Property is not available for this control")]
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

        // Font
		// **************************************************************************
		// Do not publish - moved to VA
        [Bindable(false), Browsable(false)]
		[Obsolete("This Property is not available for this control")]
		public override FontInfo Font
		{
			// Getter only, returning the base FontInfo. The constructor changes its Name in place.
			get
			{
                return base.Font;
			}
		}

        // ForeColor
		// **************************************************************************
		// Do not publish - moved to VA
		[Obsolete("This Property is not available for this control")]
        [Bindable(false), Browsable(false)]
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

        // AccessKey
		// **************************************************************************
		// Do not publish
		[Obsolete("This Property is not available for this control")]
        [Bindable(false), Browsable(false)]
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

        [Bindable(false), Browsable(false)]
        [Obsolete("Use LabelTip property instead of ToolTip ")]
        public override string ToolTip
        {
            // Returns LabelTip, not base.ToolTip. The setter writes both, but setting LabelTip
            // directly leaves base.ToolTip unchanged.
            get { return LabelTip; }
            set 
            {
                base.ToolTip = value;
                LabelTip = value;
            }
        }

        [Browsable(false)]
        [Obsolete("This property is not used any more")]
        public string ValidateDataType
        {
            get { return szValDataType; }
            set 
            { 
                szValDataType = value;
                // A non-empty value switches HasPopupButton on. Setting an empty value later does
                // not switch it off again.
                if (szValDataType != null && szValDataType.Length > 0)
                    HasPopupButton = true;
            }
        }

        [Browsable(false)]
		[Obsolete("This property is not used any more")]
        public bool IsMultipleValidate
		{
			get
			{
				return bMultiValid;
			}
			set
			{
				bMultiValid = value;
			}
		}

        [Obsolete("Area code format is now a system-wide setting")]
        [Browsable(false)]
        public string AreaFormat
        {
            // This setter and the four below it ignore their values. The phone formats come only
            // from the static fields that PopulateStaticConstants loads.
            set { }
        }

        [Browsable(false)]
        [Obsolete("Prefix format is now a system-wide setting")]
        public string PrefixFormat
        {
            set { }
        }

        [Obsolete("Suffix format is now a system-wide setting")]
        [Browsable(false)]
        public string SuffixFormat
        {
            set { }
        }

        [Obsolete("Extension format is now a system-wide setting")]
        [Browsable(false)]
        public string ExtensionFormat
        {
            set { }
        }

        [Obsolete("Minimum Phone Digits is now a system-wide setting")]
        [Browsable(false)]
        public int MinPhoneDigits
        {
            set { }
        }
		
        [Description("The \"top\" position of this control.")]
        [Category("Layout")]
		public string Top
		{
			get
			{
				// Reads the raw TOP style string. GetControl passes it through AddPixels before
				// sending it as "top".
				return this.Style["TOP"];
			}
			set
			{
				this.Style["TOP"] = value;
			}
		}
        [Description("The left position of this control.")]
        [Category("Layout")]
		public string Left
		{
			get
			{
				return this.Style["LEFT"];
			}
			set
			{
				this.Style["LEFT"] = value;
			}
		}

        // Multi-Line
        // **************************************************************************
        [Category("Appearance")]
        [Description("Whether or not the edit field allows multiple lines of text.  ")]
        public bool MultiLine
		{
			get 
			{
				// True only when TextMode is MultiLine. Setting it false always selects
				// SingleLine.
				return (TextMode==TextBoxMode.MultiLine);
			}
			set 
			{
				if (value)
					TextMode=TextBoxMode.MultiLine;
				else 
					TextMode=TextBoxMode.SingleLine;
			}
		}

        // Width
        // **************************************************************************	
        [Description("the width of this control")]
		[Category("Layout")]
		public override Unit Width
		{
			get 
			{
				// Reading an empty width stores 100px as a side effect. GetControl reads
				// base.Width.Value directly, so this default applies only when something reads
				// this property.
				if(base.Width == Unit.Empty)
				{
					base.Width = new Unit("100px");
				}
				return base.Width;
            }
			set
			{
				base.Width = value;
			}
		}

        // Height
        // **************************************************************************	
		[Description("the height of this control")]
		[Category("Layout")]
		public override Unit Height 
		{
			get 
			{
				// OnPreRender reads this property, so an empty height becomes 20px here and is
				// then raised to the 24 or 40 pixel minimum.
				if(base.Height == Unit.Empty)
				{
					base.Height = new Unit("20px");
				}
				return base.Height;
            }
			set 
			{
				base.Height = value;
			}
		}

        // LabelAboveEditArea
        // **************************************************************************
        [Description("Whether the label is shown above the edit area.")]
        [Category("Layout")]
		public bool LabelAboveEditArea
		{
			get
			{
				// Besides the "labelAboveEditArea" entry, this sets the minimum height in
				// OnPreRender: 40 pixels when true, 24 when false.
				return bLabelAboveEditArea;
			}
			set
			{
				bLabelAboveEditArea = value;
			}
		}
	
        // LabelOffset
        // **************************************************************************
        [Category("Appearance")]
		[Description("The number of pixels reserved for the label")]
		public Unit LabelOffset  
		{
			get
			{
				// GetControl sends 0 when this is empty, otherwise its numeric Value.
				return m_labelOffset;
			}
			set
			{
				m_labelOffset = value;
			}
		}

        [Category("Appearance")]
        [Description("Flag to indicate if the label should be hidden")]
        public bool HideLabel
        {
            get
            {
                // Sent as "hideLabel". The label text is still sent as well.
                return _hideLabel;
            }
            set
            {
                _hideLabel = value;
            }
        }
        // BoxMode
        // **************************************************************************	
        [Category("Appearance")]
		[Description("NOT USED.  (Use Label or TextTemplate control for making a no-box edit box)")]
        [Obsolete("This property is obsolete.  Use a Label control or TextTemplate control for making a disabled edit box with no box.")]
        [Browsable(false)]
		public bool NoBox
		{
			get
			{
				// Always false, and the setter discards its value.
				return false;
			}
			set
			{
				// nothing
			}
		}
 
        #region CSS
        [Category("Appearance")]
        [Description("Stylesheet class to apply to the label")]
        public string LabelCssClass
        {
            get
            {
                // Sent as "labelCSSclass", unlike CssClass, which is never sent.
                return m_LabelCSSclass;
            }
            set
            {
                m_LabelCSSclass = value;
            }
        }

        [Category("Appearance")]
        [Description("Stylesheet class to apply to the text entry area")]
        public string TextAreaCssClass
        {
            get
            {
                return m_TextAreaCSSclass;
            }
            set
            {
                m_TextAreaCSSclass = value;
            }
        }
        #endregion
		[Category("Behavior")]
		[Description("Whether the text in the box is shown masked.")]
		public bool PasswordMasked
		{
            // Sent as "passwordMasked"; TextMode is not changed to Password.
            get { return m_passwordMasked; }
			set { m_passwordMasked = value; }
		}

        [Category("Access")]
        [Description("Disable auto complete for this control")]
        public bool DisableAutoComplete
        {
            get
            {
                return _disableAutoComplete;
            }
            set
            {
                _disableAutoComplete = value;
            }
        }

        [Category("Access")]
        [Description("The access id required to view this control.")]
        public int ViewAccessId
        {
            // HasAccess checks it together with ViewLicenseRequired. When either check fails,
            // Render writes only an empty div and queues no bag.
            get { return m_ViewAccessId; }
            set { m_ViewAccessId = value; }
        }
        [Category("Access")]
        [Description("The access id required for this edit box to be editable")]
        public int EditAccessId
        {
            // When the right is missing, GetControl sets Enabled and DisabledCanEdit to false
            // before building the bag. Those values stay changed on the control afterwards.
            get { return m_EditAccessId; }
            set { m_EditAccessId = value; }
        }

        [Description("The access id required for the \"zoom\" label to be active.")]
        [Category("Access")]
        public int ZoomAccessId
        {
            // When the right is missing, GetControl clears InfoViewer, so the label click rule is
            // sent as empty.
            get { return m_ZoomAccessId; }
            set { m_ZoomAccessId = value; }
        }

        [Category("Access")]
        [Description("The license required to view this control")]
        public string ViewLicenseRequired
        {
              // Checked by HasAccess through AccessUtils.HasLicense, together with the view right.
              get { return m_ViewLicenseRequired; }
              set { m_ViewLicenseRequired = value; }
        }

        [Category("Format")]
        [Description("The text format of this edit box")]
        public TextFormats FormatType
        {
            // Affects several things beyond the "formatType" entry. DateAndTime forces the popup
            // on and Time forces it off. Numeric and date formats skip the system search data.
            // Phone adds the masks. Integer, Decimal, Currency and Long have their length limits
            // replaced.
            get { return m_FormatType; }
            set { m_FormatType = value; }
        }

        [Category("Format")]
        [Description("The number of decimal places to show (and round to) when using Decimal formatting")]
        public short DecimalPlaces
        {
            // Sent as "decimalPlaces" whatever the format is.
            get { return nDecPlaces; }
            set { nDecPlaces = value; }
        }

        [Category("Format")]
		[Description("Allows spellcheck to be disabled in the browser if mult-line editboxes are used.")]
        public bool DisableSpellCheck
        {
            // Sent only when MultiLine is also true. Otherwise it is left out of the bag.
            get;
            set;
        }

        [Category("Format")]
        [Description("String to use as a mask when formatting using Mask Formatting. See ExEdit Word Document for formatting codes.")]
        public string MaskFormat
        {
            // Sent as "maskFormat" for every format, not only for Mask.
            get { return szMaskFormat; }
            set { szMaskFormat = value; }
        }

        [Category("Welririx Rules")]
        [Description("The rule to run when the popup button is clicked")]
        [DefaultValue("")]
        public string OnPopupSelectedRule
        {
            // An empty value, or "SYSTEMPOPUPSEARCH" in any letter case (compared after ToUpper),
            // together with HasPopupButton, makes GetControl add the system search data.
            get { return szOnPopupSelectedRule; }
            set { szOnPopupSelectedRule = value; }
        }

        [Category("Welririx Rules")]
        [Description("The rule to run when the text is changed")]
        [DefaultValue("")]
        public string OnTextChangedRule
        {
            // Sent as "textChangeRule". TextChangeSilent decides whether it runs silently.
            get { return szOnTextChangedRule; }
            set { szOnTextChangedRule = value; }
        }

        [DefaultValue("")]
        [Category("Welririx Rules")]
        [Description("The javascript to run on every text-changing keypress")]
        public string OnEveryKeyPressJavascript
        {
            // Backed by the field that is sent as "textChangeImmedateJS".
            get { return szOnTextChangedImmedateJavaScript; }
            set { szOnTextChangedImmedateJavaScript = value; }
        }

        [Category("Welririx Rules")]
        [Description("Server Rule to run when the label is clicked.")]
        public string InfoViewer
        {
            // GetControl clears it when the user lacks the ZoomAccessId right.
            get { return m_InfoViewer; }
            set { m_InfoViewer = value; }
        }

        [Category("Behavior")]
        [Description("Determines if this EditBox has a Popup Button")]
        public bool HasPopupButton
        {
            // The "hasPopup" entry is derived from this: DateAndTime always sends true and Time
            // always sends false. The system search data still depends on this raw flag.
            get { return bHasPopupButton; }
            set
            {
                bHasPopupButton = value;
            }
        }

        [Description("Whether the popup button is a \"multi\" popup button.")]
        [Category("Behavior")]
        public bool PopupIsMultiPopup
        {
            // Sent as "multiPopup".
            get { return bMultiPopup; }
            set { bMultiPopup = value; }
        }

        [Category("Data")]
        [Description("the product family of the binding component")]
        public string Moniker
        {
            get
            {
                // GetControl sends it as "moniker". SetInitialValue compares its family name with
                // the operative's product family.
                return m_Moniker;
            }
            set
            {

                m_Moniker = value;
            }
        }

        [Category("Appearance")]
        [Description("The title to show in a search popup.  If null, the label text will be used.")]
        public string PopupTitle
        {
            get
            {
                // Sent as "popupTitle" even when empty.
                return m_PopupTitle;
            }
            set
            {
                m_PopupTitle = value;
            }
        }

        [Browsable(false)]
        public string RangeOperation
        {
            // Sent as "rangeOperation" with no check on its value.
            get { return m_RangeOperation; }
            set { m_RangeOperation = value; }
        }

        #region IBinding Members

        [Editor("Welririx.UI.Web.Controls.BindingEditor", typeof(UITypeEditor))]
        [Category("Binding")]
        [Description("The name of the component property to bind to.")]
        public string Bind
        {
            // Must match the operative's QualifiedCommonID exactly for SetInitialValue to produce
            // a command.
            get { return m_Bind; }
            set { m_Bind = value; }
        }

        [Category("Binding")]
        [Editor("Welririx.UI.Web.Controls.BindingEditor", typeof(UITypeEditor))]
        [Description("The name of the component property to bind to the label text")]
        public string LabelBind
        {
            // GetControl reads its Length, so it must not be null. The constructor starts it as
            // empty, and it is sent only when non-empty.
            get { return m_LabelBind; }
            set { m_LabelBind = value; }
        }

        [Description("The name of the component property to bind to the edit area toolip")]
        [Category("Binding")]
        [Editor("Welririx.UI.Web.Controls.BindingEditor", typeof(UITypeEditor))]
        public string EditAreaTipBind
        {
            get { return m_EditAreaTipBind; }
            set { m_EditAreaTipBind = value; }
        }

        #endregion

        [Category("Appearance")]
        [Description("The label tool tip")]
        public string LabelTip
        {
            // Sent as "labelTip" only when non-empty. Its Length is read, so null is not expected.
            get { return szLabelTip; }
            set { szLabelTip = value; }
        }

        [Category("Appearance")]
        [Description("The tool tip for the edit area of the edit box.")]
        public string EditAreaTip
        {
            // Sent as "editAreaTooltip" on every call.
            get { return szEditAreaTip; }
            set { szEditAreaTip = value; }
        }

        [Description("Label to be rendered alongside the EditBox")]
        [Category("Appearance")]
		public string LabelText
		{
			get
			{
				// Stored in the inner Label, which exists only to hold this text.
				return m_Label.Text;
			}
			set 
			{
				m_Label.Text = value;
			}
        }

        [Category("Appearance")]
        [Description("Placeholder for the Textbox")]
        public string Placeholder
        {
            // Added with AddNotEmpty, so a null or empty placeholder leaves no entry.
            get;
            set;
        }

        #region Convert To Null Record
        /// <summary>
        /// Specifies whether or not this control should be looked at as a foreign key
        /// that points to a NULL record.  Setting ths to TRUE will cause the
        /// control's text box to be empty if the Value contained in it is pointing to a null record.
        /// </summary>
        [Description("Whether this field represents a null record foreign key and should be presented as such.")]
        [Category("Behavior")]
        public bool ConvertNullRecs
        {
            // Sent as "convertNullRecs" so the client can show an empty box for a null-record key.
            get { return m_ConvertNullRecs; }
            set { m_ConvertNullRecs = value; }
        }
        #endregion

        [Description("Determines if the text change server rule should block the view and bring up the processing box")]
        [Category("Behavior")]
        public bool TextChangeSilent
        {
            // Sent as "textChangeSilent" next to the text-change rule.
            get { return m_TextChangeSilent; }
            set { m_TextChangeSilent = value; }
        }

        [Category("Behavior")]
        [Description("If disabled on pages such as the infoviewer this control can be edited when the edit button on the window is selected.")]
        public bool DisabledCanEdit
        {
            // Sent as true only when the control is also disabled. An enabled control always sends
            // false.
            get { return m_DisabledCanEdit; }
            set { m_DisabledCanEdit = value; }
        }

        [Description("Allows editing of this field from a popup even when the control is disabled.")]
        [Category("Behavior")]
        public bool ShowPopupWhenDisabled
        {
            // Also makes a disabled box a tab stop in IsTabStop when HasPopupButton is set.
            get { return m_ShowPopupWhenDisabled; }
            set { m_ShowPopupWhenDisabled = value; }
        }

        [Category("Appearance")]
        [Description("Whether this control is initially visible.")]
        public bool Visible
        {
            // Hides the inherited Visible, which is why IsTabStop and GetControl see this field
            // and not the ASP.NET visibility.
            get { return m_Visible; }
            set { m_Visible = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ScriptManager ScriptMgr
        {
            get
            {
                return m_ScriptManager;
            }
        }

        internal bool SuppressValuePostBack
        {
            get
            {
                // Internal, so only code in the same assembly can ask that value post-backs be
                // suppressed.
                return m_SuppressValuePostBack;
            }
            set
            {
                m_SuppressValuePostBack = value;
            }
        }

        [Description("The label to use when printing.  Null to use LabelText")]
        [Category("Printing")]
        public string PrintLabel
        {
            get
            {
                // Sent only when non-null and non-empty, so an empty string leaves the choice of
                // label to the client.
                return m_sPrintLabel;
            }
            set
            {
                m_sPrintLabel = value;
            }
        }

        [Category("Printing")]
        [Description("Whether to print this control when no value is entered.")]
        public bool PrintWhenNull
        {
            get
            {
                // Defaults to true and is sent only when false, so the absence of the entry means
                // the control is printed.
                return m_bPrintWhenNull;
            }
            set
            {
                m_bPrintWhenNull = value;
            }
        }
		
        /// <summary>
        /// Gets or sets a value representing this control's value.  The value returned is in "bare binary" format, eg.
		/// datetimes return a dataetime object, not a string.  If an explicit value has not been
		/// set using this method, the value from the text box will be returned in string format.
        /// </summary>
		[Browsable(false)]
		[Bindable(false)]
        public object Value
        {
            get
            {
                // Once Value is set, later changes to Text do not change what this returns.
                // Assigning null clears the stored value and brings back the fallback to Text.
                return m_Value ?? Text;
            }
            set
            {
                m_Value = value;
                // A DateTime shows as the system short date, a space and the system short time.
                // The stored object keeps its full precision.
                if (value is System.DateTime)
                {
                    Text = ServerApplication.SysConfig.FormatToShortDateString((System.DateTime)value) + " " + ServerApplication.SysConfig.FormatToShortTimeString((System.DateTime)value);
                }
                else
                {
					// Convert.ToString turns null into an empty string, so clearing Value also
					// empties Text.
					Text = Convert.ToString(value);
                }
            }
        }

        [Description("Whether this control is excluded from being cleared when clearing the form.")]
        [Category("Behavior")]
        public bool DontClear
        {
            // Sent as "dontClear" in every bag, either true or false.
            get { return _DontClear; }
            set { _DontClear = value; }
        }

        [Description("String used for the Label text, which will be read by the screen reader only.")]
        [Category("Accessibility")]
        public string ScreenReaderLabelText
        {
            get
            {
                // Sent as "screenReaderLabelText" even when empty.
                return _screenReaderLabelText;
            }
            set
            {
                _screenReaderLabelText = value;
            }
        }

        #region IWelririxControl Members

        public IList<CmdSetControlValue> SetInitialValue(IDOperativeByCommonID op)
        {
            // Returns an empty list unless both Moniker and Bind match this operative, so callers
            // can merge the results of every control.
            IList<CmdSetControlValue> li = new List<CmdSetControlValue>();
            // Reads only the first product-family entry, so the array must not be empty. Moniker
            // and Bind must both be non-empty before any comparison.
            if (!String.IsNullOrEmpty(Moniker) && op.ProductFamilyAndTableArray[0].sProductFamily == Welririx.Core.Business.Moniker.GetFamilyName(Moniker) 
                && !string.IsNullOrEmpty(Bind) && op.QualifiedCommonID == Bind)
            {
                // Queues one client command that sets this box's text from op.Value, converted
                // with ToString.
                li.Add(new CmdSetControlValue(this.ClientID, op.Value.ToString()));
            }
            return li;
        }

        public Result Initialize()
        {
            // Does no work and always returns Success.
            return Result.Success;
        }

        #endregion

        public static TextFormats GetFormatTextFromType(string type)
        {
            TextFormats textFormat;
	    	// Matches full, case-sensitive type names. For example, "System.Int32" gives Integer
	    	// and "System.Double" gives General. A null name or any other name gives General.
	    	if (type == "System.DateTime")
    			textFormat = TextFormats.DateAndTime;
            else if (type == "System.Decimal")
			    textFormat = TextFormats.Decimal;
            else if (type == "System.Int32")
			    textFormat = TextFormats.Integer;
            else if (type == "System.Int64")
                textFormat = TextFormats.Long;
            else if (type == "System.Int16")
			    textFormat = TextFormats.Short;
		    else 
			    textFormat = TextFormats.General;
            return textFormat;
        }

        #region Overrode Events
		/// <summary>
		/// Runs before Render, and the changes it makes to fields are what GetControl later sends.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
        {
            // Swaps the dates only when both are set and the minimum is later than the maximum. An
            // unset bound is never swapped in.
            if (m_MinValidDate != DateTime.MinValue &&
                m_MaxValidDate != DateTime.MinValue &&
                m_MinValidDate > m_MaxValidDate)
            {
                DateTime tmpDT = m_MinValidDate;
                m_MinValidDate = m_MaxValidDate;
                m_MaxValidDate = tmpDT;
            }
            string prefix;

            // Make sure the height makes sense
            if (!LabelAboveEditArea)
            {
                // Assigning an int to Height converts it to a pixel Unit. The check reads
                // Height.Value, so a height given in other units is compared by number only.
                if (Height.Value < 24)
                {
                    Height = 24;
                }
            }
            else
            {
                if (Height.Value < 40)
                {
                    Height = 40;
                }
            }

            // Fix the ID references
            if (this.ClientID != this.ID)
            {
                // The prefix is the part of ClientID before the server ID. For example, ClientID
                // "ctl00_Main_Amount" with ID "Amount" gives "ctl00_Main_", so the lower bound
                // "MinAmount" becomes "ctl00_Main_MinAmount".
                prefix = this.ClientID.Substring(0, this.ClientID.Length - this.ID.Length);
                if (m_RngLowerBoundCtrlID.Length > 0)
                    m_RngLowerBoundCtrlID = prefix + m_RngLowerBoundCtrlID;
                if (m_RngUpperBoundCtrlID.Length > 0)
                    m_RngUpperBoundCtrlID = prefix + m_RngUpperBoundCtrlID;
                
            }

            // Called after the fields are adjusted, so base pre-render handlers already see the
            // final values.
            base.OnPreRender(e);
        }
        /// <summary>
        /// Subclasses override this to start from a different ControlBag. GetControl then fills
        /// whatever bag is returned.
        /// </summary>
        protected virtual ControlBag getControlBag()
        {
            return new ControlBag("ipsTextbox");
        }
        #endregion

        #region Controls.EditBox
        /// <summary>
        /// Adds search metadata only for formats that are not numeric or date, namely General,
        /// Time, Phone, AlphaNum and Mask.
        /// </summary>
        protected virtual void PopulateSystemPopups(IWelririxPage ihp, ControlBag propertyBag)
        {
            if (FormatType != TextFormats.Integer && FormatType != TextFormats.Long && FormatType != TextFormats.Decimal && FormatType != TextFormats.Date
            && FormatType != TextFormats.DateAndTime && FormatType != TextFormats.Currency && FormatType != TextFormats.Short)
            {
                String szProductFamily = null;
                String szTable = null;
                String szProvider = null;
                Boolean bIsCodeDefinitionTable = false;
                Result rslt = Result.Success;

                // The user's default provider is used both to look up the table and as the
                // "searchProv" value.
                IAccessUser user = ihp.CurrentUser;

                // A missing Moniker or Bind becomes an error result. The error box is shown and no
                // search entries are added, but the rest of the bag is still returned.
                if (Moniker.Length == 0 || Bind.Length == 0)
                    rslt = new Result(ServerApplication.CoreMessageIDs.ERR_INVALID_INPUT, ResultSeverity.Error, "Missing moniker or bind on editbox " + ID);

                if (rslt.IsSuccess)
                {
                    try
                    {
                        // Exceptions are turned into a Result, so the lookup failure is handled
                        // the same way as an error result.
                        rslt = ServerApplication.GetProductFamilyTableName(user.UsersDefaultProvider, Moniker, Bind, out szProvider, out szProductFamily, out szTable, out bIsCodeDefinitionTable);
                    }
                    catch (Exception e)
                    {
                        rslt = new Result(ServerApplication.CoreMessageIDs.ERR_INVALID_INPUT, ResultSeverity.Error, "Unexpected error while finding table name", e);
                    }
                }
                // The early return leaves the search entries out, and the caller still gets the
                // bag.
                if (rslt.HasFailed)
                {
                    VisualApplet.OpenErrorBox(rslt, ihp);
                    return;
                }

                // Collects the letters "a", "e" and "d", in that order, for add, edit and delete
                // rights. For example, add and delete rights give "ad". The string stays empty
                // when the table is not a code definition table or no access item exists.
                StringBuilder sbCodeDefAccess = new StringBuilder(4);

                if (bIsCodeDefinitionTable)
                {
                    CodeDefAccessItem item = null;
                    rslt = ServerApplication.GetCodeDefinitionTableAccessItems(szProvider, szProductFamily, szTable, out item);
                    // Unlike the lookup error above, this failure throws ResultException, which
                    // leaves GetControl and Render.
                    if (!rslt.IsSuccess) throw new ResultException("Error while getting code definition access on editbox " + ClientID, rslt);

                    if (item != null)
                    {
                        // Does the user have access to add to the table
						if (user.HasAccess(item.AddAccess))
							sbCodeDefAccess.Append("a");
						// Does the user have access to edit this table
						if (user.HasAccess(item.EditAccess))
							sbCodeDefAccess.Append("e");
						// Does the user have access to delete from the table?
						if (user.HasAccess(item.DeleteAccess))
							sbCodeDefAccess.Append("d");
                    }
                }

                // All five entries are added only after a successful lookup. The search cache flag
                // is always true.
                propertyBag.Add("searchProv", user.UsersDefaultProvider.Name, true, "");
				propertyBag.Add("searchCodeAcc", sbCodeDefAccess.ToString(), true, "");
                propertyBag.Add("searchProdFam", szProductFamily, true, "");
                propertyBag.Add("searchTable", szTable, true, "");
                propertyBag.Add("cache", true, true, "");     // Always cache search results.
            }
        }
        /// <summary>
        /// The order of steps matters. Access checks change Enabled, DisabledCanEdit and InfoViewer
        /// before they are sent, and RemoveNumericLengthLimits changes the length and range fields
        /// before they are read. The changes stay on the control after the call.
        /// </summary>
        public ControlBag GetControl(IWelririxPage ihp)
        {
            // The static phone masks are loaded only outside the designer, so at design time they
            // stay null and are omitted.
            if (!this.DesignMode)
                PopulateStaticConstants();
            if (!AccessUtils.HasRight(this, m_EditAccessId))
            {
                Enabled = false;
                DisabledCanEdit = false;
            }
            if (!AccessUtils.HasRight(this, m_ZoomAccessId))
            {
                InfoViewer = "";
            }

            // Must run before minLength, maxLength, rangeMin and rangeMax are added, because it
            // rewrites all four for numeric formats.
            RemoveNumericLengthLimits();

            ControlBag propertyBag = getControlBag();

            propertyBag.Add("vid", ihp.ViewId, true, "");
            propertyBag.Add("id", ClientID, true, "");
            propertyBag.Add("position", Style["POSITION"] ?? "absolute", true, "");

            propertyBag.Add("left", ServerControlUtils.AddPixels(Style["LEFT"]), true, "");
            propertyBag.Add("top", ServerControlUtils.AddPixels(Style["TOP"]), true, "");
            // Only the numeric part of each size is sent, read straight from the base so the
            // overridden default is skipped.
            propertyBag.Add("width", base.Width.Value, true, "");
            propertyBag.Add("height", base.Height.Value, true, ""); 
            propertyBag.Add("isEditBox", true, true, "");
            propertyBag.Add("moniker", m_Moniker, true, "");
            propertyBag.Add("bind", m_Bind, true, "");

            // The format overrides the flag: DateAndTime always has a popup and Time never has
            // one.
            bool bHasPopupBox = bHasPopupButton;
            if (FormatType == TextFormats.DateAndTime)
                bHasPopupBox = true;
            else if (FormatType == TextFormats.Time)
                bHasPopupBox = false;
            propertyBag.Add("hasPopup", bHasPopupBox, true, "");
            
            if (!m_labelOffset.IsEmpty)
            {
                propertyBag.Add("labelOffset", m_labelOffset.Value, true, ""); 
            }
            else
            {
                propertyBag.Add("labelOffset", 0, true, ""); 
            }
            propertyBag.Add("hideLabel", _hideLabel, true, "");
            propertyBag.Add("labelText", m_Label.Text, true, ""); 
            propertyBag.Add("passwordMasked", m_passwordMasked, true, "");

            // Tab index 0, the default, is left out, which leaves the tab order to the client.
            if (TabIndex != 0)
                propertyBag.Add("tabIndex", TabIndex, true, "");

            propertyBag.Add("multiLine", MultiLine, true, "");  
            propertyBag.Add("decimalPlaces", nDecPlaces, true, "");
            
            // Only bounds that are set are sent, after OnPreRender has put them in order.
            if (m_MinValidDate != DateTime.MinValue)
                propertyBag.Add("minValidDate", m_MinValidDate.ToShortDateString(), true, "");
            if (m_MaxValidDate != DateTime.MinValue)
                propertyBag.Add("maxValidDate", m_MaxValidDate.ToShortDateString(), true, "");

            propertyBag.Add("maskFormat", szMaskFormat, true, "");
            propertyBag.Add("formatType", FormatType.ToString(), true, "");

            propertyBag.Add("rngLowCtrlID", m_RngLowerBoundCtrlID, true, ""); 
            propertyBag.Add("rngHighCtrlID", m_RngUpperBoundCtrlID, true, "");
            
            propertyBag.Add("popupButtonRule", szOnPopupSelectedRule, true, "");
            propertyBag.Add("editAreaTooltip", szEditAreaTip, true, "");
            propertyBag.Add("multiPopup", bMultiPopup, true, "");
            propertyBag.Add("textChangeImmedateJS", szOnTextChangedImmedateJavaScript, true, "");

            propertyBag.Add("textAreaCSSclass", m_TextAreaCSSclass, true, "");
            propertyBag.Add("labelCSSclass", m_LabelCSSclass, true, "");

            if (MultiLine && DisableSpellCheck)
                propertyBag.Add("disableSpellCheck", true, true, "");
            
            propertyBag.Add("labelAboveEditArea", bLabelAboveEditArea, true, "");

            propertyBag.Add("enabled", Enabled, true, "");
            // Sent as true only for a disabled control that is allowed to be edited. This runs
            // after the access check has possibly cleared the flag.
            if (!Enabled && m_DisabledCanEdit)
                propertyBag.Add("disabledCanEdit", m_DisabledCanEdit, true, "");
            else
                propertyBag.Add("disabledCanEdit", false, true, "");

            if (m_ShowPopupWhenDisabled)
                propertyBag.Add("showPopupWhenDisabled", true, true, "");
            else
                propertyBag.Add("showPopupWhenDisabled", false, true, "");

            if (!Visible)
                propertyBag.Add("visible", false, true, "");
            else
                propertyBag.Add("visible", true, true, "");

            if (m_LabelBind.Length > 0)
            {
                propertyBag.Add("labelBind", m_LabelBind, true, "");
            }
            
            if (szLabelTip.Length > 0)
            {
                propertyBag.Add("labelTip", szLabelTip, true, "");
            }

            propertyBag.Add("required", m_Required, true, "");
            propertyBag.Add("infoViewer", m_InfoViewer, true, ""); 

            // Phone settings are sent only for the Phone format and only when they have values, so
            // a failed static load just leaves them out.
            if(m_FormatType == TextFormats.Phone)
            {
                if (m_MinPhoneDigits > 0)
                {
                    propertyBag.Add("minPhoneDigits", m_MinPhoneDigits, true, "");
                }
                if (szAreaMask != null && szAreaMask.Length > 0)
                {
                    propertyBag.Add("areaFormat", szAreaMask, true, "");
                }
                if (szPrefixMask != null && szPrefixMask.Length > 0)
                {
                    propertyBag.Add("prefixFormat", szPrefixMask, true, "");
                }
                if (szSuffixMask != null && szSuffixMask.Length > 0)
                {
                    propertyBag.Add("suffixFormat", szSuffixMask, true, "");
                }
                if (szExtensionMask != null && szExtensionMask.Length > 0)
                {
                    propertyBag.Add("extFormat", szExtensionMask, true, "");	
                }
            }
            // These read the range strings after RemoveNumericLengthLimits has possibly filled
            // them, and empty bounds are left out.
            if (m_RangeMinValid.Length != 0)
                propertyBag.Add("rangeMin", m_RangeMinValid, true, "");
            if (m_RangeMaxValid.Length != 0)
                propertyBag.Add("rangeMax", m_RangeMaxValid, true, "");

            // For Integer, Decimal, Currency and Long these are always 0 and 16, because of the
            // earlier rewrite.
            propertyBag.Add("minLength", m_MinLength, true, "");
			propertyBag.Add("maxLength", MaxLength, true, "");
		    propertyBag.Add("rangeOperation", m_RangeOperation, true, "");

            if (m_AllowSearchCharacters)
                propertyBag.Add("allowSearchCharacters", true, true, "");
            else
                propertyBag.Add("allowSearchCharacters", false, true, "");

            propertyBag.Add("popupTitle", m_PopupTitle, true, "");

            if (m_sPrintLabel != null && m_sPrintLabel != String.Empty)
            {
                propertyBag.Add("printLabel", m_sPrintLabel, true, "");
            }
            if (m_bPrintWhenNull == false)
                propertyBag.Add("printWhenNull", false, true, "");

            //use the on active rule if the user wants to see the progress box
            propertyBag.Add("textChangeSilent", m_TextChangeSilent, true, ""); 
            propertyBag.Add("textChangeRule", szOnTextChangedRule, true, ""); 

            propertyBag.AddNotEmpty("placeholder", Placeholder, true, "");

            // The system search entries are added only when the raw HasPopupButton flag is set,
            // whatever the format-based "hasPopup" says.
            if (HasPopupButton)
            {
                if ((OnPopupSelectedRule.Length == 0) || (OnPopupSelectedRule.ToUpper() == "SYSTEMPOPUPSEARCH"))
                {
                    PopulateSystemPopups(ihp, propertyBag);
                }
            }

            propertyBag.Add("convertNullRecs", m_ConvertNullRecs, true, "");

            if (SuppressValuePostBack)
                propertyBag.Add("suppressValuePostBack", true, true, "");      // Override base behavior, which is to post back on focus lost only if the value changed

            if (DontClear)
            {
                propertyBag.Add("dontClear", true, true, "");
            }
            else
            {
                propertyBag.Add("dontClear", false, true, "");
            }

            // Both entries carry the current Text, giving the client a starting value and a
            // baseline to compare against for changes.
            propertyBag.Add("textValueNoFire", Text, true, "");
			propertyBag.Add("originalValue", Text, true, "");
            if (_autoComplete != null)
            {
                // Tells the autocomplete whether the page is an ASP.NET Page and gives it this
                // box's client ID before its JSON is built.
                _autoComplete.CommandOnView = Page is Page;
                _autoComplete.ControlClientId = ClientID;
                propertyBag.Add("autoComplete", this._autoComplete.GetJSON(), false, "");
            }

            propertyBag.Add("screenReaderLabelText", _screenReaderLabelText, true, "");

            return propertyBag;
        }

        /// <summary>
        /// Writes only an empty div with this control's client ID and never calls base.Render, so
        /// the TextBox markup and style attributes are not produced.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // Without view access or the license, the div is still written, but no bag is queued,
            // so the client builds no widget.
            if (!HasAccess)
            {
                writer.AddAttribute("id", ClientID);  //uses to update text (change back to entertime)
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.RenderEndTag();
                return;
            }
            // If the page does not implement IWelririxPage, ihp is null and GetControl fails when
            // it reads ViewId.
            IWelririxPage ihp = Page as IWelririxPage;
            ControlBag propertyBag = GetControl(ihp);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);  //uses to update text (change back to entertime)
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            // The bag is added after the div is written, and the page's Commands list carries it
            // to the client.
            ihp.Commands.Add(propertyBag);
        }

        internal bool HasAccess
        {
            get
            {
                // Both the view right and the required license must pass.
                return AccessUtils.HasRight(this, m_ViewAccessId) && AccessUtils.HasLicense(this, m_ViewLicenseRequired);
            }
        }
        #endregion

        #region AutoComplete

        private bool _disableAutoComplete = false;
        /// <summary>
        /// Stays null until AttachAutoComplete is called, and GetControl adds "autoComplete" only
        /// when it is set.
        /// </summary>
        private AttachAutoComplete _autoComplete = null;

        public void AttachAutoComplete(AttachAutoComplete autoComplete)
        {
            // Replaces any earlier autocomplete. Passing null detaches it, so no "autoComplete"
            // entry is sent.
            _autoComplete = autoComplete;
        }

        #endregion

        #region Helpers

        private void RemoveNumericLengthLimits()
        {
            // Short is not in this list, so its length limits are sent unchanged.
            switch (FormatType)
            {
                case TextFormats.Integer:
                case TextFormats.Decimal:
                case TextFormats.Currency:
                case TextFormats.Long:
                    // A range is derived only when RangeMaxValid is empty. If it was set, only the
                    // length limits below change.
                    if ((m_RangeMaxValid == null) || (m_RangeMaxValid == String.Empty))
                    {
                        int curMaxLength = MaxLength;

                        // Only change the max length if it is not very large.
                        if (curMaxLength < 20 && curMaxLength > 0)
                        {
                            // Derives the largest value that fits in MaxLength digits, e.g.
                            // MaxLength 4 gives 10^4 - 1 = 9999. The bound of 20 keeps 10^n within
                            // double precision, and a decimal holds all n nines.
                            m_RangeMaxValid = ((decimal)Math.Pow(10, curMaxLength) - 1).ToString();
                            // If the user did not set a minvalid range, set one for them.
                            if ((m_RangeMinValid == null) || (m_RangeMinValid == string.Empty))
                                m_RangeMinValid = "-" + m_RangeMaxValid;
                        }
                    }
                    // MinLength is reset first, so its setter cannot raise MaxLength. Then
                    // MaxLength is fixed at 16 for these formats, whether or not a range was
                    // derived.
                    MinLength = 0;
                    MaxLength = 16;
                    break;
            }
        }

        #endregion

        #region ITabStop Members

        /// <summary>
        /// Returns true only for a visible control with a non-negative tab index that can either be
        /// edited or still open its popup.
        /// </summary>
        public virtual bool IsTabStop()
        {
            bool isTabStop = false;

            // check that this control has a valid tab index >= 0 and that it is visible
            if (this.TabIndex >= 0 && this.Visible)
            {
                // check that this control is enabled and not read only OR
                // its popup is visible when disabled
                bool isEditable = this.Enabled && !this.ReadOnly;
                // Enabled is not checked here. For example, a disabled box with HasPopupButton and
                // ShowPopupWhenDisabled is still a tab stop.
                bool canOpenPopup = this.HasPopupButton && this.ShowPopupWhenDisabled;
                isTabStop = isEditable || canOpenPopup;
            }
            return isTabStop;
        }

        #endregion
    }
}
