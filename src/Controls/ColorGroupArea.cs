/*
 * Renders a titled group container whose children are placed in a grid of cells. The cells come
 * from positions already assigned, from positions guessed out of each child's LEFT and TOP styles,
 * or are left alone in absolute layout. Render first runs DoAutoLayout, which fills in or checks
 * cell positions and can equalise EditBox widths in each row. SetPositionedControlProperties then
 * resets the styles of children that have a cell. After that, Render writes the outer div through
 * WriteMasterDiv, an optional header that takes the children listed in HeaderButtons out of the
 * body, the grid through WriteChildControlTable, and finally any children still without a cell.
 * One collection serves as Controls, PositionedControls and m_Controls, so removing a child from
 * one removes it from all three.
 */
#undef DEBUG

using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Security;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Designer toolbox markup: a newly dropped instance starts as a 200 by 200 pixel area with a
    /// one-pixel solid black border, a pale background and grid positioning.
    /// </summary>
    [ToolboxData("<{0}:ColorGroupArea style='WIDTH: 200px; HEIGHT: 200px;overflow:visible;' ms_positioning='GridLayout' BorderWidth='1px' BorderStyle='Solid' BorderColor='Black' BackColor='#FFFEF6' runat=server></{0}:ColorGroupArea>")]
    public class ColorGroupArea : Area, IContainerControl
    {
        /// <summary>
        /// Chooses what DoAutoLayout does before rendering. Table guesses grid cells from each
        /// unpositioned child's LEFT and TOP styles. Dynamic requires every non-literal child to
        /// already have a cell and throws otherwise. Absolute changes no positions.
        /// </summary>
        public enum AutoLayoutStyle
        {
            Table = 0,
            Absolute = 1,
            Dynamic = 2,
        }
        public enum TitleBarColor
        {
            NoColor = 0,
            DarkRed,
            DarkBlue,
            Blue,
            LightBlue,
            DarkGreen,
            Green,
            LightGreen,
            DeepPurple,
            DarkPurple,
            Purple,
            LightPurple,
        }


        /// <summary>
        /// Ids of children to lift into the header, rendered in collection order. Each entry is
        /// matched against a child's ID or ClientID. The list is filled directly or from
        /// HeaderButtonStrings by splitting on commas.
        /// </summary>
        protected StringCollection m_HeaderButtons;
        private int m_HeaderButtonOffset;
        protected static readonly int m_iTitleHeight = 18;
        public const string ElementName = "COLORGROUPAREA";

        protected string m_sIconUrl;
        protected string m_sTitle;
        private bool m_bFollowsRightEdge = false;
        private bool m_bFollowsBottomEdge = false;

        private bool m_bExpands = true;

        private bool m_bDebugMode;

        /// <summary>
        /// The single child collection for this control. CreateControlCollection returns it, so
        /// Controls, PositionedControls and m_Controls all refer to the same object and share one
        /// set of grid positions.
        /// </summary>
        protected TableLayoutControlCollection m_Controls;

        protected bool m_bAlignEditBoxSizes;

        /// <summary>
        /// Defaults to Absolute, so no positions are guessed or checked unless LayoutStyle is
        /// changed.
        /// </summary>
        protected ColorGroupArea.AutoLayoutStyle m_eLayoutStyle = AutoLayoutStyle.Absolute;

        /// <summary>
        /// When set, GuessPositions shifts every guessed column one cell to the right, so column 0
        /// receives no guessed control.
        /// </summary>
        protected bool m_bIndentAutoLayout;
        private TitleBarColor m_eTitleBarColor;

        public ColorGroupArea()
        {
            // The collection is created here and handed out later by CreateControlCollection; it
            // is bound to this control as its owner.
            m_Controls = new TableLayoutControlCollection(this);
            m_HeaderButtonOffset = 2;
            m_HeaderButtons = new StringCollection();
        }

        [Category("Appearance")]
        public string Title
        {
            get { return m_sTitle; }
            set { m_sTitle = value; }
        }

        [Category("Appearance")]
        public TitleBarColor TitleColor
        {
            get { return m_eTitleBarColor; }
            set { m_eTitleBarColor = value; }
        }

        [Category("Appearance")]
        public string IconUrl
        {
            get { return m_sIconUrl; }
            set { m_sIconUrl = value; }
        }

        [Category("Layout")]
        public bool IndentAutoLayout
        {
            get { return m_bIndentAutoLayout; }
            set { m_bIndentAutoLayout = value; }
        }

        [Browsable(false)]
        public TableLayoutControlCollection PositionedControls
        {
            get { return m_Controls; }
        }

        [Category("Layout")]
        public bool FollowsRightEdge
        {
            get { return m_bFollowsRightEdge; }
            set { m_bFollowsRightEdge = value; }
        }

        [Category("Layout")]
        public bool FollowsBottomEdge
        {
            get { return m_bFollowsBottomEdge; }
            set { m_bFollowsBottomEdge = value; }
        }

        [Category("Layout")]
        public bool Expands
        {
            get { return m_bExpands; }
            set { m_bExpands = value; }
        }

        [Category("Debug")]
        public bool DebugShowTableLines
        {
            get { return m_bDebugMode; }
            set { m_bDebugMode = value; }
        }

        [Category("Layout")]
        public AutoLayoutStyle LayoutStyle
        {
            get { return m_eLayoutStyle; }
            set { m_eLayoutStyle = value; }
        }

        [Category("Layout")]
        public bool AlignEditBoxSizes
        {
            get { return m_bAlignEditBoxSizes; }
            set { m_bAlignEditBoxSizes = value; }
        }

        [Category("Appearance")]
        [Description("ID's of Header Buttons. Seperate by comma \",\" delimiter")]
        public virtual string HeaderButtonStrings
        {
            get
            {
                // Joins the ids back with commas; an empty collection gives an empty string.
                string[] sHeaderIds = new string[m_HeaderButtons.Count];
                m_HeaderButtons.CopyTo(sHeaderIds, 0);
                return String.Join(",", sHeaderIds);

            }
            set
            {
                // Clearing always comes first, so assigning null or an empty string removes all
                // header buttons. Parts are neither trimmed nor filtered: "ok, cancel" stores "ok"
                // and " cancel", and "a,,b" stores an empty entry between them.
                m_HeaderButtons.Clear();
                if (value != null && value.Length > 0)
                {
                    string[] buttons = value.Split(',');
                    m_HeaderButtons.AddRange(buttons);
                }
            }
        }

        public virtual StringCollection HeaderButtons
        {
            get
            {
                return m_HeaderButtons;
            }
        }

        [Category("Appearance")]
        [Description("The number of pixels between header buttons")]
        public virtual int HeaderButtonOffset
        {
            get
            {
                return m_HeaderButtonOffset;
            }
            set
            {
                m_HeaderButtonOffset = value;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Positions must be settled before SetPositionedControlProperties, because that method
            // only touches children that already have a cell. In Table mode, this call is where
            // those cells are assigned.
            this.DoAutoLayout();
            // Hack: when using defaults colors and images for ColorGroupArea
            // the width of inner controls are not displayed

            this.SetPositionedControlProperties();

            // The bag is registered in the page's command list before any markup is written. The
            // page must implement IWelririxPage, because the direct cast throws otherwise.
            ControlBag bag = new ControlBag("ipsColorGroupArea");

            ((IWelririxPage)this.Page).Commands.Add(bag);
            this.HasControls(m_Controls);
            WriteMasterDiv(writer, bag, ((IWelririxPage)this.Page).ViewId, FollowsBottomEdge, FollowsRightEdge, Expands, Title, false, false);
            // Resolves the window.rctls problem with the ColorGroupArea control:
            // the client object's window.rctls is not getting populated because it was using the width and height mentioned in the css style
            if(m_eLayoutStyle != AutoLayoutStyle.Absolute)
            {
                // Width is cleared here, so in Table and Dynamic modes the header below always
                // gets width 100%; only Absolute mode carries the set width into the header.
                this.Height = Unit.Empty;
                this.Width = Unit.Empty;
            }
            
            // write header
            if (m_sTitle != null)
            {
                // A header is written whenever Title is non-null, even if it is empty. With a null
                // Title the header buttons are never moved out, so they stay among the children
                // and render in the body like any other control.
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "inforFieldSetLabel");
                writer.AddStyleAttribute(HtmlTextWriterStyle.WhiteSpace, "normal");
                if (this.Width.IsEmpty)
                    writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
                else
                    writer.AddAttribute(HtmlTextWriterAttribute.Width, this.Width.ToString());
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                
                #region "header contents"
                // An empty title still produces the header div, so header buttons can appear with
                // no text beside them.
                if (m_sTitle != null && m_sTitle != string.Empty)
                {
                    writer.Write(HtmlUtils.EscapeText(m_sTitle));

                }
                // Header buttons are only processed when ids are listed and the area has children.
                // The settings button markup is written once, ahead of all of them, with an id
                // built from this control's ClientID.
                if (m_HeaderButtons != null && m_HeaderButtons.Count > 0 && Controls.Count > 0)
                {
                    writer.Write($"<div class='inforModuleHeaderRight GroupAreaButtonContainer'><button style='display:none; display:block;' class='inforPanelSettingsButton' tabIndex='0' id='menuButton_{this.ClientID}'><i></i></button></div>");
                    foreach (var headerButtonId in m_HeaderButtons)
                    {
                        Button theButton = null;
                        // The loop does not stop at the first match, so if several children match
                        // an id the last one wins. If that child is not a Button, nothing is
                        // rendered for the id and the child stays in the body.
                        foreach (Control ctl in Controls)
                        {
                            if (ctl.ID == headerButtonId || ctl.ClientID == headerButtonId)
                            {
                                theButton = ctl as Button;
                            }
                        }
                        if (theButton != null)
                        {
                            // remove from the collection so it doesn't show up in the inner body
                            this.Controls.Remove(theButton);
                            theButton.Style["LEFT"] = "";
                            // Because Controls is the same collection as m_Controls, the removed
                            // button is in neither the grid nor the trailing unpositioned pass. It
                            // is given this page explicitly, its LEFT is cleared and it is made
                            // relative, so its old position inside the area does not carry into
                            // the header.
                            theButton.Page = this.Page;
                            theButton.Style["POSITION"] = "relative";
                            // make sure it works like a Design View too
                            theButton.ContainerId = ClientID;

                            writer.AddAttribute(HtmlTextWriterAttribute.Valign, "middle");
                            writer.AddAttribute("isHeaderButton", "true");
                            writer.AddAttribute("CLASS", "welririxColorGroupAreaButton");
                            writer.AddAttribute(HtmlTextWriterAttribute.Id, $"{this.ClientID}_headerImageCell");
                            writer.RenderBeginTag(HtmlTextWriterTag.Span);
                            theButton.RenderControl(writer);
                            writer.RenderEndTag();
                        }
                    }

                }
                #endregion

                writer.RenderEndTag();
            }

            // Children with a cell are written by WriteChildControlTable. The loop after it
            // writes, in collection order, each child still without a cell. In Table mode this
            // includes children whose guessed cell was already taken, and it always includes
            // literal text.
            WriteChildControlTable(this.ClientID, writer, m_Controls); 
            // write un-positioned controls
            foreach (Control c in m_Controls)
            {
                if (m_Controls.GetPositionOf(c) == null)
                {
                    c.RenderControl(writer);
                }
            }
            writer.RenderEndTag(); // the end div    
        }

        protected override ControlCollection CreateControlCollection()
        {
            // Hands ASP.NET the collection built in the constructor instead of a new one, which is
            // what ties Controls to the grid positions.
            return m_Controls;
        }

        /// <summary>
        /// Called from this Render and from ipsTilePanelItem.Render before any output. Edit box
        /// alignment runs after positioning so that it sees the cells guessed in Table mode.
        /// </summary>
        protected void DoAutoLayout()
        {
            if (m_eLayoutStyle == AutoLayoutStyle.Table)
            {
                this.GuessPositions();
            }
            else if (m_eLayoutStyle == AutoLayoutStyle.Dynamic)
            {
                // In Dynamic mode, literal text between tags may stay without a cell. Any other
                // child without one stops rendering with an InvalidOperationException naming its
                // type.
                foreach (Control c in m_Controls.UnpositionedControls)
                {
                    if (c is LiteralControl == false)
                    {
                        throw new InvalidOperationException(string.Format("A control of type {0} did not have its position set.", c.GetType().FullName));
                    }
                }
            }

            if (m_bAlignEditBoxSizes)
                DoAlignEditBoxSizes();

        }

        /// <summary>
        /// Aligns each grid row separately. It takes the largest label offset and the largest text
        /// part (Width minus LabelOffset) among that row's EditBoxes, then gives every EditBox in
        /// the row that label offset and their sum as width. Example: boxes of width 200 with label
        /// 80 and width 150 with label 100 give max label 100 and max text max(120, 50) = 120, so
        /// both become label 100 and width 220. Unit values are truncated to int and their unit
        /// type is not checked.
        /// </summary>
        private void DoAlignEditBoxSizes()
        {
            for (int row = 0; row < m_Controls.RowCount; row++)
            {
                int iMaxLabelWidth = 0;
                int iMaxTextWidth = 0;
                for (int col = 0; col < m_Controls.ColumnCount; col++)
                {
                    EditBox oEditBox = m_Controls.GetAtPosition(col, row) as EditBox;
                    if (oEditBox != null)
                    {
                        int iWidth = (int)oEditBox.Width.Value;
                        int iLabelWidth = (int)oEditBox.LabelOffset.Value;
                        iMaxLabelWidth = Math.Max(iMaxLabelWidth, iLabelWidth);
                        iMaxTextWidth = Math.Max(iMaxTextWidth, iWidth - iLabelWidth);
                    }
                }
                for (int col = 0; col < m_Controls.ColumnCount; col++)
                {
                    EditBox oEditBox = m_Controls.GetAtPosition(col, row) as EditBox;
                    if (oEditBox != null)
                    {
                        oEditBox.LabelOffset = new Unit(iMaxLabelWidth, UnitType.Pixel);
                        oEditBox.Width = new Unit(iMaxLabelWidth + iMaxTextWidth, UnitType.Pixel);
                    }
                }
            }
        }

        /// <summary>
        /// Turns absolute coordinates into grid cells. All LEFT values are gathered and sorted, and
        /// likewise all TOP values. They are grouped into column and row starts, and each control
        /// is then assigned the last start not greater than its own coordinate. Only controls
        /// without a cell are considered, and pre-assigned cells are never overwritten.
        /// </summary>
        private void GuessPositions()
        {
            WebControl[] aUnpositionedControls = m_Controls.UnpositionedControls;
            if (aUnpositionedControls.Length > 0)
            {
                var theColXLevels = new ArrayList();
                var theRowYLevels = new ArrayList();
                foreach (WebControl ctrl in aUnpositionedControls)
                {
                    string psLeft = ctrl.Style["LEFT"];
                    Unit unitLeft = Unit.Parse(psLeft);
                    theColXLevels.Add((int)unitLeft.Value);

                    string psTop = ctrl.Style["TOP"];
                    Unit unitTop = Unit.Parse(psTop);
                    theRowYLevels.Add((int)unitTop.Value);
                }

                theColXLevels.Sort();
                theRowYLevels.Sort();

                {
                    var columnXPositions = new ArrayList();
                    var rowYPositions = new ArrayList();
                    // Starting this far below zero makes the smallest sorted coordinate always
                    // open the first level unless it is itself below -99975.
                    int iLast = -100000;

                    foreach (int oX in theColXLevels)
                    {
                        // A new level opens only when a value lies more than 25 pixels past the
                        // last level opened, and iLast moves only when a level opens. So values
                        // are compared with the first value of the current group. Example: lefts
                        // 10, 30, 40, 200 give starts 10, 40, 200, because 30 is only 20 past 10
                        // while 40 is 30 past it.
                        if (oX - iLast > 25) // 25 pixels = bad kludge
                        {
                            columnXPositions.Add(oX);
                            iLast = oX;
                        }
                    }
                    iLast = -100000;
                    foreach (int oY in theRowYLevels)
                    {
                        if (oY - iLast > 25)
                        {
                            rowYPositions.Add(oY);
                            iLast = oY;
                        }
                    }
                    foreach (WebControl ctrl in aUnpositionedControls)
                    {
                        string psLeft = ctrl.Style["LEFT"];
                        Unit unitLeft = Unit.Parse(psLeft);
                        int iLeft = (int)unitLeft.Value;

                        string psTop = ctrl.Style["TOP"];
                        Unit unitTop = Unit.Parse(psTop);
                        int iTop = (int)unitTop.Value;

                        // Walks down from the last start to the largest start not greater than the
                        // control's coordinate. It ends at index 0 at the latest, since the first
                        // start is the smallest coordinate gathered. With starts 10, 40, 200, a
                        // left of 30 gives column 0 and a left of 45 gives column 1.
                        int iColIndex = columnXPositions.Count - 1;

                        while (((int)columnXPositions[iColIndex]) > iLeft)
                            iColIndex--;

                        int iRowIndex = rowYPositions.Count - 1;

                        while (((int)rowYPositions[iRowIndex]) > iTop)
                            iRowIndex--;

                        if (m_bIndentAutoLayout)
                            iColIndex++;

                        // Arguments are passed as (column, row). If the cell is already taken, the
                        // control stays unpositioned and is rendered after the table.
                        if (m_Controls.GetAtPosition(iColIndex, iRowIndex) == null)
                            m_Controls.SetPosition(ctrl, iColIndex, iRowIndex);
                    }
                }
            }
        }

        /// <summary>
        /// For each child that has a cell, a WebControl is made relative at 0,0 so its old absolute
        /// offsets no longer move it within the grid.
        /// </summary>
        protected void SetPositionedControlProperties()
        {
            foreach (Control ctrl in m_Controls)
            {
                if (m_Controls.GetPositionOf(ctrl) != null)
                {
                    if (ctrl is WebControl)
                    {
                        ((WebControl)ctrl).Style["POSITION"] = "relative";
                        ((WebControl)ctrl).Style["TOP"] = "0px";
                        ((WebControl)ctrl).Style["LEFT"] = "0px";
                    }
                    // Grids, group boxes and user control containers stop following edges
                    // themselves. One that follows the right edge and sits in the last column is
                    // given width 100% instead. Index 0 of GetPositionOf is the column, matching
                    // SetPosition, which takes the column first.
                    if (ctrl is Grid)
                    {
                        ((Grid)ctrl).SuppressFollowsEdge = true;
                        if (((Grid)ctrl).FollowsRightEdge &&
                            m_Controls.GetPositionOf(ctrl)[0] == (this.PositionedControls.ColumnCount - 1))
                            ((Grid)ctrl).Width = new Unit("100%");
                    }
                    if (ctrl is GroupBox)
                    {
                        ((GroupBox)ctrl).SuppressFollowsEdge = true;
                        if (((GroupBox)ctrl).FollowsRightEdge &&
                            m_Controls.GetPositionOf(ctrl)[0] == (this.PositionedControls.ColumnCount - 1))
                            ((GroupBox)ctrl).Width = new Unit("100%");
                    }
                    if (ctrl is UserControlContainer)
                    {
                        ((UserControlContainer)ctrl).SuppressFollowsEdge = true;
                        if (((UserControlContainer)ctrl).FollowsRightEdge &&
                            m_Controls.GetPositionOf(ctrl)[0] == (this.PositionedControls.ColumnCount - 1))
                            ((UserControlContainer)ctrl).Width = new Unit("100%");
                    }
                }
            }
        }

        #region Obsoleted properties
        /// <summary>
        /// This property is not used
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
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
        /// This property is not used
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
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
        /// This property is not used
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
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
        /// This property is not used
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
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
        /// This property is not used
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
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
        /// This property is not used
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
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
        /// This property is not used
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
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
        /// This property is not used
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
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
        /// This property is not used
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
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

        /// <summary>
        /// This property is not used
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
        public override FontInfo Font
        {
            get
            {
                return base.Font;
            }
        }

        /// <summary>
        /// This property is not used
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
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
        /// This property is not used
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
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

        /// <summary>
        /// This property is not used
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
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

        /// <summary>
        /// This property is not used
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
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
        /// Forwards to Title, so both names read and write the same field.
        /// </summary>
        [Browsable(false)]
        [Obsolete("Use Title property instead", false)]
        public string GroupBoxTitle
        {
            get
            {
                return this.Title;
            }

            set
            {
                this.Title = value;
            }
        }

        [Obsolete("use m_sTitle field instead")]
        protected string m_GroupBoxTitle
        {
            get
            {
                return m_sTitle;
            }
        }

        [Obsolete("use m_iTitleHeight field instead")]
        protected int m_HeaderHeight
        {
            get
            {
                return m_iTitleHeight;
            }
        }

        [Obsolete("use m_sIconUrl field instead")]
        protected string m_IconUrl
        {
            get
            {
                return m_sIconUrl;
            }
        }

        [Browsable(false)]
        [Obsolete("Use LayoutStyle property instead", false)]
        public bool AutoLayout
        {
            get
            {
                // Reports true only for Table, so Dynamic reads as false. Setting true selects
                // Table and setting false selects Absolute, which discards a Dynamic setting.
                return m_eLayoutStyle == AutoLayoutStyle.Table;
            }
            set
            {
                m_eLayoutStyle = value ? ColorGroupArea.AutoLayoutStyle.Table : ColorGroupArea.AutoLayoutStyle.Absolute;
            }
        }
        #endregion
    }
}
