/*
 * Grid is an ASP.NET server control that never writes its rows as HTML. It gathers settings,
 * access checks and column definitions into a ControlBag, queues that bag on the page's Commands
 * list, and writes only an empty div or fieldset carrying the client id. Column definitions come
 * from parsed child markup, may be widened by applets through ExpandColumns, and may be reordered
 * by saved GridPreferences. Row data, styling and session keys live in a lazily created GridState,
 * and the row and cell methods delegate to it. In the page cycle, OnInit and OnPreRender add the
 * columns as child controls, OnPreRender loads paging limits, expands columns and registers the
 * state keys with the owning applet, and Render then builds and queues the bag; static helpers
 * format values for display and sorting and write cell and value-list JSON.
 */
using System;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Threading;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Prefs;

namespace Welririx.UI.Web.Controls
{
	[
		DefaultProperty("Columns"),
		ToolboxData("<{0}:Grid runat=server></{0}:Grid>"),
        Designer(typeof(GridDesigner)),
        ParseChildren(true),
        PersistChildren(false),
		ControlBuilderAttribute(typeof(GridControlBuilder))
	]
	public class Grid : WebControl, ITabStop, IBinding, IContainerControl, IPersonalizable
	{
		private const int mc_MinimumHeight	=  94;
		private const int m_MinFieldWidth	= 32;
		private const int m_CharWidth		=  9;

		private const int m_WidthDateAndTime= 18;
		private const int m_WidthDateOnly	=  9;
		private const int m_WidthTimeOnly	=  9;

		/// <summary>
		/// Names used in markup and on the client. AttributeBind is also the parameter name
		/// reported by GetComponentValue's ArgumentException, while AttributeDataID,
		/// AttributeNewItemVal and AttributeMergeValue are keys that Render writes into the client
		/// attribute bag.
		/// </summary>
		public const string ElementName			= "GRID";
		public const string AttributeBind		= "bind";
		public const string AttributeKeyColumn	= "keyCol";
		public const string AttributeMergeValue	= "mrgval";
		public const string AttributeNewItemVal	= "NewItemValue";
		public const string AttributeDataID		= "DataID";
		
		public const string EditorKey = "_EDITOR_RECORD_"; // set in CollectionUtils

		public const string RowStyle = "ROWSTYLE";

		private bool m_MultiSelect;

		/// <summary>
		/// Each rule id holds an applet method name that Render passes to the client. Empty ids are
		/// left out of the bag, except the row change, row delete and row add rules, which fall
		/// back to HandleGridEvents when unset.
		/// </summary>
		private string m_OnSelectRuleId;
		private string m_OnDoubleClickRuleId;
		private string m_OnRowChangeRuleId;
		private string m_OnRowDeleteRuleId;
		private string m_OnRowAddRuleId;
		private string m_OnAfterRowChangeRuleId;
		private string m_OnBeforeRowChangeRuleId;
		private string m_OnAfterRowDeleteRuleId;
		private string m_OnAfterRowAddRuleId;
		private string m_OnBulkChangeCompleteRuleId;
		private string m_OnClearClickedRuleId;
		private GridColumnCollection m_Columns;
		/// <summary>
		/// Key column object, set by the KeyColumn setter when a column ID equals the given name.
		/// GetKeyColumn prefers it to a lookup by m_KeyColumnName, so it can outlive a later name
		/// that matches no column.
		/// </summary>
		private GridColumn m_KeyColumn;
		private string m_KeyColumnName;
		private string m_MergeColumnName;
		private string m_MergeByColumnName;
		/// <summary>
		/// When non-null, Render sends this value under AttributeMergeValue, formatted as general
		/// text and subject to MergeSetAccessID; when null, nothing is sent.
		/// </summary>
		private object m_MergeSetValue			= null;
		private string m_MergeSetRuleId;
		private int m_MergeSetAccessID;
		/// <summary>
		/// Follows the same rule as the merge set value, but is sent under AttributeNewItemVal and
		/// gated by m_NewItemAccessID, where 0 skips the access check.
		/// </summary>
		private object m_NewItemValue			= null;
		private string m_NewItemRuleId;
		private int m_NewItemAccessID;
		/// <summary>
		/// A value of zero or less means no rowHeight attribute is sent.
		/// </summary>
		private int m_RowHeight					= 0;
		/// <summary>
		/// Ordered sort list. Entry 0 is the primary sort that SortColumn and SortAscending read
		/// and write, and Render passes the whole list to Columns.GetColumns together with the
		/// state.
		/// </summary>
		private List<SortColumn> _sortColumns = new List<SortColumn>();
		private string m_Bind;
		private string m_Title					= null;
		private string m_ForeignKeySource;
		private string m_ForeignKeyDest;
		/// <summary>
		/// Holds data given directly through CollectionData. The getter returns it before falling
		/// back to State.DataSource, and while it is non-null Render calls State.Refresh(true) on
		/// every render.
		/// </summary>
		private IComponentCollection m_CollectionData = null;

		private bool m_CanSort					= true;
		private bool m_CanAdd					= true;
		private bool m_CanEdit					= true;
		private bool m_CanDelete				= true;
		private bool m_CanPage					= true;
		private bool m_canGrow                  = true;
		private bool m_HiliteSubData;
		private bool m_CanExport				= true;
		private bool m_StartMaximized			= true;
		private bool m_FollowsRightEdge			= true;
		private bool m_FollowsBottomEdge;
		private bool m_InlineEdit				= true;
		private bool m_AutoClose				= true;
		private string m_OrderIndexColumnName;
		private bool m_IsMarkGrid;
		private bool m_CanWrap;
		private bool m_ShowsDelete				= true;

		/// <summary>
		/// A value of zero or less means the limit is not loaded yet. TryToGetSettings replaces it
		/// from system configuration on first read, and the setters of MaxRows, MaxSubGridRows and
		/// PageCount discard what they are given, so these limits come only from configuration. For
		/// example, the starting -1 for m_MaxRows becomes SysConfig.GridPageSize.
		/// </summary>
		private int m_MaxRows					= -1;
		private int m_MaxSubGridRows			= -1;
		private int m_CachePages				= -1;
		private int m_PagerRows					= 20;
		/// <summary>
		/// Sent to the client as maxselect. It stays 50000 unless MaxSelectCount changes it.
		/// </summary>
		private int _maxSelectCount				= 50000;

		/// <summary>
		/// Only a value other than Both is sent, as ilefor with the enum name as text.
		/// </summary>
		private GridInlineEditTypes m_InlineEditFor = GridInlineEditTypes.Both;
		private bool m_AutoCommit				= false;
		private int m_AddAccessID;
		private int m_EditAccessID;
		private int m_DeleteAccessID;
		private int m_ViewAccessID;
		private bool m_UseBind;
		private bool m_SendSelectedRow;
		private bool m_UseNonBoundSort;
		/// <summary>
		/// Counter shared by every Grid in the process. GetUniqueGridId bumps it with
		/// Interlocked.Increment, so concurrent requests each get a distinct number in their data
		/// ids.
		/// </summary>
		private static int m_GridID;
		private bool m_DisabledCanEdit;
		/// <summary>
		/// When non-null, Render formats this key with the key column's Format, or as general text
		/// when there is no key column, and sends it as selectedKey.
		/// </summary>
		private object m_SelectedKey;
		private GridState m_State;
		/// <summary>
		/// The constructor replaces these defaults from system configuration when ServerApplication
		/// is initialized. Whenever a title is set, Render sends the title plus .csv instead of
		/// this file name.
		/// </summary>
		private string m_ExportFileName			= string.Empty;
		private char m_ExportDelimiter;
		private int m_RefreshRate;
		private string m_OnRefreshRuleId;
		/// <summary>
		/// Filled by OnPreRender from ServerControlUtils.FindAppletBase, even when that lookup
		/// fails. Render then sends them unchanged as appletInstance and appletMoniker.
		/// </summary>
		private string m_AppletInstance;
		private string m_AppletMoniker;
		/// <summary>
		/// Internal switch read by CanGrow and sent to the client as suppressFollow.
		/// </summary>
		private bool m_SuppressFollowsEdge		= false;
		/// <summary>
		/// Render sends this value as countSource and copies it into State.CountSource in the same
		/// step.
		/// </summary>
		private GridCountSource _countSource = GridCountSource.Data;

		[Obsolete]
		[Category("Layout")]
		[Description("Changes how the grid data is displayed")]
		[DefaultValue("Linear")]
		public GridRenderMode RenderMode
		{
			// The getter always answers Linear and the setter discards its value, so markup that
			// sets this property has no effect.
			get { return GridRenderMode.Linear; }
			set { }
		}

		[Category("Behavior")]
		public bool DontRender
		{
			// When true, Render writes nothing and adds no command to the page, whatever the
			// access rights.
			get { return _dontRender; }
			set { _dontRender = value; }
		}

		private bool _dontRender = false;

		[
		Category("Welririx Rules"),
		Description("The applet method to run when a row in the grid is selected."),
		DefaultValue(""),
		Editor("Welririx.UI.Web.Controls.RuleEditor", "System.Drawing.Design.UITypeEditor")
		]
		public string OnSelectRuleId
		{
			get{return m_OnSelectRuleId;}
			set{m_OnSelectRuleId = value;}
		}

		[
		Category("Welririx Rules"),
		Description("The applet method to run when a row in the grid is double-clicked."),
		DefaultValue(""),
		Editor("Welririx.UI.Web.Controls.RuleEditor", "System.Drawing.Design.UITypeEditor")
		]
		public string OnDoubleClickRuleId
		{
			get{return m_OnDoubleClickRuleId;}
			set{m_OnDoubleClickRuleId = value;}
		}

		[
		Category("Data"),
		DefaultValue(""),
		Editor("Welririx.UI.Web.Controls.BindingEditor", "System.Drawing.Design.UITypeEditor"),
		Description("String used to automatically connect the data in this control to a component collection"),
		CollectionBind
		]
		public string OnRefreshRuleId
		{
			// Sent as onRefreshRule only when RefreshRate is above zero, and then together with
			// refreshRate.
			get{return m_OnRefreshRuleId;}
			set{m_OnRefreshRuleId = value;}
		}

		[
			Category("Welririx Rules"),
			Description("The applet method to run when a row in the grid is changed."),
			DefaultValue(""),
			Editor("Welririx.UI.Web.Controls.RuleEditor", "System.Drawing.Design.UITypeEditor")
		]
		public string OnRowChangeRuleId
		{
			get{return m_OnRowChangeRuleId;}
			set{m_OnRowChangeRuleId = value;}
		}

		[
			Category("Welririx Rules"),
			Description("The applet method to run before a row in the grid is changed."),
			DefaultValue(""),
			Editor("Welririx.UI.Web.Controls.RuleEditor", "System.Drawing.Design.UITypeEditor")
		]
		public string OnBeforeRowChangeRuleId
		{
			get { return m_OnBeforeRowChangeRuleId; }
			set { m_OnBeforeRowChangeRuleId = value; }
		}

		[
			Category("Welririx Rules"),
			Description("The applet method to run when a row in the grid is deleted."),
			DefaultValue(""),
			Editor("Welririx.UI.Web.Controls.RuleEditor", "System.Drawing.Design.UITypeEditor")
		]
		public string OnRowDeleteRuleId
		{
			get{return m_OnRowDeleteRuleId;}
			set{m_OnRowDeleteRuleId = value;}
		}

