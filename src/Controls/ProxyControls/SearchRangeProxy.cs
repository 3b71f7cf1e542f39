/*
 * Presents a two-box search range as a proxy control: edit box Items[0] holds the "From" end and
 * Items[1] the "To" end. Each proxy property stores its value in a backing field and marks its key
 * in the needsToSet table. Until a property is marked, its getter reads the matching edit box, and
 * after that it returns the stored value. Before Render or Save, FixVSDesignerBug rebuilds Items
 * from the child controls when Items is empty, then SetControlValues copies every marked value
 * onto the boxes. Shared settings go to both boxes, and From/To settings go to one box each.
 */
#region Using Directives

using System.ComponentModel;
using System.Drawing.Design;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System;
using Welririx.Core;

#endregion Using Directives

namespace Welririx.UI.Web.Controls.ProxyControls
{
    /// <summary>
    /// Hidden from the toolbox. Items is expected to hold exactly two edit boxes, From at index 0
    /// and To at index 1, because setters and render code index both positions directly.
    /// </summary>
    [ToolboxItem(false)]
    public class SearchRangeProxy : SearchRange, ICompositeControlProxy, IControlProxy
    {
        #region Private Member variables

        /// <summary>
        /// Backing store for CollectionParent. It is only held here and is not read by this class.
        /// </summary>
        private IControlProxy m_CollectionParent;
        /// <summary>
        /// Backing store for Namespace, which starts as "hwc" until a caller assigns another
        /// prefix.
        /// </summary>
        private string m_Namespace = "hwc";

        #endregion Private MemberVariables

        #region Constructors

        /// <summary>
        /// Creates the proxy with Items left empty. The two edit boxes are later taken from the
        /// child controls by FixVSDesignerBug, or added by the caller.
        /// </summary>
        public SearchRangeProxy()
        {
            InitializeControl(false);
        }

        /// <summary>
        /// Passing true builds a fresh proxy with its own From and To edit boxes. Passing false
        /// behaves like the parameterless constructor.
        /// </summary>
        public SearchRangeProxy(bool isNewProxyControl)
        {
            InitializeControl(isNewProxyControl);
        }

        /// <summary>
        /// Adds the default pair of edit boxes only when force is true, so a proxy rebuilt from
        /// existing markup does not gain a second pair.
        /// </summary>
        private void InitializeControl(bool force)
        {
            // Each new box is 200 by 24 pixels with a 50 pixel label offset. Their combined 400
            // pixel width is what OnPreRender compares against the proxy's own Width.
            if (force)
            {
                EditBoxProxy fromProxy = new EditBoxProxy();
                fromProxy.Width = Unit.Pixel(200);
                fromProxy.Height = Unit.Pixel(24);
                fromProxy.LabelText = "From";
                fromProxy.LabelOffset = Unit.Pixel(50);
                // Order matters: the first box added becomes Items[0], the From end that the From
                // properties and shared getters read.
                Items.Add(fromProxy);
                
                EditBoxProxy toProxy = new EditBoxProxy();
                toProxy.Width = Unit.Pixel(200);
                toProxy.Height = Unit.Pixel(24);
                toProxy.LabelText = "To";
                toProxy.LabelOffset = Unit.Pixel(50);
                Items.Add(toProxy);

                // Absolute positioning here goes with the TOP and LEFT style values that the
                // render code writes out as attributes.
                this.Style["POSITION"] = "absolute";
            }
        }

        #endregion Constructors

        #region IControlProxy implementation

        /// <summary>
        /// Hidden from the property grid and from designer serialization, like the other interface
        /// members below.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IControlProxy CollectionParent { get { return m_CollectionParent; } set { m_CollectionParent = value; } }
        /// <summary>
        /// Returns ElementName from the base control unchanged.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string SrcTagName { get { return ElementName; } }
        /// <summary>
        /// Returns and stores m_Namespace. Any string is accepted, including null.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string Namespace { get { return m_Namespace; } set { m_Namespace = value; } }
        #endregion IControlProxy properties

        #region ICompositeControlProxy implementation
        /// <summary>
        /// Explicit interface member naming the property that holds this control's children. It
        /// must stay in step with the Items collection used everywhere in this class.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        string ICompositeControlProxy.ChildListPropertyName
        {
            get { return "Items"; }
        }
        #endregion 

        #region Properties
        /// <summary>
        /// Plain stored value with no default other than the empty string.
        /// </summary>
        private string m_FollowsAfter = "";
        /// <summary>
        /// Unlike the properties below, FollowsAfter is not tracked in needsToSet. It is not pushed
        /// to the edit boxes and not written as an attribute by this class.
        /// </summary>
        public string FollowsAfter
        {
            get { return m_FollowsAfter; }
            set { m_FollowsAfter = value; }
        }
        #endregion Properties

