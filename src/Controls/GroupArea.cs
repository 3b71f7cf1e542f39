using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Web;
using System.Web.UI.WebControls;

using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Control collection which supports 2d layout positioning.
    /// </summary>
    public class TableLayoutControlCollection : ControlCollection
    {

        #region Fields
        // Dictionary which stores positions of each control
        // Sparse, as only those controls that have been positioned
        // have listings here.
        IDictionary m_oPositionLookup;
        // Dictionary of controls which still need their positions assigned
        IDictionary m_oUnpositionedControls;
        // 2-D grid of controls for fast position based lookups
        System.Web.UI.Control[,] m_oControlsLookup;
        // Keeps track of the number of columns in use
        // (can't just check the array, since the array is generated on the fly by
        // appending all added and positioned controls)
        int m_iColCount;
        // Keeps track of the number of rows in use
        int m_iRowCount;
        #endregion

        #region Internal methods
        /// <summary>
        /// Grows the lookup array, at least doubling the current size on a needed axis, so repeated
        /// appends do not reallocate each time. The counts are not changed here.
        /// </summary>
        void EnsureSize(int iCol, int iRow)
        {
            bool bResize = false;

            // Calculate current size
            int iCurColCount = m_oControlsLookup.GetLength(0);
            int iCurRowCount = m_oControlsLookup.GetLength(1);

            // Calculate required size
            int iRequiredColCount = iCol + 1;
            int iRequiredRowCount = iRow + 1;

            int iNewColCount = iCurRowCount;
            int iNewRowCount = iCurColCount;

            if (iRequiredColCount > iCurColCount)
            {
                iNewRowCount = Math.Max(iRequiredColCount, iCurColCount * 2);
                bResize = true;
            }

            if (iRequiredRowCount > iCurRowCount)
            {
                iNewColCount = Math.Max(iRequiredRowCount, iCurRowCount * 2);
                bResize = true;
            }

            if (bResize)
            {
                System.Web.UI.Control[,] arNewControlsLookup = new System.Web.UI.Control[iNewRowCount, iNewColCount];
                // Only the used region, the column count by the row count, is copied. Cells
                // outside it are known to be null.
                for (int x = 0; x < m_iColCount; x++)
                {
                    for (int y = 0; y < m_iRowCount; y++)
                    {
                        arNewControlsLookup[x, y] = m_oControlsLookup[x, y];
                    }
                }

                m_oControlsLookup = arNewControlsLookup;
            }
        }

        void SetPositionInternal(System.Web.UI.Control oChild, int iColumn, int iRow)
        {
            // The occupancy check runs before any change to the grid or the lookups. If it throws,
            // the grid is unchanged, but the control already added by AddAtPosition stays in the
            // collection as unpositioned.
            AssertNotOccupied(oChild, iColumn, iRow);

            EnsureSize(iColumn, iRow);
            // Clears any earlier cell of this control so that it occupies one cell only.
            // RemovePositionInternal re-adds the control to the unpositioned set, so the removal
            // from that set must come after this call.
            RemovePositionInternal(oChild);

            m_oControlsLookup[iColumn, iRow] = oChild;
            m_oPositionLookup[oChild] = new int[] { iColumn, iRow };

            // Counts only grow here. Placing at column 3, row 5 makes the counts at least 4 and 6.
            m_iRowCount = Math.Max(m_iRowCount, iRow + 1);
            m_iColCount = Math.Max(m_iColCount, iColumn + 1);
            m_oUnpositionedControls.Remove(oChild);
        }

        void AssertNotOccupied(System.Web.UI.Control oChild, int iColumn, int iRow)
        {
            bool bOccupied = false;
            System.Web.UI.Control oOccupant = null;

            // If already out of bounds, obviously not taken
            if (iRow < m_iRowCount && iColumn < m_iColCount)
            {
                oOccupant = m_oControlsLookup[iColumn, iRow];

                // If something already there and not to be replaced by new item..
                if (oOccupant != null && oOccupant != oChild)
                    bOccupied = true;
            }
            if (bOccupied)
            {
                throw new InvalidOperationException(
                    String.Format("Attempt to position a control {2} at ({0},{1}): there is already another control {3} there.",
                        iColumn, iRow, oChild.GetType().FullName, oOccupant.GetType().FullName));
            }
        }

        /// <summary>
        /// Drops trailing columns that hold no control, then drops trailing rows within the
        /// remaining columns. For example, with controls at (0,0) and (2,1), removing (2,1) leaves
        /// ColumnCount 1 and RowCount 1. Empty rows and columns in the middle are kept.
        /// </summary>
        void ResetCounts()
        {
            // Shrink the number of columns if
            // we've eliminated all controls from the last column..
            while (m_iColCount > 0)
            {
                bool bEmptyColumn = false;

                for (int y = 0; y < m_iRowCount; y++)
                {
                    // found a control, so no, this column isn't empty
                    if (m_oControlsLookup[m_iColCount - 1, y] != null)
                    {
                        bEmptyColumn = true;
                        break;
                    }
                }

                // We didn't find a control on this iteration,
                // so continue checking previous and successive columns
                if (bEmptyColumn == false)
                    m_iColCount--;
                else
                    break;
            }

            // Shrink the number of rows if..
            while (m_iRowCount > 0)
            {
                bool bEmptyRow = false;

                for (int x = 0; x < m_iColCount; x++)
                {
                    // Found a control, so no, this row isn't empty
                    if (m_oControlsLookup[x, m_iRowCount - 1] != null)
                    {
                        bEmptyRow = true;
                        break;
                    }
                }

                // We didn't find a control on this iteration,
                // so continue checking previous and successive rows
                if (bEmptyRow == false)
                    m_iRowCount--;
                else
                    break;
            }
        }

        void RemovePositionInternal(System.Web.UI.Control oChild)
        {
            // Assuming lookup services are somewhat quicker than a linear search..
            int[] iPosition = (m_oPositionLookup[oChild]) as int[];
            // A control that was never positioned has no entry here, so the grid and the counts
            // are left alone.
            if (iPosition != null)
            {
                m_oPositionLookup.Remove(oChild);
                m_oControlsLookup[iPosition[0], iPosition[1]] = null;
                ResetCounts();
            }

            // Only WebControls are tracked as unpositioned, which lets UnpositionedControls cast
            // the keys to WebControl.
            if (oChild is System.Web.UI.WebControls.WebControl)
                m_oUnpositionedControls[oChild] = oChild;
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Creates a control collection with the specified control as the owner.
        /// </summary>
        public TableLayoutControlCollection(System.Web.UI.Control owner)
            : base(owner)
        {
            m_oPositionLookup = new System.Collections.Specialized.HybridDictionary();
            m_oUnpositionedControls = new System.Collections.Specialized.HybridDictionary();
            m_oControlsLookup = new System.Web.UI.Control[0, 0];
            m_iRowCount = 0;
            m_iColCount = 0;
        }
        #endregion

        #region Overidden Base Methods

        /// <summary>
        /// Adds a control to the controls collection at no position.
        /// </summary>
        public override void Add(System.Web.UI.Control child)
        {
            base.Add(child);

            if (child is System.Web.UI.WebControls.WebControl)
                m_oUnpositionedControls[child] = child;
        }

        /// <summary>
        /// Adds a control to the controls collection with no position at the specified index
        /// </summary>
        public override void AddAt(int index, System.Web.UI.Control child)
        {
            base.AddAt(index, child);
            if (child is System.Web.UI.WebControls.WebControl)
                m_oUnpositionedControls[child] = child;
        }
        #endregion

        private int GetNextRow(int column)
        {
            int row = 0;
            if (column < m_oControlsLookup.GetLength(0))
            {
                int numRows = m_oControlsLookup.GetLength(1);
                row = numRows;
                for (int i = 0; i < numRows; i++)
                {
                    if (m_oControlsLookup[column, i] == null)
                    {
                        row = i;
                        break;
                    }
                }
            }
            return row;
        }
        /// <summary>
        /// Adds a control to the controls collection
        /// </summary>
        public void AddAtPosition(System.Web.UI.Control oChild, int iColumn)
        {
            // The IndexOf check keeps a control from being added twice. Add runs before
            // positioning, so Add first records the control as unpositioned and
            // SetPositionInternal then clears that.
            if (this.IndexOf(oChild) < 0)
            {
                this.Add(oChild);
                // Finds the first empty row in the column. For example, with rows 0 and 1 filled
                // and row 2 empty, the control goes to row 2. A column past the grid's width
                // yields row 0, and a full column yields the grid's current row length.
                int row = GetNextRow(iColumn);
                SetPositionInternal(oChild, iColumn, row);
            }
            else
            {
                throw new System.InvalidOperationException(String.Format("Attempt to add a {1} at ({0}): the control is already in the list.", iColumn, oChild.GetType().FullName));
            }
        }

        /// <summary>
        /// Adds a control to the controls collection
        /// </summary>
        public void AddAtPosition(System.Web.UI.Control oChild, int iColumn, int iRow)
        {
            if (this.IndexOf(oChild) < 0)
            {
                this.Add(oChild);
                SetPositionInternal(oChild, iColumn, iRow);
            }
            else
            {
                throw new System.InvalidOperationException(String.Format("Attempt to add a {2} at ({0},{1}): the control is already in the list.", iColumn, iRow, oChild.GetType().FullName));
            }
        }

        /// <summary>
        /// Removes the specified control from the collection
        /// </summary>
        public override void Remove(System.Web.UI.Control value)
        {
            // The position is cleared before the base removal while the control is still known to
            // the collection. The unpositioned entry that RemovePositionInternal re-adds is
            // dropped right after.
            RemovePositionInternal(value);
            m_oUnpositionedControls.Remove(value);
            base.Remove(value);
        }

        /// <summary>
        /// Removes the control at the specified index
        /// </summary>
        public override void RemoveAt(int index)
        {
            // this[index] is read before base.RemoveAt, because afterwards the index refers to a
            // different control.
            RemovePositionInternal(this[index]);
            m_oUnpositionedControls.Remove(this[index]);
            base.RemoveAt(index);
        }

        /// <summary>
        /// Returns the child control in the specified column/row.
        /// </summary>
        /// <param name="iRow">Row of child control to retrieve.</param>
        /// <param name="iCol">Column of child control to retrieve.</param>
        public System.Web.UI.Control GetAtPosition(int iCol, int iRow)
        {
            // Out-of-range or negative coordinates return null instead of throwing.
            if (iCol >= m_iColCount || iRow >= m_iRowCount || iRow < 0 || iCol < 0)
                return null;
            return m_oControlsLookup[iCol, iRow];
        }

        /// <summary>
        /// Gets the column and row of the specified control
        /// </summary>
        public int[] GetPositionOf(System.Web.UI.Control oChild)
        {
            // Returns null for controls that have no position. Otherwise it is a two-element array
            // holding column, then row.
            return (m_oPositionLookup[oChild]) as int[];
        }

        /// <summary>
        /// Returns the number of rows currently in use
        /// </summary>
        public int RowCount
        {
            get
            {
                return m_iRowCount;
            }
        }

        /// <summary>
        /// Returns the number of columns currently in use
        /// </summary>
        public int ColumnCount
        {
            get
            {
                return m_iColCount;
            }
        }

        /// <summary>
        /// Adds a collection of existing controls as a new row
        /// in the control collection.
        /// </summary>
        /// <param name="oControls">Array of controls to add to row.</param>
        /// <returns>The index of the newly added row.</returns>
        public int AddControlRow(params System.Web.UI.Control[] oControls)
        {
            // The row number is the current RowCount, so the controls go into a new row after all
            // the used ones. Null entries leave their column empty in that row.
            int iRow = m_iRowCount;
            for (int i = 0; i < oControls.Length; i++)
            {
                System.Web.UI.Control oControl = oControls[i];
                if (oControl != null)
                    this.AddAtPosition(oControl, i, iRow);
            }
            // The row count is advanced even if every entry is null, so an all-null call still
            // reserves an empty row. For example, with RowCount 2, AddControlRow(null) returns 2
            // and RowCount becomes 3.
            EnsureSize(0, iRow);
            m_iRowCount = iRow + 1;
            return iRow;
        }

        /// <summary>
        /// Adds a collection of existing controls as a new column
        /// in the control collection.
        /// </summary>
        public int AddControlColumn(params System.Web.UI.Control[] oControls)
        {
            int iCol = m_iColCount;
            for (int i = 0; i < oControls.Length; i++)
            {
                System.Web.UI.Control oControl = oControls[i];
                if (oControl != null)
                    this.AddAtPosition(oControl, iCol, i);
            }
            // Like AddControlRow, this reserves the column even when every entry is null.
            EnsureSize(iCol, 0);
            m_iColCount = iCol + 1;
            return iCol;
        }

        public System.Web.UI.WebControls.WebControl[] UnpositionedControls
        {
            get
            {
                // Returns a snapshot array, so later adds or positioning do not change an array
                // already handed out.
                System.Web.UI.WebControls.WebControl[] oCloneOfControlsList = new System.Web.UI.WebControls.WebControl[m_oUnpositionedControls.Count];
                m_oUnpositionedControls.Keys.CopyTo(oCloneOfControlsList, 0);
                return oCloneOfControlsList;
            }
        }

        /// <summary>
        /// Sets the control position of an existing control
        /// </summary>
        public void SetPosition(System.Web.UI.Control control, int iCol, int iRow)
        {
            // Only controls already in the collection can be positioned. Use AddAtPosition for new
            // ones.
            if (!this.Contains(control))
            {
                throw new System.ArgumentException(String.Format("Attempt to set the position of a {0}; the control is not in the controls collection.", control.GetType().FullName));
            }
            this.SetPositionInternal(control, iCol, iRow);
        }

    }

    /// <summary>
    /// Container/grouping area for other elements
    /// </summary>
    [System.Web.UI.ToolboxData("<{0}:TableLayoutGroup style='WIDTH: 200px; HEIGHT: 200px;overflow:visible;' ms_positioning='GridLayout' BorderWidth='1px' BorderStyle='Solid' BorderColor='Black' BackColor='#FFFEF6' runat=server></{0}:TableLayoutGroup >")]
    [Obsolete ("Use GroupArea class instead")]
    public class TableLayoutGroup : GroupArea
    {
        public TableLayoutGroup() { }
    }

    /// <summary>
    /// Container which groups controls in a fieldset with an optional, collapsible header.
    /// </summary>
    [System.Web.UI.ToolboxData("<{0}:GroupBox style='WIDTH: 200px; HEIGHT: 200px;overflow:visible;' ms_positioning='GridLayout' BorderWidth='1px' BorderStyle='Solid' BorderColor='Black' BackColor='#FFFEF6' runat=server></{0}:GroupBox>")]
    public class GroupBox : System.Web.UI.WebControls.Panel, IContainerControl
    {
        /// <summary>
        /// The header image size and header height are fixed pixel values. m_HeaderHeight starts at
        /// GroupBoxHeaderHeight.
        /// </summary>
        public static readonly int HeaderImageSize = 130;
        public static readonly int GroupBoxHeaderHeight = 18;
        public const string ElementName = "GROUPBOX";

        protected string m_GroupBoxTitle;
        protected int m_HeaderHeight = GroupBoxHeaderHeight;
        private int m_ReadAccessID;
        private int m_WriteAccessID;
        private bool m_CanMinimize;
        private bool m_HasHeader;
        private bool m_HeaderButtonsShowMinimized = true;
        protected bool m_IsGroupArea;
        protected string m_IconUrl;
        private string m_CollapseTitleControl;
        private StringCollection m_HeaderButtons;
        private int m_HeaderButtonOffset;
        private bool m_StartMaximized;
        private bool m_FollowsRightEdge;
        private bool m_FollowsBottomEdge;
        private bool m_SuppressFollowsEdge;
        private bool m_FixedSize;
        private bool m_RemoveContentPadding;
        private string m_Overflow = "visible";
        #region Constructors
        public GroupBox()
        {
            // Setup the default size for this control
            this.Height = 200;
            this.Width = 400;
            m_GroupBoxTitle = "Contoso Group Box";
            m_CollapseTitleControl = "";
            m_CanMinimize = true;
            m_HasHeader = true;
            m_StartMaximized = true;
            m_FollowsRightEdge = false;
            m_FollowsBottomEdge = false;
            m_HeaderButtonOffset = 2;
            m_HeaderButtons = new StringCollection();
            this.ShowBorder = true;
        }
        #endregion

        #region Public Properites
        /// <summary>
        /// Title for the groupbox
        /// </summary>
        [Category("Appearance"),
        Description("The title for the group box.  If blank, no title bar is shown.")]
        public string GroupBoxTitle
        {
            get
            {
                return m_GroupBoxTitle;
            }
            set
            {
                m_GroupBoxTitle = value;
            }
        }


        /// <summary>
        /// IsFullScreen is no longer used; please set the FollowsRightEdge, FollowsBottomEdge and
        /// HasHeader properties instead
        /// </summary>
        [Category("Appearance"),
         Description("Whether or not to use the full screen for this Group Box."),
         Browsable(false),
         Obsolete("Use FollowsRightEdge, FollowsBottomEdge, HasHeader properties instead")]
        public bool IsFullScreen
        {
            // Only true has an effect. Setting false does not undo an earlier true.
            set
            {
                if (value == true)
                {
                    m_FollowsRightEdge = true;
                    m_FollowsBottomEdge = true;
                    this.Style["LEFT"] = "-1px";
                    this.Style["TOP"] = "-1px";
                    m_HasHeader = false;
                }
            }
        }

        /// <summary>
        /// Determine whether the control should show a border or not
        /// </summary>
        [Category("Appearance"),
         Description("Whether a 1px border should show around the group box")]
        public bool ShowBorder
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates whether the group box can be minimized.
        /// </summary>
        [Category("Appearance"),
         Description("Whether or not the group box can be minimized.")]
        public virtual bool CanMinimize
        {
            get { return m_CanMinimize; }
            set { m_CanMinimize = value; }
        }

        /// <summary>
        /// Indicates whether the group box is to follow the page's right edge
        /// </summary>
        [Category("Appearance"),
         Description("Whether the group box's right edge follows the browser right edge.")]
        public bool FollowsRightEdge
        {
            get { return m_FollowsRightEdge; }
            set { m_FollowsRightEdge = value; }
        }

        /// <summary>
        /// Indicates whether the groupbox is to follow its container's bottom edge
        /// </summary>
        [Category("Appearance"),
         Description("Whether the group box's bottom edge follows the bottom edge of its container")]
        public bool FollowsBottomEdge
        {
            get { return m_FollowsBottomEdge; }
            set { m_FollowsBottomEdge = value; }
        }

        /// <summary>
        /// Indicates whether the group box is to draw a header image above content or not.
        /// </summary>
        [Category("Appearance"),
         Description("Whether or not a header image will appear")]
        public bool HasHeader
        {
            get { return m_HasHeader; }
            set { m_HasHeader = value; }
        }

        /// <summary>
        /// Access Right ID required to see the GroupBox
        /// </summary>
        [Category("Access Control"),
        Description("Limit visibility of this GroupBox to users who have the specified access right")]
        public int ReadAccessID
        {
            get { return m_ReadAccessID; }
            set { m_ReadAccessID = value; }
        }

        /// <summary>
        /// Acesss Right ID required to write to the GroupBox
        /// </summary>
        [Category("Access Control"),
        Description("Limit the ability of editing this GroupBox to users who have the specified access right")]
        public int WriteAccessID
        {
            get { return m_WriteAccessID; }
            set { m_WriteAccessID = value; }
        }

        /// <summary>
        /// EditBox whose data will appear in the title bar when collapsed.
        /// </summary>
        [Category("Appearance"),
        Editor("Welririx.UI.Web.Controls.GroupBoxTitleSelectionEditor", "System.Drawing.Design.UITypeEditor"),
        System.ComponentModel.DefaultValue(""),
        Description("EditBox whose data will appear in the GroupBox header when collapsed")]
        public virtual string CollapseTitleControl
        {
            get { return m_CollapseTitleControl; }
            set { m_CollapseTitleControl = value; }
        }

        /// <summary>
        /// IDs of Header Buttons.  Delimited by a comma.
        /// </summary>
        [Category("Appearance"),
        Description("ID's of Header Buttons. Seperate by comma \",\" delimiter")]
        public virtual string HeaderButtonStrings
        {
            // The IDs are joined with "," and no spaces. The setter splits on "," without
            // trimming, so "a, b" stores " b", which does not match an ID when rendering.
            get
            {
                string[] arSpread = new string[m_HeaderButtons.Count];
                m_HeaderButtons.CopyTo(arSpread, 0);
                return string.Join(",", arSpread);
            }
            set
            {
                // A null or empty value leaves the list empty.
                m_HeaderButtons.Clear();
                if (value != null && value.Length > 0)
                {
                    string[] arSpread = value.Split(',');
                    m_HeaderButtons.AddRange(arSpread);
                }
            }
        }

        /// <summary>
        /// Collection of Header Buttons
        /// </summary>
        public virtual StringCollection HeaderButtons
        {
            get
            {
                return m_HeaderButtons;
            }
        }

        /// <summary>
        /// Indicates whether the header buttons are visible when the group box is collapsed.
        /// </summary>
        [Category("Appearance"),
        Description("Whether header buttons should show when the group box is minimized."),
        Obsolete]
        public virtual bool HeaderButtonsShowMinimized
        {
            get
            {
                return m_HeaderButtonsShowMinimized;
            }
            set
            {
                m_HeaderButtonsShowMinimized = value;
            }
        }

        /// <summary>
        /// Indicates how many pixels should appear between the header buttons.
        /// </summary>
        [Category("Appearance")]
        [Description("The number of pixels between header buttons")]
        [Obsolete]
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

        /// <summary>
        /// Indicates whether the group box is to start in a maximized state or not
        /// </summary>
        [Category("Appearance"),
         Description("Whether the control is maximized on initial render.")]
        public virtual bool StartMaximized
        {
            get
            {
                return m_StartMaximized;
            }
            set
            {
                // A false value is accepted only if CanMinimize is already false-free, that is
                // true, at the moment of setting, so CanMinimize must be assigned before
                // StartMaximized. Any other combination stores true.
                if (value == false && this.CanMinimize == true)
                    m_StartMaximized = value;
                else
                    m_StartMaximized = true;
            }
        }

        /// <summary>
        /// Indicates whether the group box must be created with a specific size
        /// If when collapsed the size of the group box should not be changed (and therefore
        /// a MinWidth and MinHeight style should be rendered), set FixedSize to true
        /// </summary>
        [Category("Appearance"),
         Description("Whether the control must be created with a specific size.")]
        public virtual bool FixedSize
        {
            get
            {
                return m_FixedSize;
            }
            set
            {
                m_FixedSize = value;
            }
        }

        /// <summary>
        /// Whether the group box's content is rendered without padding
        /// </summary>
        [Category("Appearance"),
         Description("Whether the group box's content has the padding removed (for MyWelririx items)")]
        public bool RemoveContentPadding
        {
            get
            {
                return m_RemoveContentPadding;
            }
            set
            {
                m_RemoveContentPadding = value;
            }
        }

        /// <summary>
        /// Overflow setting of the group box while it is not collapsed
        /// </summary>
        [Category("Appearance"),
         Description("Whether the group box's content has the padding removed (for MyWelririx items)")]
        public string Overflow
        {
            get
            {
                return m_Overflow;
            }
            set
            {
                m_Overflow = value;
            }
        }

        #endregion

        #region Internal Properties
        internal bool SuppressFollowsEdge
        {
            get { return m_SuppressFollowsEdge; }
            set { m_SuppressFollowsEdge = value; }
        }

        #endregion
        #region Render Methods

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            // Check for page infrastructure compatibility.
            ControlBag oControlBag = new ControlBag("ipsFieldSet");

            // Pages outside the IWelririxPage infrastructure get only an alert script. No markup
            // and no children are rendered.
            if (!(this.Page is IWelririxPage))
            {
                writer.Write("<SCRIPT>alert('Page is not part of the IPS System');</SCRIPT>");
                return;
            }

            // Determine whether this userhas read access to the groupbox
            if (m_ReadAccessID != 0 && !AccessUtils.HasRight(this, m_ReadAccessID))
            {
                // A ReadAccessID of 0 means no check. Without the right, nothing at all is
                // written, neither the wrapper nor the children.
                return;
            }
            // Determine whether the user should be allowed to edit it
            if (m_WriteAccessID != 0 && !AccessUtils.HasRight(this, m_WriteAccessID))
            {
                // A WriteAccessID of 0 means no check. Without the right, the box still renders
                // but its children are disabled first, so the disabled state is what gets
                // rendered.
                ServerControlUtils.DisableChildControls(this);
            }

            ServerControlUtils.CheckForPercentageSize(this);

            // The client side sectionBox will get HTML data formatted specifically with the header area etc.
            oControlBag.Add("isGroupBox", true, true);
            oControlBag.Add("hasHeader", this.HasHeader, true);
            oControlBag.Add("headerTitle", this.GroupBoxTitle, true);

            if (!String.IsNullOrWhiteSpace(this.CollapseTitleControl))
            {
                oControlBag.Add("collapseTitleControl", this.CollapseTitleControl, true);

            }

            // Position data is forwarded only when a POSITION style is set. LEFT and TOP go
            // through AddPixels.
            if (this.Style["POSITION"] != null && this.Style["POSITION"].Length > 0)
            {
                oControlBag.Add("position", this.Style["POSITION"], true);
                oControlBag.Add("left", ServerControlUtils.AddPixels(this.Style["LEFT"]), true);
                oControlBag.Add("top", ServerControlUtils.AddPixels(this.Style["TOP"]), true);
                oControlBag.Add("Z-INDEX", this.Style["Z-INDEX"], true);
            }
            oControlBag.Add("width", this.Width.ToString(), true);
            oControlBag.Add("height", this.Height.ToString(), true);

            // Unless FixedSize is set, the declared size also becomes the minimum size. min-height
            // is only added for boxes that start open.
            if (!this.FixedSize)
            {
                oControlBag.Add("min-width", this.Width.ToString(), true);

                if (this.StartMaximized) //For some reason I had to do it like this, otherwise the min-height would
                    //kill the collapse script.
                {
                    oControlBag.Add("min-height", this.Height.ToString(), true);
                }

            }
            // A box that starts collapsed gets overflow "none" so its content does not spill out.
            // Otherwise the Overflow property, default "visible", is sent.
            if (!this.m_StartMaximized && this.m_CanMinimize)
            {
                oControlBag.Add("overflow", "none", true);
            }
            else
            {
                oControlBag.Add("overflow", this.Overflow, true);
            }

            oControlBag.Add("suppressFollowsEdge", m_SuppressFollowsEdge, true);
            oControlBag.Add("followsRightEdge", FollowsRightEdge, true);
            oControlBag.Add("followsBottomEdge", FollowsBottomEdge, true);

            oControlBag.Add("vid", ((IWelririxPage)Page).ViewId, true);
            oControlBag.Add("id", this.ClientID, true);
            oControlBag.Add("canSetValidationMessage", true, true);
            oControlBag.Add("noPadding", this.m_RemoveContentPadding, true);

            // A box that follows the bottom edge is never collapsible unless edge-following is
            // suppressed, and CanMinimize must also be true. For example, FollowsBottomEdge=true
            // with SuppressFollowsEdge=false gives false whatever CanMinimize is, and no collapse
            // button is rendered below.
            bool bCollapsible = !(this.FollowsBottomEdge && !this.m_SuppressFollowsEdge);
            bCollapsible = bCollapsible && this.CanMinimize;

            oControlBag.Add("collapsible", bCollapsible, true);
            oControlBag.Add("initialState", this.StartMaximized ? "open" : "closed", true);

            List<Button> buttons = new List<Button>();
            bool hasButtons = false;

            // The minimized-visibility flag and the button lookup only happen when header button
            // IDs are configured.
            if (m_HeaderButtons != null && m_HeaderButtons.Count > 0)
            {
                oControlBag.Add("showHeaderButtonsWhenMinimized", m_HeaderButtonsShowMinimized, true);
                Button button = null;
                foreach (string s in m_HeaderButtons)
                {
                    button = null;
                    foreach (System.Web.UI.Control oControl in this.Controls)
                    {
                        // A child matches by server ID or by ClientID. The first match that is a
                        // Button wins. A match that is not a Button does not stop the search.
                        if (oControl.ID == s || oControl.ClientID == s)
                        {
                            button = oControl as Button;
                            if (button != null) break;
                        }
                    }
                    // Buttons that are hidden, or IDs that match nothing, stay where they are and
                    // do not count toward hasButtons.
                    if (button != null && button.Visible)
                    {
                        hasButtons = true;
                        // The button is taken out of this control's Controls so RenderChildren
                        // does not draw it a second time inside the content area. The removal is
                        // permanent for this request. A Render call after this one will no longer
                        // find the button among the children.
                        this.Controls.Remove(button);
                        buttons.Add(button);
                    }
                }

                if (hasButtons)
                {
                    oControlBag.Add("hasHeaderButtons", true, true);
                }
            }

            // Element IDs are derived from ClientID and shared with the client script through the
            // bag. For example, ClientID "gb1" gives "gb1_header", "menuButton_gb1",
            // "gb1_collapse" and "gb1_content".
            string headerId = this.ClientID + "_header";
            string menuButtonId = "menuButton_" + this.ClientID;
            string collapseId = this.ClientID + "_collapse";
            string contentId = this.ClientID + "_content";

            oControlBag.Add("headerId", headerId, true);
            oControlBag.Add("headerButtonId", menuButtonId, true);
            oControlBag.Add("collapseId", collapseId, true);
            oControlBag.Add("contentId", contentId, true);
            

            ((IWelririxPage)Page).Commands.Add(oControlBag);            
              

            // HTML 
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);

            // Load Header, if enabled
            if (HasHeader || hasButtons)
            {
                // Content region, within fieldset..
                writer.RenderBeginTag(HtmlTextWriterTag.Fieldset);
                // The legend holds an empty span carrying headerId. No title text is written here;
                // the title travels in the bag as headerTitle.
                writer.RenderBeginTag(HtmlTextWriterTag.Legend);
                writer.AddAttribute(HtmlTextWriterAttribute.Id, headerId);
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.RenderEndTag();
                writer.RenderEndTag();

                // The menu button is only written when at least one configured button was found
                // and visible. The collected buttons then follow it inside the fieldset.
                if (m_HeaderButtons != null && m_HeaderButtons.Count > 0)
                {
                    if (hasButtons)
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Id, menuButtonId);
                        writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                        writer.AddAttribute("tabIndex", "0");
                        writer.RenderBeginTag(HtmlTextWriterTag.Button);
                        writer.RenderBeginTag(HtmlTextWriterTag.I);
                        writer.RenderEndTag();
                        writer.RenderEndTag();
                    }
                    foreach (Button headerButton in buttons)
                    {
                        // Header buttons are reset to relative placement with zero pixel size so
                        // they flow in the header rather than keep their grid coordinates. Page is
                        // assigned because the button has left the control tree.
                        headerButton.Style["LEFT"] = "";
                        headerButton.Style["TOP"] = "2px";
                        headerButton.Width = new Unit(0, UnitType.Pixel);
                        headerButton.Height = new Unit(0, UnitType.Pixel);
                        headerButton.Page = this.Page;
                        headerButton.Style["POSITION"] = "RELATIVE";
                        headerButton.ContainerId = this.ClientID; // added to maintain gridlayout in Header.aspx
                        headerButton.RenderControl(writer);
                    }
                }

                // The collapse button exists only when bCollapsible holds, and only inside the
                // header branch.
                if (bCollapsible)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Id, collapseId);
                    writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                    writer.AddAttribute("tabIndex", "0");
                    writer.RenderBeginTag(HtmlTextWriterTag.Button);
                    writer.RenderEndTag();
                }

            }
            else
            {
                // Without a header or header buttons, a plain div is the outer element instead of
                // a fieldset. The outer id attribute added above lands on whichever of the two is
                // opened.
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
            }

            // The content div carries contentId so the client script can show or hide it on
            // collapse.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, contentId);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // Server side sections
            this.RenderChildren(writer);

            // This closes the content div. The next RenderEndTag closes the fieldset or the plain
            // div.
            writer.RenderEndTag();

            // Outside region
            writer.RenderEndTag();
        }
        #endregion
        #region Hidden Property Members

        [
        Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")
        ]
        public override System.Drawing.Color BackColor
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


        [
        Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")
        ]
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

        [
        Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")
        ]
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

        [
        Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")
        ]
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

        [
        Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")
        ]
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
        [
        Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")
        ]
        public override FontInfo Font
        {
            get
            {
                return base.Font;
            }
        }

        [
        Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")
        ]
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

        [
        Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")
        ]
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

        [
        Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")
        ]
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

        [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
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

        [
        Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")
        ]
        public override Int16 TabIndex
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

        [
        Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")
        ]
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

        [
       Browsable(false),
       Bindable(false),
       Obsolete("This Property is not available for this control")
       ]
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

        [
        Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")
        ]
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

        [
        Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")
        ]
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


        [
        Browsable(false),
        Bindable(false),
        Obsolete("This Property is not available for this control")
        ]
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
    }
    public class GroupBoxButtonSelectionEditor : UITypeEditor
    {
        /// <summary>
        /// save the WindowsFormsEditorService object for later use.
        /// </summary>
        private IWindowsFormsEditorService edSvc = null;
        class ListBoxItem
        {
            public string ID;
            public ListBoxItem(string id)
            {
                ID = id;

            }
            public override string ToString()
            {
                return string.Format("{0}", ID);
            }
        }

        /// <summary>
        /// EditValue is called to edit the value of the object
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // return the value if the context and provider parameters are null
            if (context != null && context.Instance != null && provider != null)
            {
                // Try to get the WindowsFormsEditorService.
                edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

                if (edSvc != null)
                {
                    System.Windows.Forms.ListBox listBox = new System.Windows.Forms.ListBox();
                    GroupBox groupBox = context.Instance as GroupBox;
                    ListBoxItem select = null;
                    if (groupBox != null)
                    {
                        foreach (System.Web.UI.Control ctl in groupBox.Controls)
                        {
                            if (ctl is Button)
                            {
                                Button button = ctl as Button;
                                ListBoxItem item = new ListBoxItem(button.ClientID);
                                listBox.Items.Add(item);
                                // The list item for the current value is preselected, compared
                                // against the button's ClientID.
                                if (value != null && item.ID == (string)value)
                                {
                                    select = item;
                                }

                            }
                        }
                    }

                    // close the dropdown when the selection changes
                    listBox.SelectedIndexChanged += new EventHandler(ValueChanged);

                    if (select != null)
                    {
                        listBox.SelectedItem = select;
                    }
                    // drop down the listbox
                    edSvc.DropDownControl(listBox);

                    // If nothing is chosen, or the dropdown is closed with no selection, the
                    // incoming value is returned unchanged.
                    if (groupBox != null && listBox.SelectedItem != null)
                    {
                        Button b;
                        foreach (System.Web.UI.Control ctl in groupBox.Controls)
                        {
                            if (ctl is Button)
                            {
                                b = ctl as Button;
                                if (b.ClientID == ((ListBoxItem)listBox.SelectedItem).ID)
                                {
                                    value = b.ClientID;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Indicates the type of UI editor provided.
        ///this case, a DropDown type.
        /// </summary>

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // The dropdown style is offered only when there is an instance to read buttons from.
            if (context != null && context.Instance != null)
            {
                return (UITypeEditorEditStyle.DropDown);
            }
            return base.GetEditStyle(context);
        }

        /// <summary>
        /// Closes the dropdown editor when the selection in the listbox changes.
        /// </summary>

        private void ValueChanged(object sender, EventArgs e)
        {
            // close the dropdown editor when the user changes the value
            // by clicking on the listbox
            if (edSvc != null)
            {
                edSvc.CloseDropDown();
            }
        }
    }
}