		[
			Category("Welririx Rules"),
			Description("The applet method to run when a row in the grid is added."),
			DefaultValue(""),
			Editor("Welririx.UI.Web.Controls.RuleEditor", "System.Drawing.Design.UITypeEditor")
		]
		public string OnRowAddRuleId
		{
			get{return m_OnRowAddRuleId;}
			set{m_OnRowAddRuleId = value;}
		}

		/// <summary>
		/// After a row change event (edit) has been resolved on the server
		/// </summary>
		[
			Category("Welririx Rules"),
			Description("The applet method to run when a row in the grid is changed.  This differs from OnRowChangeRuleId in that this method runs after the row change has been committed."),
			DefaultValue(""),
			Editor("Welririx.UI.Web.Controls.RuleEditor", "System.Drawing.Design.UITypeEditor")
		]
		public string OnAfterRowChangeRuleId
		{
			get{return m_OnAfterRowChangeRuleId;}
			set{m_OnAfterRowChangeRuleId = value;}
		}

		/// <summary>
		/// Sync Server and Client when everything is complete
		/// </summary>
		[
			Category("Welririx Rules"),
			Description("The applet method to run when one or more rows in the grid is added, edited or deleted.  This method runs once after all changes have been committed."),
			DefaultValue(""),
			Editor("Welririx.UI.Web.Controls.RuleEditor", "System.Drawing.Design.UITypeEditor")
		]
		public string OnBulkChangeCompleteRuleId
		{
			get{return m_OnBulkChangeCompleteRuleId;}
			set{m_OnBulkChangeCompleteRuleId = value;}
		}

		/// <summary>
		/// After a deleted event (edit) has been resolved on the server
		/// </summary>
		[
			Category("Welririx Rules"),
			Description("The applet method to run when a row in the grid is deleted.  This differs from OnRowDeletedRuleId in that this method runs after the row deletion has been committed."),
			DefaultValue(""),
			Editor("Welririx.UI.Web.Controls.RuleEditor", "System.Drawing.Design.UITypeEditor")
		]
		public string OnAfterRowDeleteRuleId
		{
			get{return m_OnAfterRowDeleteRuleId;}
			set{m_OnAfterRowDeleteRuleId = value;}
		}

		/// <summary>
		/// Called after a added event (edit) has been resolved on the server
		/// </summary>
		[
			Category("Welririx Rules"),
			Description("The applet method to run when a row in the grid is added.  This differs from OnRowAddRuleId in that this method runs after the row addition has been committed."),
			DefaultValue(""),
			Editor("Welririx.UI.Web.Controls.RuleEditor", "System.Drawing.Design.UITypeEditor")
		]
		public string OnAfterRowAddRuleId
		{
			get{return m_OnAfterRowAddRuleId;}
			set{m_OnAfterRowAddRuleId = value;}
		}

		/// <summary>
		/// Defines a custom applet command that fires when the '+' next the value of a merged column is clicked
		/// </summary>
		[	
		Category("Welririx Rules"),
		DefaultValue(""),
		Editor("Welririx.UI.Web.Controls.RuleEditor", "System.Drawing.Design.UITypeEditor"),
		Description("The applet method to run when the merge set appended value is clicked.")
		]
		public string MergeSetRuleId
		{
			get{return m_MergeSetRuleId;}
			set{m_MergeSetRuleId = value;}
		}

		/// <summary>
		/// Defines a custom applet command that fires when the '+' next to 'add new item' is clicked
		/// </summary>
		[	
		Category("Welririx Rules"),
		DefaultValue(""),
		Editor("Welririx.UI.Web.Controls.RuleEditor", "System.Drawing.Design.UITypeEditor"),
		Description("The applet method to run when the pre-edited add item value is clicked.")
		]
		public string NewItemRuleId
		{
			get		{return m_NewItemRuleId; }
			set		{m_NewItemRuleId = value; }
		}

		/// <summary>
		/// Defines a custom applet command that fires when the clear button is clicked
		/// </summary>
		[	
		Category("Welririx Rules"),
		DefaultValue(""),
        Editor("Welririx.UI.Web.Controls.RuleEditor", "System.Drawing.Design.UITypeEditor"),
		Description("The applet method to run when the clear button on the Grid is clicked.")
		]
		public string OnClearClickedRuleId
		{
			get { return m_OnClearClickedRuleId; }
			set { m_OnClearClickedRuleId = value; }
		}

		/// <summary>
		/// Defines required access to cause the add button to display for a merged column
		/// </summary>
		[
			Category("Behavior"),
			DefaultValue(0),
			Description("Allows adding a new sub-record to an existing merged record set")
		]
		public int MergeSetAccessID
		{
			get		{return m_MergeSetAccessID; }
			set		{m_MergeSetAccessID = value;}
		}

		/// <summary>
		/// Determines if a user is allowed to change the sort order.  true is default
		/// </summary>
		[
			Category("Behavior"),
			DefaultValue(true),
			Description("Allows or disallows user to change sort order")
		]
		public bool CanSort
		{
			get		{return m_CanSort;}
			set		{m_CanSort = value;}
		}

		/// <summary>
		/// Determines if sub data will be highlighted.  false is default
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue(false),
		Description("Allows or disallows user to hilite sub data")
		]
		public bool HiliteSubData
		{
			get		{return m_HiliteSubData;}
			set		{m_HiliteSubData = value;}
		}

		/// <summary>
		/// Determines if a user is allowed to add a data.  true is default
		/// </summary>
		[
			Category("Behavior"),
			DefaultValue(true),
			Description("Allows or disallows user to create new data rows")
		]
		public bool CanAdd
		{
			get		{return m_CanAdd;}
			set		{m_CanAdd = value;}
		}

		/// <summary>
		/// Determines if a user is allowed to edit the grid data.  true is default
		/// </summary>
		[
			Category("Behavior"),
			DefaultValue(true),
			Description("Allows or disallows user to change data in rows")
		]
		public bool CanEdit
		{
			get		{return m_CanEdit;}
			set		{m_CanEdit = value;}
		}