        #region Main Object

        /// <summary>
        /// Hides the base Visible. With items present, visibility is read from the From box and
        /// written to both boxes.
        /// </summary>
        [Browsable(false)]
        public new bool Visible
        {
            get
            {
                // The From box alone answers for the pair. If the two boxes differ, the To box's
                // visibility is not reported.
                if (Items.Count > 0)
                    return Items[0].Visible;

                return base.Visible;
            }
            // The setter does not record a value in needsToSet and does not change the base
            // Visible. With an empty Items, the assignment has no effect.
            set
            {
                if (Items.Count > 0)
                {
                    Items[0].Visible = value;
                    Items[1].Visible = value;
                }
            }
        }
        #endregion Main Object

        #region Shared
        /// <summary>
        /// Records which proxy properties were assigned explicitly, keyed by the camelCase property
        /// name. A key is present only after its setter has run, and the setters here always store
        /// true. SetControlValues copies a value to the edit boxes only for keys present here.
        /// </summary>
        private Hashtable needsToSet = new Hashtable();

        /// <summary>
        /// Shared setting for both boxes. Its getter and setter follow the pattern used by every
        /// tracked property below.
        /// </summary>
        [Browsable(false)]
        public bool HasPopupButton
        { 
            get 
            {
                // Before any assignment the key is absent, so the From box's current value is
                // returned. For example, if Items[0].HasPopupButton is true, HasPopupButton is
                // true even though the field is false.
                if (Items.Count > 0 && needsToSet["hasPopupButton"] == null)
                {
                    return Items[0].HasPopupButton;
                }
                // Reached after an explicit set, or when Items is empty, in which case the field's
                // default false is returned.
                return hasPopupButton;
            }
            set
            {
                // Only the field and the flag change here. The edit boxes receive the value later,
                // when SetControlValues runs during Render or Save.
                hasPopupButton = value;
                needsToSet["hasPopupButton"] = true;
            }
        }
        private bool hasPopupButton;

        /// <summary>
        /// Shared setting. With no items and no assignment it returns 0, the field default.
        /// </summary>
        [Browsable(false)]
        public short DecimalPlaces
        {
            get
            {
                if (Items.Count > 0 && needsToSet["decimalPlaces"] == null)
                {
                    return Items[0].DecimalPlaces;
                }
                return decimalPlaces;
            }
            set
            {
                this.decimalPlaces = value;
                needsToSet["decimalPlaces"] = true;
            }
        }
        private short decimalPlaces;

        /// <summary>
        /// Shared setting whose getter falls back to the From box's format until it is assigned.
        /// </summary>
        [Browsable(false)]
        public EditBox.TextFormats FormatType
        {
            get
            {
                if (Items.Count > 0 && needsToSet["formatType"] == null)
                {
                    return Items[0].FormatType;
                }
                return formatType;
            }
            set
            {
                this.formatType = value;
                needsToSet["formatType"] = true;
            }
        }
        private EditBox.TextFormats formatType;

        /// <summary>
        /// Shared setting that returns an empty string when there are no items and no assignment.
        /// </summary>
        [Browsable(false)]
        public string OnTextChangedRule
        {
            get
            {
                if (Items.Count > 0 && needsToSet["onTextChangedRule"] == null)
                {
                    return Items[0].OnTextChangedRule;
                }
                return onTextChangedRule;
            }
            set
            {
                this.onTextChangedRule = value;
                needsToSet["onTextChangedRule"] = true;
            }
        }
        private string onTextChangedRule = string.Empty;

        /// <summary>
        /// Shared upper date bound, read from the From box until assigned.
        /// </summary>
        [Browsable(false)]
        public DateTime MaxDate
        {
            get
            {
                if (Items.Count > 0 && needsToSet["maxDate"] == null)
                {
                    return Items[0].MaxDate;
                }
                return maxDate;
            }
            set
            {
                this.maxDate = value;
                needsToSet["maxDate"] = true;
            }
        }
        /// <summary>
        /// With no items and no assignment, the getter returns DateTime.MinValue.
        /// </summary>
        private DateTime maxDate = DateTime.MinValue;

