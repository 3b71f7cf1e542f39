/*
 * Server control that lays out exactly two GroupBox children as the panes of a client-side
 * splitter. At render time it picks the two group boxes from its child controls and orders them by
 * their LEFT style, so the smaller offset becomes the left pane. It then forces both panes to fill
 * vertically with no padding and zero offsets. Access rights are checked next: a missing read
 * right suppresses all output, and a missing write right disables edit controls throughout the
 * subtree. Finally it queues a ControlBag of layout settings on the page's Commands for client
 * script and writes an outer DIV holding each pane in its own DIV.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace Welririx.UI.Web.Controls
{
	[ToolboxData("<{0}:Splitter style='WIDTH: 200px; HEIGHT: 200px;overflow:visible;' ms_positioning='GridLayout' BorderWidth='1px' BorderStyle='Solid' BorderColor='Black' BackColor='#FFFEF6' runat=server></{0}:Splitter>")]
	public class Splitter : System.Web.UI.WebControls.Panel, IContainerControl
	{
		public const string ElementName = "SPLITTER";

		/// <summary>
		/// These sizes are set at construction, so width or height values assigned later from
		/// markup or the designer replace them.
		/// </summary>
		public Splitter()
		{
			Height = Unit.Parse("200px");
			Width = Unit.Parse("400px");
			IsFullScreen = false;
			m_FollowsRightEdge = false;
			m_FollowsBottomEdge = false;
		}

		#region Properties

        /// <summary>
        /// Browsable(false) hides this pass-through from the property grid, and Obsolete makes the
        /// compiler warn on code that uses it through Splitter. The value still reaches the base
        /// Panel unchanged, and the same pattern repeats for the styling and behaviour properties
        /// below.
        /// </summary>
        [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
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
        [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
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
        [Browsable(false), Obsolete("This Property is not available for this control"), Bindable(false)]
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
        [Bindable(false), Obsolete("This Property is not available for this control"), Browsable(false)]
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
        [Bindable(false), Obsolete("This Property is not available for this control"), Browsable(false)]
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
        [Bindable(false), Obsolete("This Property is not available for this control"), Browsable(false)]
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
        /// Only a getter is overridden because the base Font property is read-only; its settings
        /// change through the returned FontInfo.
        /// </summary>
        [Obsolete("This Property is not available for this control"), Bindable(false), Browsable(false)]
        public override System.Web.UI.WebControls.FontInfo Font
        {
            get
            {
                return base.Font;
            }
        }
        [Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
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

        [Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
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
        [Browsable(false), Obsolete("This Property is not available for this control"), Bindable(false)]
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
        [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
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
        [Bindable(false), Browsable(false), Obsolete("This Property is not available for this control")]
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
        [Bindable(false), Obsolete("This Property is not available for this control"), Browsable(false)]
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
        [Browsable(false), Obsolete("This Property is not available for this control"), Bindable(false)]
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
        [Browsable(false), Obsolete("This Property is not available for this control"), Bindable(false)]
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
        [Browsable(false), Obsolete("This Property is not available for this control"), Bindable(false)]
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

		/// <summary>
		/// Position to doc the splitter.  This side will stay fixed
		/// when the window resizes
		/// </summary>
		[Category("Appearance")]
		[Description("Position to doc the splitter.  This side will stay fixed when the window resizes")]
		public DockPosition Dock
		{
			get
			{
				return _dock;
			}
			set
			{
				_dock = value;
			}
		}


		/// <summary>
		/// Indicates whether or not to use the full screen for this
		/// splitter box.
		/// </summary>
		[Category("Appearance")]
		[Description("Whether or not to use the full screen for this Splitter Box.")]
		public bool IsFullScreen
		{
			get
			{
				// When true and the splitter has a position style, Render ignores left and top and
				// places it absolutely at 0,0. The flag is also sent to the client as fullScreen.
				return m_IsFullScreen;
			}
			set
			{
				m_IsFullScreen = value;
			}
		}

		/// <summary>
		/// Specifies whether this form element follows the edge of its container.
		/// </summary>
		[Category("Appearance")]
		[Description("Whether this control occupies the remainder of the horizontal space in the containing control")]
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
		[Category("Appearance")]
		[Description("Whether this control occupies the remainder of the vertical space in the containing control")]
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
		/// The initial width in pixels of the left pane of a splitter.
		/// </summary>
		[Category("Appearance")]
		[Description("The initial width of the left pane of the splitter.")]
		public Unit InitialLeftSideWidth 
		{
			get
			{
				// Sent to the client as initialWidth in its Unit string form, for example "100px"
				// by default.
				return m_initialLeftWidth;
			}
			set
			{
				m_initialLeftWidth = value;
			}
		}

		/// <summary>
		/// The left side group box
		/// </summary>
		[Obsolete("The contained group boxes of the splitter are determined from the contained controls.")]
		[Browsable(false)]
		public string LeftSideGroupBox
		{
			get
			{
				return m_LeftSideGroupBoxID;
			}
			set
			{
				m_LeftSideGroupBoxID = value;
			}
		}

		/// <summary>
		/// The right side group box
		/// </summary>
		[Obsolete("The contained group boxes of the splitter are determined from the contained controls.")]
		[Browsable(false)]
		public string RightSideGroupBox
		{
			get
			{
				return m_RightSideGroupBoxID;
			}
			set
			{
				m_RightSideGroupBoxID = value;
			}
		}

		/// <summary>
		/// Read access from this splitter
		/// </summary>
		[Category("Access Control")]
		[Description("Limit visibility of this Splitter Box to users who have the specified access right")]
		public int ReadAccessID
		{
			get
			{
				// Zero means no check. Any other value must be granted by AccessUtils.HasRight, or
				// Render writes nothing at all.
				return m_ReadAccessID;
			}
			set
			{
				m_ReadAccessID = value;
			}
		}
		/// <summary>
		/// Write access from this splitter
		/// </summary>
		[Category("Access Control")]
		[Description("Limit the ability of editing this Splitter Box to users who have the specified access right")]
		public int WriteAccessID
		{
			get
			{
				// Zero means no check. Otherwise, a user lacking the right still sees the
				// splitter, but its edit controls are disabled.
				return m_WriteAccessID;
			}
			set
			{
				m_WriteAccessID = value;
			}
		} 

		#endregion

		#region Private Functions

		/// <summary>
		/// Disables EditBox, CheckBox and DropDownBox instances. It descends into the children of
		/// every control, matched or not, so edit controls nested at any depth inside the group
		/// boxes are reached.
		/// </summary>
		private void DenyWriteAccessRecursive(Control control)
		{
			if (control is EditBox)
			{
				((EditBox)control).Enabled = false;
			}
			else if (control is CheckBox)
			{
				((CheckBox)control).Enabled = false;
			}
			else if (control is DropDownBox)
			{
				((DropDownBox)control).Enabled = false;
			}
			foreach(Control c in control.Controls)
				DenyWriteAccessRecursive(c);
		}
		/// <summary>
		/// Requires exactly two GroupBox children and throws ArgumentException naming the splitter
		/// ID for zero, one, or more than two. Non-GroupBox children are not written by this
		/// method.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			ControlBag controlBag = new ControlBag("ipsSplitter");
			GroupBox theLeftGBX = null;
			GroupBox theRightGBX = null;
			// The first two group boxes in Controls order become provisional left and right panes;
			// a third throws at once.
			foreach(Control c in Controls)
			{
				if(c is GroupBox)
				{
					if(theLeftGBX == null)
					{
						theLeftGBX = (GroupBox)c;
					}
					else if(theRightGBX == null)
					{
						theRightGBX = (GroupBox)c;
					}
					else
					{
						throw new ArgumentException("More than 2 group boxes in the splitter " + ID);
					}
				}
			}
			if(theLeftGBX == null)
			{
				throw new ArgumentException("No group boxes found in splitter " + ID);
			}
			if(theRightGBX == null)
			{
				throw new ArgumentException("Less than 2 group boxes found in splitter " + ID);
			}
			// A missing LEFT style counts as 0; otherwise only the number is used, so "120px"
			// gives 120. Example: boxes added with LEFT 300px and then 10px are swapped, making
			// the 10px box the left pane. Equal offsets keep Controls order.
			double leftLeft = theLeftGBX.Style["LEFT"] == null ? 0: Unit.Parse(theLeftGBX.Style["LEFT"]).Value;
			double rightLeft = theRightGBX.Style["LEFT"] == null ? 0: Unit.Parse(theRightGBX.Style["LEFT"]).Value;
			if(rightLeft < leftLeft)
			{
				GroupBox temp = theLeftGBX;
				theLeftGBX = theRightGBX;
				theRightGBX = temp;
			}
			// Both panes are moved to the splitter's origin and made to follow the bottom edge.
			// Only the right pane follows the right edge, so it takes the remaining width. These
			// changes happen before the access check, so they apply even when nothing is rendered.
			theLeftGBX.FollowsRightEdge = false;
			theLeftGBX.FollowsBottomEdge = true;
			theLeftGBX.RemoveContentPadding = true;
			theLeftGBX.Style[HtmlTextWriterStyle.Left] = "0px";
			theLeftGBX.Style[HtmlTextWriterStyle.Top] = "0px";
			theRightGBX.FollowsRightEdge = true;
			theRightGBX.FollowsBottomEdge = true;
			theRightGBX.RemoveContentPadding = true;
			theRightGBX.Style[HtmlTextWriterStyle.Left] = "0px";
			theRightGBX.Style[HtmlTextWriterStyle.Top] = "0px";
			// The read check comes first. When it fails, Render returns before queuing commands or
			// writing markup, and the write check is never consulted.
			if((ReadAccessID != 0) && (!AccessUtils.HasRight(this, ReadAccessID)))
				return;
			else if((WriteAccessID != 0) && (!AccessUtils.HasRight(this, WriteAccessID)))
				DenyWriteAccessRecursive(this);
			// Position entries are sent only when the control has a non-empty position style;
			// otherwise the bag carries no position, left or top.
			if((Style["position"] != null) && (Style["position"].Length > 0))
			{
				if(IsFullScreen)
				{
					controlBag.Add("position", "absolute", true);
					controlBag.Add("left", "0px", true);
					controlBag.Add("top", "0px", true);
				}
				else
				{
					controlBag.Add("position", Style["position"], true);
					controlBag.Add("left", ServerControlUtils.AddPixels(Style["left"]), true);
					controlBag.Add("top", ServerControlUtils.AddPixels(Style["top"]), true);
				}
			}

			// Width and Height become minimum sizes on the client; with the constructor's values
			// these are "400px" and "200px".
			controlBag.Add("min-width", Width.ToString(), true);
			controlBag.Add("min-height", Height.ToString(), true);
			// The page must implement IWelririxPage, or this cast throws InvalidCastException.
			string viewId = ((IWelririxPage)Page).ViewId;
			controlBag.Add("vid", viewId, true);
			controlBag.Add("fixedSide", _dock.ToString().ToLower(), true);
			controlBag.Add("initialWidth", m_initialLeftWidth.ToString(), true);
			// isSplitterOuter and fullScreen are sent as booleans, while the other entries are
			// strings.
			controlBag.Add("isSplitterOuter", true, true);
			controlBag.Add("fullScreen", m_IsFullScreen, true);
			controlBag.Add("totalHeight", Height.ToString(), true);
			controlBag.Add("id", ClientID, true);
			// The ClientIDs are taken after the LEFT-based swap, so gbLeft and gbRight match the
			// order in which the pane DIVs are written below.
			controlBag.Add("gbLeft", theLeftGBX.ClientID, true);
			controlBag.Add("gbRight", theRightGBX.ClientID, true);
			
			((IWelririxPage)Page).Commands.Add(controlBag);
			// The id is queued before the outer DIV opens, so it lands on that DIV; the two inner
			// DIVs carry no attributes.
			output.AddAttribute("id", ClientID);
			output.RenderBeginTag("DIV");
			output.RenderBeginTag(HtmlTextWriterTag.Div);
			// Each pane renders inside its own DIV. The three RenderEndTag calls must stay paired
			// with the three RenderBeginTag calls.
			theLeftGBX.RenderControl(output);
			output.RenderEndTag();
			output.RenderBeginTag(HtmlTextWriterTag.Div);
			theRightGBX.RenderControl(output);
			output.RenderEndTag();
			output.RenderEndTag();
		}
		#endregion

		#region Private Member Variables
		private bool m_IsFullScreen;
		private int m_ReadAccessID;
		private int m_WriteAccessID;
		private Unit m_initialLeftWidth = Unit.Parse("100px");
		#endregion

		#region old Private Members

		/// <summary>
		/// Starts at the enum's zero value; Render sends its lowercased name as fixedSide.
		/// </summary>
		private DockPosition _dock;
		private string m_LeftSideGroupBoxID = "";
		private string m_RightSideGroupBoxID = "";

		/// <summary>
		/// whether control follows right and/or bottom edge
		/// </summary>
		private bool	m_FollowsRightEdge;
		private bool	m_FollowsBottomEdge;

        #endregion
    }
}
