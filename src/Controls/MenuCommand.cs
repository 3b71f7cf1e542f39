using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.AccessControl;


namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// A class representing an apctx menu item in Welririx.  Options can be given display text, a ruleId to run, or a moniker to call.  Object hashing uses the display text, the item id, the command id and the javascript.
    /// </summary>
    [ToolboxItem(false)]
    [Editor(typeof(MenuCommandEditor), typeof(UITypeEditor))]
    public class MenuCommand : WebControl
    {
        #region member variables
        /// <summary>
        /// All string fields start as empty rather than null so GetHashCode can call GetHashCode on
        /// them without a null check; assigning null through a setter breaks that.
        /// </summary>
        private string m_RuleId = "";
        private string m_DisplayText = "";
        private string m_MonikerId =  "";
        private string m_ItemId = "";
        private string m_Javascript = "";
        private string m_License = string.Empty;
        private string m_CommandId = "";
        private bool m_InitiallyVisible = true;
        private int m_ViewAccessId;
        /// <summary>
        /// -1 means the command has not been stored in a MenuCommandCache yet.
        /// </summary>
        private int m_CacheId = -1;
        private bool _ValidatesPageControls;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of a menu item and properly sets the display text and the ruleId
        /// </summary>
        /// <param name="displayText">the display text of the item</param>
        /// <param name="serverRule">the rule id to run on the server</param>
        public MenuCommand(string displayText, string serverRule)
        {
            // Only the rule and text are set; every other field keeps its empty default.
            m_RuleId = serverRule;
            m_DisplayText = displayText;
        }
        public MenuCommand()
        {

        }
        #endregion

        #region public properties
        /// <summary>
        /// the id of the item, sent as a parameter to the rule method
        /// </summary>
        [Category("Welririx Rules"),
        Description("The id of the item, sent as a parameter to the rule method.")]
        public string ServerRuleParameter
        {
            get { return m_ItemId; }
            set { m_ItemId = value; }
        }


        /// <summary>
        /// the rule method name to run when the item is selected
        /// </summary>
        [Category("Welririx Rules"),
        Description("the applet method name to run when the item is selected.")]
        public string ServerRule
        {
            get { return m_RuleId; }
            set { m_RuleId = value; }
        }

        /// <summary>
        /// the moniker for the applet to run when the item is selected.
        /// </summary>
        [Category("Welririx Rules"),
        Description("the applet name to run when the item is selected.  If null, an event manager will be used instead to locate the correct applet moniker.")]
        public string AppletMoniker
        {
            get { return m_MonikerId; }
            set { m_MonikerId = value; }
        }



        /// <summary>
        /// Gets and sets the display text for the item
        /// </summary>
        [Category("Appearance"),
        Description("The display text of the item")]
        public string DisplayText
        {
            get { return m_DisplayText; }
            set { m_DisplayText = value; }
        }

        /// <summary>
        /// Javascript to run when the item is selected.
        /// </summary>
        [Category("Welririx Rules"),
        Description("The javascript to run when the item is selected.")]
        public string ClientRule
        {
            get { return m_Javascript; }
            set { m_Javascript = value; }
        }

        /// <summary>
        /// An Id for the command.  This is used to identify it among the other commands in the list
        /// from client-side JavaScript.
        /// </summary>
        [Description("An id for the command; used to identify it on the client among the other commands in the list.")]
        public string CommandId
        {
            get { return m_CommandId; }
            set { m_CommandId = value; }
        }

        /// <summary>
        /// Whether this command is initially visible in the list.  It can be hidden later via client-side JavaScript.
        /// </summary>
        [Category("Appearance"),
        Description("Whether this command is initially visible in the list.")]
        public bool IsInitiallyVisible
        {
            get { return m_InitiallyVisible; }
            set { m_InitiallyVisible = value; }
        }
        /// <summary>
        /// The access id required to show it on the command list.  Optional.
        /// </summary>
        [Category("Access Control"),
        Description("The access id required to have this menu command.")]
        public int ViewAccessId
        {
            get { return m_ViewAccessId; }
            set { m_ViewAccessId = value; }
        }

        /// <summary>
        /// The license required to show it on the command list.  Optional.
        /// </summary>
        [Category("Access Control"),
        Description("The license required to have this menu command.")]
        public string ViewLicense
        {
            get { return m_License; }
            set { m_License = value; }
        }

        /// <summary>
        /// Records whether the validation code should run on client-side.  Does not affect validations during postbacks.
        /// </summary>
        public bool ValidatesPageControls
        {
            get { return _ValidatesPageControls; }
            set { _ValidatesPageControls = value; }
        }

        /// <summary>
        /// If true, the item will have a checkbox next to it in the application menu
        /// </summary>
        public bool HasCheckbox
        {
            get;
            set;
        }
        /// <summary>
        /// The value of the check box if HasCheckbox is true.
        /// </summary>
        public bool IsChecked
        {
            get;
            set;
        }
        #endregion

        #region obsolete members

        /// <summary>
        /// the id of the item, sent as a parameter to the rule method
        /// </summary>
        [Obsolete("Use ServerRuleParameter property instead")]
        [Browsable(false)]
        public string ItemId
        {
            set { ServerRuleParameter = value; }
        }

        /// <summary>
        /// the rule method name to run when the item is selected
        /// </summary>
        [Obsolete("Use ServerRule property instead")]
        [Browsable(false)]
        public string RuleId
        {
            set { ServerRule = value; }
        }

        /// <summary>
        /// the moniker for the applet to run when the item is selected.
        /// </summary>
        [Obsolete("Use AppletMoniker property instead")]
        [Browsable(false)]
        public string MonikerId
        {
            set { AppletMoniker = value; }
        }

        #endregion

        #region obsolete non-browsable members
        /// <summary>
        /// No Color
        /// </summary>
        [Obsolete("This Property is not available for this control"),
        Browsable(false),
        Bindable(false)]
        public override Color BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        /// <summary>
        /// No Color
        /// </summary>
        [Bindable(false),
        Browsable(false),
        Obsolete("This Property is not available for this control")]
        public override Color BorderColor
        {
            get { return base.BorderColor; }
            set { base.BorderColor = value; }
        }

        /// <summary>
        /// No border
        /// </summary>
        [Bindable(false),
        Browsable(false),
        Obsolete("This Property is not available for this control")]
        public override BorderStyle BorderStyle
        {
            get { return base.BorderStyle; }
            set { base.BorderStyle = value; }
        }

        /// <summary>
        /// No border
        /// </summary>
        [Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")]
        public override Unit BorderWidth
        {
            get { return base.BorderWidth; }
            set { base.BorderWidth = value; }
        }

        /// <summary>
        /// No css classes
        /// </summary>
        [Browsable(false),
        Obsolete("This Property is not available for this control"),
        Bindable(false)]
        public override string CssClass
        {
            get { return base.CssClass; }
            set { base.CssClass = value; }
        }

        /// <summary>
        /// No font
        /// </summary>
        [Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")]
        public override FontInfo Font
        {
            get { return base.Font; }
        }

        /// <summary>
        /// no foreground color
        /// </summary>
        [Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")]
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }
        /// <summary>
        /// No AccessKey
        /// </summary>
        [Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")]
        public override string AccessKey
        {
            get { return base.AccessKey; }
            set { base.AccessKey = value; }
        }

        /// <summary>
        /// No view state
        /// This class manages its own view state data.
        /// </summary>
        [Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")]
        public override bool EnableViewState
        {
            get { return base.EnableViewState; }
            set { base.EnableViewState = value; }
        }

        /// <summary>
        /// Not enabled
        /// </summary>
        [Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")]
        public override global::System.Boolean Enabled
        {
            get { return base.Enabled; }
            set { base.Enabled = value; }
        }

        /// <summary>
        /// No tabindex
        /// </summary>
        [Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")]
        public override short TabIndex
        {
            get { return base.TabIndex; }
            set { base.TabIndex = value; }
        }

        /// <summary>
        /// No Visible
        /// </summary>
        [Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")]
        public override bool Visible
        {
            get { return base.Visible; }
            set { base.Visible = value; }
        }
        /// <summary>
        /// No tooltip
        /// </summary>
        [Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")]
        public override string ToolTip
        {
            get { return base.ToolTip; }
            set { base.ToolTip = value; }
        }

        /// <summary>
        /// No height
        /// </summary>
        [Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")]
        public override Unit Height
        {
            get { return base.Height; }
            set { base.Height = value; }
        }



        /// <summary>
        /// No Width
        /// </summary>
        [Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")]
        public override Unit Width
        {
            get { return base.Width; }
            set { base.Width = value; }
        }
        #endregion

        #region overrides
        /// <summary>
        /// Equality is by value, so two separately built commands with the same fields count as the
        /// same entry in MenuCommandCache.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as MenuCommand);
        }
        public bool Equals(MenuCommand that)
        {
            // ViewLicense, HasCheckbox and IsChecked are not compared, so commands differing only
            // in those are treated as equal.
            return that != null &&
                that.m_DisplayText == this.m_DisplayText &&
                that.m_CommandId == this.m_CommandId &&
                that.m_InitiallyVisible == this.m_InitiallyVisible &&
                that.m_ItemId == this.m_ItemId &&
                that.m_Javascript == this.m_Javascript &&
                that.m_MonikerId == this.m_MonikerId &&
                that.m_RuleId == this.m_RuleId &&
                that.m_ViewAccessId == this.m_ViewAccessId &&
                this._ValidatesPageControls == that._ValidatesPageControls;
        }
        public override int GetHashCode()
        {
            // Uses a subset of the fields compared in Equals, so equal commands always hash alike.
            // A null DisplayText, ServerRuleParameter, CommandId or ClientRule throws here.
            return m_DisplayText.GetHashCode() ^
                m_ItemId.GetHashCode() ^
                m_CommandId.GetHashCode() ^
                m_Javascript.GetHashCode();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Once this menu command has been cached (i.e., a MenuCommandCache has been assigned to the MenuCommandCollection
        /// in which it is maintained) returns the unique Id of this menu command against the extant cache.
        /// </summary>
        /// <returns></returns>
        [DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden),
        Browsable(false)]
        public int CacheId
        {
            get { return m_CacheId; }
        }
        /// <summary>
        /// Set only by MenuCommandCache, which numbers commands in the order they are first stored.
        /// </summary>
        internal void SetCacheId(int id)
        {
            m_CacheId = id;
        }
        /// <summary>
        /// Expresses this menu command as a JSObject.
        /// </summary>
        /// <returns></returns>
        public JSONObject ToJs()
        {
            // Short keys keep the payload small; the client script reads these exact names, so
            // renaming one breaks the browser side.
            JSONObject json = new JSONObject();
            json.Add("disp", m_DisplayText);
            json.Add("js", m_Javascript);
            json.Add("rule", m_RuleId);
            json.Add("monk", m_MonikerId);
            json.Add("item", m_ItemId);
            json.Add("visible", m_InitiallyVisible);
            json.Add("cmdId", m_CommandId);
            json.Add("validates", _ValidatesPageControls);
            // isChecked is omitted entirely when there is no checkbox, so the client must treat a
            // missing key as "no checkbox" rather than false.
            if (HasCheckbox)
            {
                json.Add("isChecked", IsChecked);
            }
            return (json);
        }
        #endregion
    }
}