        /// <summary>
        /// Shared lower date bound, read from the From box until assigned.
        /// </summary>
        [Browsable(false)]
        public DateTime MinDate
        {
            get
            {
                if (Items.Count > 0 && needsToSet["minDate"] == null)
                {
                    return Items[0].MinDate;
                }
                return minDate;
            }
            set
            {
                this.minDate = value;
                needsToSet["minDate"] = true;
            }
        }
        /// <summary>
        /// With no items and no assignment, the getter returns DateTime.MaxValue.
        /// </summary>
        private DateTime minDate = DateTime.MaxValue;

        /// <summary>
        /// Shared setting. With no items and no assignment it returns 0.
        /// </summary>
        [Browsable(false)]
        public int MaxLength
        {
            get
            {
                if (Items.Count > 0 && needsToSet["maxLength"] == null)
                {
                    return Items[0].MaxLength;
                }
                return maxLength;
            }
            set
            {
                this.maxLength = value;
                needsToSet["maxLength"] = true;
            }
        }
        private int maxLength;

        /// <summary>
        /// Shared setting. Both this and RangeMinValid are plain strings passed to the boxes
        /// unchanged.
        /// </summary>
        [Browsable(false)]
        public string RangeMaxValid
        {
            get
            {
                if (Items.Count > 0 && needsToSet["rangeMaxValid"] == null)
                {
                    return Items[0].RangeMaxValid;
                }
                return rangeMaxValid;
            }
            set
            {
                this.rangeMaxValid = value;
                needsToSet["rangeMaxValid"] = true;
            }
        }
        private string rangeMaxValid = string.Empty;

        [Browsable(false)]
        public string RangeMinValid
        {
            get
            {
                if (Items.Count > 0 && needsToSet["rangeMinValid"] == null)
                {
                    return Items[0].RangeMinValid;
                }
                return rangeMinValid;
            }
            set
            {
                this.rangeMinValid = value;
                needsToSet["rangeMinValid"] = true;
            }
        }
        private string rangeMinValid = string.Empty;

        /// <summary>
        /// Shared setting that is pushed to both boxes once assigned.
        /// </summary>
        [Browsable(false)]
        public bool Required
        {
            get
            {
                if (Items.Count > 0 && needsToSet["required"] == null)
                {
                    return Items[0].Required;
                }
                return required;
            }
            set
            {
                this.required = value;
                needsToSet["required"] = true;
            }
        }
        private bool required;

        /// <summary>
        /// Hides the base Height and, like Visible, is not tracked in needsToSet. It reads from the
        /// From box and writes to both boxes.
        /// </summary>
        [Browsable(false)]
        public new Unit Height
        {
            get
            {
                // With an empty Items, the base Height is returned instead.
                if (Items.Count > 0)
                {
                    return Items[0].Height;
                }
                return base.Height;
            }
            // The new height goes straight onto the boxes rather than being deferred to
            // SetControlValues. An empty Items leaves both the boxes and the base Height
            // unchanged.
            set
            {
                if (Items.Count > 0)
                {
                    Items[0].Height = value;
                    Items[1].Height = value;
                }
            }
        }

        /// <summary>
        /// Shared setting that is pushed to both boxes once assigned.
        /// </summary>
        [Browsable(false)]
        public bool LabelAboveEditArea
        {
            get
            {
                if (Items.Count > 0 && needsToSet["labelAboveEditArea"] == null)
                {
                    return Items[0].LabelAboveEditArea;
                }
                return labelAboveEditArea;
            }
            set
            {
                this.labelAboveEditArea = value;
                needsToSet["labelAboveEditArea"] = true;
            }
        }
        private bool labelAboveEditArea;
        #endregion

        #region From Properties

        /// <summary>
        /// The label offset is tracked separately for each end. This one maps to
        /// Items[0].LabelOffset, and ToLabelOffset maps to Items[1].
        /// </summary>
        [Browsable(false)]
        public Unit FromLabelOffset
        {
            get
            {
                if (Items.Count > 0 && needsToSet["fromLabelOffset"] == null)
                {
                    return Items[0].LabelOffset;
                }
                return fromLabelOffset;
            }
            set
            {
                this.fromLabelOffset = value;
                needsToSet["fromLabelOffset"] = true;
            }
        }
        /// <summary>
        /// A zero pixel Unit, returned only when there are no items and no assignment.
        /// </summary>
        private Unit fromLabelOffset = new Unit(0.0);

        // From only
        [Browsable(false)]
        public string FromBind
        {
            // Binding for the From box. Render also uses a non-empty value to set the box's Value
            // to the bound name in square brackets.
            get
            {
                if (Items.Count > 0 && needsToSet["fromBind"] == null)
                {
                    return Items[0].Bind;
                }
                return fromBind;
            }
            set
            {
                this.fromBind = value;
                needsToSet["fromBind"] = true;
            }
        }
        /// <summary>
        /// The empty default means Render leaves the From box's Value untouched.
        /// </summary>
        private string fromBind = string.Empty;

