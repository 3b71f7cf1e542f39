/*
 * Defines a radio-button group server control whose choices are declared as child elements in page
 * markup and handed to the page as data rather than as HTML. At parse time the builder maps child
 * RadioChoice tags into the Choices collection. At render time the control writes only an empty
 * div with its client id, and packs its settings plus one JSON object per choice into a ControlBag
 * that it adds to the page's Commands. A separate designer draws a static table of the choices for
 * design view. Many inherited Panel styling properties are hidden from the property grid.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// ParseChildren(true) with PersistChildren(false) makes ASP.NET read the inner markup as
    /// property values, here the Choices collection, and not as child controls; the ControlBuilder
    /// decides which tag names become RadioChoice objects.
    /// </summary>
    [ToolboxData("<{0}:RadioButtonArray runat=server></{0}:RadioButtonArray>"),
   ParseChildren(true), PersistChildren(false), 
        ControlBuilder(typeof(RadioButtonArrayBuilder)),
        Designer(typeof(RadioButtonArrayDesigner))]
    public class RadioButtonArray : Panel, ITabStop, IContainerControl
    {
        public const string ElementName = "RADIOBUTTONARRAY";
		#region     #region Data Elements
        #endregion

        #region     #region Constructors
        public RadioButtonArray()
        {
            // Choices is get-only, so this one collection is created here and never replaced; both
            // markup and code add to it.
            m_Choices = new RadioChoiceCollection();
            DisabledCanEdit = false;
        }
        #endregion
        #region     #region Public Properties
        private string m_OnChangeRuleId;
        private string m_Value;
        private RadioChoiceCollection m_Choices;
        private string m_Bind;
        /// <summary>
        /// Zero or negative means no column layout; Render sends the number as "cols", and the
        /// designer puts one choice per row when it is zero.
        /// </summary>
        private int m_Columns;
        private bool m_DisabledCanEdit;

        [Category("Data"),
        Description("The initial value of this RadioButton Array")]
        public string Value
        {
            // Render compares this with each choice's Value by string equality to decide which
            // choice starts checked, so a null Value matches a choice whose Value is also null.
            get { return m_Value; }
            set { m_Value = value; }
        }
        [Category("Appearance"),
        Description("The number of columns in the layout.  " + 
            "If zero or negative, the radio buttons will be shown in a single row.")]
        public int ColumnCount
        {
            set
            {
                m_Columns = value;
            }
            get
            {
                return m_Columns;
            }
        }

        /// <summary>
        /// Kept in its own field and not passed to the base property, so setting it leaves the
        /// inherited control style unchanged.
        /// </summary>
        private string m_CssClass;
        [Category("Appearance"),
        Description("The Cascading Style Sheet class to use for the radio buttons.  LabelText is the default")]
        public override string CssClass
        {
            get { return m_CssClass; }
            set { m_CssClass = value; }
        }
		
        [Category("Welririx Rules"),
        Description("The server rule to run when the value changes")]
        public string OnChangeRuleId
        {
            get { return m_OnChangeRuleId; }
            set { m_OnChangeRuleId = value; }
        }

        [Editor("Welririx.UI.Web.Controls.BindingEditor", 
            "System.Drawing.Design.UITypeEditor"),
        Category("Data"),
        Description("The data binding property for the value.")]
        public string Bind
        {
            // Sent to the client unchanged as the "bind" entry; nothing here checks its form.
            get { return m_Bind; }
            set { m_Bind = value; }
        }

        [Category("Data"),
        Description("The list of choices available in this control."),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        NotifyParentProperty(true)]
        public RadioChoiceCollection Choices
        {
            get { return m_Choices; }
        }

        /// <summary>
        /// If disabled on pages such as the inforviewer this control can be edited by running the appropriate button rule
        /// </summary>
        [Category("Behavior"),
        Description("If disabled on pages such as the inforviewer this control can be edited by running the appropriate button rule")]
        public bool DisabledCanEdit
        {
            // Only has an effect while Enabled is false, because Render emits it only in that
            // case.
            get { return m_DisabledCanEdit; }
            set { m_DisabledCanEdit = value; }
        }
        #endregion
        #region     #region Protected Methods
        /// <summary>
        /// Writes almost no markup. It fills the bag with identity, layout and behaviour entries,
        /// adds the optional entries, appends one JSON object per choice, writes an empty div, and
        /// then registers the bag with the page. The div and the "id" entry share the same
        /// ClientID.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            if (!(Page is IWelririxPage))
            {
                output.Write("<SCRIPT>alert('Page is not part of the IPS System');</SCRIPT>");
            }

            ControlBag bag = new ControlBag("ipsRadioButtonArray");
            string vid;
            vid = ((IWelririxPage) Page).ViewId;

            bag.Add("vid", vid, true, "");
            bag.Add("id", ClientID, true, "");
            bag.Add("rbaValue", m_Value, true, "");
            // Unit.ToString gives an empty string for an unset size and the value with its unit
            // for a set one, for example "120px".
            bag.Add("width", Width.ToString(), true, "");
            bag.Add("height", Height.ToString(), true, "");
            // TOP and LEFT are read from the inline style and passed through
            // ServerControlUtils.AddPixels, while POSITION is sent exactly as written.
            bag.Add("top", ServerControlUtils.AddPixels(Style["TOP"]), true, "");
            bag.Add("left", ServerControlUtils.AddPixels(Style["LEFT"]), true, "");
            bag.Add("position", Style["POSITION"], true, "");
            bag.Add("tooltip", ToolTip, true, "");

            // When no rule id is set, the onChange entry is left out entirely rather than sent
            // empty.
            if ((m_OnChangeRuleId != null) && (m_OnChangeRuleId.Length > 0))
            {
                bag.Add("onChange", m_OnChangeRuleId, true, "");
            }
            bag.Add("isRadioButtonArray", "true", true, "");
            bag.Add("bind", m_Bind, true, "");
            // The raw column count is sent as text, including zero or a negative number.
            bag.Add("cols", m_Columns.ToString(), true, "");

            // The disabled entries exist only for a disabled control. "enabled" is absent when
            // Enabled is true, and "disabledCanEdit" is sent only when the control is disabled and
            // DisabledCanEdit is also set.
            if (!Enabled)
            {
                bag.Add("enabled", "false", true, "");
                if (DisabledCanEdit)
                {
                    bag.Add("disabledCanEdit", "true", true, "");
                }
            }
            JSONObject choice;
            JSONArray choices = new JSONArray();
            bool isCheckedVal;
            // Each choice becomes one JSON object, in collection order. rbEnabledVal copies the
            // control-wide Enabled flag, so choices cannot be disabled one by one.
            foreach (RadioChoice c in m_Choices)
            {
                choice = new JSONObject();
                isCheckedVal = false;
                // Say Value is "B" and the choices have values A, B and C. Only B is checked, and
                // its ChoiceId becomes rbOriginalSelectedID. If no choice matches, none is checked
                // and that entry is never added.
                if (c.Value == m_Value)
                {
                    isCheckedVal = true;
                    bag.Add("rbOriginalSelectedID", c.ChoiceId, true, "");
                }
                choice.Add("rbText", c.DisplayText, true, "").
                    Add("rbValue", c.Value, true, "").
                    Add("rbChoiceId", c.ChoiceId, true, "").
                    Add("rbCheckedVal", isCheckedVal, true, "").
                    Add("rbEnabledVal", Enabled, true, "");
                choices.Add(choice);
            }
            bag.Add("rbList", choices, true, "");
            // groupName uses the server ID while id uses ClientID; inside a naming container these
            // two strings differ.
            bag.Add("groupName", ID, true, "");
            // The only HTML written is this empty div, so nothing about the choices appears in the
            // markup itself.
            output.AddAttribute("id", ClientID);
            output.RenderBeginTag("div");
            output.RenderEndTag();
            ((IWelririxPage) Page).Commands.Add(bag);
        }

        #endregion
        #region     #region Hidden Public Methods

        /// <summary>
        /// This Property is not available for this control
        /// </summary>
        [Obsolete("This Property is not available for this control"),
         Browsable(false),
         Bindable(false)]
        public override Color BackColor
        {
            // As with the other properties in this region, the designer hides it and marks it
            // obsolete, but both accessors still pass straight through to the base Panel. Code
            // that sets it still changes the base value.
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
        /// This Property is not available for this control
        /// </summary>
        [Obsolete("This Property is not available for this control"),
         Browsable(false),
         Bindable(false)]
        public override string BackImageUrl
        {
            get
            {
                return base.BackImageUrl;
            }
            set
            {
                base.BackImageUrl = value;
            }
        }
        
        /// <summary>
        /// This Property is not available for this control
        /// </summary>
        [Obsolete("This Property is not available for this control"),
         Browsable(false),
         Bindable(false)]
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
        /// This Property is not available for this control
        /// </summary>
        [Obsolete("This Property is not available for this control"),
         Browsable(false),
         Bindable(false)]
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
        /// This Property is not available for this control
        /// </summary>
        [Obsolete("This Property is not available for this control"),
         Browsable(false),
         Bindable(false)]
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
        /// This Property is not available for this control
        /// </summary>
        [Obsolete("This Property is not available for this control"),
         Browsable(false),
         Bindable(false)]
        public override FontInfo Font
        {
            // Only a getter is overridden because the base Font property is read-only.
            get
            {
                return base.Font;
            }
        }
        
        /// <summary>
        /// This Property is not available for this control
        /// </summary>
        [Obsolete("This Property is not available for this control"),
         Browsable(false),
         Bindable(false)]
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
        /// This Property is not available for this control
        /// </summary>
        [Obsolete("This Property is not available for this control"),
         Browsable(false),
         Bindable(false)]
        public override String AccessKey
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
        /// This Property is not available for this control
        /// </summary>
        [Obsolete("This Property is not available for this control"),
         Browsable(false),
         Bindable(false)]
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
        /// This Property is not available for this control
        /// </summary>
        [Obsolete("This Property is not available for this control"),
         Browsable(false),
         Bindable(false)]
        public override HorizontalAlign HorizontalAlign
        {
            get
            {
                return base.HorizontalAlign;
            }
            set
            {
                base.HorizontalAlign = value;
            }
        }
        
        /// <summary>
        /// This Property is not available for this control
        /// </summary>
        [Obsolete("This Property is not available for this control"),
         Browsable(false),
         Bindable(false)]
        public override bool Wrap
        {
            get
            {
                return base.Wrap;
            }
            set
            {
                base.Wrap = value;
            }
        }

        #endregion

        /// <summary>
        /// TabIndex defaults to 0, so an enabled, visible control is a tab stop unless TabIndex is
        /// set negative.
        /// </summary>
        public bool IsTabStop()
        {
            return Enabled && Visible && TabIndex >= 0;
        }
    }

    /// <summary>
    /// This class is used to design the radio button array control
    /// </summary>
    public class RadioButtonArrayDesigner : System.Web.UI.Design.ControlDesigner 
    {
        /// <summary>
        /// This function is converts the control to something as
        /// it will be rendered
        /// </summary>
        /// <returns> the html to be rendered</returns>
        public override string GetDesignTimeHtml()
        {
            RadioButtonArray Control = this.Component as RadioButtonArray;
            StringWriter stringWriter = new StringWriter(); 
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter); 
            int rowCount;
            // When ColumnCount is zero, every choice gets its own row in a single column.
            // Otherwise rows are choices over columns rounded up. For 7 choices in 3 columns,
            // Ceiling(2.33) is 3, and the added 0.5 is truncated away by the int cast, leaving 3.
            if (Control.ColumnCount <= 0)
            {
                rowCount = Control.Choices.Count;
            }
            else
            {
                rowCount = (int)
                    (0.5 + Math.Ceiling((double)(Control.Choices.Count)
                    / (double)(Control.ColumnCount)));
            }

            // The border and spacing are fixed, while position and size are copied from the
            // control's own style, Width and Height.
            writer.AddAttribute(
                HtmlTextWriterAttribute.Border, "1px");
            writer.AddAttribute(
                HtmlTextWriterAttribute.Cellspacing, "6px"); 
            writer.AddAttribute(
                HtmlTextWriterAttribute.Cellpadding, "0");
            
            writer.AddStyleAttribute("POSITION", "absolute");
            writer.AddStyleAttribute("LEFT", Control.Style["LEFT"]);
            writer.AddStyleAttribute("TOP", Control.Style["TOP"]);
            writer.AddStyleAttribute("WIDTH", Control.Width.ToString());
            writer.AddStyleAttribute("HEIGHT", Control.Height.ToString());
            
            // Write main body:
            writer.RenderBeginTag(HtmlTextWriterTag.Table);            
            // With no choices rowCount is 0, so one placeholder cell is drawn instead of an empty
            // table.
            if ( rowCount == 0 )
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);            
                writer.RenderBeginTag(HtmlTextWriterTag.Td);            
                writer.Write("No Choices");
                writer.RenderEndTag();
                writer.RenderEndTag();            
            }
            else
            {
                // Cells are filled column by column, with row i, column j showing choice i + j *
                // rowCount. With 7 choices and rowCount 3, row 0 shows 0, 3 and 6, row 1 shows 1
                // and 4, and row 2 shows 2 and 5.
                for (int i = 0;  i < rowCount;  ++i )
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);            
                    // The loop runs ColumnCount + 1 times, and the Choices.Count check drops any
                    // cell whose index passes the last choice.
                    for ( int j = 0;  j <= Control.ColumnCount;  ++j )
                    {
                        if (i + j * rowCount < Control.Choices.Count)
                        {
                            writer.RenderBeginTag(HtmlTextWriterTag.Td);
                            writer.AddAttribute(HtmlTextWriterAttribute.Type, "radio");
                            writer.RenderBeginTag(HtmlTextWriterTag.Input);
                            writer.RenderEndTag(); 
                            // In design view each choice appears as its display text followed by
                            // its value in square brackets.
                            writer.Write(Control.Choices[i + j * rowCount].DisplayText);
                            writer.Write("[");
                            writer.Write(Control.Choices[i + j * rowCount].Value);
                            writer.Write("]");
                            writer.RenderEndTag();
                        }
                    }
                    writer.RenderEndTag();
                }
            }
            writer.RenderEndTag();            
            
            writer.Close(); 
            stringWriter.Close(); 
            return stringWriter.GetStringBuilder().ToString(); 
        }
    }
    public class RadioButtonArrayBuilder: System.Web.UI.ControlBuilder 
    {
        /// <summary>
        /// Any tag whose name ends in RadioChoice, with or without a prefix, maps to RadioChoice;
        /// this builder supplies no type for any other tag.
        /// </summary>
        public override Type GetChildControlType (String tagName, IDictionary attributes) 
        {
            if (tagName.EndsWith("RadioChoice")) 
            {
                return typeof(RadioChoice);
            } 
            return null;
        } 
        /// <summary>
        /// Literal text between the child tags, such as whitespace, is thrown away instead of
        /// becoming a literal control.
        /// </summary>
        public override void AppendLiteralString (String s) {}
    }
    /// <summary>
    /// Plain holder for one choice. The two-argument constructor leaves ChoiceId null, and the
    /// choice is then sent with a null rbChoiceId.
    /// </summary>
    public class RadioChoice
    {
                #region     #region Constructors
        public RadioChoice(string displayText, string value)
        {
            m_DisplayText = displayText;
            m_Value = value;
        }

        /// <summary>
        /// The parameterless constructor lets the page parser create a choice from markup and then
        /// set its properties from the tag's attributes.
        /// </summary>
        public RadioChoice()
        {                  
        }
        #endregion
        #region     #region Public Properties

        #region     #region Data Elements
        private string m_DisplayText;
        private string m_Value;
        /// <summary>
        /// Used as the lookup key in GetRadioChoice and sent as rbOriginalSelectedID for the
        /// selected choice; nothing here keeps it unique.
        /// </summary>
        private string m_ChoiceId;
        #endregion

        [Category("Appearance"),
        Description("The display text of the choice")]
        public string DisplayText
        {   
            get { return m_DisplayText; }
            set { m_DisplayText = value; }
        }

        [Category("Data"),
        Description("The value associated with the choice")]
        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        [Category("Misc"),
        Description("The id used to reference the choice within the radio button array.")]
        public string ChoiceId
        {
            get { return m_ChoiceId; }
            set { m_ChoiceId = value; }
        }

        #endregion
    }
    /// <summary>
    /// Add and Remove go through CollectionBase.List, so its validation runs and adding a null
    /// choice throws ArgumentNullException.
    /// </summary>
    public class RadioChoiceCollection : CollectionBase
    {
                #region     #region Public Properties
        public RadioChoice this[int i]
        {
            // Uses "as", so an entry that is not a RadioChoice reads back as null instead of
            // throwing.
            get { return List[i] as RadioChoice; }
            set { List[i] = value; }
        }
        #endregion
        #region     #region Public Methods
        /// <summary>
        /// Searches linearly in insertion order and returns the first choice whose ChoiceId equals
        /// id, skipping null entries. When nothing matches it throws IndexOutOfRangeException
        /// naming the id, so it never returns null.
        /// </summary>
        public RadioChoice GetRadioChoice(string id)
        {
            foreach (RadioChoice r in InnerList)
            {
                if ( (r != null) && (r.ChoiceId == id) )
                    return r;
            }
            throw new System.IndexOutOfRangeException(
                "The radio choice \"" + id + "\" was not in the list.");
        }
        public void Add(RadioChoice choice)
        {
            List.Add(choice);
        }
        /// <summary>
        /// CollectionBase throws ArgumentException when the choice is not in the list.
        /// </summary>
        public void Remove(RadioChoice choice)
        {
            List.Remove(choice);
        }

        #endregion
    }
}
