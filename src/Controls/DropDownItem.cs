/*
 * Defines the drop-down list items (display text, value, image URL and access id) and a collection
 * that holds them, sorts them by text, keeps them in view state and turns them into a JSON array
 * for the page. The collection saves each item as a four-element object array, and LoadViewState
 * rebuilds items from those arrays. DropDownItem.HasAccess decides which items reach the JSON
 * output. DropDownControlBuilder and DropDownBoxDesigner help ASP.NET parse DropDownBox tags and
 * show a DropDownBox at design time. DropDownExtendedValue and its converter pack a value and
 * display value into a single string and unpack it again.
 */
namespace Welririx.UI.Web.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Security.Permissions;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.Design;
    using System.Web.UI.WebControls;

    /// <summary>
    /// ParseChildren(true) makes inner markup parse as properties rather than child controls, and
    /// ToolboxItem(false) keeps the item off the designer toolbox.
    /// </summary>
    [Serializable]
    [ToolboxData("<{0}:DropDownItem runat=server></{0}:DropDownItem>")]
    [PersistChildren(false)]
    [ParseChildren(true)]
    [ToolboxItem(false)]
    public class DropDownItem : WebControl
    {
        public const string ElementName = "DROPDOWNITEM";

        /// <summary>
        /// The three backing fields start as empty strings, so an item made with the parameterless
        /// constructor returns "" rather than null until it is set.
        /// </summary>
        string m_ImgUrl = "";
        string m_Text = "";
        string m_Value = "";

        [Description("The Image Url to show next to this item.")]
        public string Image
        {
            get { return m_ImgUrl; }
            set { m_ImgUrl = value; }
        }

        [Description("The display text of the item")]
        public string Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        [Description("The value of the item")]
        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        [Category("Access")]
        [Description("The access id required to view this control.")]
        public int ViewAccessId { get; set; }

        /// <summary>
        /// This is evaluated on every read by passing this item and ViewAccessId (0 unless set) to
        /// AccessUtils.HasRight, so a change to ViewAccessId takes effect at once.
        /// </summary>
        internal bool HasAccess
        {
            get { return AccessUtils.HasRight(this, ViewAccessId); }
        }

        #region Display Properties

        /// <summary>
        /// Each override in this region only forwards to the WebControl base property.
        /// Browsable(false) and Bindable(false) hide it from the property grid and data binding,
        /// and Obsolete makes any code that uses it compile with a warning.
        /// </summary>
        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override string AccessKey
        {
            get { return base.AccessKey; }
            set { base.AccessKey = value; }
        }

        [Bindable(false)]
        [Browsable(false)]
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

        [Bindable(false)]
        [Browsable(false)]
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

        [Bindable(false)]
        [Browsable(false)]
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

        [Bindable(false)]
        [Browsable(false)]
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

        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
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

        [Bindable(false)]
        [Browsable(false)]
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

        [Bindable(false)]
        [Browsable(false)]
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

        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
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

        [Bindable(false)]
        [Browsable(false)]
        [Obsolete("This Property is not available for this control")]
        public override Unit Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                base.Width = value;
            }
        }

        [Bindable(false)]
        [Browsable(false)]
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

        [Bindable(false)]
        [Browsable(false)]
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

        #endregion

        /// <summary>
        /// A single shared, stateless instance orders items by Text. The private constructor means
        /// callers must use Instance.
        /// </summary>
        internal class DropDownItemComparer : IComparer
        {
            public static readonly DropDownItemComparer Instance = new DropDownItemComparer();

            private DropDownItemComparer()
            { }

            /// <summary>
            /// Both arguments must be DropDownItem instances. A null entry also fails the is test,
            /// so it throws ArgumentException just as another type does.
            /// </summary>
            public int Compare(object x, object y)
            {
                if (x is DropDownItem && y is DropDownItem)
                    return Compare(x as DropDownItem, y as DropDownItem);
                else
                    throw new ArgumentException("Cannot compare items of this type");
            }
            private int Compare(DropDownItem x, DropDownItem y)
            {
                if (x == null && y == null)
                {
                    return 0;
                }
                else if (x == null && y != null)
                {
                    return -1;
                }
                else if (x != null && y == null)
                {
                    return 1;
                }
                else
                {
                    // Null and empty Text count as the same value, which keeps CompareTo from
                    // being called on a null string. Otherwise the texts go through
                    // string.CompareTo, which uses the current culture. For example, "" against
                    // "Apple" gives a negative result, so blank items sort first.
                    if (string.IsNullOrEmpty(x.Text) && string.IsNullOrEmpty(y.Text))
                        return 0;
                    else if (string.IsNullOrEmpty(x.Text) && !string.IsNullOrEmpty(y.Text))
                        return string.Empty.CompareTo(y.Text);

                    else if (!string.IsNullOrEmpty(x.Text) && string.IsNullOrEmpty(y.Text))
                        return x.Text.CompareTo(string.Empty);

                    else
                        return x.Text.CompareTo(y.Text);
                }
            }
        }

        public DropDownItem()
        { }

        /// <summary>
        /// The arguments are stored as given, so a null here makes the property return null instead
        /// of the "" default.
        /// </summary>
        public DropDownItem(string dispText, string itemValue, string imgUrl)
        {
            m_Text = dispText;
            m_Value = itemValue;
            m_ImgUrl = imgUrl;
        }

        /// <summary>
        /// A new JSONObject is built on each call, holding only the "text" and "value" keys. The
        /// image URL and access id are not written.
        /// </summary>
        public JSONObject GetJSON()
        {
            JSONObject item = new JSONObject();

            // This writes into the item itself, so after the first call a blank Text stays
            // "&nbsp;". Text and later sorting then see that string, not an empty one.
            if (string.IsNullOrWhiteSpace(m_Text))
            {
                m_Text = "&nbsp;";
            }

            item.Add("text", m_Text, true, "");
            item.Add("value", m_Value, true, "");

            return item;
        }
    }

    /// <summary>
    /// Items live in the CollectionBase inner list. The IStateManager members let the collection
    /// store its items as view state and rebuild them on postback.
    /// </summary>
    [Serializable]
    public class DropDownItemCollection : CollectionBase, IStateManager
    {
        /// <summary>
        /// Set by TrackViewState and read back only through IsTrackingViewState.
        /// </summary>
        bool m_Track;

        /// <summary>
        /// The attributes make the designer save the items as inner markup of the owning control.
        /// The getter casts, so it throws if the list holds something that is not a DropDownItem.
        /// </summary>
        [Category("Welririx")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [NotifyParentProperty(true)]
        public DropDownItem this[int index]
        {
            get
            {
                return (DropDownItem)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        public bool IsTrackingViewState
        {
            get
            {
                return m_Track;
            }
        }

        #region IStateManager Members

        public void TrackViewState()
        {
            m_Track = true;
        }

        /// <summary>
        /// Any current items are replaced by the saved list. The state must be an IList holding
        /// DropDownItem objects or the object arrays made by SaveViewState, or the cast in the loop throws.
        /// </summary>
        public void LoadViewState(object state)
        {
            List.Clear();

            // The list may mix the two shapes: an entry that is not an object array is added as an
            // item as it stands, and an array is rebuilt into a new item.
            foreach (object o in (IList)state)
            {
                object[] data = o as object[];
                if (data == null)
                {
                    List.Add((DropDownItem)o);
                    continue;
                }
                // The array order must match SaveViewState: text, value, image, then the boxed int
                // access id. Other WebControl state such as attributes or style is not restored.
                DropDownItem ddi = new DropDownItem((string)data[0], (string)data[1], (string)data[2]);
                ddi.ViewAccessId = (int)data[3];
                List.Add(ddi);
            }
        }

        /// <summary>
        /// This returns a new list holding text, value, image and access id of each item as
        /// object arrays, so the list can be stored as view state.
        /// </summary>
        public object SaveViewState()
        {
            // Items are read in list order, so LoadViewState rebuilds them in the same order.
            ArrayList state = new ArrayList();
            foreach (DropDownItem ddi in List)
            {
                state.Add(new object[] { ddi.Text, ddi.Value, ddi.Image, ddi.ViewAccessId });
            }
            return state;
        }

        #endregion

        public int Add(DropDownItem ddi)
        {
            return List.Add(ddi);
        }

        public void Remove(DropDownItem ddi)
        {
            List.Remove(ddi);
        }

        /// <summary>
        /// The comparer sorts InnerList in place, which skips CollectionBase's OnSet and OnValidate
        /// hooks. It throws if any entry is not a DropDownItem.
        /// </summary>
        public void Sort()
        {
            InnerList.Sort(DropDownItem.DropDownItemComparer.Instance);
        }

        /// <summary>
        /// The array keeps collection order but leaves out every item whose HasAccess is false, so
        /// an empty collection or one where no item has access gives an empty array.
        /// </summary>
        public JSONArray GetJSON()
        {
            JSONArray returnList = new JSONArray();

            foreach (DropDownItem ddi in this)
            {
                if (ddi.HasAccess)
                {
                    returnList.Add(ddi.GetJSON());
                }
            }
            return returnList;
        }
    }

    /// <summary>
    /// Tells the page parser which type a child tag maps to while it builds the owning control.
    /// </summary>
    public class DropDownControlBuilder : ControlBuilder
    {
        public override Type GetChildControlType(string tagName, IDictionary attributes)
        {
            // Any tag whose name ends in "DropDownBox", with or without a prefix, is built as a
            // DropDownBox. Every other tag name returns null.
            if (tagName.EndsWith("DropDownBox"))
            {
                return typeof(DropDownBox);
            }
            return null;
        }
        /// <summary>
        /// The body is empty, so literal text between child tags is dropped instead of being added
        /// to the control tree.
        /// </summary>
        public override void AppendLiteralString(string s)
        {
        }
    }

    public class DropDownBoxDesigner : ControlDesigner
    {
        /// <summary>
        /// Builds a plain HTML table with a label cell and an empty select, placed at the control's
        /// LEFT and TOP style values. A Required box shows a bold red label, and any other box
        /// shows a normal black one.
        /// </summary>
        public override string GetDesignTimeHtml()
        {
            DropDownBox _x = this.Component as DropDownBox;

            string html;
            if (_x.LabelOffset.IsEmpty)
            {
                html = string.Format("<table style = 'position:absolute;left:{5};top:{6};' cellpadding=0 cellspacing=0 width={0} height={1}><td nowrap style='font-Size:9pt;font-weight:{2}'><font face='Arial' color={3}>{4}</td><td width=100%><select style='width:100%'></select></td>",
                      _x.Width, _x.Height, (_x.Required == true) ? "bold" : "normal", (_x.Required == true) ? "Red" : "Black", _x.LabelText, _x.Style["LEFT"], _x.Style["TOP"]);
            }
            else
            {
                // LabelOffset is inserted as argument {2} to set the label cell width, so every
                // later placeholder is one number higher than in the branch above.
                html = string.Format("<table style = 'position:absolute;left:{6};top:{7};' cellpadding=0 cellspacing=0 width={0} height={1}><td nowrap width={2} style='font-Size:9pt;font-weight:{3}'><font face='Arial' color={4}>{5}</td><td width=100%><select style='width:100%'></select></td>",
                     _x.Width, _x.Height, _x.LabelOffset, (_x.Required == true) ? "bold" : "normal", (_x.Required == true) ? "Red" : "Black", _x.LabelText, _x.Style["LEFT"], _x.Style["TOP"]);
            }
            return html;
        }
    }


    /// <summary>
    /// An immutable pair of a stored value and its display text. The TypeConverter attribute lets
    /// TypeDescriptor turn it to and from a single string.
    /// </summary>
    [TypeConverter(typeof(DropDownExtendedValueConverter))]
    public class DropDownExtendedValue
    {
        private string m_Value;
        private string m_DisplayValue;

        public DropDownExtendedValue(string value, string displayValue)
        {
            m_Value = value;
            m_DisplayValue = displayValue;
        }

        public string Value
        {
            get { return m_Value; }
        }

        public string DisplayValue
        {
            get { return m_DisplayValue; }
        }
    }

    /// <summary>
    /// Uses the form "value;display", with '_' and ';' escaped inside each part so that the one ';'
    /// left over is the separator.
    /// </summary>
    internal class DropDownExtendedValueConverter : TypeConverter
    {

        /// <summary>
        /// This returns true when a string can be assigned to sourceType, which covers string
        /// itself and object.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType.IsAssignableFrom(typeof(string));
        }

        /// <summary>
        /// string is sealed, so this is true only when the destination type is string.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return typeof(string).IsAssignableFrom(destinationType);
        }

        /// <summary>
        /// The order undoes Encode: "_s" is turned back into ";" first and "_u" into "_" last. For
        /// example, "a_ub_sc" becomes "a_ub;c" and then "a_b;c".
        /// </summary>
        private static string Decode(string s)
        {
            return s.Replace("_s", ";").Replace("_u", "_");
        }

        /// <summary>
        /// '_' has to be escaped before ';', or the '_' added by "_s" would be escaped again. For
        /// example, "a_b;c" becomes "a_ub;c" and then "a_ub_sc".
        /// </summary>
        private static string Encode(string s)
        {
            return s.Replace("_", "_u").Replace(";", "_s");
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (typeof(DropDownExtendedValue).IsAssignableFrom(value.GetType()))
            {
                DropDownExtendedValue eValue = value as DropDownExtendedValue;
                // Since both parts are encoded, neither holds a raw ';', so the text holds exactly
                // one ';'. For example, value "x;y" with display "z" gives "x_sy;z".
                return string.Format("{0};{1}", Encode(eValue.Value), Encode(eValue.DisplayValue));
            }

            throw new System.NotSupportedException();
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value.GetType().IsAssignableFrom(typeof(string)))
            {
                string text = value as string;
                // Split yields exactly two parts only for text made by ConvertTo. Text without a
                // ";" makes parts[1] fail with an index error, and any part after a second ";" is
                // dropped.
                string[] parts = text.Split(';');
                // Each part is decoded only after the split, so a ';' restored from "_s" cannot be
                // mistaken for the separator.
                parts[0] = Decode(parts[0]);
                parts[1] = Decode(parts[1]);
                return new DropDownExtendedValue(parts[0], parts[1]);
            }

            throw new System.NotSupportedException();
        }
    }


}