        [Browsable(false)]
        public string FromMoniker
        {
            get
            {
                if (Items.Count > 0 && needsToSet["fromMoniker"] == null)
                {
                    return Items[0].Moniker;
                }
                return fromMoniker;
            }
            set
            {
                this.fromMoniker = value;
                needsToSet["fromMoniker"] = true;
            }
        }
        private string fromMoniker = string.Empty;

        /// <summary>
        /// The tab index is pushed to the From box's TabIndex once assigned.
        /// </summary>
        [Browsable(false)]
        public short FromTabIndex
        {
            get
            {
                if (Items.Count > 0 && needsToSet["fromTabIndex"] == null)
                {
                    return Items[0].TabIndex;
                }
                return fromTabIndex;
            }
            set
            {
                this.fromTabIndex = value;
                needsToSet["fromTabIndex"] = true;
            }
        }
        private short fromTabIndex;

        [Browsable(false)]
        public string FromLabelBind
        {
            get
            {
                if (Items.Count > 0 && needsToSet["fromLabelBind"] == null)
                {
                    return Items[0].LabelBind;
                }
                return fromLabelBind;
            }
            set
            {
                this.fromLabelBind = value;
                needsToSet["fromLabelBind"] = true;
            }
        }
        private string fromLabelBind = string.Empty;

        /// <summary>
        /// Label text for the From end, read from the box until assigned.
        /// </summary>
        [Browsable(false)]
        public string FromLabelText
        {
            get
            {
                if (Items.Count > 0 && needsToSet["fromLabelText"] == null)
                {
                    return Items[0].LabelText;
                }
                return fromLabelText;
            }
            set
            {
                this.fromLabelText = value;
                needsToSet["fromLabelText"] = true;
            }
        }
        /// <summary>
        /// Matches the label that InitializeControl gives the first box. The field is returned only
        /// when there are no items and no assignment.
        /// </summary>
        private string fromLabelText = "From";

        [Browsable(false)]
        public string FromLabelTip
        {
            get
            {
                if (Items.Count > 0 && needsToSet["fromLabelTip"] == null)
                {
                    return Items[0].LabelTip;
                }
                return fromLabelTip;
            }
            set
            {
                this.fromLabelTip = value;
                needsToSet["fromLabelTip"] = true;
            }
        }
        private string fromLabelTip = string.Empty;

        /// <summary>
        /// Width of the From box alone. OnPreRender adds it to the To box's width when checking the
        /// proxy's Width.
        /// </summary>
        [Browsable(false)]
        public Unit FromWidth
        {
            get
            {
                if (Items.Count > 0 && needsToSet["fromWidth"] == null)
                {
                    return Items[0].Width;
                }
                return fromWidth;
            }
            set
            {
                this.fromWidth = value;
                needsToSet["fromWidth"] = true;
            }
        }
        private Unit fromWidth = new Unit(0.0);
        /// <summary>
        /// Once assigned, this ID replaces the From box's own ID during SetControlValues.
        /// </summary>
        [Browsable(false)]
        public string FromID
        {
            get
            {
                if (Items.Count > 0 && needsToSet["fromID"] == null)
                {
                    return Items[0].ID;
                }
                return fromID;
            }
            set
            {
                this.fromID = value;
                needsToSet["fromID"] = true;
            }
        }
        private string fromID = string.Empty;
        #endregion From Properties

        #region To Properties

        /// <summary>
        /// The To getters check for more than one item, so Items[1] exists before it is read. A
        /// one-item list falls back to the stored field.
        /// </summary>
        [Browsable(false)]
        public Unit ToLabelOffset
        {
            get
            {
                if (Items.Count > 1 && needsToSet["toLabelOffset"] == null)
                {
                    return Items[1].LabelOffset;
                }
                return toLabelOffset;
            }
            set
            {
                this.toLabelOffset = value;
                needsToSet["toLabelOffset"] = true;
            }
        }
        private Unit toLabelOffset = new Unit(0.0);

        /// <summary>
        /// Binding for the To box. Render turns a non-empty value into the bracketed Value of
        /// Items[1].
        /// </summary>
        [Browsable(false)]
        public string ToBind
        {
            get
            {
                if (Items.Count > 1 && needsToSet["toBind"] == null)
                {
                    return Items[1].Bind;
                }
                return toBind;
            }
            set
            {
                this.toBind = value;
                needsToSet["toBind"] = true;
            }
        }
        private string toBind = string.Empty;

