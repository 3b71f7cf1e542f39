/*
 * Holds a markup element that pairs a ControlID with a Bind string, with the inherited styling
 * properties hidden from the designer and Intellisense. A collection of these keeps its view state
 * as ControlID/Bind pairs, so the element objects are rebuilt on load. UCCBuilder turns tags
 * ending in BINDOVER into these elements and drops literal text. A designer draws a placeholder
 * box for a UserControlContainer.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;

namespace Welririx.UI.Web.Controls
{
    [ToolboxItem(false)]
    public class UCCBindOverride : WebControl
    {
        /// <summary>
        /// UCCBuilder matches tag names that end with this text, and the match is case-sensitive.
        /// </summary>
        public const string ElementName = "BINDOVER";

        /// <summary>
        /// Stored with no validation. Only this value and Bind survive a view state round trip
        /// through UCCBindOverrideCollection.
        /// </summary>
        private string m_CtrlId;
        /// <summary>
        /// Override the binding of a child UCC.
        /// </summary>
        public string ControlID
        {
            get
            {
                return m_CtrlId;
            }
            set
            {
                m_CtrlId = value;
            }
        }

        private string m_Bind;
        /// <summary>
        /// Override the binding of a child UCC.
        /// </summary>
        public string Bind
        {
            get
            {
                return m_Bind;
            }
            set
            {
                m_Bind = value;
            }
        }

        #region Irrelevant Properties (override to hide from Intellisense)

        /// <summary>
        /// Each property in this region re-declares the base member with new and forwards to it,
        /// adding attributes that hide it. Code reached through a WebControl reference still uses
        /// the same base property and storage.
        /// </summary>
        [Bindable(false),Browsable(false)]
        public new System.Drawing.Color BackColor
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

        [Bindable(false),Browsable(false)]
        public new System.Drawing.Color BorderColor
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

        [Bindable(false),Browsable(false)]
        public new BorderStyle BorderStyle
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

        [Bindable(false),Browsable(false)]
        public new Unit BorderWidth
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

        [Bindable(false),Browsable(false)]
        public new string CssClass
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
        /// Read-only, like the base Font property.
        /// </summary>
        [Bindable(false),Browsable(false)]
        public new FontInfo Font
        {
            get
            {
                return base.Font;
            }
        }

        [Bindable(false),Browsable(false)]
        public new System.Drawing.Color ForeColor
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

        [Bindable(false),Browsable(false)]
        public new string AccessKey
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

        [Bindable(false),Browsable(false)]
        public new bool EnableViewState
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

        [Bindable(false),Browsable(false)]
        public new short TabIndex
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

        [Bindable(false),Browsable(false)]
        public new string ToolTip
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

        [Bindable(false),Browsable(false)]
        public new bool Visible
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

        [Bindable(false),Browsable(false)]
        public new Unit Height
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

        [Bindable(false),Browsable(false)]
        public new Unit Width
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
       
        #endregion
    }


    /// <summary>
    /// The view state holds each item's ControlID and Bind values, so UCCBindOverride items are
    /// rebuilt on load rather than kept by reference.
    /// </summary>
    public class UCCBindOverrideCollection : System.Collections.CollectionBase, IStateManager
    {
        /// <summary>
        /// Set by TrackViewState and reported by IsTrackingViewState.
        /// </summary>
        private bool m_Track;

        public new UCCBindOverride this[int index]
        {
            get 
            { 
                return (UCCBindOverride)List[index];
            }
            set 
            { 
                // Replaces the item with no type check beyond the parameter type.
                List[index] = value;
            }
        }

        #region IStateManager implementation
        public bool IsTrackingViewState
        {
            get
            {
                return m_Track;
            }
        }

        public void TrackViewState()
        {
            m_Track = true;
        }

        /// <summary>
        /// Replaces all current items. A null state throws, and an item that is neither a
        /// UCCBindOverride nor a ControlID/Bind pair throws InvalidCastException after the
        /// earlier items have already been added.
        /// </summary>
        public void LoadViewState(object state)
        {
            List.Clear();
            System.Collections.IList valueList = (System.Collections.IList)state;
            foreach (object item in valueList)
            {
                // A pair saved by SaveViewState becomes a new UCCBindOverride. An item that is
                // already a UCCBindOverride is kept by reference. A pair with fewer than two
                // entries throws IndexOutOfRangeException.
                string[] pair = item as string[];
                UCCBindOverride BindOverrideItem;
                if (pair != null)
                {
                    BindOverrideItem = new UCCBindOverride();
                    BindOverrideItem.ControlID = pair[0];
                    BindOverrideItem.Bind = pair[1];
                }
                else
                {
                    BindOverrideItem = (UCCBindOverride)item;
                }
                List.Add(BindOverrideItem);
            }
        }

        public object SaveViewState()
        {
            // Returns a copy holding each item's ControlID and Bind, so later changes to the
            // collection do not show up in the saved state object.
            System.Collections.ArrayList state = new System.Collections.ArrayList(List.Count);
            foreach (UCCBindOverride item in List)
            {
                // Example: an item with ControlID "txtName" and Bind "Name" is saved as the array
                // {"txtName", "Name"}. Other properties of the item are not saved.
                state.Add(new string[] { item.ControlID, item.Bind });
            }
            return state;
        }
        #endregion

        public int Add(UCCBindOverride item)
        {
            // Returns the index where the item was placed.
            return List.Add(item);
        }

        public void Remove(UCCBindOverride item)
        {
            List.Remove(item);
        }
    }

    public class UCCBuilder : ControlBuilder
    {
        /// <summary>
        /// A tag ending in BINDOVER becomes a UCCBindOverride, and any other tag gets null.
        /// </summary>
        public override Type GetChildControlType(string tagName, System.Collections.IDictionary attributes)
        {
            if (tagName.EndsWith(UCCBindOverride.ElementName))
            {
                return typeof(UCCBindOverride);
            }
            return null;
        }

        /// <summary>
        /// The body is empty, so all literal text between tags is dropped.
        /// </summary>
        public override void AppendLiteralString(string s)
        {
            // Ignore whitespace
        }
    }

    /// <summary>
    ///   A control that consumes its target in page space, and from which
    ///   a smaller user control is accessed.
    /// </summary>  
    public class UserControlContainerDesigner : System.Web.UI.Design.ControlDesigner
    {
        /// <summary>
        /// Draws a bordered box with overflow hidden, sized and positioned from the container's
        /// Width, Height and LEFT/TOP/POSITION styles, labelled with its type name and client id.
        /// The designed component has to be a UserControlContainer.
        /// </summary>
        public override string GetDesignTimeHtml()
        {
            UserControlContainer _ucc = this.Component as UserControlContainer;
            return
                string.Format("<div style='border:solid black 1px;width:{0};height:{1};left:{2};top:{3};position:{4};overflow:hidden;'>{5}</div>",
                    _ucc.Width, _ucc.Height, _ucc.Style["LEFT"], _ucc.Style["TOP"], _ucc.Style["POSITION"],
                    _ucc.GetType().Name + " ID=" + _ucc.ClientID);
        }

        protected override string GetErrorDesignTimeHtml(Exception e)
        {
            // Shows the exception's full ToString text, including type, message and stack trace,
            // as the design-time markup.
            return e.ToString();
        }
    }
}
