using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;
using System.ComponentModel;
using System.Security.Permissions;
using Welririx.Core;
using Welririx.Core.Logging;
using Welririx.Core.Data;
using Welririx.Core.Configuration;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// DropDownBox allows users to pick a set of items from a list.
    /// </summary>
    [
    ToolboxData("<{0}:DropDownBox runat=server></{0}:DropDownBox>"),
    ParseChildren(true),
    Designer(typeof(DropDownBoxDesigner)),
    DefaultPropertyAttribute("Items"),
    ControlBuilder(typeof(DropDownControlBuilder))
    ]
    public class DropDownBox : WebControl, ITabStop, IHostable, IWelririxControl, ISearchableControl, IBinding, IContainerControl, IValueControl, IControlSize
    {
        public const string ElementName = "DROPDOWNBOX";

        private const string HtmlNonBreakingSpace = "&nbsp;";   //Put this here because we didn't want the client side to reference any server objects(in this cast anything from system.web.ui)

        private DropDownItemCollection m_DropDownItems = new DropDownItemCollection();

        private string m_LabelText = "";
        private Unit m_LabelOffset;

        private bool _hideLabel = false;

        private string m_Bind = "";
        private string m_ListBind = "";
        private string m_ListBindDisplayTextProperty = "";
        private string m_ListBindValueProperty = "";
        private string m_EnumListBind = "";
        private string m_OnSelectRule = "";
        private string m_LabelTip = "";
        private bool m_Visible = true;
        private bool m_Enabled = true;

        private string m_NoneText = "---";

        private int m_SelectedIndex;
        private string m_SelectedValue = null;
        private string m_EntryString = null;

        private bool m_Required;

        private bool m_IsSorted;

        //This property is specifically to handle the server DropDownExtendedValue types instead of just strings
        private bool m_UseExtendedValues = false;

        //whether this control validates the page prior to running associated server rules
        private bool m_Validates;

        private string m_Moniker = "";

        private bool m_DisabledCanEdit;

        private string m_ValueChangedClientJavascript;

        // maximum number of rows to show at one time before scrolling
        private short m_ShowRows;

        private string m_LicenseID;

        private string m_sPrintLabel;

        private string _screenReaderLabelText = "";

        #region PropertyDescriptions

        /* ******************************
        * Property description section. *
        ****************************** */
        #region IValueControl Implementation
        [Browsable(false)]
        public object Value
        {
            get { return this.SelectedValue; }
            // A non-string value throws InvalidCastException. A null value is passed through as a
            // null selection.
            set {this.SelectedValue = (string)value;}
        }
        #endregion

        #region ISearchable Implementation
        [Browsable(false)]
        public string ViewId
        {
            // This throws InvalidCastException when the hosting page is not an IWelririxPage.
            // Render reads it as well.
            get { return ((Welririx.UI.Web.IWelririxPage)(this.Page)).ViewId; }
        }

        public string SearchPrefix
        {
            get { return "SearchCombo_"; }
        }

        public bool DisableAutoComplete
        {
            get { return false; }
        }
        #endregion

        #region PropertyDeclarations

        /// <summary>
        /// The access id required to view this control.
        /// </summary>
        [Category("Access")]
        [Description("The access id required to view this control.")]
        public int ViewAccessId { get; set; }

        /// <summary>
        /// This is the access id required for this drop down box to be editable
        /// </summary>
        [Category("Access")]
        [Description("The access id required for this drop down box to be editable")]
        public int EditAccessId { get; set; }

        /// <summary>
        /// Gets the nth DropDownItem in this Drop Down Box.
        /// </summary>
        [
        Category("Data"),
        PersistenceMode(PersistenceMode.InnerProperty),
        NotifyParentProperty(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        Description("Gets the nth DropDownItem in this Drop Down Box.")
        ]
        public DropDownItem this[int index]
        {
            // The index counts only items whose HasAccess is true, so it can differ from the
            // position in Items. For example, if items 0 and 2 are hidden, this[1] returns
            // Items[3]. It returns null when there are too few accessible items.
            get
            {
                int i = -1;

                foreach (DropDownItem ddi in m_DropDownItems)
                {
                    if (ddi.HasAccess)
                        i++;

                    if (i == index)
                        return ddi;
                }

                return null;
            }
        }

        /// <summary>
        /// The collection of Drop Down Items
        /// </summary>
        [
        Category("Data"),
        PersistenceMode(PersistenceMode.InnerProperty),
        NotifyParentProperty(true), 
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
        Description("The collection of Drop Down Items")
        ]
        public DropDownItemCollection Items
        {
            get
            {
                return m_DropDownItems;
            }
        }

        /// <summary>
        /// The number of pixels reserved for the label of the control.
        /// </summary>
        [Category("Appearance"), Description("The number of pixels reserved for the label of the control.")]
        public Unit LabelOffset
        {
            get { return this.m_LabelOffset; }
            set { this.m_LabelOffset = value; }
        }

        /// <summary>
        /// The text of the control label
        /// </summary>
        [Category("Data"), Description("The text of the control label")]
        public string LabelText
        {
            get { return m_LabelText; }
            set { m_LabelText = value; }
        }

        /// <summary>
        /// Flag to indicate if the label should be hidden
        /// </summary>
        [Category("Appearance"), Description("Flag to indicate if the label should be hidden")]
        public bool HideLabel
        {
            get { return this._hideLabel; }
            set { this._hideLabel = value; }
        }

        /// <summary>
        /// The Business object Moniker to bind values to and from.
        /// </summary>
        [Category("Binding"), Description("The Business object Moniker to bind values to and from.")]
        public string Bind
        {
            get { return m_Bind; }
            set { m_Bind = value; }
        }

        /// <summary>
        /// The Business object (An IComponentCollection) to bind the available
        /// selection items from
        /// </summary>
        [Category("Binding"),
        Description("The Business object (An IComponentCollection) to bind the available selection items from")]
        public string ListBind
        {
            get { return m_ListBind; }
            set { m_ListBind = value; }
        }

        /// <summary>
        /// The Property name in the ListBind items to use for the display text of the selection items.
        /// </summary>
        [Category("Binding"),
        Description("The Property name in the ListBind items to use for the display text of the selection items.")]
        public string ListBindDisplayTextProperty
        {
            get { return m_ListBindDisplayTextProperty; }
            set { m_ListBindDisplayTextProperty = value; }
        }

        /// <summary>
        /// The Property name in the ListBind items to use for the display text of the selection items.
        /// </summary>
        [Category("Binding"),
        Description("The Property name in the ListBind items to use for the display text of the selection items.")]
        public string ListBindValueProperty
        {
            get { return m_ListBindValueProperty; }
            set { m_ListBindValueProperty = value; }
        }

        /// <summary>
        /// Gets/sets the product family of the binding component
        /// </summary>
        [Category("Welririx Rules"),Description("Gets/sets the product family of the binding component")]
        public string Moniker
        {
            get { return m_Moniker; }
            set { m_Moniker = value; }
        }

        #endregion

        #region IWelririxControl Members

        /// <summary>
        /// This is identical to the SelectedValue property, and is maintained for compatibility.
        /// </summary>
        [Category("Data"),
        Description("This is identical to the SelectedValue property, and is maintained for compatibility.")]
        public string DefaultValue
        {
            get { return this.SelectedValue; }
            set { this.SelectedValue = value; }
        }

        [Browsable(false)]
        private DropDownItem m_SelectedItem
        {
            // Selection is looked up in a fixed order: a valid index first, then the value, then
            // the text. The three setters clear the other two fields, so only one of them is ever
            // in use. The index here counts all items, whatever their access.
            get
            {
                if (m_SelectedIndex >= 0 && m_SelectedIndex < this.Items.Count)
                    return this.Items[m_SelectedIndex];

                if (m_SelectedValue != null)
                {
                    foreach (DropDownItem ddi in m_DropDownItems)
                    {
                        if (m_SelectedValue == ddi.Value)
                            return ddi;
                    }
                    return null;
                }
                else if (m_EntryString != null)
                {
                    foreach (DropDownItem ddi in m_DropDownItems)
                    {
                        if (m_EntryString == ddi.Text)
                            return ddi;
                    }
                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// This is identical to the SelectedValue property, and is maintained for compatibility.
        /// </summary>
        [Category("Data"),
        Description("This is identical to the SelectedValue property, and is maintained for compatibility.")]
        public string SelectedItem
        {
            get { return this.SelectedValue; }
            set { this.SelectedValue = value; }
        }

        /// <summary>
        /// The initially selected value.
        /// </summary>
        [Category("Data"),
        Description("The initially selected value.")]
        public string SelectedValue
        {
            get
            {
                // A value that is set is returned as it is, even if no item carries that value.
                if (m_SelectedValue != null)
                    return m_SelectedValue;

                DropDownItem ddi = m_SelectedItem;
                return (ddi == null) ? null : ddi.Value;
            }
            set
            {
                m_SelectedValue = value;
                m_SelectedIndex = -1;
                m_EntryString = null;
            }
        }

        /// <summary>
        /// The initial text displayed in the box.
        /// </summary>
        [Category("Data"),
        Description("The initial text displayed in the box.")]
        public string SelectedText
        {
            get
            {
                if (m_EntryString != null)
                    return m_EntryString;

                DropDownItem ddi = m_SelectedItem;
                return (ddi == null) ? null : ddi.Text;
            }
            set
            {
                m_SelectedValue = null;
                m_SelectedIndex = -1;
                m_EntryString = value;
            }
        }

        /// <summary>
        /// /// The initially selected index
        /// </summary>
        [Category("Data"),
        Description("/// The initially selected index")]
        public int SelectedIndex
        {
            get
            {
                // When the selection was made by value or text, its position is found by searching
                // the list, and -1 is returned if there is no match.
                if (m_SelectedIndex >= 0)
                    return m_SelectedIndex;

                DropDownItem ddi = m_SelectedItem;
                if (ddi == null)
                    return -1;
                for (int i = 0; i < m_DropDownItems.Count; i++)
                    if (m_DropDownItems[i] == ddi) return i;
                return -1;
            }
            set
            {
                m_SelectedValue = null;
                m_SelectedIndex = value;
                m_EntryString = null;
            }
        }

        /// <summary>
        /// Send the value to the server no matter if its in the list or not.
        /// </summary>
        [Category("Behavior"),
        Description("Send the value to the server no matter if its in the list or not.")]
        public bool AlwaysSendValue
        {
            get { return this._alwaysSendValue; }
            set { this._alwaysSendValue = value; }
        }
        private bool _alwaysSendValue = false;

        /// <summary>
        /// The item representing a null or "none" value.
        /// </summary>
        [Category("Data"),
        Description("The item representing a null or \"none\" value.")]
        public DropDownItem NoneValue
        {
            // Only the text of the item is kept; its value is dropped. A null item throws
            // NullReferenceException.
            set
            {
                m_NoneText = value.Text;
            }
        }

        /// <summary>
        /// The server rule to run when the user chooses a selection.
        /// </summary>
        [Category("Welririx Rules"),
        Description("The server rule to run when the user chooses a selection.")]
        public string OnSelectRule
        {
            get { return m_OnSelectRule; }
            set { m_OnSelectRule = value; }
        }

        /// <summary>
        /// Whether this control validates the page prior to running associated server rules
        /// </summary>
        [Category("Welririx Rules"), Description("Whether this control validates the page prior to running associated server rules")]
        public bool ValidatesPageControls
        {
            get { return m_Validates; }
            set { m_Validates = value; }
        }

        /// <summary>
        /// The javascript to run when the user chooses a selection.
        /// </summary>
        [Category("Welririx Rules"),
        Description("The javascript to run when the user chooses a selection.")]
        public string OnValueChangedClientJavascript
        {
            get { return m_ValueChangedClientJavascript; }
            set { m_ValueChangedClientJavascript = value; }
        }

        /// <summary>
        /// The Tooltip to show for this control.
        /// </summary>
        [Category("Data"), Description("The Tooltip to show for this control.")]
        public string LabelTip
        {
            get { return m_LabelTip; }
            set { m_LabelTip = value; }
        }

        /// <summary>
        /// Whether entry is required in this control
        /// </summary>
        [Category("Validation"), Description("Whether entry is required in this control")]
        public bool Required
        {
            get { return m_Required; }
            set { m_Required = value; }
        }

        /// <summary>
        /// True if the items should be sorted by text in the presentation.
        /// </summary>
        [Category("Behavior"), Description("True if the items should be sorted by text in the presentation.")]
        public bool IsSorted
        {
            get { return m_IsSorted; }
            set { m_IsSorted = value; }
        }

        /// <summary>
        /// If disabled on pages such as the inforviewer this control can be edited when the edit button on the window is selected.
        /// </summary>
        [Category("Behavior")]
        [Description("If disabled on pages such as the inforviewer this control can be edited when the edit button on the window is selected.")]
        public bool DisabledCanEdit
        {
            get { return m_DisabledCanEdit; }
            set { m_DisabledCanEdit = value; }
        }

        /// <summary>
        /// This is the enumerated-type property whose type to use to populate the list
        /// </summary>
        [Category("Binding"), Description("This is the enumerated-type property whose type to use to populate the list")]
        public string ListBindEnum
        {
            get { return m_EnumListBind; }
            set { m_EnumListBind = value; }
        }

        /// <summary>
        /// Whether this control is initially visible
        /// </summary>
        [Browsable(false)]
        [Bindable(false)]
        public new bool Visible
        {
            get { return m_Visible; }
            set { m_Visible = value; }
        }

        /// <summary>
        /// Whether this control is initially visible
        /// </summary>
        [Category("Appearance"), Description("Whether this control is initially visible")]
        public bool IsVisible
        {
            get { return m_Visible; }
            set { m_Visible = value; }
        }

        /// <summary>
        /// Whether this control is initially enabled.
        /// </summary>
        [Category("Behavior"), Description("Whether this control is initially enabled.")]
        public override bool Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }


        /// <summary>
        /// Whether this control uses DropDownExtendedValue types instead of
        /// </summary>
        [Category("Behavior")]
        [Description("Whether this control uses DropDownExtendedValue types instead of")]
        public bool UseExtendedValues
        {
            get { return this.m_UseExtendedValues; }
            set { this.m_UseExtendedValues = value; }
        }

        /// <summary>
        /// Gets or sets the number of rows to show at one time
        /// </summary>
        [Category("Appearance"), Description("Gets or sets the number of rows to show at one time")]
        public short MaxRows
        {
            get { return m_ShowRows; }
            set { m_ShowRows = value; }
        }

        public string LicenseID
        {
            get
            {
                return m_LicenseID;
            }
            set
            {
                this.m_LicenseID = value;
            }
        }

        /// <summary>
        /// String used for the Label text, which will be read by the screen reader only.
        /// </summary>
        [Category("Accessibility"), Description("String used for the Label text, which will be read by the screen reader only.")]
        public string ScreenReaderLabelText
        {
            get { return this._screenReaderLabelText; }
            set { this._screenReaderLabelText = value; }
        }

        /// <summary>
        /// The label to use when printing.  Null to use LabelText
        /// </summary>
        [Category("Printing"),
        Description("The label to use when printing.  Null to use LabelText")]
        public string PrintLabel
        {
            set { this.m_sPrintLabel = value; }
            get { return this.m_sPrintLabel; }
        }

        /// <summary>
        /// The length of the label text, 0 when there is none.
        /// </summary>
        public int LabelTextLength
        {
            get { return (this.LabelText == null) ? 0 : this.LabelText.Length; }
        }

        #endregion PropertyDeclarations

        #endregion

        #region Constructor(s)
        public DropDownBox()
        {
            // defaults
            Height = 18;
            Width = 120;
            Style["POSITION"] = "absolute";
        }
        #endregion Constructor(s)

        #region Public Methods
        //---------------------------------------------------------------------

        /// <summary>
        /// Function to programmatically add a DropDownItem during page composition (on fly)
        /// </summary>
        /// <param name="ddi">
        /// <see cref="Welririx.UI.Web.Controls.DropDownItem">DropDownItem</see>
        /// object to be added in the collection
        /// </param>
        public void AddItem(DropDownItem ddi)
        {
            this.m_DropDownItems.Add(ddi);
        }

        #endregion Public Methods

        #region Abstract Method Overrides
        //---------------------------------------------------------------------

        protected override void AddParsedSubObject(object obj)
        {
            // Any other parsed content, including literal text between the tags, is dropped.
            if (obj is DropDownItem)
            {
                m_DropDownItems.Add((DropDownItem)obj);
            }
        }
        #endregion Abstract Method Overrides

        //---------------------------------------------------------------------

        #region Other Event Handlers
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (Page != null)
            {
                if (!ChildControlsCreated)
                    CreateChildControls();
            }
        }
        #endregion

        #region Control Composition
        //---------------------------------------------------------------------
        protected override void CreateChildControls()
        {
            // This runs from OnInit, OnPreRender, FindControl and Render, so the items are handed
            // to Controls.Add on every call.
            IEnumerator ienum = m_DropDownItems.GetEnumerator();
            while(ienum.MoveNext())
            {
                Controls.Add((DropDownItem)ienum.Current);
            }

            // set value that child controls have been created
            ChildControlsCreated = true;

        }


        #endregion Composition

        #region Layer Helper Functions
        //---------------------------------------------------------------------

        [Category("Layout")]
        [Description("The \"top\" position of this control.")]
        public string Top
        {
            get
            {
                return Style["TOP"];
            }
            set
            {
                Style["TOP"] = value;
            }
        }

        [Category("Layout")]
        [Description("The left position of this control.")]
        public string Left
        {
            get
            {
                return Style["LEFT"];
            }
            set
            {
                Style["LEFT"] = value;
            }
        }

        #endregion Layer Helper Functions

        #region Event Handlers
        //=====================================================================
        protected override void OnPreRender(EventArgs e)
        {
            // this ensures control is properly initialized if control's ID
            // is not found in page (a sibling or child, so to speak...)
            this.CreateChildControls();

            base.OnPreRender(e);
        }

        public override Control FindControl(string id)
        {
            // again, just a failsafe, see comments in OnPreRender just above...
            CreateChildControls();

            return base.FindControl(id);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Nothing at all is written when the view right is missing or the licence check fails: no
        /// placeholder div and no client command, so client script cannot find this control.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            ControlBag controlBag = new ControlBag("ipsDropDownbox");

            if (HasAccess)
            {
                if ((m_LicenseID != null && m_LicenseID != string.Empty) && !AccessUtils.HasLicense(this, m_LicenseID))
                    return;

                // since control composition has been forced in prerender so as to refere to controls prior to rendering
                // it needs to be called again to reinitializing control collections to undo checked out items
                if (!ChildControlsCreated)
                    CreateChildControls();

                //
                // sending collected properties to client-side instantiating script
                //

                controlBag.Add("position", Style["POSITION"], true);
                controlBag.Add("left", ServerControlUtils.AddPixels(Style["LEFT"]), true);
                controlBag.Add("top", ServerControlUtils.AddPixels(Style["TOP"]), true);
                controlBag.Add("width", Width.ToString(), true);
                controlBag.Add("id", ClientID, true);

                if (!m_Visible)
                    controlBag.Add("visible", false, true);

                // This overwrites the Enabled and DisabledCanEdit properties themselves, not just
                // what is sent, so anything reading them after Render sees the reduced values.
                if(!AccessUtils.HasRight(this, this.EditAccessId))
                {
                    this.Enabled = false;
                    this.DisabledCanEdit = false;
                }
                if (!m_Enabled)
                    controlBag.Add("enabled", false, true);

                if (this.LabelTextLength > 0)
                    controlBag.Add("labelText", m_LabelText, true);
                // An empty Unit gives an empty string from ToString, so an unset offset is sent as
                // "0px" rather than left out.
                if (m_LabelOffset.ToString().Length > 0)
                    controlBag.Add("labelOffset", m_LabelOffset.ToString(), true);
                else
                    controlBag.Add("labelOffset", "0px", true);
                controlBag.Add("hideLabel", this._hideLabel, true);
                
                // The remaining are functional items...

                // Binding...

                if (m_Bind.Length > 0)
                    controlBag.Add("bind", m_Bind, true);
                if (m_ListBind.Length > 0)
                {
                    controlBag.Add("listbind", m_ListBind, true);
                    controlBag.Add("listbinddisplaytext", m_ListBindDisplayTextProperty, true);
                    controlBag.Add("listbindvalue", m_ListBindValueProperty, true);
                }
                if (m_EnumListBind.Length > 0)
                    controlBag.Add("enumlistbind", m_EnumListBind, true);
                if (m_Moniker.Length > 0)
                    controlBag.Add("moniker", m_Moniker, true);

                controlBag.Add("AlwaysSendValue", this._alwaysSendValue, true);

                if (m_OnSelectRule.Length > 0)
                    controlBag.Add("SelectRule", m_OnSelectRule, true);

                // A TabIndex of 0 is left out, so the client default applies.
                if (TabIndex != 0)
                    controlBag.Add("tabIndex", TabIndex, true);

                controlBag.Add("required", m_Required, true);
                controlBag.Add("toolTip", m_LabelTip, true);

                controlBag.Add("SRows", m_ShowRows.ToString(), true);

                if (m_ValueChangedClientJavascript != null && m_ValueChangedClientJavascript.Length > 0)
                    controlBag.Add("ValueChangedClientRule", m_ValueChangedClientJavascript, true);

                // This only runs when the control is disabled; an enabled control never sends
                // disabledCanEdit.
                if (!Enabled && m_DisabledCanEdit)
                {
                    if(!AccessUtils.HasRight(this, this.EditAccessId))
                        m_DisabledCanEdit = false;
                    
                    controlBag.Add("disabledCanEdit", m_DisabledCanEdit, true);
                }

                // For value to display on change...
                controlBag.Add("NoneText", m_NoneText, true); 

                controlBag.Add("HtmlNonBreakingSpace", HtmlNonBreakingSpace, true);
                controlBag.Add("screenReaderLabelText", this._screenReaderLabelText, true);

                // Test to make sure that the dopdown item values are of the correct type for the client side
                if(this.m_UseExtendedValues)
                {
                    controlBag.Add("UseExtendedValues", true, true);
                    controlBag.Add("dataType", "Welririx.UI.Web.Controls.DropDownExtendedValue", true); //had problems when using ddb.GetType().ToString()
                }
                // This must come before TextNoFire and OriginalValue so that a value or text
                // selection can be matched against the enum items. It only runs while the list is
                // empty, so items declared in markup or added earlier win over the enum.
                if (m_DropDownItems.Count == 0 && !string.IsNullOrEmpty(this.m_EnumListBind))
                    this.BindEnum();
                // Blank or whitespace-only text is replaced by the non-breaking space so the
                // client always gets something to show.
                controlBag.Add("TextNoFire", string.IsNullOrWhiteSpace(SelectedText) ? HtmlNonBreakingSpace : SelectedText, true); 
                controlBag.Add("OriginalValue", this.SelectedValue, true);

                if(m_Validates)
                    controlBag.Add("Validates", true, true);

                if (m_sPrintLabel != null && m_sPrintLabel != string.Empty)
                    controlBag.Add("PrintLabel", m_sPrintLabel, true);
                
                controlBag.Add("vid", this.ViewId, true);

                // This empty div only marks the spot; the client script registered through the
                // page commands draws the control into it by ClientID.
                output.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
                output.RenderBeginTag(HtmlTextWriterTag.Div);
                output.RenderEndTag();

                // Sorting happens after OriginalValue has been worked out, so a selection made by
                // SelectedIndex refers to the unsorted order. The positions in listItems can then
                // differ from that index.
                if(m_IsSorted)
                    m_DropDownItems.Sort();

                controlBag.Add("isSorted", m_IsSorted, true);
                controlBag.Add("listItems", m_DropDownItems.GetJSON(), true);

                ((IWelririxPage)Page).Commands.Add(controlBag);
            }
        }
        #endregion Event Handlers
        #region Unavailable members

        #region Appearance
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
        [Browsable(false)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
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


        [Bindable(false)]
        [Browsable(false)]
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
        #endregion Appearance
        #region Behavior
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

        #endregion Behavior

        [Obsolete("Use the LabelTip property instead.")]
        [Browsable(false)]
        [Bindable(false)]
        public override string ToolTip
        {
            get
            {
                // The getter returns LabelTip, so only the value set through LabelTip or this
                // setter is seen.
                return LabelTip;
            }
            set
            {
                base.ToolTip = value;
                LabelTip = value;
            }
        }

        #endregion Unavailable members

        #region IBinding Members

        /// <summary>
        /// Sets the value based on a commonID from the instance represented through the IDOperative.
        /// Needed when control is instantiated after initial population by rules.
        /// </summary>
        /// <param name="op"></param>
        /// <returns>The commands that set the control's value on the client.</returns>
        public IList<CmdSetControlValue> SetInitialValue(IDOperativeByCommonID op)
        {
            var returnList = new List<CmdSetControlValue>();

            // The checks short-circuit, so the first element of ProductFamilyAndTableArray is only
            // read once Moniker is non-empty. That array must have at least one element.
            if(!string.IsNullOrEmpty(this.Moniker)
                && ((IDOperativeByCommonID)op).ProductFamilyAndTableArray[0].sProductFamily == Welririx.Core.Business.Moniker.GetFamilyName(this.Moniker)
                && !string.IsNullOrEmpty(this.Bind)
                && this.Bind == op.QualifiedCommonID)
            {
                // At most one command is returned, and only when both the product family and the
                // bound common ID match this control.
                returnList.Add(new CmdSetControlValue(this.ClientID, ((IDOperativeByCommonID)op).Value.ToString()));
            }

            return returnList;
        }

        /// <summary>
        /// May initializt the control if needed.
        /// </summary>
        /// <returns></returns>
        public Result Initialize()
        {
            Result retval = Result.Success;
            // BindEnum clears and refills the items. If Render runs afterwards with items present,
            // it does not bind again.
            retval += this.BindEnum();

            return retval;
        }



        protected virtual Result BindEnum()
        {
            Result retval = Result.Success;

            //only supporting ServerApps for now - not opsonfly because that is inviting a world of troubles for very little benefit
            if (!string.IsNullOrEmpty(this.Moniker) && this.ListBindEnum != null && this.ListBindEnum.IndexOf(".") > -1)
            {
                Type enumType;
                bool isChar;
                retval = EnumerationUtil.GetEnumerationTypeInfo(Moniker, this.ListBindEnum, out enumType, out isChar);
                if(retval.IsSuccess)
                    retval = SetItemsFromEnum(enumType, true, isChar);
            }
            return retval;
        }

        public Result SetItemsFromEnum(Type enumType)
        {
            return SetItemsFromEnum(enumType, false, false);
        }

        public Result SetItemsFromEnum(Type enumType, bool setUnderlyingValue, bool isChar)
        {
            Result retval = Result.Success;
            // The items are cleared before the type check, so binding to a type that is not an
            // enum leaves the list empty and returns an error Result.
            this.Items.Clear();
            if(!enumType.IsEnum)
            {
                retval = new Result((int)(ApplicationExceptionID.ExceptionOccurred), ResultSeverity.Error, "The control \"" + this.ID + "\"'s list was bound to type \"" + enumType.FullName + "\", but the property was not an enum type.");
            }
            else
            {
                EnumerationUtil util = Core.ServerApplication.EnumerationsConfig.GetEnumerationUtil(enumType); //this handles caching for us

                foreach(Enum val in util)
                {
                    DropDownItem temp;
                    // The none member is shown as "---". Its item also goes through NoneValue, so
                    // the client's NoneText becomes "---" as well.
                    if(util.HasNoneValue && val == util.NoneValue)
                    {
                        if(!setUnderlyingValue)
                            temp = new DropDownItem("---", util.NoneValue.ToString(), null);
                        else
                            temp = new DropDownItem("---", util.GetUnderlyingValue(val, isChar).ToString(), null);

                        this.NoneValue = temp;
                    }
                    else
                    {
                        // With setUnderlyingValue false, the item value is the enum member name.
                        // With it true, the value is the underlying value as text, and isChar
                        // decides how that value is produced.
                        if (!setUnderlyingValue)
                            temp = new DropDownItem(util.GetDisplayText(val), val.ToString(), null);
                        else
                            temp = new DropDownItem(util.GetDisplayText(val), util.GetUnderlyingValue(val, isChar).ToString(), null);
                    }
                    
                    this.Items.Add(temp);
                }

            }

            return retval;
        }

        #endregion

        #region IHostable Members

        internal bool HasAccess
        {
            get
            {
                return AccessUtils.HasRight(this, this.ViewAccessId);
            }
        }

        #endregion

        public bool IsTabStop()
        {
            // This reads the hidden Visible property, meaning the initial visibility flag, not
            // Control.Visible.
            if (!Enabled)
                return false;
            if (!Visible)
                return false;
            if (TabIndex < 0)
                return false;
            return true;
        }
    }
}