        [Browsable(false)]
        public string ToMoniker
        {
            get
            {
                if (Items.Count > 1 && needsToSet["toMoniker"] == null)
                {
                    return Items[1].Moniker;
                }
                return toMoniker;
            }
            set
            {
                this.toMoniker = value;
                needsToSet["toMoniker"] = true;
            }
        }
        private string toMoniker = string.Empty;

        [Browsable(false)]
        public short ToTabIndex
        {
            get
            {
                if (Items.Count > 1 && needsToSet["toTabIndex"] == null)
                {
                    return Items[1].TabIndex;
                }
                return toTabIndex;
            }
            set
            {
                this.toTabIndex = value;
                needsToSet["toTabIndex"] = true;
            }
        }
        private short toTabIndex;

        [Browsable(false)]
        public string ToLabelBind
        {
            get
            {
                if (Items.Count > 1 && needsToSet["toLabelBind"] == null)
                {
                    return Items[1].LabelBind;
                }
                return toLabelBind;
            }
            set
            {
                this.toLabelBind = value;
                needsToSet["toLabelBind"] = true;
            }
        }
        private string toLabelBind = string.Empty;

        /// <summary>
        /// Label text for the To end, read from the second box until assigned.
        /// </summary>
        [Browsable(false)]
        public string ToLabelText
        {
            get
            {
                if (Items.Count > 1 && needsToSet["toLabelText"] == null)
                {
                    return Items[1].LabelText;
                }
                return toLabelText;
            }
            set
            {
                this.toLabelText = value;
                needsToSet["toLabelText"] = true;
            }
        }
        /// <summary>
        /// Matches the label that InitializeControl gives the second box.
        /// </summary>
        private string toLabelText = "To";

        [Browsable(false)]
        public string ToLabelTip
        {
            get
            {
                if (Items.Count > 1 && needsToSet["toLabelTip"] == null)
                {
                    return Items[1].LabelTip;
                }
                return toLabelTip;
            }
            set
            {
                this.toLabelTip = value;
                needsToSet["toLabelTip"] = true;
            }
        }
        private string toLabelTip = string.Empty;

        /// <summary>
        /// Width of the To box alone, used together with FromWidth in OnPreRender.
        /// </summary>
        [Browsable(false)]
        public Unit ToWidth
        {
            get
            {
                if (Items.Count > 1 && needsToSet["toWidth"] == null)
                {
                    return Items[1].Width;
                }
                return toWidth;
            }
            set
            {
                this.toWidth = value;
                needsToSet["toWidth"] = true;
            }
        }
        private Unit toWidth = new Unit(0.0);
        /// <summary>
        /// Once assigned, this ID replaces the To box's own ID during SetControlValues.
        /// </summary>
        [Browsable(false)]
        public string ToID
        {
            get
            {
                if (Items.Count > 1 && needsToSet["toID"] == null)
                {
                    return Items[1].ID;
                }
                return toID;
            }
            set
            {
                this.toID = value;
                needsToSet["toID"] = true;
            }
        }
        private string toID = string.Empty;
        #endregion To Properties

        #region Render