		/// <summary>
		/// Determines if a user is allowed to delete grid data.  true is default
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue(true),
		Description("Allows or disallows user to delete data rows")
		]
		public bool CanDelete
		{
			get		{return m_CanDelete;}
			set		{m_CanDelete = value;}
		}

		[Obsolete("Use CanPage")]
		[Browsable(false)] // no longer supported in rendering
		public bool CanScroll
		{
			// Reads and writes the same field as CanPage.
			get		{return m_CanPage;}
			set		{m_CanPage = value;}
		}

        public bool CanGrow
        {
            // The getter writes false into the field whenever FollowsBottomEdge is true and
            // SuppressFollowsEdge is false. The value then stays false on later reads, even after
            // those flags change, until the setter is called again. Render reads it once and sends
            // it as canGrow.
            get { if (FollowsBottomEdge && !SuppressFollowsEdge) m_canGrow = false; return m_canGrow; }
            set { m_canGrow = value; }
        }

		/// <summary>
		/// Determines if a user is allowed to page grid data.  true is default
		/// </summary>
		[
		Category("Behavior"), DefaultValue(true),
        Description("Enables or disables record paging")
		]
		public bool CanPage
		{
			get		{return m_CanPage;}
			set		{m_CanPage = value;}
		}

		/// <summary>
		/// Determines if a user is allowed to export grid data.  true is default
		/// </summary>
		[
		Category("Behavior"), DefaultValue(true),
		Description("Allows or disallows user to export the grid data")
		]
		public bool CanExport
		{
			get		{return m_CanExport;}
			set		{m_CanExport = value;}
		}
        /// <summary>
        /// Determines if a user can use CTRL+V to paste multiple records.
        /// </summary>
        [
        Category("Behavior"), DefaultValue(true),
        Description("Allows bulk paste into the grid")
        ]
        public bool CanBulkPaste { get; set; }
        /// <summary>
        /// Determines if the grid should wrap text in a cell
        /// </summary>
        [
        Category("Behavior"), DefaultValue(false),
        Description("Allows word wrapping in data cells")
        ]
        public bool CanWrap
        {
            get { return m_CanWrap; }
            set { m_CanWrap = value; }
        }
		/// <summary>
		/// Determines if the inline editor will show on the grid
		/// </summary>
		[
		Category("Behavior"), DefaultValue(true),
		Description("Indicates if editing is done on the grid client control or if the add and update rules are run immediately")
		]
		public bool InlineEdit
		{
			get		{return m_InlineEdit;}
			set		{m_InlineEdit = value;}
		}

		/// <summary>
		/// Determines if the 'add row' control will show on the grid
		/// </summary>
		[
		Category("Behavior"), DefaultValue(0),
		Description("Allows adding records based on a users access rights")
		]
		public int AddAccessID
		{
			get {return m_AddAccessID;}
			set {m_AddAccessID = value; }
		}

		/// <summary>
		/// Determines if the 'edit row' control will show on the grid
		/// </summary>
		[
		Category("Behavior"), DefaultValue(0),
		Description("Allows editing records based on a users access rights")
		]
		public int EditAccessID
		{
			get {return m_EditAccessID;}
			set {m_EditAccessID = value; }
		}

		/// <summary>
		/// Determines if the 'delete row' control will show on the grid
		/// </summary>
		[
		Category("Behavior"), DefaultValue(0),
		Description("Allows deleting records based on a users access rights")
		]
		public int DeleteAccessID
		{
			get {return m_DeleteAccessID;}
			set {m_DeleteAccessID = value; }
		}

		/// <summary>
		/// Determines if the whole grid can be viewed
		/// </summary>
		[
		Category("Behavior"), DefaultValue(0),
		Description("Allows hiding or showing the grid based on a users access rights")
		]
		public int ViewAccessID
		{
			get {return m_ViewAccessID;}
			set {m_ViewAccessID = value; }
		}

		/// <summary>
		/// Determines, when disabled, if editing controls can show on the grid
		/// </summary>
		[
		Category("Behavior"),
		Description("If disabled on pages such as the inforviewer this control can be edited by running the appropriate button rule")
		]
		public bool DisabledCanEdit
		{
			get {return m_DisabledCanEdit; }
			set {m_DisabledCanEdit = value; }
		}

		/// <summary>
		/// Determines if the grid is enabled or not. True is Default.
		/// </summary>
		[
		Category("Behavior"), 
		Description("A disabled grid will have no add,update, or delete functionality")
		]
		public override bool Enabled
		{
			// Passes straight through to the base value. Render sends the value as enabled.
			get {return base.Enabled;}
			set {base.Enabled = value;}
		}

		
		/// <summary>
		/// Determines if the grid is in edit mode by default. 
		/// </summary>
		[
		Category("Behavior"),
		Description("Is the grid in edit mode by default")
		]
		public bool IsEditMode { get; set; }

		/// <summary>
		/// Determines if deleting gridrows should be followed by a client-side confirmation (popup)
		/// </summary>
		[
		Category("Behavior"),
		Description("Gets or sets if deleting items on the grid will show a client-side confirmation"),
		]
		public bool ShowDeleteConfirmation
		{
			// Render sends this as delConfirm.
			get {return m_ShowsDelete; }
			set {m_ShowsDelete = value; }
		}

		/// <summary>
		/// Title to be displayed on caption bar
		/// </summary>
		[
		Category("Layout"), DefaultValue(""),
		Description("Title bar text value")
		]
		public string Title
		{
			get { return m_Title; }
			set { m_Title = value;}
		}

	    public List<SortColumn> SortColumns
	    {
            // Returns the live list, so changes made through it reach the column output that
            // Render builds.
            get { return _sortColumns; }
	    }

	    [Category("Data"), DefaultValue(""), Description("Initial sort-by column."),
		Editor("Welririx.UI.Web.Controls.GridColumnSelectionEditor", "System.Drawing.Design.UITypeEditor")]
		public string SortColumn
		{
			get
			{
			    // Null when no sort entry exists. Otherwise it returns the primary entry's name,
			    // which can itself be null when SortAscending created the entry.
			    return _sortColumns != null && _sortColumns.Count > 0 ? _sortColumns[0].Name : null;
			}
			set
			{
			    if (_sortColumns == null) _sortColumns = new List<SortColumn>();
			    
			    // A blank value removes only the primary entry, so the next entry, if there is
			    // one, becomes primary. With an empty list nothing happens.
			    if (string.IsNullOrWhiteSpace(value))
			    {
			        if (_sortColumns.Count == 0) return;
			        _sortColumns.RemoveAt(0); // remove the top/primary sort column
			        return;
			    }

			    if (_sortColumns.Count > 0)
			    {
			        // Renaming keeps the entry's direction and level, so setting SortAscending
			        // first and the name second keeps the chosen direction.
			        _sortColumns[0].Name = value;
			    }
			    else
			    {
                    // With no entries, a new ascending entry is created at level 1.
                    _sortColumns.Add(new SortColumn { Name = value, SortAsc = true, Level = 1 });
                }
			}
		}

		/// <summary>
		/// Where the Grid begins on the Y axis
		/// </summary>
		[Category("Layout"),
		Description("The \"top\" position of this control.")
		]
		public string Top
		{
			// Maps to the inline TOP style. Render changes absolute positioning to relative when
			// this style is empty.
			get		{return this.Style["TOP"];}
			set		{this.Style["TOP"] = value;}
		}

	    [Obsolete]
		[Category("Data"), DefaultValue(""), Description("Column that gets expanded over multiple rows for common values of the MergeByColumn."),
		Editor("Welririx.UI.Web.Controls.GridColumnSelectionEditor", "System.Drawing.Design.UITypeEditor")]
		public string MergeColumn
		{
			// Render sends merge info only when this and MergeByColumn both name existing columns
			// by ID. It then sends each column's Bind or ID, depending on UseBindForId, as mrg and
			// mrgby.
			get		{ return m_MergeColumnName; }
			set		{ m_MergeColumnName = value;}
		}

	    [Obsolete]
		[Category("Data"), DefaultValue(""), Description("Column of key values that determines if the MergeColumn row is expanded."),
		Editor("Welririx.UI.Web.Controls.GridColumnSelectionEditor", "System.Drawing.Design.UITypeEditor")]
		public string MergeByColumn
		{
			get		{ return m_MergeByColumnName; }
			set		{ m_MergeByColumnName = value;}
		}

		/// <summary>
		/// Defines if a special 'add' entry is added to the bottom of the grid data for detail level records
		/// </summary>
		[	
			Browsable(false)
		]
		public object MergeSetValue
		{
			get		{return m_MergeSetValue; }
			set		{m_MergeSetValue = value; }
		}

		/// <summary>
		/// Defines if a special 'add' entry is added to the bottom of the grid data
		/// </summary>
		[	
		Browsable(false)
		]
		public object NewItemValue
		{
			get		{return m_NewItemValue; }
			set		{m_NewItemValue = value; }
		}

		/// <summary>
		/// Determines if initial sort is ascending.  true is default
		/// </summary>
		[
		Category("Data"), DefaultValue(true),
		Description("Determines if the initial sort is ascending.")
		]
		public bool SortAscending
		{
			get
			{
			    // True when the list is null or empty; otherwise returns the primary entry's
			    // direction.
			    return _sortColumns == null || _sortColumns.Count <= 0 || _sortColumns[0].SortAsc;
			}
			set
			{
			    if (_sortColumns == null) _sortColumns = new List<SortColumn>();
			    if (_sortColumns.Count > 0)
			    {
			        _sortColumns[0].SortAsc = value;
                }
			    else
			    {
                    // The new entry has no name but keeps the direction. For example, setting
                    // SortAscending to false on an empty list and then SortColumn to Amount leaves
                    // one entry named Amount, descending, at level 1.
                    _sortColumns.Add(new SortColumn { SortAsc = value, Level = 1 });
			    }
			}
		}

		/// <summary>
		/// determines if the grid starts out maximized.  true is default.
		/// </summary>
		[
		Category("Behavior"), DefaultValue(true),
		Description("Grid starts out initially minimized")
		]
		public bool StartMaximized
		{
			get {return m_StartMaximized; }
			set {m_StartMaximized = value; }
		}

		/// <summary>
		/// determines if the grid's right edge follows the right edge of the browser window.  true is default.
		/// </summary>
		[
		Category("Behavior"), DefaultValue(true),
		Description("Sets the grid width to full-view-width")
		]
		public bool FollowsRightEdge
		{
			get {return m_FollowsRightEdge; }
			set {m_FollowsRightEdge = value; }
		}

		/// <summary>
		/// determines if the grid's bottom edge follows the bottom edge of the browser window.  false is default.
		/// </summary>
		[
		Category("Behavior"), DefaultValue(false),
		Description("Sets the grid height to fill the window")
		]
		public bool FollowsBottomEdge
		{
			get {return m_FollowsBottomEdge; }
			set {m_FollowsBottomEdge = value; }
		}

		/// <summary>
		/// Determines the number of columns to be frozen starting from the first column
		/// </summary>
		[
			Category("Behavior"), DefaultValue(false),
			Description("The number of columns to be frozen starting from the first column")
		]
		public int FrozenColumnNumber { get; set; }

		/// <summary>
		/// Determines how many rows each page request requests. 
		/// </summary>
		[Browsable(false)]
		public int MaxRows
		{
			get
			{
				// Loads the paging limits from configuration first, so the -1 starting value is
				// replaced whenever configuration supplies a positive page size.
				TryToGetSettings();
				return m_MaxRows;
			}
			set {  }
		}

		[Obsolete]
		public int MaxSubGridRows
		{
			get
			{
				TryToGetSettings();
				return m_MaxSubGridRows;
			}
			set { }
		}


		[Browsable(false)]
		public int PageCount
		{
			get
			{
				// Reports GridPageCount from configuration through the same lazy load as MaxRows.
				// Render sends it as pgct.
				TryToGetSettings();
				return m_CachePages;
			}
			set { }
		}

		/// <summary>
		/// Determines how many pages can be show5n in the page selector - default is 20.
		/// </summary>
		[
		Category("Layout"),
		DefaultValue(20),
		Description("Determines the number of pages to show in the page selector")
		]
		public int PagerRows
		{
			get {return m_PagerRows;}
			set {m_PagerRows = value; }
		}

		/// <summary>
		/// Defines the message to show if there are no rows in the grid data
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue("No Data"),
		Description("Message to show if there are no rows in the data")
		]
		public string EmptyMessage
		{
			// Always returns an empty string; the setter discards its value.
			get {return "";}
			set {}
		}

		public int RefreshRate
		{
			get { return m_RefreshRate; }
			set { m_RefreshRate = value; }
		}

		/// <summary>
		/// Defines if the grid is read-only (cannot select)
		/// </summary>
		[
			Category("Behavior"), DefaultValue(false),
			Description("Disables row selection")
		]
		public bool ReadOnly
		{
			// Render sends this as readonly, separately from Enabled.
			get { return m_ReadOnly; }
			set { m_ReadOnly = value; }
		}
		private bool m_ReadOnly = false;

		public string ControlName { get { return "Grid"; } }


		[
		Category("Data"), DefaultValue(""),
		Editor("Welririx.UI.Web.Controls.BindingEditor", "System.Drawing.Design.UITypeEditor"),
		Description("String used to automatically connect the data in this control to a component collection"),
		CollectionBind
		]
		public string Bind
		{
			// Sent to the client as bind, only when non-empty.
			get { return m_Bind; }
			set { m_Bind = value; }
		}

		[
		Category("Data"), DefaultValue(""),
		Editor("Welririx.UI.Web.Controls.BindingEditor", "System.Drawing.Design.UITypeEditor"),
		Description("String used to automatically connect an added row to the foreign key reference on the component collection"),
		CollectionBind
		]
		public string ForeignKeySource
		{
			// Sent as fKSrc on every render, null included, beside ForeignKeyDestination, which is
			// sent as fKDst.
			get { return m_ForeignKeySource; }
			set { m_ForeignKeySource = value; }
		}

		[
		Category("Data"), DefaultValue(""),
		Editor("Welririx.UI.Web.Controls.BindingEditor", "System.Drawing.Design.UITypeEditor"),
		Description("String used to automatically set the foreign key reference on an added row"),
		CollectionBind
		]
		public string ForeignKeyDestination
		{
			get { return m_ForeignKeyDest; }
			set { m_ForeignKeyDest = value; }
		}


		/// <summary>
		/// Determines if the grid should use the column bind value as the column id 
		/// </summary>
		[
		Category("Data"), DefaultValue(false),
		Description("Determines if the bind string is used as the column id")
		]
		public bool UseBindForId
		{
			// Chooses Bind over ID for the key column name, the merge and order columns, the
			// preference id, and the caption default of AddData. Render also sends it as byBind.
			get {return m_UseBind; }
			set {m_UseBind = value; }
		}

		/// <summary>
		/// Determines if the grid should use the non-bound sort
		/// </summary>
		[
		Category("Data"), DefaultValue(false),
		Description("Determines if the grid should use the non-bound sort")
		]
		public bool UseNonBoundSort
		{
			get { return m_UseNonBoundSort; }
			set { m_UseNonBoundSort = value; }
		}

		/// <summary>
		/// Determines if the grid should close the inline editor once finished (no effeect with rule controlled editor)
		/// </summary>
		[
		Category("Behavior"), DefaultValue(true),
		Description("Determines if the grid inline editor will close itself")
		]


		public bool EditorAutoClose
		{
			// Sets only the starting value for autoClose. Render forces autoClose to false when
			// HandleGridEvents is the fallback rule while edit or add is allowed, or when either
			// row rule is SaveGridData.
			get {return m_AutoClose; }
			set {m_AutoClose = value; }
		}

		/// <summary>
		/// Determines preloaded data will be unioned with distinct operator
		/// </summary>
		[
		Category("Behavior"), DefaultValue(false),
		Description("Determines if the grid will allow a distinct clause added to the query")
		]
		
		public bool NoDistinct
		{
			get;
			set;
		}

		/// <summary>
		/// The id of the container whose title should change if this grid has a selected row
		/// </summary>
		[
		Category("Behavior"),
		Description("The id of the container that should have its title updated")
		]
		public string TitleContainerId { get; set; }
		/// <summary>
		/// Determines if the entire selected row should be returned to the server as well as the key
		/// </summary>
		[
		Category("Data"), DefaultValue(false),
		Description("Determines if the entire selected row is returned to the server in addition to the selected key")
		]
		public bool SendSelectedRow
		{
			get { return m_SendSelectedRow; }
			set { m_SendSelectedRow = value; }
		}

        [
        Category("Behavior"), DefaultValue(GridCountSource.Data),
        Description("Where the count is coming from")
        ]
        public GridCountSource CountSource
        {
            get
            {
                return _countSource;
            }
            set { _countSource = value;}
        }

		/// <summary>
		/// Gets or sets the data represented by the columns
		/// </summary>
		[Browsable(false)]
		public IComponentCollection CollectionData
		{
			get
			{
				// A collection set through the setter comes first. Otherwise State.DataSource is
				// returned only when it implements IComponentCollection; in every other case the
				// result is null.
				if (m_CollectionData != null) return m_CollectionData;

				if (State.DataSource != null && State.DataSource is IComponentCollection)
				{
					return State.DataSource as IComponentCollection;
				}
				return null;
			}
			set
			{
				m_CollectionData = value;
			}
		}

		/// <summary>
		/// Unlike CollectionData, returns only the directly set value, with no fallback to State.
		/// </summary>
		[Browsable(false)]
		internal IComponentCollection InternalCollectionData { get { return m_CollectionData; }}

		/// <summary>
		/// Columns on the grid
		/// </summary>
		[
		Category("Layout"),
		Description("Definition of columns stored on the grid"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		NotifyParentProperty(true),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public GridColumnCollection Columns
		{
			get 
			{
				// Turns on view-state tracking for the column collection once the grid itself is
				// tracking, before handing the collection out.
				if (IsTrackingViewState) m_Columns.TrackViewState();
				return m_Columns;
			}
		}

	    /// <summary>
	    /// Preference identity of the current column set. ApplyPreferences and Render compare saved
	    /// preferences against it.
	    /// </summary>
	    public string UniquePreferenceID => GetUniquePreferenceId(Columns, UseBindForId);

	    /// <summary>
	    /// Builds the id from visible columns not marked ExcludeFromUniqueId, in collection order.
	    /// Each column contributes its Bind when useBindForId is set and Bind is non-null, and its
	    /// ID otherwise. A null collection gives an empty string. Hiding, adding or renaming a
	    /// column changes the id, so earlier preferences stop matching.
	    /// </summary>
	    public static string GetUniquePreferenceId(GridColumnCollection columns, bool useBindForId)
	    {
	        string uniqueID = string.Empty;

	        if (columns != null)
	        {
                uniqueID = ControlPreferenceService.GetUniqueID(
	                columns.Cast<GridColumn>().Where(col => col.Visible && !col.ExcludeFromUniqueId)
	                    .Select(col => useBindForId && col.Bind != null ? col.Bind : col.ID));
	        }
            return uniqueID;
	    }

		/// <summary>
		/// Returns the key column
		/// </summary>
		[Category("Data"), Description("The key column of the grid."), DefaultValue(""),
		Editor("Welririx.UI.Web.Controls.GridColumnSelectionEditor", "System.Drawing.Design.UITypeEditor")]
		public string KeyColumn
		{
			get
			{
				// An explicitly set name wins, even if it matches no column. Otherwise the getter
				// returns the first column's Bind or ID, per UseBindForId, or null when there are
				// no columns.
				if (m_KeyColumnName != null) return  m_KeyColumnName; // pre-load

				if (Columns.Count > 0) // built-in cols
				{
					return UseBindForId ? Columns[0].Bind : Columns[0].ID;
				}

				return null;
			}
			set
			{
				// Stores the name and looks up the column object by ID only; the first match wins.
				// If nothing matches, the previously resolved column is kept, so GetKeyColumn can
				// still return the old one.
				m_KeyColumnName = value;
				foreach (GridColumn col in m_Columns)
				{
					if (col.ID == m_KeyColumnName)
					{
						m_KeyColumn = col;
						break;
					}
				}
			}
		}

        /// <summary>
        /// Defines whether the user can select multiple rows at the same time
        /// </summary>
        [
        Category("Behavior"),
        Description("Gets or sets whether multiple rows can be selected"),
        DefaultValue(false)
        ]
        public bool MultiSelect
        {
            get { return m_MultiSelect; }
            set { m_MultiSelect = value; }
        }

        /// <summary>
        /// Render sends showFilter only when this is true.
        /// </summary>
        [Category("Behavior"), Description("Show the filter row by default")]
        [DefaultValue(true)]
        public bool ShowFilter { get; set; }

        /// <summary>
        /// Max number of records to select at a time
        /// </summary>
        [
        Category("Behavior"),
        Description("Gets or sets the number of records that can be selected at a time"),
        DefaultValue(50000)
        ]
        public int MaxSelectCount
	    {
            get { return _maxSelectCount; }
            set { _maxSelectCount = value; }
	    }

		/// <summary>
		/// Column that determines the record order can be changed.
		/// </summary>
		[
		Category("Data"),
		Description("Column used to determine a specific record order"),
		DefaultValue(""),
		Editor("Welririx.UI.Web.Controls.GridColumnSelectionEditor", "System.Drawing.Design.UITypeEditor")
		]

		public string OrderIndexColumn
		{
			get {return m_OrderIndexColumnName; }
			// Also makes the order column the primary sort, so a blank value removes the primary
			// sort entry.
			set {m_OrderIndexColumnName = value; SortColumn = value; }
		}

		/// <summary>
		/// True if the grid belongs to a MarkGrid (page) applet - set for the page
		/// </summary>
		[Browsable(false)]
		 public bool IsMarkGrid
		{
			get {return m_IsMarkGrid; }
			set {m_IsMarkGrid = value; }
		}

		/// <summary>
		/// Applies only if InlineEdit is true.  Gets or sets whether or not inline editing for new records, changing existing records, or both. 
		/// </summary>
		[
		Category("Behavior"), DefaultValue("Both"),
		Description("If InlineEdit is true, gets or sets whether inline editing is enabled for inserting records, changing records, or both")
		]
		public GridInlineEditTypes InlineEditFor
		{
			get { return m_InlineEditFor; }
			set { m_InlineEditFor = value; }
		}
		/// <summary>
		/// Gets or sets whether opening a second inline editor commits the first. 
		/// </summary>
		[
		Category("Behavior"), 
		DefaultValue(false),
		Description("Indicates whether attempting to open up a second inline editor will commit the first")
		]
		public bool AutoCommit
		{
			get { return m_AutoCommit; }
			set { m_AutoCommit = value; }
		}

        public virtual bool IsTabStop()
        {
            // TabIndex starts at 0, so a grid counts as a tab stop unless it is given a negative
            // index.
            return TabIndex >= 0;
        }

		/// <summary>
		/// Gets the value of the selected row's Key column
		/// </summary>
		[Browsable(false)]
		public object SelectedKey
		{
			get { return m_SelectedKey; }
			set { m_SelectedKey = value; }
		}

		#region Hide Web control properties
		/// <summary>
		/// Hides inherited styling members from the designer property grid through
		/// Browsable(false); each one passes straight to the base value.
		/// </summary>
		[Browsable(false), Bindable(false)]
		public new Color BackColor
		{
			get { return base.BackColor; }
			set { base.BackColor = value; }
		}

		[Bindable(false), Browsable(false)]
		public new Color BorderColor
		{
			get { return base.BorderColor; }
			set { base.BorderColor = value; }
		}

		[Bindable(false), Browsable(false)]
		public new Color ForeColor
		{
			get { return base.ForeColor; }
			set { base.ForeColor = value; }
		}

		[Browsable(false), Bindable(false)]
		public new string CssClass
		{
			get { return base.CssClass; }
			set { base.CssClass = value; }
		}

		[Bindable(false), Browsable(false)]
		public new Unit BorderWidth
		{
			get { return base.BorderWidth; }
			set { base.BorderWidth = value; }
		}

		[Browsable(false), Bindable(false)]
		public new BorderStyle BorderStyle
		{
			get { return base.BorderStyle; }
			set { base.BorderStyle = value; }
		}

		[Bindable(false), Browsable(false)]
		public new FontInfo Font
		{
			get { return base.Font; }
		}


		[Browsable(false), Bindable(false)]
		public new string AccessKey
		{
			get { return base.AccessKey; }
			set { base.AccessKey = value; }
		}


		[Bindable(false), Browsable(false)]
		new public bool EnableViewState
		{
			get { return base.EnableViewState; }
			set { base.EnableViewState = value; }
		}

		[Category("Behavior"),
		Description("Filename for the grid when data is exported")]
		public string ExportFileName
		{
			get {return m_ExportFileName; }
			set {m_ExportFileName = value; }
		}

		[Category("Behavior"),
		Description("Column delimiter for the grid export data")]
		public char ExportDelimiter
		{
			// Sent as exportDelimiter. Its default comes from system configuration in the
			// constructor.
			get { return m_ExportDelimiter; }
			set { m_ExportDelimiter = value; }
		}



		[Browsable(false), Bindable(false)]
		new public bool Visible
		{
			get { return base.Visible; }
			set { base.Visible = value; }
		}

		[Browsable(false), Bindable(false)]
		new public string ToolTip
		{
			get { return base.ToolTip; }
			set { base.ToolTip = value; }
		}

		#endregion

		public GridState State
		{
			get 
			{ 
				// Created on first access and kept for the control's lifetime. OnPreRender and
				// Render use m_State directly only after reading this getter.
				if (m_State == null)
					m_State = new GridState(this); 

				return m_State; 
			}
		}

		public object SubDataSource
		{
			// Stored on the state, not on the control.
			get { return State.SubDataSource; }
			set { State.SubDataSource = value; }
		}

		internal bool SuppressFollowsEdge
		{
			get { return m_SuppressFollowsEdge; }
			set { m_SuppressFollowsEdge = value; }
		}

	    public string OriginalKeyColumn
	    {
	        // Unlike KeyColumn, answers only for an explicitly set key name that matches a column,
	        // and null otherwise.
	        get { return GetIdPropertyName(); }
	    }
        /// <summary>
        /// Render converts a non-blank value with ServerControlUtils.GetHotkey and sends it as
        /// hotkey.
        /// </summary>
        [Category("Behavior"), Description("Gets or sets the hotkeys used to set focus on the grid")]
	    public string Hotkey { get; set; }

	    public Grid()
		{
			// The column collection has to exist before markup parsing adds columns through
			// AddParsedSubObject. Configuration defaults are read only when ServerApplication is
			// initialized, so an instance created earlier keeps the empty file name and the zero
			// char delimiter. The starting layout is absolute positioning with a 400 by 200 pixel
			// size.
			m_Columns = new GridColumnCollection(this);

			if (ServerApplication.IsInitialized)
			{
				m_ExportDelimiter = ServerApplication.SysConfig.GridExportDelimiter;
				m_ExportFileName = ServerApplication.SysConfig.GridExportFileName;
			}

			this.Style["POSITION"] = "absolute";
            Width = new Unit(400, UnitType.Pixel);
            Height = new Unit(200, UnitType.Pixel);
		}

		#region IPersonalizable

		/// <summary>
		/// Lets a column entry with a SourceMoniker pull its real columns from an applet. For each
		/// such entry it calls the applet's InsertColumns with the grid, the entry's index and its
		/// SourceMode. The loop reads m_Columns.Count again on each pass and stops at the first
		/// result that is not a success, which is then returned.
		/// </summary>
		public Result ExpandColumns()
		{
			Result result = Result.NoDataFound; // everything is ok

			try
			{
				// expand COLS element to the actual columns
				for (int i = 0; result.IsSuccess && i < m_Columns.Count; i++)
				{
					GridColumn gc = m_Columns[i];

					if (gc.SourceMoniker != null && gc.SourceMoniker.Length > 0)
					{
						result = VisualApplet.CallStatelessAppletMethod(Page as IWelririxPage, gc.SourceMoniker, "InsertColumns", this, i, gc.SourceMode);
					}
				}
			}
			catch (Exception ee)
			{
				// Any exception becomes error 30604 instead of propagating, so callers see only
				// the result.
				result = new Result(30604, ResultSeverity.Error, "Exception expanding source columns", ee);
			}

			return result;
		}
		#endregion

		public void Reset(IWelririxPage pg)
		{
			// Delegates to the state's reset command for the given page.
			State.ResetCommand(pg);
		}

		/// <summary>
		/// Applies saved grid preferences and reports whether they matched. It builds child
		/// controls, fills in a key column name when none is set, records the preferences on the
		/// state and expands source columns. Only then does it compare ids, so the comparison sees
		/// the expanded column set.
		/// </summary>
		public bool ApplyPreferences(PreferenceSet prefs)
		{
		    CreateChildControls();

			// Runs only when neither a name nor a resolved column exists. The derived name follows
			// GetKeyColumnName, which falls back to the first column.
			if (string.IsNullOrEmpty(m_KeyColumnName) && m_KeyColumn == null)
			{
				m_KeyColumnName = GetKeyColumnName();
			}

			bool applyGrid = false;

			GridPreferences gridPrefs = prefs as GridPreferences;
			// Recorded even when the ids do not match. Render walks this list again and reorders
			// the columns for each preference whose id matches at that time.
			State.Preferences.Add(gridPrefs); // add any available prefs

			ExpandColumns().Assert("Unable to expand the grid columns");

			// A blank UniqueID applies to any grid. On a match, preferences of another type throw
			// ArgumentException; on a mismatch the method returns false without reordering.
			if (string.IsNullOrWhiteSpace(prefs.UniqueID) || prefs.UniqueID == UniquePreferenceID) // if there's no unique id, always apply
			{
				if (gridPrefs == null)
				{
					throw new ArgumentException("Preference must be of type GridPreferences");
				}

				applyGrid = true; // only apply the pref is the columns match
				Columns.ReorderColumns(gridPrefs.ColumnPreference);
			}
			return applyGrid;
		}

		/// <summary>
		/// Rebuilds this grid from a saved GridState. The order of steps matters: OrderIndexColumn
		/// also sets the primary sort, so SortColumn and SortAscending are assigned after it and
		/// win. Columns from the state are appended after any columns already present.
		/// </summary>
		public void CopyFrom(GridState state)
		{
			// Data is added only when the state holds data. It is added from the state's
			// DataSource with the current UseBindForId, which this method assigns only afterwards.
			if (state.Data != null)
				AddData(state.DataSource);

			OrderIndexColumn = state.OrderIndexColumn;
			KeyColumn = state.PrimaryColumn;
			UseBindForId = state.UseCaption;
			Bind = state.Bind;
			SortColumn = state.SortColumn;
			SortAscending = state.SortAscending;

			foreach (GridColumn gc in state.Columns)
				Columns.Add(gc);
		}

		/// <summary>
		/// Combines the applet instance with this control's ID. Each call yields a new id because
		/// of the shared counter.
		/// </summary>
		internal string GetDataID(string appletID)
		{
			return GetUniqueGridId(appletID, this.ID);
		}

		/// <summary>
		/// Fills each limit from configuration only while it is zero or less, so repeated calls are
		/// cheap and a positive value is never reloaded.
		/// </summary>
		protected void TryToGetSettings()
		{
			if (m_MaxRows <= 0)
				m_MaxRows = ServerApplication.SysConfig.GridPageSize;
			if (m_MaxSubGridRows <= 0)
				m_MaxSubGridRows = ServerApplication.SysConfig.GridMaxSubGridRecords;
			if (m_CachePages <= 0)
				m_CachePages = ServerApplication.SysConfig.GridPageCount;
		}

		/// <summary>
		/// Only GridColumn children are kept, appended in markup order. Any other parsed object,
		/// including literal text, is dropped.
		/// </summary>
		protected override void AddParsedSubObject(object obj)
		{
			// only support child columns (GridColumn)
			if (obj is GridColumn)
				m_Columns.Add((GridColumn) obj);
		}

		/// <summary>
		/// Columns become child controls here so that later page phases find them. The
		/// ChildControlsCreated check keeps this from running twice in OnInit.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			if (this.Page != null && !ChildControlsCreated) // build the controls here because they need to only show in the browser
				CreateChildControls();
		}

		/// <summary>
		/// Create control to hold columns
		/// </summary>
		protected override void CreateChildControls()
		{
			// first create any child controls that the grid column creates
			IEnumerator colEnum = m_Columns.GetEnumerator();
			while (colEnum.MoveNext())
			{
				GridColumn col = (GridColumn)colEnum.Current;

				// The containment check lets CreateChildControls run again from ApplyPreferences,
				// OnPreRender and Render without adding a column twice. It also picks up columns
				// added since the previous call.
				if (!this.Controls.Contains(col))
					this.Controls.Add(col);	
			}
			
			ChildControlsCreated = true;
		}

		protected void SetHandlers()
		{
		}

		/// <summary>
		/// Resolves a bind expression against a component. Text without brackets that starts with a
		/// letter is read as a property name through comp.GetProperty; any other text is returned
		/// as a literal; null or empty gives null. With brackets, the text before the first '[' is
		/// kept literally, the text inside is resolved, and the text after the first ']' is
		/// resolved recursively; the three parts are then joined.
		/// </summary>
		public static object GetComponentValue(Welririx.Core.Business.Component comp, string bind)
		{
			object ret = null;

			if (bind != null && bind.Length > 0)
			{
				int posLBracket = bind.IndexOf('[');

				// An opening bracket with no closing bracket anywhere throws ArgumentException
				// whose parameter name is AttributeBind.
				if (posLBracket > -1)
				{
					int posRBracket = bind.IndexOf(']');

					if (posRBracket > -1)
					{
						// Example: Order-[Number][Line] resolves Number, say to 17. The remainder
						// [Line] is itself bracketed and resolves, say, to 3, giving Order-173. An
						// empty remainder resolves to null and adds nothing.
						object left = GetComponentValue(comp, bind.Substring(posLBracket+1, posRBracket-posLBracket-1));
						object right = GetComponentValue(comp, bind.Substring(posRBracket+1));

						// The prefix stays literal even when it looks like a property name, and a
						// null side adds nothing.
						ret = bind.Substring(0, posLBracket);

						if (left != null)
							ret = ret + left.ToString();

						if (right != null)
							ret = ret + right.ToString();
					}
					else
						throw new ArgumentException(string.Format("Failed to find close bracket in '{0}'", bind), AttributeBind);
				}
				else if (char.IsLetter(bind[0]))
					ret = comp.GetProperty(bind);
				else
					ret = bind;
			}

			return ret;

		}

		/// <summary>
		/// Prepares the grid before rendering. It builds child controls, loads paging limits,
		/// expands source columns, finds the owning applet, assigns a data id on first use, and
		/// registers the grid's state and preference session keys with that applet. A failed
		/// expansion skips all the applet work, and any failure ends in VisualApplet.OpenErrorBox
		/// rather than an exception.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			CreateChildControls();
			base.OnPreRender(e);

			// Render sends m_MaxRows, m_CachePages and m_MaxSubGridRows directly, so they are
			// loaded here first.
			TryToGetSettings(); // make sure we know about the row size

			Result result = ExpandColumns();


			if (result.IsSuccess)
			{
				string appletInstance, appletMoniker;

				VisualApplet app = null;

				// The instance and moniker are stored even when the lookup fails; Render later
				// sends whatever was found.
				result = ServerControlUtils.FindAppletBase(out appletInstance, out appletMoniker, this);

				m_AppletInstance = appletInstance;
				m_AppletMoniker = appletMoniker;

				if (result.IsSuccess)
				{
					VisualContext cxt = new VisualContext(null, this.Page as IWelririxPage, null, appletInstance, appletMoniker, null);

					result = VisualApplet.GetAppletInstance(out app, cxt, false); // no tracking
				}
				else
				{
					// When the applet cannot be located, the lookup's own result is replaced by
					// error 30610.
					result = new Result(30610, ResultSeverity.Error, "Unable to locate applet for grid control");
				}

				if (result.IsSuccess)
				{
					// Generate grid state key
					string id = State.DataID;
					// A data id is created once, kept on the state and also stored as its session
					// key, so later renders of the same state reuse it. m_State is non-null here
					// because State was just read. Example: applet instance A1 and control grid1,
					// with the counter at 4, give A1-_-GRID_grid1(5).
					if (string.IsNullOrEmpty(id))
					{
						id = GetDataID(appletInstance);
						m_State.DataID = id;

						State.m_GridStateSessionKey = id;
					}

					// Add the grid state to storage

					result += app.TrackStateData(State.GetGridStateSessionKey());

					// Both TrackStateData results are folded into the running result with +=, so a
					// failure from either reaches the error box below.
					result += app.TrackStateData(State.GetGridPreferenceSessionKey());

					// Store any de-serialized preferences to the session
					State.StoreGridPreferenceToSession();

				}
			}
			
			// Errors are shown through the page rather than thrown. The cast expects the page to
			// implement IWelririxPage.
			if (result.HasFailed)
			{
				VisualApplet.OpenErrorBox(result, (IWelririxPage) Page);
			}
		}

		public static string GetUniqueGridId(string appletID, string CtrlID)
		{
			// Joins the applet id, the fixed -_-GRID_ marker, the control id and a process-wide
			// sequence number in parentheses. The atomic increment keeps the number distinct
			// across threads.
			return string.Format("{0}-_-GRID_{1}({2})", appletID, CtrlID, Interlocked.Increment(ref m_GridID));
		}


		public GridColumn FindColById(string id)
		{
			return FindColById(m_Columns,id);
		}

		/// <summary>
		/// Linear search by column ID only. It returns the first match or null and does not look at
		/// Bind values.
		/// </summary>
		public static GridColumn FindColById(GridColumnCollection list, string id)
		{
			GridColumn colReturn = null;
			foreach(GridColumn col in list)
			{
				if (col.ID == id)
				{
					colReturn = col;
					break;
				}
			}
			return colReturn;
		}



		/// <summary>
		/// Key column precedence: first the object resolved by the KeyColumn setter, then a lookup
		/// by name through the collection indexer, then the first column. The result is null only
		/// when there are no columns.
		/// </summary>
		private GridColumn GetKeyColumn()
		{
			GridColumn column = null;

			if (m_KeyColumn != null)
				column = m_KeyColumn;
			else if (!string.IsNullOrEmpty(m_KeyColumnName))
				column = m_Columns[m_KeyColumnName];

			if (column == null && m_Columns.Count > 0) // default to use the first column if none is found
				column = m_Columns[0];

			return column;
		}

		/// <summary>
		/// Uses the value of the id or bind depending on which is set
		/// </summary>
		/// <returns></returns>
		private string GetKeyColumnName()
		{
			// Key name sent to the client and used by preferences: the Bind or ID of
			// GetKeyColumn's column, per UseBindForId. It therefore falls back to the first column
			// and is null only when there are no columns.
			string value = null;
			GridColumn column = GetKeyColumn();

			if (column != null)
			{
				if (m_UseBind)
					value = column.Bind;
				else
					value = column.ID;
			}

			return value;
		}

		/// <summary>
		/// Answers only for an explicit key name that matches a column through the indexer. Unlike
		/// GetKeyColumnName, it never falls back to the first column.
		/// </summary>
		private string GetIdPropertyName()
		{
			string value = null;
			if (!string.IsNullOrEmpty(m_KeyColumnName))
			{
				GridColumn column = m_Columns[m_KeyColumnName];
				if (column != null)
				{
					if (m_UseBind)
						value = column.Bind;
					else
						value = column.ID;
				}
			}

			return value;

		}

		/// <summary>
		/// The client type is ipsSubGrid as soon as any column is a GridSubColumnBind, and
		/// ipsDataGrid otherwise. Subclasses can override this to choose another type.
		/// </summary>
		protected virtual ControlBag GetControlBag()
		{
			string clientType = "ipsDataGrid";

			if (HasSubGrid())
				clientType = "ipsSubGrid";

			return new ControlBag(clientType);
		}

		private bool HasSubGrid()
		{
			bool hasSub = false;

			foreach (object obj in Columns)
			{
				if (obj is GridSubColumnBind)
				{
					hasSub = true;
					break;
				}
			}

			return hasSub;
		}

		/// <summary>
		/// Grid rendering
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Render writes no row HTML. It checks DontRender and the view right, works out the
			// effective add, edit and delete rights, and collects settings, rules, layout and
			// column definitions into the ControlBag. It then writes an empty div or fieldset with
			// the client id and queues the bag on the page's Commands list.
			if (!_dontRender)
			{
				// A ViewAccessID of 0 skips the check. Without the right, nothing is written at
				// all.
				if (m_ViewAccessID == 0 || AccessUtils.HasRight(this, m_ViewAccessID))
				{
					if (!ChildControlsCreated)
					{
						CreateChildControls();
					}

					// Reassigning the name through the KeyColumn setter resolves m_KeyColumn
					// against the current column set, which may have been expanded.
					if (!string.IsNullOrEmpty(m_KeyColumnName))
					{
						this.KeyColumn = m_KeyColumnName;
					}

					ControlBag attributes = GetControlBag();
					// The direct cast needs a page that implements IWelririxPage; the view id and
					// the command list both come from it.
					IWelririxPage getPage = (IWelririxPage) this.Page;

					bool canAdd = m_CanAdd;
					bool canEdit = m_CanEdit;
					bool canDelete = m_CanDelete;
					bool autoClose = m_AutoClose;

					// Access ids can narrow the flags but never widen them: a flag that is already
					// false stays false, and an id of 0 leaves the flag as it was set.
					if (canAdd && m_AddAccessID != 0)
						canAdd = AccessUtils.HasRight(this, m_AddAccessID);
					if (canEdit && m_EditAccessID != 0)
						canEdit = AccessUtils.HasRight(this, m_EditAccessID);
					if (canDelete && m_DeleteAccessID != 0)
						canDelete = AccessUtils.HasRight(this, m_DeleteAccessID);

					attributes.Add("vid", getPage.ViewId, true);

					// Position fallback: an empty position becomes relative, and absolute without
					// a TOP style also becomes relative. For example, the constructor's absolute
					// position with no Top renders as relative, while absolute with Top 40px stays
					// absolute.
					if (string.IsNullOrEmpty(Style["POSITION"]))
						Style["POSITION"] = "relative";

					if (Style["POSITION"].ToLower() == "absolute" && string.IsNullOrEmpty(Style["TOP"]))
						Style["POSITION"] = "relative";

					writer.AddStyleAttribute("VISIBILITY", Style["VISIBILITY"]);

					// Reading the session key through State creates m_State if needed; later steps
					// in this method use m_State directly.
					string gridStateKey = State.GetGridStateSessionKey();

					// frozenColumn is sent zero-based: a FrozenColumnNumber of 2 sends 1, and the
					// default 0 sends -1.
					attributes.Add("position", Style["position"], true).Add("left", ServerControlUtils.AddPixels(Style["LEFT"]), true)
							.Add("top", ServerControlUtils.AddPixels(Style["TOP"]), true).Add("width", Width.Value, true)
							.Add("height", Height.Value, true).Add("SessionID", gridStateKey, true)
							.Add("frozenColumn", FrozenColumnNumber - 1, true)
							.Add("canExport", m_CanExport, true);

					attributes.Add("id", ClientID, true);

					//Adding client-side edit mode flag
					if (IsEditMode)
						attributes.Add("isEditMode", true, true);

					//Adding CTRL + V bulk paste
					if (CanBulkPaste)
						attributes.Add("canBulkPaste", true, true);

					attributes.Add("canSetValidationMessage", true, true);

					attributes.Add("startMaximized", m_StartMaximized, true);
					attributes.Add("delConfirm", m_ShowsDelete, true);
				
					attributes.Add(AttributeDataID, State.DataID, true);

					if (m_RowHeight > 0)
						attributes.Add("rowHeight", m_RowHeight, true);

					// These limits were loaded by TryToGetSettings in OnPreRender; Render uses the
					// fields as they are, without reloading.
					attributes.Add("rowspg", m_MaxRows, true).Add("pgct", m_CachePages, true).Add("maxselect", _maxSelectCount, true)
					        .Add("maxSubGrid", m_MaxSubGridRows, true).Add("canGrow", CanGrow, true);

					// The order column has to exist by ID in the collection. Its Bind is sent when
					// UseBindForId is set and Bind is non-empty, and its ID otherwise. An unknown
					// name opens error 30606, but rendering continues without ordCol.
					string ordCol = String.Empty;
					if (!string.IsNullOrWhiteSpace(m_OrderIndexColumnName))
					{
						GridColumn ordColumn = m_Columns[m_OrderIndexColumnName];
						if (ordColumn != null)
						{
							if (m_UseBind && ordColumn.Bind != null && ordColumn.Bind.Length > 0)
								ordCol = ordColumn.Bind;
							else
								ordCol = ordColumn.ID;
						}
						else
							VisualApplet.OpenErrorBox(new Result(30606, ResultSeverity.Error, "Grid " + ID + " has an invalid order index column"), getPage );
					}
					attributes.AddNotEmpty("ordCol", ordCol, true);

					attributes.AddNotEmpty("onClickRule", m_OnSelectRuleId, true).AddNotEmpty("titleContainerId", TitleContainerId, true);
					attributes.AddNotEmpty("onDoubleClickRule", m_OnDoubleClickRuleId, true);
                    attributes.AddNotEmpty("onClearClickedRuleId", m_OnClearClickedRuleId, true);
					// A custom row change rule is sent as it is. Without one, HandleGridEvents is
					// sent in both remaining branches, but when editing is allowed autoClose is
					// also forced to false.
					if (m_OnRowChangeRuleId != null && m_OnRowChangeRuleId.Length > 0)
					{
						attributes.AddNotEmpty("onRowChangeRule", m_OnRowChangeRuleId, true);
					}
					else if (canEdit)
					{
						attributes.Add("onRowChangeRule", "HandleGridEvents", true);
						autoClose = false;
					}
					else
						attributes.Add("onRowChangeRule", "HandleGridEvents", true);

				    attributes.Add("countSource", _countSource, true);
				    State.CountSource = _countSource;

					attributes.AddNotEmpty("onBeforeRowChangeRule", m_OnBeforeRowChangeRuleId, true);

					// The delete rule falls back to HandleGridEvents without touching autoClose.
					if (m_OnRowDeleteRuleId != null && m_OnRowDeleteRuleId.Length > 0)
					{
						attributes.Add("onRowDeleteRule", m_OnRowDeleteRuleId, true);
					}
					else
						attributes.Add("onRowDeleteRule", "HandleGridEvents", true);


					// Follows the same pattern as the row change rule: when HandleGridEvents is
					// the fallback and adding is allowed, autoClose is forced to false.
					if (m_OnRowAddRuleId != null && m_OnRowAddRuleId.Length > 0)
					{
						attributes.Add("onRowAddRule", m_OnRowAddRuleId, true);
					}
					else if (canAdd)
					{
						attributes.Add("onRowAddRule", "HandleGridEvents", true);
						autoClose = false;
					}
					else
						attributes.Add("onRowAddRule", "HandleGridEvents", true);

					attributes.AddNotEmpty("onAfterRowAddRule", m_OnAfterRowAddRuleId, true);
					attributes.AddNotEmpty("onAfterRowDeleteRule", m_OnAfterRowDeleteRuleId, true);
					attributes.AddNotEmpty("onAfterRowChangeRule", m_OnAfterRowChangeRuleId, true);
					attributes.AddNotEmpty("OnBulkChangeCompleteRule", m_OnBulkChangeCompleteRuleId, true);
					attributes.AddNotEmpty(AttributeBind, m_Bind, true);

					attributes.Add("followBottomEdge", FollowsBottomEdge, true);
					attributes.Add("followRightEdge", FollowsRightEdge, true);

					attributes.Add("suppressFollow", SuppressFollowsEdge, true);
					attributes.Add("autoCommit", m_AutoCommit, true);

					if (TabIndex != 0)
						attributes.Add("tabIndex", TabIndex, true);

                    if (ShowFilter) 
                        attributes.Add("showFilter", true, true);
					
                    if (m_InlineEditFor != GridInlineEditTypes.Both) // default is both
						attributes.Add("ilefor", m_InlineEditFor.ToString(), true);

					// A NewItemAccessID of 0 skips the check. The value is formatted as general
					// text, and its rule is sent only together with a value.
					if (m_NewItemAccessID == 0 || AccessUtils.HasRight(this, m_NewItemAccessID))
					{
						if (m_NewItemValue != null)
						{
							attributes.Add(AttributeNewItemVal, FormatString(m_NewItemValue, EditBox.TextFormats.General), true);
							
							if (m_NewItemRuleId != null && m_NewItemRuleId.Length > 0)
							{
								attributes.Add("newItemRuleId", m_NewItemRuleId, true);
							}
						}
					}

					// data refresh
					if (m_RefreshRate > 0 && m_OnRefreshRuleId != null && m_OnRefreshRuleId.Length > 0)
					{
						// Refresh is switched on only when both a positive rate and a rule are
						// set; either one alone sends nothing.
						attributes.Add("refreshRate", m_RefreshRate, true);
						attributes.Add("onRefreshRule", m_OnRefreshRuleId, true);
					}

					attributes.Add("fKSrc", m_ForeignKeySource, true);
					attributes.Add("fKDst", m_ForeignKeyDest, true);

					attributes.Add("serverSideId", ID, true);

					// Either row rule named SaveGridData forces autoClose off, whatever the
					// earlier steps decided. The public properties compared here read the same
					// fields.
					if (OnRowAddRuleId == "SaveGridData" || OnRowChangeRuleId == "SaveGridData")
					{
						autoClose = false; // so that they don't lose data
					}

					attributes.Add("autoClose", autoClose, true);

					// add merge set info
					if (m_MergeColumnName != null && m_MergeColumnName.Length > 0 &&
						m_MergeByColumnName != null && m_MergeByColumnName.Length > 0)
					{
						// Both merge columns are looked up by ID. If either is missing, no merge
						// info is sent and no error is raised.
						GridColumn colMrg = this.FindColById(m_MergeColumnName);
						GridColumn colBy = this.FindColById(m_MergeByColumnName);

						if (colMrg != null && colBy != null)
						{
							attributes.Add("mrg", (m_UseBind ? colMrg.Bind : colMrg.ID), true);
							attributes.Add("mrgby", (m_UseBind ? colBy.Bind : colBy.ID), true);
						}
					}

					// The merge set value follows the same access and null rules as the new item
					// value.
					if (m_MergeSetAccessID == 0 || AccessUtils.HasRight(this, m_MergeSetAccessID))
					{
						if (m_MergeSetValue != null)
						{
							attributes.Add(AttributeMergeValue, FormatString(m_MergeSetValue, EditBox.TextFormats.General), true);
							
							if (m_MergeSetRuleId != null && m_MergeSetRuleId.Length > 0)
							{
								attributes.Add("mrgrule", m_MergeSetRuleId, true);
							}
						}
					}

					if (m_SelectedKey != null)
					{
						// The selected key is formatted with the key column's own Format, so a
						// date key uses the configured short date pattern. Without a key column it
						// is sent as general text.
						GridColumn selectedKeyColumn = GetKeyColumn();
						attributes.Add("selectedKey", FormatString(m_SelectedKey, selectedKeyColumn != null ? selectedKeyColumn.Format : EditBox.TextFormats.General), true);
					}

					attributes.Add("canSort", CanSort, true);
					
					// A directly set CollectionData triggers a state refresh on every render for
					// as long as the field stays set.
					if (m_CollectionData != null) // if they are trying to set data after it's been set previously
						State.Refresh(true);

					// set for server and client
					string keyCol = GetKeyColumnName();
					attributes.Add("keyColumn", keyCol, true);

					//We should walk preferences and match uniqueId to prefs. If prefs are found reorder.
					if (m_State.Preferences != null)
					{
						// Each stored preference whose id equals the current column set's id
						// reorders the columns, in list order, so a later match overrides an
						// earlier one. This runs before the column definitions are built, so the
						// client gets the reordered set. m_State is non-null because State was
						// read above.
						foreach (GridPreferences pref in m_State.Preferences)
						{
							if (pref.UniqueID == GetUniquePreferenceId(Columns, UseBindForId))
							{
								Columns.ReorderColumns(pref.ColumnPreference);
							}
						}
					}

					// render each column definition
					attributes.Add("columns", Columns.GetColumns(State, _sortColumns, m_UseBind), true);

					// idProperty is always the fixed name _fakeIdProperty, whatever the key column
					// is.
					attributes.Add("idProperty", "_fakeIdProperty", true);

					// A fieldset is used only when there is a title and no TitleContainerId, and
					// hasTitle carries the same decision. The title text itself is sent whenever
					// it is non-empty.
					bool renderFieldset = !string.IsNullOrWhiteSpace(Title) && string.IsNullOrWhiteSpace(TitleContainerId);

					attributes.Add("hasTitle", renderFieldset, true);
					attributes.AddNotEmpty("title", this.Title, true);

					// The tag is written empty and closed at once, carrying only the id and the
					// VISIBILITY style added earlier.
					writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
					if (renderFieldset)
						writer.RenderBeginTag(HtmlTextWriterTag.Fieldset);
					else
						writer.RenderBeginTag(HtmlTextWriterTag.Div);
					writer.RenderEndTag();

					string csvFilename = ExportFileName;

					// A title overrides ExportFileName: a title of Sales exports as Sales.csv,
					// while an empty title keeps the configured or assigned file name.
					if (!string.IsNullOrWhiteSpace(m_Title))
					{
						csvFilename = m_Title + ".csv";
					}
					attributes.Add("canEdit", canEdit, true)
						.Add("canAdd", canAdd, true)

						.Add("canDelete", canDelete, true).Add("canPage", m_CanPage, true)
						.Add("byBind", m_UseBind, true).Add("sendRow", m_SendSelectedRow, true)
						.Add("multiSelect", m_MultiSelect, true)
						.Add("inline", m_InlineEdit, true)
						.Add("wrap", m_CanWrap, true)
						.Add("enabled", Enabled, true).Add("disabledCanEdit", DisabledCanEdit, true)
						.Add("readonly", m_ReadOnly, true)
						.Add("appletInstance", m_AppletInstance, true).Add("appletMoniker", m_AppletMoniker, true)
						.Add("hiliteSubData", m_HiliteSubData, true)
						.Add("exportFileName", csvFilename, true)
						.Add("exportDelimiter", ExportDelimiter, true);
					if (!string.IsNullOrWhiteSpace(OrderIndexColumn))
						attributes.Add("enableRowReordering", true, true);


					// fullAccess is sent only when Columns.HasFullAccess is false; otherwise the
					// attribute is left out.
					bool fullAccess = Columns.HasFullAccess();

					if (!fullAccess)
					{
						attributes.Add("fullAccess", false, true);
					}

					if(!string.IsNullOrWhiteSpace(Hotkey))
					{
					    var hotkeyJson = ServerControlUtils.GetHotkey(Hotkey);
                        attributes.Add("hotkey", hotkeyJson, true);
					}

					// The finished bag goes onto the page's Commands list rather than into the
					// HTML stream.
					getPage.Commands.Add(attributes);
				}
			}
		}

		/// <summary>
		/// Uses UseBindForId as the caption flag.
		/// </summary>
		public Result AddData(object list)
		{
			return AddData(list, UseBindForId);
		}

		/// <summary>
		/// Allow adding an arbitrary list to the grid
		/// </summary>
		public Result AddData(object list, bool caption)
		{
			// Delegates to State.AddData with a fixed false as the middle argument.
			return State.AddData(list, false, caption);
		}

		/// <summary>
		/// Adds a new row to the grid
		/// </summary>
		public string AddRow()
		{
			// The row and cell operations below all delegate to GridState by row id and column id
			// and return its result; the grid adds no checks of its own.
			return State.AddRow();
		}

		public string AddRow(object key)
		{
			return State.AddRow(key);
		}

		public Result SetCellData(string rowid, string colid, object val)
		{
			return State.SetCellData(rowid, colid, val);
		}

		public Result SetRowBackground(string rowid, Color clr)
		{
			return State.SetRowBackground(rowid, clr);
		}

		public Result SetRowForeground(string rowid, Color clr)
		{
			return State.SetRowForeground(rowid, clr);
		}

		public Result SetRowForeground(DataRow row, Color clr)
		{
			return State.SetRowForeground(row, clr);
		}

		public Result SetRowStyle(string rowid, bool bold, bool italic, bool title)
		{
			return State.SetRowStyle(rowid, bold, italic, title);
		}

		public Result SetCellBackground(string rowid, string col, Color clr)
		{
			return State.SetCellBackground(rowid, col, clr);
		}

		public Result SetCellForeground(string rowid, string colid, Color clr)
		{
			return State.SetCellForeground(rowid, colid, clr);
		}

		public Result SetCellStyle(string rowid, string colid, bool bold, bool italic)
		{
			return State.SetCellStyle(rowid, colid, bold, italic);
		}

		public Result SetCellValueList(string rowid, string colid, IDictionary list, string def)
		{
			return State.SetCellValueList(rowid, colid, list, def);
		}


		/// <summary>
		/// Builds text keys that sort in value order. Dates become year, month and day digits;
		/// times become hour, minute, second and millisecond digits; date-and-time joins both;
		/// integers and longs are zero-padded to ten digits. Strings are parsed first. A null value
		/// or the null default date gives null, and other formats fall back to FormatString.
		/// </summary>
		private static string FormatSortString(object val, EditBox.TextFormats format)
		{
			string s = null;

			if (val != null)
			{
				switch (format)
				{
					case EditBox.TextFormats.Date:
						if (val is DateTime)
						{
							DateTime d = (DateTime)val;
							// Fixed widths of four digits for the year and two each for the month
							// and day make plain text comparison follow calendar order.
							if (d != NullDefault.DateTimeDefault)
								s = string.Format("{0}{1}{2}", d.Year.ToString("d4"), d.Month.ToString("d2"), d.Day.ToString("d2"));
						}
						else if (val is string)
						{
							// DateTime.Parse uses the current culture and throws FormatException
							// on text it cannot read, including empty text.
							DateTime d = DateTime.Parse((string)val);
							if (d != NullDefault.DateTimeDefault)
								s = string.Format("{0}{1}{2}",d.Year.ToString("d4"), d.Month.ToString("d2"), d.Day.ToString("d2"));
						}
						break;

					case EditBox.TextFormats.Time:
						if (val is DateTime)
						{
							DateTime d = (DateTime)val;
							if (d != NullDefault.DateTimeDefault)
								s = string.Format("{0}{1}{2}{3}", d.Hour.ToString("d2"), d.Minute.ToString("d2"), d.Second.ToString("d2"), d.Millisecond.ToString("d3"));
						}
						else if (val is string)
						{
							DateTime d = DateTime.Parse((string)val);
							if (d != NullDefault.DateTimeDefault)
								s = string.Format("{0}{1}{2}{3}", d.Hour.ToString("d2"), d.Minute.ToString("d2"), d.Second.ToString("d2"), d.Millisecond.ToString("d3"));
						}
						break;

					case EditBox.TextFormats.DateAndTime:
						if (val is DateTime)
						{
							DateTime d = (DateTime)val;
							if (d != NullDefault.DateTimeDefault)
								s = string.Format("{0}{1}{2}{3}{4}{5}{6}", d.Year.ToString("d4"), d.Month.ToString("d2"), d.Day.ToString("d2"), d.Hour.ToString("d2"), d.Minute.ToString("d2"), d.Second.ToString("d2"), d.Millisecond.ToString("d3"));
						}
						else if (val is string)
						{
							DateTime d = DateTime.Parse((string)val);
							if (d != NullDefault.DateTimeDefault)
								s = string.Format("{0}{1}{2}{3}{4}{5}{6}", d.Year.ToString("d4"), d.Month.ToString("d2"), d.Day.ToString("d2"), d.Hour.ToString("d2"), d.Minute.ToString("d2"), d.Second.ToString("d2"), d.Millisecond.ToString("d3"));
						}
						break;

					case EditBox.TextFormats.Integer:
						if (val is int)
						{
							// D10 pads to ten digits: 42 becomes 0000000042, so text order matches
							// numeric order for non-negative values; -42 becomes -0000000042.
							s = ((int)val).ToString("D10");
						}
						else if (val is string)
						{
							int inty = Converter.CastToInt((string)val);
							s = inty.ToString("D10");
						}
						break;

					case EditBox.TextFormats.Long:
						if (val is long)
						{
							// Longs use the same ten-digit padding. A value with more digits is
							// written in full; for example, 12345678901 keeps all eleven digits.
							s = ((long)val).ToString("D10");
						}
						else if (val is string)
						{
							long longy = Converter.ConvertToInt64((string)val);
							s = longy.ToString("D10");
						}
						break;
					default:
						s = FormatString(val, format);
						break;

				}
			}
			return s;
		}

		/// <summary>
		/// Turns a value into display text by format, using the configured culture's short date and
		/// short time patterns. Date, Time and DateAndTime accept a DateTime or a parsable string,
		/// and an empty string or the null default date gives null. Every other format writes bools
		/// as True or False, a DateTime as date and time, and anything else through ToString.
		/// </summary>
		public static string FormatString(object val, EditBox.TextFormats format)
		{
			string ret = null;

			if(val != null)
			{
				// date, date and time, time, & decimal(default)
				switch (format)
				{
					case EditBox.TextFormats.Date:
						if (val is DateTime)
						{
							// The null default date is shown as no text rather than as a date.
							if ((DateTime)val != NullDefault.DateTimeDefault)
                                ret = ((DateTime)val).ToString(ServerApplication.SysConfig.Config.CultureInfo.ShortDatePattern);
						}
						else if ( val is string )
						{
							if (((string)val).Length > 0)
							{
                                DateTime d = DateTime.Parse((string)val);
                                if (d != NullDefault.DateTimeDefault)
								ret = d.ToString(ServerApplication.SysConfig.Config.CultureInfo.ShortDatePattern);
							}
						}
						break;

					case EditBox.TextFormats.Time:
						if (val is DateTime)
						{
							if ((DateTime)val != NullDefault.DateTimeDefault)
                                ret = ((DateTime)val).ToString(ServerApplication.SysConfig.Config.CultureInfo.ShortTimePattern);
						}
						else if ( val is string)
						{
							if (((string)val).Length > 0)
							{
								DateTime d = DateTime.Parse((string)val);
                                if (d != NullDefault.DateTimeDefault)
                                    ret = d.ToString(ServerApplication.SysConfig.Config.CultureInfo.ShortTimePattern);
							}
						}
						break;

					case EditBox.TextFormats.DateAndTime:
						if (val is DateTime)
						{
							if ((DateTime)val != NullDefault.DateTimeDefault)
							{
                                // The combined format is the two patterns joined by a space; for
                                // example, M/d/yyyy and h:mm tt give M/d/yyyy h:mm tt.
                                string dtFormat = string.Format("{0} {1}", ServerApplication.SysConfig.Config.CultureInfo.ShortDatePattern, ServerApplication.SysConfig.Config.CultureInfo.ShortTimePattern);
								ret = ((DateTime)val).ToString(dtFormat);
							}
						}
						else if ( val is string)
						{
							if (((string)val).Length > 0)
							{
								DateTime d = DateTime.Parse((string)val);
                                if (d != NullDefault.DateTimeDefault)
                                {
                                    string dtFormat = string.Format("{0} {1}", ServerApplication.SysConfig.Config.CultureInfo.ShortDatePattern, ServerApplication.SysConfig.Config.CultureInfo.ShortTimePattern);
									ret = d.ToString(dtFormat);
                                }
							}
						}
						break;

					default:
						// The default branch covers General and every format without its own case,
						// including Integer and Long, so numbers come out through plain ToString.
						if (val is bool)
							ret = ((bool)val).ToString();
						else if (val is DateTime)
						{
							if ((DateTime) val != NullDefault.DateTimeDefault)
							{
                                string dtFormat = string.Format("{0} {1}", ServerApplication.SysConfig.Config.CultureInfo.ShortDatePattern, ServerApplication.SysConfig.Config.CultureInfo.ShortTimePattern);
								ret = ((DateTime)val).ToString(dtFormat);
							}
						}
						else
							ret = val.ToString();

						break;
				}
			}

			return ret;
		}

		/// <summary>
		/// Renders client function called to set the key on the grid for a value
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="key"></param>
		public static void RenderSetKeyColumn(HtmlTextWriter writer, string key)
		{
			// Writes a single setKey call with the key between double quotes; for example, key 42
			// writes grid.setKey("42");
			writer.Write("grid.setKey(\"{0}\");", key);
		}

		/// <summary>
		/// Renders the data from a single row of the grid to the client
		/// </summary>
		/// <param name="name">The name attribute of the param tag</param>
		/// <param name="key">The key to use for uniquely identifying this data</param>
		/// <param name="display">The display text for this data</param>
		public static void RenderInsertCompositeRowItem(HtmlTextWriter writer, string name, string key, string display, object irState)
		{
			// Writes one name/value pair of a comma-separated list, and the state object tracks
			// whether a comma is needed. The first call with a given state writes no comma and
			// sets NeedsComma; later calls write a comma first. A null state, or one of another
			// type, never writes a comma.
			InsertRowState state = irState as InsertRowState;

			if (state != null)
			{
				if (state.NeedsComma)
					writer.Write(",");
				else
					state.NeedsComma = true;
			}

			// Example: name a, key 1 and display One write "a":"<PARAM key='1' disp='One'/>"; all
			// three values are inserted as given.
			writer.Write("\"{0}\":\"<PARAM key='{1}' disp='{2}'/>\"", name, key, display);
		}

		/// <summary>
		/// Renders the format for a column of the grid data.  The columns can share a format definition to save on size
		/// </summary>
		/// <param name="script"></param>
		/// <param name="cols"></param>
		public static Result RenderFormatDefinitions(StringBuilder script, GridColumnCollection cols, bool caption)
		{
			// Assigns each column a FormatDef variable and writes one var declaration per distinct
			// definition into the script. The definition text holds only decimal places, mask and
			// mask hint, so columns that agree on these share one variable. The counter names new
			// variables gcol0, gcol1 and so on, and the method always returns Success.
			Result result = Result.Success;

			short counter = 0;
			Hashtable existingDefinitions = new Hashtable();
			foreach (GridColumn col in cols)
			{
				// Example: DecimalPlaces 2 and mask ###.## give
				// {DecimalPlaces:2,mask:"###.##",maskHint:"   .  "}; including the trailing
				// semicolon, so the script gets var gcol0= followed by that text. The hint is the
				// mask with each # turned into a space; a null or empty mask gives an empty hint.
				string def = string.Format("{0}DecimalPlaces:{1},mask:\"{2}\",maskHint:\"{3}\"{4};", 
					"{", col.DecimalPlaces, col.Mask, col.Mask != null && col.Mask.Length > 0 ? col.Mask.Replace("#", " ") : "", "}",
					caption ? col.Bind : col.ID);

				// A repeated definition reuses the earlier variable name and writes nothing new to
				// the script.
				if (existingDefinitions.Contains(def))
				{
					col.FormatDef = (string)existingDefinitions[def];
				}
				else
				{
					string varName = "gcol" + counter.ToString();
					existingDefinitions.Add(def, varName);

					script.AppendFormat("var {0}={1}", varName, def);
					col.FormatDef = varName;

					counter++;
				}
			}

			return result;
		}

		/// <summary>
		///  renders a cell value to the client
		/// </summary>
		/// <param name="dataset"></param>
		/// <param name="col"></param>
		/// <param name="val"></param>
		public static void RenderCell(JSONObject dataset, GridColumn col, object val, bool caption)
		{
			// Adds one cell to a row object under the column's Bind or ID, chosen by caption.
			// Non-string values go in unchanged. Strings starting with <VALUES, in any letter
			// case, become a value-list object. Other strings are formatted by the column format,
			// HTML-decoded and passed through the AntiXSS Sanitizer, and unless the column uses
			// the HTML editor, common entities are turned back into characters.
			if (val is string)
			{
				string strVal = (string)val;
				
				if(strVal.ToUpper().StartsWith("<VALUES"))
				{
					val=GetValueList(strVal);
				}
				else
				{
                    //this takes care of the case where there is a mixed of public forced and non forced html
                    val = FormatString(val, col.Format);
					// Decoding first means text that arrived entity-encoded reaches the sanitizer
					// as markup, so encoded and raw markup are handled alike.
					val = System.Web.HttpUtility.HtmlDecode((string)val);									
					val = Microsoft.Security.Application.Sanitizer.GetSafeHtmlFragment((string)val);
					if (!col.UseHTMLEditor)
					{
						// For plain-text columns, the entities for &, <, >, + and the double quote
						// are turned back into characters; for example, a sanitized a &amp; b goes
						// back to a & b.
						val = (val.ToString()).Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&#43;", "+").Replace("&quot;", "\"");
					}
					
				}
			}

			dataset.Add(caption ? col.Bind : col.ID, val, true);
		}

		/// <summary>
		/// Reads a VALUES XML fragment into an object with defaultValue and options. The VALUES
		/// element's default attribute becomes defaultValue, and each VALUE element adds a label
		/// from name and a value from val, in document order. Example: &lt;VALUES
		/// default="1"&gt;&lt;VALUE name="One" val="1"/&gt;&lt;/VALUES&gt; gives defaultValue 1 and
		/// one option labelled One.
		/// </summary>
		private static JSONObject GetValueList(string val)
		{
			// used a dictionary since i cant control the order of the JSON value list
			JSONObject dataSet=new JSONObject();
			JSONArray schema=new JSONArray();
			// Backslash-escaped quotes are unescaped first so that the text parses as XML.
			System.Xml.XmlTextReader rdr=Welririx.Core.XmlUtils.ReadXml(val.Replace(@"\""", "\""));
			//the list of values should start with the VALUES element
			while(!rdr.EOF)
			{
				// IsStartElement moves to the next content node and Read advances on each pass, so
				// every element is visited once until the end of input.
				if(rdr.IsStartElement())
				{
					switch (rdr.Name)
					{
						case "VALUES":
							dataSet.Add("defaultValue", rdr.GetAttribute("default"), true);
							break;
						case "VALUE":
							JSONObject item=new JSONObject();
							item.Add("label", rdr.GetAttribute("name"), true).Add("value", rdr.GetAttribute("val"), true);
							schema.Add(item);
							break;
					}
				}
				rdr.Read();
			}
			// Options are added last, after all VALUE elements have been read, even when there are
			// none.
			dataSet.Add("options", schema, true); //the schema is set as an array of objects because as in the rest of the params

			return dataSet;
		}
		// class used to pass state data for rendering the insert rows
		private class InsertRowState
		{
			/// <summary>
			/// Holds the comma flag that RenderInsertCompositeRowItem reads and sets across calls.
			/// </summary>
			private bool m_UseID;
			private bool m_NeedsComma = false;			// used for formatting data

			public bool UseID { get { return m_UseID; }}

			public bool NeedsComma { get { return m_NeedsComma; } set { m_NeedsComma = value; }}

			public InsertRowState(bool useid)
			{
				m_UseID = useid;
			}
		}

	    /// <summary>
	    /// Render sends this as rowHeight only when it is above zero.
	    /// </summary>
	    public int RowHeight
	    {
	        get { return m_RowHeight; }
	        set { m_RowHeight = value; }
	    }
	}

}
