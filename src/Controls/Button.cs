using System;
using System.Text;
using System.Drawing.Design;
using System.Drawing;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;

using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Support class for GIS and non-GIS buttons.
	/// Supports preset objects as well as future expansion.
	/// </summary>
	[ToolboxData("<{0}:Button runat=server></{0}:Button>")]
	[ControlBuilder(typeof(ButtonControlBuilder))]
	[PersistChildren(false), ParseChildren(true), Designer(typeof(ButtonDesigner))]
	[DefaultProperty("Text")]
	public class Button : WebControl, ITextControl, IContainerControl
	{
		/// <summary>
		/// The element name for the button.
		/// </summary>
		public const string ElementName = "BUTTON";

		#region Data Members

		// strings
		/// <summary>
		/// Used as a resource lookup key for shortcut hints.
		/// Hints are specified as followed: ShortcutTip_<Button Name> i.e. ShortcutTip_Save
		/// </summary>
		private const string ShortcutTipResourceKey = "ShortcutTip_";

		/// <summary>
		/// Indicates whether 'Text' property was set directly via server control declaration.
		/// Spacers set this flag directly by the 'SpacerSetByText'. This is then checked
		/// by the 'PredefinedType' get/set property.
		/// </summary>
		private bool m_SpacerSetByText = false;

		/// <summary>
		/// Holds a value indicating whether this control validates the values of edit fields on a page.
		/// </summary>
		private bool m_ValidatesPageControls = false;

		/// <summary>
		/// These strings represent the corresponding image on the server plus a client ID
		/// in the case of GIS where each image has it's own set of layers.
		/// </summary>
		protected string m_ButtonText = "";
		private string m_DownImageUrl = "";
		private string m_FocussedImageUrl = "";
		private string m_FocussedOverImageUrl = "";
		private string m_OverImageUrl = "";
		private string m_UpImageUrl = "";
		private string m_InactiveImageUrl = "";

		private string m_ClickRuleId = "";
		private string m_JavaScript = "";
		private string m_ServerRuleParameter = "";
		private string m_Tooltip = "";
		private int? m_disabledOpacity = null;

		private string _containerId = string.Empty;

		/// <summary>
		/// Holds the designer temporary text to display in the designer instead of the button text.
		/// </summary>
		private string m_DesignerTempText = null;

		private string _groupName = string.Empty;

		private string m_MapDrawerID = "";

		// enums
		/// <summary>
		/// Predefined button types for the client
		/// </summary>
		public enum PredefinedButtons
		{
			/// <summary>
			/// Indicates that the type is not a predefined button.
			/// </summary>
			NotAPredefinedButton,

			///<summary>
			/// Performs an action specific to the view.  The view that contains this button
			/// MUST have an Action rule defined.
			///</summary>
			Action,

			/// <summary>
			/// Cancel the current operation
			/// </summary>
			Cancel,

			/// <summary>
			/// Clear the comment.
			/// </summary>
			Clear,

			/// <summary>
			/// Close the window
			/// </summary>
			Close,

			/// <summary>
			/// Completes the current activity
			/// </summary>
			Complete,
						
			///<summary>
			/// Indicates that the button is for spacing (divider).
			///</summary>
			Divider,

			///<summary>
			/// Shows the documents approriate to the current object
			///</summary>
			Documents,

			/// <summary>
			/// Edits the Process
			/// </summary>
			EditProcess,

			/// <summary>
			/// Ends the current activity and tasks
			/// </summary>
			Finish,

			/// <summary>
			/// Launches the online help.
			/// </summary>
			Help,

			/// <summary>
			/// Displays the home page.
			/// </summary>
			Home,

			/// <summary>
			/// Load
			/// </summary>
			Load,

			/// <summary>
			/// LogOff
			/// </summary>
			LogOff,

			/// <summary>
			/// Indicated that we are defining a map drawer button
			/// </summary>
			MapDrawer,

			/// <summary>
			/// Toggles menubar visibility.
			/// </summary>
			MenuToggle,

			/// <summary>
			/// Same as Finish (different appearance)
			/// </summary>
			Next,

			/// <summary>
			/// OK
			/// </summary>
			OK,

			/// <summary>
			/// Previous
			/// </summary>
			Previous,

			/// <summary>
			/// Prints the current view
			/// </summary>
			Print,

			///<summary>
			/// Generates the reports approriate to the current object.
			///</summary>
			Reports,

			/// <summary>
			/// Save, OK
			/// </summary>
			Save,

			/// <summary>
			/// Same as Start Act although it's used for search activities
			/// </summary>
			Search,

			/// <summary>
			/// Select
			/// </summary>
			Select,
			
			/// <summary>
			/// Settings
			/// </summary>
			Settings,

			/// <summary>
			/// Skip
			/// </summary>
			Skip,

			///<summary>
			/// Indicates that the button is for spacing.
			///</summary>
			Spacer,

			/// <summary>
			/// Used to status check information
			/// </summary>
			Information,

			/// <summary>
			/// Displays the parcels check status
			/// </summary>
			CheckStatus,

			/// <summary>
			/// Displays the endorsements status
			/// </summary>
			EndorsementStatus,

			/// <summary>
			/// Launches the Knowledge Base form
			/// </summary>
			KnowledgeBase,

			/// <summary>
			/// Launches the delete for the current form
			/// </summary>
			Delete
		}
		// flags
		private PredefinedButtons m_PreDefButtonType = PredefinedButtons.NotAPredefinedButton;

		// objects

		/// <summary>
		/// Represents the list of context menu options
		/// </summary>
		private MenuCommandCollection m_ContextMenu;

		/// <summary>
		/// Represents the access id required to be able to see this control.
		/// </summary>
		private int m_ViewAccessId;

		/// <summary>
		/// The filename of the image used for a 'wait/processing' prompt.
		/// This is rendered to the client for display over top of the requesting control.
		/// </summary>
		private string m_Prompt = null;

		#endregion

		#region Constructor

		/// <summary>
		/// Default constructor for Button
		/// </summary>
		public Button()
			:
			base()
		{
			// ContextMenu has only a getter, so this collection is the only instance, and it is
			// never null once the control is constructed.
			m_ContextMenu = new MenuCommandCollection();
		}

		#endregion

		#region Protected Accessor Methods

		#region Public Accessor Methods

		#region Overriding Accessor Methods

		/// <summary>
		/// Identifies this button's function as 'Spacer'.
		/// Setting the value '--spacer--' makes this a spacer button; any other value is ignored.
		/// </summary>
		[Browsable(false)]
		[Obsolete("Use ButtonText property to set the button text.  Use PredefinedType property to set a spacer or other pre-defined button.")]
		public virtual string Text
		{
			// The getter always returns an empty string, whatever was set.
			get
			{
				return "";
			}
			set
			{
				// Kept so that we are backwards compatible with existing views.
				if (value.ToLower() == "--spacer--")
				{
					this.m_PreDefButtonType = PredefinedButtons.Spacer;
					// Once this flag is set, every later assignment to PredefinedType is ignored,
					// so the button stays a spacer.
					this.m_SpacerSetByText = true;
				}
			}
		}

		/// <summary>
		/// Property for overlying button text (plus container full path if needed).
		/// Not to be confused with 'Text' which resides in ITextControl and represent the 'value' to record when data e.g. a list
		/// </summary>
		[Category("Appearance")]
		[Description("The text to overlay on the button image.")]
		public virtual string ButtonText
		{
			get
			{
				return m_ButtonText;
			}
			set
			{
				m_ButtonText = value;
			}
		}

		/// <summary>
		/// Gets or sets the custom button css class 
		/// </summary>
		[Category("Appearance")]
		[Description("The button css class to add to the current buttons css classes.")]
		public string ButtonCssClass { get; set; }

		/// <summary>
		/// Gets or sets the percentage opacity of the button
		/// </summary>
		/// <value>The disabled opacity.</value>
		[Category("Appearance")]
		[Description("The transparency level to set a disabled button to when it doesnt have a disabled image to use.")]
		public int? DisabledOpacity
		{
			get
			{
				return m_disabledOpacity;
			}
			// Values outside 0..100 are stored as 50; for example, 150 becomes 50. Null passes
			// through as null, because comparisons with null are false, and then no
			// "disabledOpacity" entry is sent.
			set
			{
				//set to default value if the value passed in is outside of the boundaries for the opacity.
				if (value < 0 || value > 100)
				{
					m_disabledOpacity = 50;
				}
				else
				{
					m_disabledOpacity = value;
				}
			}
		}


		/// <summary>
		/// Property for setting the Up Image URL
		/// </summary>
		[Category("Appearance")]
		[Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Bindable(true)]
		[DefaultValue("")]
		[Description("The image to use for normal appearance")]
		public virtual string UpImageUrl
		{
			get
			{
				return m_UpImageUrl;
			}
			set
			{
				m_UpImageUrl = value;
			}
		}

		/// <summary>
		/// Property for setting the Down Image URL
		/// </summary>
		[Category("Appearance")]
		[Bindable(true)]
		[Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DefaultValue("")]
		[Description("The image to use when pressed")]
		public virtual string DownImageUrl
		{
			get
			{
				return m_DownImageUrl;
			}
			set
			{
				m_DownImageUrl = value;
			}
		}

		/// <summary>
		/// Property for setting the Over Image URL
		/// </summary>
		[Bindable(true)]
		[Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor)), Category("Appearance"), DefaultValue("")]
		[Description("The image to use when mouse is over")]
		public virtual string OverImageUrl
		{
			get
			{
				return m_OverImageUrl;
			}
			set
			{
				m_OverImageUrl = value;
			}
		}

		[Bindable(true)]
		[Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor)), Category("Appearance"), DefaultValue("")]
		[Description("The image to use when inactive")]
		public virtual string InactiveImageUrl
		{
			get
			{
				return m_InactiveImageUrl;
			}
			set
			{
				m_InactiveImageUrl = value;
			}
		}

		/// <summary>
		/// Property for the focussed Image URL
		/// </summary>
		[DefaultValue("")]
		[Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Bindable(true)]
		[Category("Appearance")]
		[Description("The image to use when focussed")]
		public virtual string FocussedImageUrl
		{
			get
			{
				return m_FocussedImageUrl;
			}
			set
			{
				m_FocussedImageUrl = value;
			}
		}

		/// <summary>
		/// Property for the focussed Image URL
		/// </summary>
		[Bindable(true)]
		[Description("The image to use when focussed and mouse is over")]
		[Category("Appearance")]
		[Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DefaultValue("")]
		public virtual string FocussedOverImageUrl
		{
			get
			{
				return m_FocussedOverImageUrl;
			}
			set
			{
				m_FocussedOverImageUrl = value;
			}
		}

		#endregion

		#region Welririx Rule Binding Methods

		/// <summary>
		/// Determines which rules run when this control is clicked.
		/// Multiple rules separated by pipe ('|') characters.
		/// </summary>
		[Bindable(true)]
		[DefaultValue("")]
		[Category("Welririx Rules")]
		[Description("The rule method to call when the control is clicked.")]
		public virtual string ClickRuleId
		{
			get
			{
				return m_ClickRuleId;
			}
			set
			{
				m_ClickRuleId = value;
			}
		}

		/// <summary>
		/// Any javascript that should be run when the control is clicked.
		/// </summary>
		[Description("Specifies the Javascript that will be run when the button is clicked.")]
		[DefaultValue("")]
		[Category("Welririx Rules")]
		public virtual string JavaScriptRule
		{
			get
			{
				return m_JavaScript;
			}
			set
			{
				m_JavaScript = value;
			}
		}

		/// <summary>
		/// Indicates whether this control should validate.  This primarily relates to
		/// using this control as a submit control (submits all data in the form when clicked)
		/// </summary>
		[DefaultValue("false")]
		[Category("Welririx Rules")]
		[Description("Determines whether this control validates values of edit fields on the page.")]
		public virtual bool ValidatesPageControls
		{
			get
			{
				return m_ValidatesPageControls;
			}
			set
			{
				m_ValidatesPageControls = value;
			}

		}

		/// <summary>
		/// The type of button we are using.  If this value is set to something other than Normal
		/// then the other values are treated as defaults (they can be overwritten if specified).
		/// </summary>
		[Description("Determines whether this button is of a predefined button type.")]
		[Category("")]
		[Bindable(true)]
		public virtual PredefinedButtons PredefinedType
		{
			get
			{
				return m_PreDefButtonType;
			}
			set
			{
				// The spacer type must be set by setting the Text property since it is used
				// commonly in the views to indicate a spacing button.  We should not allow it
				// to be set by another method.  If set, then we simply ignore it.
				if (!this.m_SpacerSetByText)
				{
					m_PreDefButtonType = value;
				}
			}
		}
		/// <summary>
		/// Gets or sets the category for the hotkey
		/// </summary>
		[Category("Behavior")]
		[Description("Gets or sets the category for the hotkey")]
		public string HotkeyCategory{get; set;}
		/// <summary>
		/// Gets or sets the description for the hotkey
		/// </summary>
		[Description("Gets or sets the description for the hotkey")]
		[Category("Behavior")]
		public string HotkeyDescription {get; set;}

		/// <summary>
		/// Gets or sets the hotkeys
		/// </summary>
		[Description("Gets or sets the hotkeys")]
		[Category("Behavior")]
		public string Hotkey { get; set; }

		/// <summary>
		/// The parameter to send to the server-side method when the control raises a postback
		/// from the client.
		/// </summary>
		[Description("The parameter to send to the rule method when the control is clicked.")]
		[Bindable(true)]
		[Category("Welririx Rules")]
		[DefaultValue("")]
		public virtual string ServerRuleParameter
		{
			get
			{
				return m_ServerRuleParameter;
			}
			set
			{
				m_ServerRuleParameter = value;
			}
		}


		#endregion

		#region Context Menu Access Methods
		// the menu commands that are available from the Right Mouse menu

		/// <summary>
		/// The list of available options for the Right mouse button menu.
		/// </summary>
		[Category("Behavior")]
		[Description("The commands in the context menu of the button.")]
		[PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true)]
		public virtual MenuCommandCollection ContextMenu
		{
			get
			{
				return m_ContextMenu;
			}
		}
		#endregion

		#region Misc Acccess Methods

		/// <summary>
		/// Property to access viewAccessID
		/// </summary>
		[Category("Access")]
		[Description("The access id required to be able to see this button")]
		public int ViewAccessId
		{
			get
			{
				return m_ViewAccessId;
			}
			set
			{
				m_ViewAccessId = value;
			}
		}

		/// <summary>
		/// Property to access tooltip text.
		/// </summary>
		[Category("Appearance")]
		[Description("The text to use for the tool tip")]
		public string TooltipText
		{
			get
			{
				return m_Tooltip;
			}
			set
			{
				m_Tooltip = value;
			}
		}

		/// <summary>
		/// Gets or sets the prompt
		/// </summary>
		/// <value>The prompt.</value>
		[Category("Behavior")]
		[Description("the filename of the image used for a wait/processing prompt")]
		public string Prompt
		{
			get
			{
				return m_Prompt;
			}
			set
			{
				m_Prompt = value;
			}
		}

		/// <summary>
		/// Gets or sets the text to show in the designer.
		/// This is so that you can 'size' the control amongst other graphics in the designer for a very close representation
		/// at run-time since the designer doesn't show the actual images (most of the time).
		/// </summary>
		/// <value>The designer placeholder text.</value>
		[Category("Appearance")]
		[Description("Temporary text to show in the designer when the graphic is not yet available.")]
		public string DesignerPlaceholderText
		{
			get
			{
				return m_DesignerTempText;
			}
			set
			{
				m_DesignerTempText = value;
			}
		}

		/// <summary>
		/// The ID for the container this button is a member of.
		/// </summary>
		public string ContainerId
		{
			get
			{
				return _containerId;
			}
			set
			{
				_containerId = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the group that this button belongs to
		/// </summary>
		[Description("The group that this button belongs to.  Predefined group names are:  'PageNav', 'Record', 'Edit' and 'Critical'")]
		[Category("Appearance")]
		public string GroupName
		{
			get
			{
				return _groupName;
			}
			set
			{
				_groupName = value;
			}
		}



		#endregion

		#endregion

		#endregion

		#region Public Methods

		/// <summary>
		/// Used by the container control at design time to determine where and how to render the
		/// control.
		/// </summary>
		/// <returns>The webkit DIV tag that should replace this control on the container's surface</returns>
		public string GetDesignTimeHtml()
		{
			// the webkit div that will replace the actual control
			string DesignString = "";

			// the style
			string RawStyle = "";

			#region Create Style
			// Left and top are read from the inline style, as at run time, so the preview sits
			// where the real button will be.
			RawStyle += "position: absolute;";
			RawStyle = RawStyle + "left:" + this.Style["LEFT"] + ";";
			RawStyle = RawStyle + "top:" + this.Style["TOP"] + ";";
			if (this.Width != Unit.Empty)
			{
				DesignString = DesignString + "width:" + this.Width.ToString() + ";";
			}
			if (this.Height != Unit.Empty)
			{
				DesignString = DesignString + "height:" + this.Height.ToString() + ";";
			}
			#endregion

			#region Determine what to show as the button image.
			// the alt text for the image
			string AltString = null;

			// if the button text is undefined, use the name.  This could happen if the
			// buttonText or designerTempText were not set in a button container
			if (m_ButtonText == null || m_ButtonText == string.Empty)
			{
				// The alt text is set only when ButtonText is empty. It falls back to the
				// placeholder text and then to ID, and it stays null when ButtonText has a value.
				if (m_DesignerTempText == null || m_DesignerTempText == string.Empty)
				{
					AltString = this.ID;
				}
				else
				{
					AltString = m_DesignerTempText;
				}
			}

			// if we are not using a predefined button type, we have to build the url of
			// the button
			if (m_PreDefButtonType == PredefinedButtons.NotAPredefinedButton)
			{
				// core version
				if ((this.Page != null) && (this.Page is IWelririxPage))
				{
					string ImagePath = string.Concat(
						((IWelririxPage)this.Page).ImagePath,
						this.m_UpImageUrl);
				}
					// ncs version
				else
				{
					string ImagePath = String.Format("/NextGen/Client/Images/{0}",
						this.UpImageUrl);
				}
			}
			#endregion

			#region Cleanup the string and return it
			// create styles (webkit) and mimic the actual control

			StringBuilder sb = new StringBuilder();

			// outer webkit div
			sb.AppendFormat("<div style='width:0px;height;0px;{0}'>", RawStyle);

			// the button image - we render the image not the buttonImage because we want the
			// general image, we overlay the text in the next portion.
			sb.AppendFormat("<img src='{0}' alt='{1}' style='{2}'>", "", AltString, DesignString);

			// the text within the image
			sb.AppendFormat("<nobr style='position:absolute;left:0px;top:0px;'>{0}</nobr>", this.m_ButtonText);

			// the le fin
			sb.Append("</div>");
			#endregion

			return sb.ToString();
		}

		/// <summary>
		/// Returns a ControlBag object for this button
		/// </summary>
		protected virtual ControlBag getControlBag()
		{
			// "ipsButton" names the client-side control type. Subclasses override this method to
			// send a different type in the same bag.
			return new ControlBag("ipsButton");
		}

		/// <summary>
		/// Gets the control.
		/// </summary>
		/// <param name="ihp">The Welririx Page object.</param>
		/// <returns>The client-side button.</returns>
		public ControlBag GetControl(IWelririxPage ihp)
		{
			// This must run before anything reads ClientID, because ClientID is built from ID. The
			// "id" entry added below would otherwise not match the ID the control ends up with.
			ForceConsistentId();

			// The map drawer items have to be added to ContextMenu here, before "commands" is
			// serialised further down. A failure is only logged, and the bag is still built.
			if (PredefinedType == PredefinedButtons.MapDrawer)
			{
				Result result = this.RenderMapDrawerButton();
				if (!result.IsSuccess)
				{
					ServerApplication.LogEntry("Error in RenderMapDrawerButton. " + result.Description);
				}
			}

			ControlBag resultBag = getControlBag();
			// if we're a next or previous button and we don't have a script or rule id then we should attempt to set some defaults
			if (m_PreDefButtonType == PredefinedButtons.Next || m_PreDefButtonType == PredefinedButtons.Previous)
			{
				// Defaults are applied only when there is no script and no click rule, and only on
				// an InfoViewerPage. The script is written into the field, so later reads of
				// JavaScriptRule return the default.
				if (m_JavaScript == null || m_JavaScript.Length == 0)
				{
					if (m_ClickRuleId == null || m_ClickRuleId.Length == 0)
					{
						if (this.Page is InfoViewerPage)
						{
							// then we're a next/previous for an InfoViewerPage
							m_JavaScript = (m_PreDefButtonType == PredefinedButtons.Next ? "GetView().infoViewerNext( 'InfoNextButtonClicked' , this.options.externalId );" :
								"GetView().infoViewerPrevious( 'InfoPreviousButtonClicked' , this.options.externalId );");
						}
					}
				}
			}

			// set default values

			resultBag.Add("position", this.Style["POSITION"] ?? "absolute", true);
			// Left and top come from the inline style and go through AddPixels before they are
			// sent to the client.
			resultBag.Add("left", ServerControlUtils.AddPixels(this.Style["LEFT"]), true);
			resultBag.Add("top", ServerControlUtils.AddPixels(this.Style["TOP"]), true);

			// basic HTML attributes

			if (this.Width != Unit.Empty)
			{
				resultBag.Add("width", this.Width.ToString(), true);
			}
			if (this.Height != Unit.Empty)
			{
				resultBag.Add("height", this.Height.ToString(), true);
			}
			if (m_ValidatesPageControls)
			{
				resultBag.Add("validates", true, true);
			}
			if (this.m_ClickRuleId != null && this.m_ClickRuleId.Length > 0)
			{
				resultBag.Add("ruleId", m_ClickRuleId, true);
			}

			if (!string.IsNullOrEmpty(_containerId))
			{
				resultBag.Add("containerId", _containerId, true);
			}

			if (this.m_ServerRuleParameter != null && this.m_ServerRuleParameter.Length > 0)
			{
				resultBag.Add("serverParameter", m_ServerRuleParameter, true);
			}

			if (this.m_JavaScript != null && m_JavaScript.Length > 0)
			{
				resultBag.Add("script", this.m_JavaScript, true);
			}
			if (m_PreDefButtonType != PredefinedButtons.NotAPredefinedButton)
			{
				resultBag.Add("predefinedType", this.m_PreDefButtonType.ToString(), true);
			}
			if (m_ButtonText != null && m_ButtonText.Length > 0)
			{
				resultBag.Add("text", this.m_ButtonText, true);
			}
			if (m_UpImageUrl != null && m_UpImageUrl.Length > 0)
			{
				// The image path is plain string concatenation, so ImagePath has to end with its
				// own separator. For example, "/img/" + "up.gif" gives "/img/up.gif".
				resultBag.Add("upImg", ihp.ImagePath + m_UpImageUrl, true);
			}
			if (m_DownImageUrl != null && m_DownImageUrl.Length > 0)
			{
				resultBag.Add("dnImg", ihp.ImagePath + m_DownImageUrl, true);
			}
			if (m_InactiveImageUrl != null && m_InactiveImageUrl.Length > 0)
			{
				resultBag.Add("disabledImg", ihp.ImagePath + m_InactiveImageUrl, true);
			}
			if (m_FocussedImageUrl != null && m_FocussedImageUrl.Length > 0)
			{
				resultBag.Add("focussedImg", ihp.ImagePath + m_FocussedImageUrl, true);
			}
			if (m_FocussedOverImageUrl != null && m_FocussedOverImageUrl.Length > 0)
			{
				resultBag.Add("focussedOverImg", ihp.ImagePath + m_FocussedOverImageUrl, true);
			}
			if (m_OverImageUrl != null && m_OverImageUrl.Length > 0)
			{
				resultBag.Add("overImg", ihp.ImagePath + m_OverImageUrl, true);
			}
			// A CSS class that is only whitespace is not sent.
			if (!string.IsNullOrWhiteSpace(this.ButtonCssClass))
			{
				resultBag.Add("buttonCssClass", ButtonCssClass, true);
			}

			// Only the disabled state is sent. When "enabled" is absent, the client treats the
			// button as enabled.
			if (!this.Enabled)
			{
				resultBag.Add("enabled", false, true);
			}
			if (DisabledOpacity != null)
			{
				resultBag.Add("disabledOpacity", DisabledOpacity.Value, true);
			}

			if (!string.IsNullOrWhiteSpace(this.Hotkey))
			{
				// The hotkey bag is built from the Hotkey string, and then category and
				// description are added to that same bag.
				var hotKeyDef = ServerControlUtils.GetHotkey(this.Hotkey);
				hotKeyDef
					.Add("category", this.HotkeyCategory, true)
					.Add("description", this.HotkeyDescription, true);

				resultBag.Add("hotkey", hotKeyDef, true);
			}

			if (m_Tooltip != null && m_Tooltip.Length > 0)
			{
				resultBag.Add("tooltip", this.m_Tooltip, true);
			}
			// A TabIndex of 0 is not sent.
			if (this.TabIndex != 0)
			{
				resultBag.Add("TabIndex", this.TabIndex, true);
			}

			// This is the folder for the client's own button graphics: BasePath followed by
			// "Button/".
			resultBag.Add("ImagePath", ihp.BasePath + "Button/", true);
			// unique ID
			resultBag.Add("id", this.ClientID, true);
			// The commands are built for the current user, so each user's menu can differ.
			resultBag.Add("commands", m_ContextMenu.ToJs(ihp.CurrentUser), true);

			// A prompt made only of whitespace is skipped.
			if (m_Prompt != null && m_Prompt.Trim().Length > 0)
				resultBag.Add("prompt", m_Prompt, true);
			// The view id is always sent, so the client can tie the button to its view.
			resultBag.Add("vid", ihp.ViewId, true);
			return resultBag;
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Overrides Render() base class method.
		/// </summary>
		/// <param name="output">The writer that receives the markup.</param>
		protected override void Render(HtmlTextWriter output)
		{
			// A button the user may not see, or one that is hidden, still renders an empty DIV
			// carrying the same ClientID, so client code that looks the element up by id still
			// finds it. GetControl is never called on this path, so no command bag reaches the
			// page.
			if (!AccessUtils.HasRight(this, m_ViewAccessId) || !this.Visible)
			{
				output.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
				output.RenderBeginTag(HtmlTextWriterTag.Div);
				output.RenderEndTag();
				return;
			}

			IWelririxPage page = this.Page as IWelririxPage;
			// The bag is built at render time, so properties changed after PreRender still reach
			// the client.
			ControlBag bag = (page != null) ? GetControl(page) : null;
			if (bag == null)
			{
				output.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
				output.RenderBeginTag(HtmlTextWriterTag.Div);
				output.RenderEndTag();
				return;
			}
			output.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);

			output.AddAttribute(HtmlTextWriterAttribute.Type, "button");
			output.RenderBeginTag(HtmlTextWriterTag.Button);
			output.RenderEndTag();
			// The BUTTON element is only an empty placeholder. The client draws the real button
			// from the bag added to page.Commands, which is keyed to the placeholder by the "id"
			// entry.
			page.Commands.Add(bag);
		}

		/// <summary>
		/// Fetches a consistent ID for this control that is permanent ----
		/// The reason this is needed is that if by chance this is a predefined button control,
		/// we need to be able to consistently reference this control even if the user adds a new
		/// child control to the container (we set the ID of this control to it's index + 1 so adding a new child could
		/// conceivably change the ID of a control.  Also, for template buttons we need to provide a consistent ID
		/// even if the user's page load changes the IDs of the controls.
		/// </summary>
		/// <returns>The ID of this control that is not 'accidentally' changeable.</returns>
		public string GetConsistentId()
		{
			// start with what we think should be our ID
			string id = this.ID;

			// first of all, we check to see if the control we are using is a template button.
			// Template buttons have UniqueIDs generated from ASP NET and can therefore change idnetities.
			// Furthermore this button would typically be a child of a container so it definitely needs to be consistent.
			bool isTemplateButton = (this.ID == null || this.ID == string.Empty);

			// we're also a template button if the 'ID' ends in '_ctl' - indicating a generated ID.
			if (!isTemplateButton)
			{
				// get the index of the last underscore
				int LastIndexUnderScore = this.ID.LastIndexOf('_');

				// no underscore, then this is not a template button
				if (LastIndexUnderScore >= 0)
				{
					// see if there are at least 3 chars after the underscore and they are equal to 'ctl'
					isTemplateButton = ((LastIndexUnderScore <= (this.ID.Length - 4)) && (this.ID.Substring(LastIndexUnderScore, 4) == "_ctl"));
				}
			}

			// if this is a template button, then we need to get a permanent ID
			if (isTemplateButton)
			{
				// Predefined template buttons are named from their type, for example Save gives
				// "btn_Save". Two predefined buttons of the same type therefore share one ID.
				if (m_PreDefButtonType == PredefinedButtons.NotAPredefinedButton)
				{
					// If our button has a text name, we can use that for the ID instead of the generated ID.
					// This makes it much easier to trace problems later down the road since our debug window
					// will display something like 'btn_Print' instead of 'btn_2'.  What if someone is trying
					// to create multiple buttons without text?  One option would be to change the ID to 'btn_Print_1' and
					// 'btn_Print_2' to make it unique, however, this is also problemetic since we want to
					// be able to consistently refer to the ID such as in the case of a template button.
					// Without specifying a text or ID we can not determine whether we identify 'btn_Print_1'
					// as the first instance of a print button 'btn_Print' or that it was the second instance of a
					// consistent print button.  For the safest way and to garuntee we don't accidentally connect a rule
					// incorrectly later on we decided it's better to generate random strings such as 'btn_533d7753ac43a4d9945ad3b9f0f2ed23'.
					// It is assumed that anyone who is adding multiple generic buttons will be doing this in their rule engines
					// and they will have no problem in connecting to that button later on as long as they use the GetConsistentId or
					// FindConsistentId methods.
					if (m_ButtonText != null && m_ButtonText != string.Empty)
					{
						// Two template buttons with the same ButtonText get the same ID. For
						// example, two buttons with the text "Print" both become "btn_Print".
						id = "btn_" + m_ButtonText;
					}
					else
					{
						// A GUID is new on every call, so a template button with no text and no
						// predefined type gets a different ID on each request.
						string generatedId = System.Guid.NewGuid().ToString();
						id = "btn_" + generatedId;
					}
				}
				else
				{
					// otherwise, use a consistent ID based on it's button type
					id = "btn_" + m_PreDefButtonType.ToString();
				}
			}

			// done
			return id;
		}

		/// <summary>
		/// If this is a template button then we need to get a permanent ID for the control
		/// </summary>
		private void ForceConsistentId()
		{
			// we know that this is a template button - get consistent ID
			this.ID = GetConsistentId();
		}
		#endregion

		#region Event Members

		/// <summary>
		/// OnLoad override
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		/// <summary>
		/// OnPreRender override
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// Defaults are added in PreRender, which runs before Render calls GetControl, so the
			// tooltip and text are set by the time the bag is built. This only happens on
			// IWelririxPage pages.
			if ((m_PreDefButtonType != PredefinedButtons.NotAPredefinedButton) && (this.Page is IWelririxPage))
			{
				Result result = AddPredefinedButtonDefaults();
				// A failure opens an error box on the page instead of throwing, and the page
				// lifecycle carries on.
				if (result.HasFailed)
				{
					// report the failure
					VisualApplet.OpenErrorBox(result, (IWelririxPage)this.Page);
				}
			}

			base.OnPreRender(e);
		}
		#endregion

		#region Public Accessor Methods

		#region Overriding Accessor Methods

		/// <summary>
		/// Not available for this control.
		/// </summary>
		[Browsable(false)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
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

		/// <summary>
		/// Again obsolete.
		/// </summary>
		[Browsable(false)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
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

		/// <summary>
		/// Again obsolete.
		/// </summary>
		[Browsable(false)]
		[Bindable(false)]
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

		/// <summary>
		/// Again obsolete.
		/// </summary>
		[Browsable(false)]
		[Bindable(false)]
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

		/// <summary>
		/// Again obsolete.
		/// </summary>
		[Browsable(false)]
		[Bindable(false)]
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

		/// <summary>
		/// Again obsolete.
		/// </summary>
		[Browsable(false)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
		public override FontInfo Font
		{
			get
			{
				return base.Font;
			}
		}

		/// <summary>
		/// Again obsolete.
		/// </summary>
		[Browsable(false)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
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

		/// <summary>
		/// Again obsolete.
		/// </summary>
		[Browsable(false)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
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

		/// <summary>
		/// Again obsolete.
		/// </summary>
		[Browsable(false)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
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
		/// Again obsolete.
		/// </summary>
		[Browsable(false)]
		[Bindable(false)]
		[Obsolete("This Property is not available for this control")]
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

		/// <summary>
		/// Don't use, needed to intercept old versions that use tooltip instead of TooltipText.
		/// </summary>
		[Browsable(false)]
		[Bindable(false)]
		[Obsolete("Use TooltipText property instead of ToolTip ")]
		public override string ToolTip
		{
			get
			{
				return TooltipText;
			}
			// The value is copied into TooltipText, and the getter reads TooltipText. Setting
			// either property changes what ToolTip returns.
			set
			{
				base.ToolTip = value;
				TooltipText = value;
			}
		}

		#endregion


		/// <summary>
		/// Gets or sets the ID of the map drawer configuration used by this button.
		/// </summary>
		[Bindable(false)]
		[Category("MapDrawer")]
		[Description("Unique MapDrawer ID - must be defined in the MapDrawer configuration file.")]
		[DefaultValue("GiveMeAUniqueID")]
		public string MapDrawerID
		{
			get
			{
				return m_MapDrawerID;
			}
			set
			{
				m_MapDrawerID = value;
			}
		}

		#endregion

		#region Private Methods

		private Result RenderMapDrawerButton()
		{
			Result result = Result.Success;
			// Without a map license the button is hidden and disabled, and no items are loaded.
			if (Map.HasLicense(this))
			{
				MenuCommandCollection mapDrawerItems = null;

				// Results are combined with +=, so an error from the lookup is carried into the
				// returned result. Only a successful lookup goes on to read the items.
				result += Map.GetMapDrawerItems(this.MapDrawerID, out mapDrawerItems);
				if (result.IsSuccess)
				{
					if (mapDrawerItems != null && mapDrawerItems.Count > 0)
					{
						foreach (MenuCommand c in mapDrawerItems)
						{
							// Each drawer item is checked against its own ViewAccessId, so a user
							// sees only the commands they have the right to use.
							if (AccessUtils.HasRight(this, c.ViewAccessId))
							{
								this.ContextMenu.Add(c);
							}
						}

						// The button is enabled and visible only when at least one drawer item
						// passed its access check. With none left, both become false.
						this.Enabled = this.Visible = (0 < this.ContextMenu.Count);
					}
					else
					{
						// Finding no items for the ID counts as a configuration error. In that
						// case ContextMenu, Enabled and Visible are left unchanged.
						result += new Result(0, ResultSeverity.Error, string.Format("Config Error. MapDrawerItems not found for MapDrawerID: {0}", MapDrawerID));
					}
				}
			}
			else
			{
				// No map license: hide this button.
				this.Visible = false;
				this.Enabled = false;
			}

			return result;
		}

		/// <summary>
		/// Adds the defaults for this button control.
		/// </summary>
		private Result AddPredefinedButtonDefaults()
		{
			Result result = Result.Success;
			// add some default properties
			string tempString;

			// Only set the TooltipText if it does not already have a value.
			if (string.IsNullOrEmpty(TooltipText))
			{
				// Is there a default tooltiptext for the button?
				// Retrieve the local string.
				tempString = ServerApplication.Strings.LoadLocalString("ButtonPredefined_" + m_PreDefButtonType.ToString());

				// If we retrieve a legit string, the tooltiptext equals it.
				if (!string.IsNullOrEmpty(tempString))
				{
					TooltipText = tempString;
				}
			}

			// Set the label of the button.
			switch (m_PreDefButtonType)
			{
				case PredefinedButtons.Action:
					// For Action the label is always replaced by the localized string, even when
					// ButtonText was set in markup.
					this.ButtonText = ServerApplication.Strings.LoadLocalString("ButtonPredefined_" + m_PreDefButtonType.ToString());
					break;
			}

			return result;
		}
		#endregion
	}
}