        /// <summary>
        /// Queues one attribute for every proxy property, so that the next tag written by this
        /// writer carries the whole search range state. Each value comes through the public getter,
        /// so unassigned properties report the From or To box's current value.
        /// </summary>
        private void WriteHiddenSearchRangeAttributes(HtmlTextWriter writer)
        {
            // Visible and Height use the overriding properties above, which read the From box
            // whenever items exist.
            writer.AddAttribute("Visible", this.Visible.ToString());
            writer.AddAttribute("HasPopupButton", this.HasPopupButton.ToString());
            writer.AddAttribute("DecimalPlaces", this.DecimalPlaces.ToString());
            writer.AddAttribute("FormatType", this.FormatType.ToString());
            writer.AddAttribute("OnTextChangedRule", this.OnTextChangedRule);
            // Dates are written with DateTime.ToString(), so their text follows the current
            // culture.
            writer.AddAttribute("MaxDate", this.MaxDate.ToString());
            writer.AddAttribute("MinDate", this.MinDate.ToString());
            writer.AddAttribute("MaxLength", this.MaxLength.ToString());
            writer.AddAttribute("RangeMaxValid", this.RangeMaxValid);
            writer.AddAttribute("RangeMinValid", this.RangeMinValid);
            writer.AddAttribute("Required", this.Required.ToString());
            writer.AddAttribute("Height", this.Height.ToString());
            // Width is not overridden in this class, so the proxy's own width is written here.
            // OnPreRender may have widened it.
            writer.AddAttribute("Width", this.Width.ToString());
            writer.AddAttribute("LabelAboveEditArea", this.LabelAboveEditArea.ToString());

            writer.AddAttribute("FromLabelOffset", this.FromLabelOffset.ToString()); 
            writer.AddAttribute("FromBind", this.FromBind);
            writer.AddAttribute("FromMoniker", this.FromMoniker);
            writer.AddAttribute("FromTabIndex", this.FromTabIndex.ToString());
            writer.AddAttribute("FromLabelBind", this.FromLabelBind);
            writer.AddAttribute("FromLabelText", this.FromLabelText);
            writer.AddAttribute("FromLabelTip", this.FromLabelTip);
            writer.AddAttribute("FromWidth", this.FromWidth.ToString());
            writer.AddAttribute("FromID", this.FromID);

            writer.AddAttribute("ToLabelOffset", this.ToLabelOffset.ToString());
            writer.AddAttribute("ToBind", this.ToBind);
            writer.AddAttribute("ToMoniker", this.ToMoniker);
            writer.AddAttribute("ToTabIndex", this.ToTabIndex.ToString());
            writer.AddAttribute("ToLabelBind", this.ToLabelBind);
            writer.AddAttribute("ToLabelText", this.ToLabelText);
            writer.AddAttribute("ToLabelTip", this.ToLabelTip);
            writer.AddAttribute("ToWidth", this.ToWidth.ToString());
            writer.AddAttribute("ToID", this.ToID);
            // Top and Left are copied from the inline style values exactly as they are stored.
            writer.AddAttribute("Top", Style["TOP"]);
            writer.AddAttribute("Left", Style["LEFT"]);
        }

        /// <summary>
        /// Accepts every child, with no filtering.
        /// </summary>
        public bool ShouldAddChild(Control child)
        {
            return true;
        }
        
        /// <summary>
        /// Once the boxes are in Controls, widens the proxy when the two boxes together are wider
        /// than it. For example, boxes of 200 and 200 with a Width of 300 give 400 &gt; 300, so
        /// Width becomes a 400 pixel Unit. A Width of 500 is left as it is.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (Items.Count > 0)
            {
                // Called directly rather than through the framework, so the boxes in Items are
                // added to Controls before rendering.
                this.CreateChildControls();

                // Only the numeric Value of each Unit is compared and summed, so the unit types of
                // the two widths are not taken into account.
                Unit first = Items[0].Width;
                if (first.Value + Items[1].Width.Value > Width.Value)
                    Width = new Unit(Items[0].Width.Value + Items[1].Width.Value);
            }
        }

        /// <summary>
        /// Copies each explicitly assigned proxy value onto the edit boxes and leaves every other
        /// box setting as it is. For example, after DecimalPlaces = 2 only the decimalPlaces flag
        /// is set, so both boxes get 2 and nothing else changes. Items[0] and Items[1] are indexed
        /// whenever a flag is set, so Items must already hold both boxes.
        /// </summary>
        private void SetControlValues()
        {            
            #region For both From and To (Shared)
            // The null test comes before the cast, because an absent key returns null and unboxing
            // null to bool would throw.
            if (needsToSet["hasPopupButton"] != null && (bool)needsToSet["hasPopupButton"])
            {
                Items[0].HasPopupButton = this.HasPopupButton;
            }
            if (needsToSet["decimalPlaces"] != null && (bool)needsToSet["decimalPlaces"])
            {
                Items[0].DecimalPlaces = this.DecimalPlaces;
            }
            if (needsToSet["formatType"] != null && (bool)needsToSet["formatType"])
            {
                Items[0].FormatType = this.FormatType;
            }
            if (needsToSet["onTextChangedRule"] != null && (bool)needsToSet["onTextChangedRule"])
            {
                Items[0].OnTextChangedRule = this.OnTextChangedRule;
            }
            if (needsToSet["maxDate"] != null && (bool)needsToSet["maxDate"])
            {
                Items[0].MaxDate = this.MaxDate;
            }
            if (needsToSet["minDate"] != null && (bool)needsToSet["minDate"])
            {
                Items[0].MinDate = this.MinDate;
            }
            if (needsToSet["maxLength"] != null && (bool)needsToSet["maxLength"])
            {
                Items[0].MaxLength = this.MaxLength;
            }
            if (needsToSet["rangeMaxValid"] != null && (bool)needsToSet["rangeMaxValid"])
            {
                Items[0].RangeMaxValid = this.RangeMaxValid;
            }
            if (needsToSet["rangeMinValid"] != null && (bool)needsToSet["rangeMinValid"])
            {
                Items[0].RangeMinValid = this.RangeMinValid;
            }
            if (needsToSet["required"] != null && (bool)needsToSet["required"])
            {
                Items[0].Required = this.Required;
            }
            if (needsToSet["labelAboveEditArea"] != null && (bool)needsToSet["labelAboveEditArea"])
            {
                Items[0].LabelAboveEditArea = this.LabelAboveEditArea;
            }
            // The From label offset goes only to the first box, using the stored field, which
            // equals the getter's result once the flag is set.
            if (needsToSet["fromLabelOffset"] != null && (bool)needsToSet["fromLabelOffset"])
            {
                Items[0].LabelOffset = this.fromLabelOffset;
            }

            #region Shared
            // The same shared settings repeated for the To box, so that both ends of the range get
            // identical formatting and validation.
            if (needsToSet["hasPopupButton"] != null && (bool)needsToSet["hasPopupButton"])
            {
                Items[1].HasPopupButton = this.HasPopupButton;
            }
            if (needsToSet["decimalPlaces"] != null && (bool)needsToSet["decimalPlaces"])
            {
                Items[1].DecimalPlaces = this.DecimalPlaces;
            }
            if (needsToSet["formatType"] != null && (bool)needsToSet["formatType"])
            {
                Items[1].FormatType = this.FormatType;
            }
            if (needsToSet["onTextChangedRule"] != null && (bool)needsToSet["onTextChangedRule"])
            {
                Items[1].OnTextChangedRule = this.onTextChangedRule;
            }
            if (needsToSet["maxDate"] != null && (bool)needsToSet["maxDate"])
            {
                Items[1].MaxDate = this.MaxDate;
            }
            if (needsToSet["minDate"] != null && (bool)needsToSet["minDate"])
            {
                Items[1].MinDate = this.MinDate;
            }
            if (needsToSet["maxLength"] != null && (bool)needsToSet["maxLength"])
            {
                Items[1].MaxLength = this.MaxLength;
            }
            if (needsToSet["rangeMaxValid"] != null && (bool)needsToSet["rangeMaxValid"])
            {
                Items[1].RangeMaxValid = this.RangeMaxValid;
            }
            if (needsToSet["rangeMinValid"] != null && (bool)needsToSet["rangeMinValid"])
            {
                Items[1].RangeMinValid = this.RangeMinValid;
            }
            if (needsToSet["required"] != null && (bool)needsToSet["required"])
            {
                Items[1].Required = this.Required;
            }
            if (needsToSet["labelAboveEditArea"] != null && (bool)needsToSet["labelAboveEditArea"])
            {
                Items[1].LabelAboveEditArea = this.LabelAboveEditArea;
            }
            // The To label offset goes only to the second box.
            if (needsToSet["toLabelOffset"] != null && (bool)needsToSet["toLabelOffset"])
            {
                Items[1].LabelOffset = this.toLabelOffset;
            }
            #endregion Shared
            
            #endregion For both From and To (Shared)

            #region From

            // From only
            if (needsToSet["fromBind"] != null && (bool)needsToSet["fromBind"])
            {
                // From-only settings follow, each touching Items[0] alone.
                Items[0].Bind = this.FromBind;
            }
            if (needsToSet["fromMoniker"] != null && (bool)needsToSet["fromMoniker"])
            {
                Items[0].Moniker = this.FromMoniker;
            }
            if (needsToSet["fromTabIndex"] != null && (bool)needsToSet["fromTabIndex"])
            {
                Items[0].TabIndex = this.FromTabIndex;
            }
            if (needsToSet["fromLabelBind"] != null && (bool)needsToSet["fromLabelBind"])
            {
                Items[0].LabelBind = this.FromLabelBind;
            }
            if (needsToSet["fromLabelText"] != null && (bool)needsToSet["fromLabelText"])
            {
                Items[0].LabelText = this.fromLabelText;
            }
            if (needsToSet["fromLabelTip"] != null && (bool)needsToSet["fromLabelTip"])
            {
                Items[0].LabelTip = this.FromLabelTip;
            }
            if (needsToSet["fromWidth"] != null && (bool)needsToSet["fromWidth"])
            {
                Items[0].Width = this.FromWidth;
            }
            if (needsToSet["fromID"] != null && (bool)needsToSet["fromID"])
            {
                Items[0].ID = this.FromID;
            }
            #endregion From

            #region To

            // To only
            if (needsToSet["toBind"] != null && (bool)needsToSet["toBind"])
            {
                // To-only settings follow, each touching Items[1] alone.
                Items[1].Bind = this.ToBind;
            }
            if (needsToSet["toMoniker"] != null && (bool)needsToSet["toMoniker"])
            {
                Items[1].Moniker = this.ToMoniker;
            }
            if (needsToSet["toTabIndex"] != null && (bool)needsToSet["toTabIndex"])
            {
                Items[1].TabIndex = this.ToTabIndex;
            }
            if (needsToSet["toLabelBind"] != null && (bool)needsToSet["toLabelBind"])
            {
                Items[1].LabelBind = this.ToLabelBind;
            }
            if (needsToSet["toLabelText"] != null && (bool)needsToSet["toLabelText"])
            {
                Items[1].LabelText = this.ToLabelText;
            }
            if (needsToSet["toLabelTip"] != null && (bool)needsToSet["toLabelTip"])
            {
                Items[1].LabelTip = this.ToLabelTip;
            }
            if (needsToSet["toWidth"] != null && (bool)needsToSet["toWidth"])
            {
                Items[1].Width = this.ToWidth;
            }
            if (needsToSet["toID"] != null && (bool)needsToSet["toID"])
            {
                Items[1].ID = this.ToID;
            }
            #endregion To
        }

        /// <summary>
        /// Needed to make compatible with other modal controls of the same type.
        /// </summary>
        protected override ControlBag getControlBag()
        {
            // Uses the same name as the controltype attribute written in Render.
            return new ControlBag("ipsSearchRangeProxy");
        }

        /// <summary>
        /// Prepares the edit boxes, then writes this control's attributes before the base control
        /// renders. The order matters: Items must be rebuilt before SetControlValues indexes it,
        /// and the boxes must be updated before base.Render writes them out.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // With the parameterless constructor Items starts empty, and this fills it from the
            // child controls before any index is used.
            this.FixVSDesignerBug();
            SetControlValues();

            // General server control attributes are queued first, then the search range attributes
            // are added to the same pending tag.
            ProxyUtils.WriteServerControlsAttributes(this, writer);

            this.WriteHiddenSearchRangeAttributes(writer);
            writer.AddAttribute("controltype", "ipsSearchRangeProxy");
            writer.AddAttribute("class", "ipsProxyControl");
            writer.AddAttribute("isSearchRange", "true");
            // ServerControlUtils.AddPixels is applied to the raw TOP and LEFT style strings.
            writer.AddAttribute("Left", ServerControlUtils.AddPixels(Style["LEFT"]));
            writer.AddAttribute("Top", ServerControlUtils.AddPixels(Style["TOP"]));
            // A bound From box shows its binding name in brackets. For example, FromBind "Price"
            // sets Items[0].Value to "[Price]". An empty binding leaves the existing Value.
            if (!string.IsNullOrEmpty(FromBind))
                Items[0].Value = "[" + FromBind + "]";
            if (!string.IsNullOrEmpty(ToBind))
                Items[1].Value = "[" + ToBind + "]";
            // The base control writes the tag that receives all the queued attributes.
            base.Render(writer);
        }

        #endregion Render

        /// <summary>
        /// Rebuilds Items only when it is empty, collecting each EditBox in Controls in the order
        /// found. The first one found becomes the From box and the second becomes the To box. A
        /// non-empty Items is left as it is.
        /// </summary>
        private void FixVSDesignerBug()
        {
            // When the item list is empty, rebuild it from the child edit boxes.
            if (Items.Count == 0)
            {
                // Controls that are not an EditBox are skipped.
                foreach (Control control in Controls)
                {
                    if (control is EditBox)
                    {
                        Items.Add((EditBox)control);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same preparation as Render, so the saved output reflects every explicitly
        /// assigned proxy value.
        /// </summary>
        public Welririx.Core.Result Save(HtmlTextWriter writer)
        {
            this.FixVSDesignerBug();
            this.SetControlValues();

            // Saving is handed to ProxyUtils.SaveCompositeControl, and its Result is returned
            // unchanged.
            return ProxyUtils.SaveCompositeControl(this, writer);
        }

        /// <summary>
        /// Moves every edit box in Items into Controls. Each element is cast to EditBox by the
        /// foreach.
        /// </summary>
        protected override void CreateChildControls()
        {
            foreach (EditBox child in Items)
            {
                Controls.Add(child);
            }

            // Marks the children as created, so the framework does not call this method again on
            // its own after OnPreRender has called it.
            ChildControlsCreated = true;
        }
    }
}
