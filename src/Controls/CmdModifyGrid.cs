using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.Sorting;


namespace Welririx.UI.Web.Controls
{
	/**
	 * <summary>
	 * Issues the script required to modify a grid that exists on the client
	 * rendered in any view/applet.  
	 * </summary>
	 */
	public partial class CmdModifyGrid : Command, IQuickStringCommand, IPageDependantCommand
	{
        private bool m_IsGridInParentApplet = false;
        /// <summary>
        /// Tells grid command to not attempt to grab the grid reference from the 
        /// current applet.  INstead it will use sApp.getOpenerGrid().
        /// This can only be set to true when used in an EDMS child applet
        /// </summary>
        public bool IsGridInParentApplet
        {
            get { return m_IsGridInParentApplet; }
            set { m_IsGridInParentApplet = value; }
        }

		/// <summary>
		/// Clear all rows that have been marked selected on the client
		/// </summary>
		public bool ClearAllSelectedRows { get; set; }

		/// <summary>
		/// Provides a reference to a component collection that provides 
		/// a mechanism for children and parents to communicate with 
		/// any applet that will modify this grid.
		/// </summary>
        public Welririx.Core.Business.IComponentCollection  ComponentCollection{get{return m_CollectionData;}set{m_CollectionData=value;}}


		/// <summary>
		/// True to indicate that the columns added to the grid will be matched by
		/// the domain value specified when getting the column value
		/// for example Grid.Column("WORK_ORDER").Value==schedule row entry DOMAIN_VALUE for WORK_ORDER
		/// "D" indicates that it should match with the value of the column whose domain value
		/// is D.  
		/// 
		/// False indicates that the match should be done with the 
		/// ID of the column added.  I.E. "WORK_ORDER"
		/// </summary>
		public bool UseCaption
		{
			get
			{
				// While a grid state is attached, its setting wins over the value set here.
				if (m_State != null)
					return m_State.UseCaption;
				return m_UseCaption;
			}
			set { m_UseCaption = value;	 }
		}

		/// <summary>
		/// Set to true to indicate that the grid should 
		/// reset all rows and kry columns before adding new rows.
		/// SET TO FALSE IF YOU PLAN ON CALLING CmdModifyGrid.Data and submitting back
		/// </summary>
		public bool ClearFirst
		{
			get { return m_ClearFirst; }
			set { m_ClearFirst = value; }
		}

		/// <summary>
		/// Grid ID of the grid to modify
		/// </summary>
		public string GridID
		{
			get
			{
                // The grid state's ID wins over a set value.
                if (m_State != null)
                    return m_State.ID;
				return m_GridId;
			}
			set { m_GridId = value;	 }
		}

		/// <summary>
		/// Indicates whether the set of original columns will be cleared
		/// and reset with the new set of columns added to the grid command
		/// </summary>
		public bool ClearColumnsFirst
		{
			get { return m_ClearColumnsFirst; }
			set { m_ClearColumnsFirst = value; }
		}

		private GridColumnCollection m_ColumnsToAppend =new GridColumnCollection();
		private List<CellValue> m_ValueUpdates = new List<CellValue>();
        private List<CellValue> _inlineEditorUpdates = new List<CellValue>();
		private bool m_ClearFirst;
		private bool m_ClearColumnsFirst;
		private string m_GridId;
        private GridColumn m_KeyCol;
        private GridColumn m_SortCol;
        private bool m_PerformSort;
        private bool m_UseCaption;

		private Welririx.Core.Business.IComponentCollection m_CollectionData;
		private object m_Data;
        private GridState m_State;
        // true by default add data to grid if Grid.Data is called and true to return to client
		private bool m_PostData= true;

        /// <summary>
        /// Indicates whether the Grid updating script should attempt to clear out the data
        /// before re-adding it.  or should it try to append all of the data.
        /// NOTE: THIS SHOULD ALWAYS BE TRUE UNLESS YOU ARE DOING MULTIPLE UPDATE(S) TO THE SAME
        /// GRID IN THE SAME SEND CYCLE.  FOR EXAMPLE MERGING DATA FROM THE SEARCH SCREEN INTO 
        /// LOTS AND BLOCKS GRID.
        /// </summary>        
        public bool InsertMultiple { get { return m_InsertMultiple; } set { m_InsertMultiple = value; } }
        // true by default to add all data at once
        private bool m_InsertMultiple = true;

        private int m_RowHeight;
		private bool m_AcceptEdits;
        private bool m_UpdateKey;
        private List<FilterField> _applicationFilter = new List<FilterField>();
	    
        private bool m_KeyNotUpdated = true;

        private StringBuilder m_RowListInsert;
		private StringBuilder m_MarkedRows;
		private StringBuilder m_SubRows;
		private System.Collections.Stack m_SubKeys;

        // This is needed only so we can tell the page that we are a control that needs to render
        // in the header
        private IWelririxPage m_Page;

        #region Constructors
        /// <summary>
        /// Creates a new Grid modification command to send to the grid client during the next xml send
        /// cycle.
        /// </summary>
        /// <remarks>
        /// Columns can be appended via <see cref="AppendColumn(GridColumn)"/>
        /// To get a grid column you can use the <see cref="ServerApplication.LoadGridColumns"/>
        /// </remarks>
        /// <example>
        /// Below <b>gcollection</b> contains the columns that can be used for a grid
        /// that you want to create on the client.
        /// 
        /// <code lang="C#">
        /// sApp.LoadGridColumns(
        ///     "Grid list of available addresses",    // Grid Description
        ///     "welririx.address.address_id:ADDRESS_ID" +
        ///     ",PARENT_ADDRESS_ID" +
        ///     ",type.DESCRIPTION:TYPE,status.DESCRIPTION:STATUS,ADDRESS_TYPE", // Column list
        ///     gcollection
        /// );
        /// 
        /// ...your code were you grab the search results
        /// and add them to the cmdModifyGrid....
        ///
        /// CmdModifyGrid cmdRefreshGrid=new CmdModifyGrid("childAddressGrid");
        /// cmdRefreshGrid.AppendColumn(gcollection["ADDRESS_ID"]);
        /// cmdRefreshGrid.AppendColumn(gcollection["PARENT_ADDRESS_ID"]);
        /// cmdRefreshGrid.AppendColumn(gcollection["TYPE"]);
        /// cmdRefreshGrid.AppendColumn(gcollection["STATUS"]);
        /// cmdRefreshGrid.AppendColumn(gcollection["ADDRESS_TYPE"]);
        /// foreach(DataRow drow in searchResultRows)
        /// {
        ///    cmdRefreshGrid.AppendRows(drow);
        /// }    
        /// m_EditPane.DataCommands.AddCommand(cmdRefreshGrid);
        /// </code>
        /// </example>
        /// <param name="gs">The grid state of the grid against which to perform the grid refresh.</param>
		public CmdModifyGrid(GridState gs)
		{
            m_State = gs;
            m_GridId = gs.ID;
            m_UseCaption = gs.UseCaption;
            m_RowHeight = gs.RowHeight;
       }

        /// <summary>
        /// Creates a new Grid modification command to send to the grid client during the next xml send
        /// cycle.
        /// </summary>
        /// <remarks>
        /// Columns can be appended via <see cref="AppendColumn(GridColumn)"/>
        /// To get a grid column you can use the <see cref="ServerApplication.LoadGridColumns"/>
        /// </remarks>
        /// <example>
        /// Below <b>gcollection</b> contains the columns that can be used for a grid
        /// that you want to create on the client.
        /// 
        /// <code lang="C#">
        /// sApp.LoadGridColumns(
        ///     "Grid list of available addresses",    // Grid Description
        ///     "welririx.address.address_id:ADDRESS_ID" +
        ///     ",PARENT_ADDRESS_ID" +
        ///     ",type.DESCRIPTION:TYPE,status.DESCRIPTION:STATUS,ADDRESS_TYPE", // Column list
        ///     gcollection
        /// );
        /// 
        /// ...your code were you grab the search results
        /// and add them to the cmdModifyGrid....
        ///
        /// CmdModifyGrid cmdRefreshGrid=new CmdModifyGrid("childAddressGrid");
        /// cmdRefreshGrid.AppendColumn(gcollection["ADDRESS_ID"]);
        /// cmdRefreshGrid.AppendColumn(gcollection["PARENT_ADDRESS_ID"]);
        /// cmdRefreshGrid.AppendColumn(gcollection["TYPE"]);
        /// cmdRefreshGrid.AppendColumn(gcollection["STATUS"]);
        /// cmdRefreshGrid.AppendColumn(gcollection["ADDRESS_TYPE"]);
        /// foreach(DataRow drow in searchResultRows)
        /// {
        ///    cmdRefreshGrid.AppendRows(drow);
        /// }    
        /// m_EditPane.DataCommands.AddCommand(cmdRefreshGrid);
        /// </code>
        /// </example>
        /// <param name="gridId">The grid against which to perform the grid refresh.  This will
        /// look for grids that exist in parent applets that do not exist on your view.  A grid 
        /// that exists on the view itself is not away.</param>
        [Obsolete("DO NOT make a CmdModifyGrid object directly.  ALWAYS use the grid state instead")]
        public CmdModifyGrid(string gridId)
		{
			m_GridId=gridId;
		}
        
        /// <summary>
        /// Creates a new Grid modification command to send to the grid client during the next xml send
        /// cycle.
        /// </summary>
        /// <remarks>
        /// This method automatically adds the first column as the key column.
        /// You can override this behavior via <see cref="SetKeyColumn"/>
        /// </remarks>
        /// <example>
        /// Below <b>gcollection</b> contains the columns that can be used for a grid
        /// that you want to create on the client.
        /// 
        /// <code lang="C#">
        /// sApp.LoadGridColumns(
        ///     "Grid list of available addresses",    // Grid Description
        ///     "welririx.address.address_id:ADDRESS_ID" +
        ///     ",PARENT_ADDRESS_ID" +
        ///     ",type.DESCRIPTION:TYPE,status.DESCRIPTION:STATUS,ADDRESS_TYPE", // Column list
        ///     gcollection
        /// );
        /// 
        /// ...your code were you grab the search results
        /// and add them to the cmdModifyGrid....
        ///
        /// // DataTable dt = results of a search or select command
        ///
        /// CmdModifyGrid cmdRefreshGrid=new CmdModifyGrid("childAddressGrid",
        ///         gcollection["ADDRESS_TYPE"],-1,dt,gcollection["ADDRESS_ID"],
        ///         gcollection["PARENT_ADDRESS_ID"],gcollection["TYPE"],
        ///         gcollection["STATUS"]);
        /// m_EditPane.DataCommands.AddCommand(cmdRefreshGrid);
        /// </code>
        /// </example>
        /// <param name="gridId">The grid against which to perform the refresh.  This will
        /// look for grids that exist in parent applets that do not exist on your view.  A grid 
        /// that exists on the view itself is not away.</param>
        /// <param name="keycol">The column to use as the key column.  Not needed if the
        /// primary columns was set the the <see cref="GridState"/> when the grid was created</param>
        /// <param name="table">Data table containing information</param>
        /// <param name="cols">The columns to add to the grid</param>
        [Obsolete("DO NOT make a CmdModifyGrid object directly.  ALWAYS use the grid state instead")]
        public CmdModifyGrid(string gridId,GridColumn keycol,DataTable table,params GridColumn[] cols) : this(gridId)
		{
			m_ClearFirst=true;
			m_ClearColumnsFirst=true;
			m_KeyCol=keycol;
			// add all the columns in order first
			foreach(GridColumn col in cols)
				m_ColumnsToAppend.Add(col);
			AppendRows(table);
		}
		#endregion
		/// <summary>
		/// Set a particular cell value to SetVal for the column COL and the key KEY
		/// </summary>
		/// <example>
		/// To set the column FOLDERICON on key 100 to arrow
		/// grid.SetValue("FOLDERICON",100,"$/sys/arrow.gif");
		/// </example>
		public Result SetCellValue(string col,object key,object val)
		{
            List<CellValue> values = m_ValueUpdates;

            // The key "_EDITOR_RECORD_" sends the update to the inline editor instead of a grid
            // row. Its text form is used, so a null key throws here.
            if (key.ToString() == "_EDITOR_RECORD_")
            {
                values = this._inlineEditorUpdates;
            }


            values.Add(new CellValue(col, key, val));
			return Result.Success;
		}
		/// <summary>
		/// Gets a set value for a cell in the grid by its column id and grid row key
		/// </summary>
		/// <param name="col">Column ID</param>
		/// <param name="key">Grid row key</param>
		/// <param name="val">Value out param</param>
		/// <returns>True if the value was found, false otherwise</returns>
        public bool GetCellValue(string col, object key, out object val)
        {
            bool bResult = false;
            val = null;
            if (m_ValueUpdates.Count > 0)
            {
                foreach (CellValue v in m_ValueUpdates)
                {
                    // Only row updates are searched. Inline editor updates are never returned, and
                    // the first match wins.
                    if (key != null && v.key.Equals(key) && v.column.Equals(col))
                    {
                        val=v.val;
                        bResult = true;
                        break;
                    }
                }
            }
            return bResult;
        }

		/// <summary>
		/// Appends the column for the rows added with AppendRows();
		/// </summary>
		/// <param name="col">Column to append</param>
		public void AppendColumn(GridColumn col)
		{
			m_ColumnsToAppend.Add(col);
		}

		/// <summary>
		/// Call this to be able to return a dataset when CmdModifyGrid.Data is called
		/// (One of the few valid reasons to call Data() methid)
		/// </summary>
		/// <param name="list">IListSource or IList</param>
		internal void AddData(object list)
		{
			// IListSource is checked first, so a DataTable is stored as the list it yields. Any
			// other type that is not an IList throws. A null argument throws a
			// NullReferenceException when the message is built.
			if(list is System.ComponentModel.IListSource)
			{
				m_Data = ((System.ComponentModel.IListSource)list).GetList();
				return;
			}
			if(list is IList)
			{
				m_Data = list;
				return;
			}
			throw new NotSupportedException("The list to bind of type " + list.GetType().FullName + " is not supported");
		}

        /// <summary>
        /// Appends the specified rows to the command
        /// </summary>
        /// <param name="dt"> DataTable, DataView, DataRowCollection, or DataRow</param>
        /// <example>
        /// <code lang="C#">
        /// CmdModifyGrid  m_ModGrid=new CmdModifyGrid("myGridId");
        /// m_ModGrid.AppendColumn(gcollection["ADDRESS_ID"]);
        /// m_ModGrid.AppendColumn(gcollection["PARENT_ADDRESS_ID"]);
        /// m_ModGrid.AppendColumn(gcollection["TYPE"]);
        /// m_ModGrid.AppendColumn(gcollection["STATUS"]);
        /// m_ModGrid.AppendColumn(gcollection["ADDRESS_TYPE"]);
        /// m_ModGrid.SetKeyColumn(gcollection["ADDRESS_ID"]);
        /// foreach(DataRow drow in searchResultRows)
        /// {
        ///    m_ModGrid.AppendRows(drow);
        /// }    
        /// EditPane.DataCommands.AddCommand(m_ModGrid);
        /// </code>
        /// </example>
		public void AppendRows(object dt)
		{
            // With a grid state, the rows go to the state, and Data stays null.
            if (m_State != null)
                m_State.AddData(dt);
            else
                AddData(dt);
		}
		/// <summary>
		/// Set the key column used to identify each row on the client
		/// should only be used if you call CmdModifyGrid.Data to get the underlying 
		/// datatable to modify and then post it back to the client.  
		/// 
		/// Falsely setting the key column will result in server errors for
		/// post backs to the client and you should use CmdModifyGrid.SetCellValue
		/// instead.
		/// 
		/// You do not need to call SetKeyColumn when using the optional contructor that takes 
		/// a GridColumn as its key column parameter explicitly
		/// </summary>
		/// <param name="col">Column to use as the unique key column</param>
		public void SetKeyColumn(GridColumn col)
		{
			m_KeyCol=col;
		}
        /// <summary>
        /// True to accept any edits that exist on the client and revert the changes that go back to the server.
        /// 
        /// Call before any of the AppendColumn calls!!!!  
        /// 
        /// ALSO NOTE: THIS NEEDS TO BE CALLED BEFORE UPDATE KEY TO WORK CORRECTLY IN ALL CASES
        /// 
        /// If you call this method you should also call CmdModifyGrid.Data() modify the datatable
        /// and send it back to the client in order for ANY row/cell changes to take place.
        /// </summary>
        /// <example>
        /// If the set is in edit mode and the user changes a cell then control
        /// is given to the server all of those edits will be reset and disappear from the grid
        /// when this goes back to the client.
        /// 
        /// To ensure that any modifications made by the user remain on the grid call AcceptEdits.
        /// 
        /// This is a bit of a performance hit as it returns all of the grid data when any update is
        /// sent to the client.  It should only be used when necessary.  
        /// 
        /// 1) This command can cause large data transfers from
        /// the client to the server when called.  
        /// 
        /// 2) Your alternative is to call Data() and modify the dataset and 
        /// send it back to the grid.  This may not work best in all circumstances
        /// in which case you may have to call AcceptEdits.  
        /// 
        /// For COMPLEX LOGIC YOU WILL LIKELY HAVE TO CALL THIS!!!!!
        /// </example>
        public Result AcceptEdits(bool accept)
        {
            m_AcceptEdits = accept;
            // when setting the this return to false we dont want to try and push anything back to the client
            m_PostData = false;
            return Result.Success;
        }

		/// <summary>
		/// Render the data to the output
		/// </summary>
		/// <param name="writer">Output TextWriter</param>
		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
            // Without a grid state nothing is written. The obsolete string-ID constructors then
            // produce no script.
            if (m_State != null)
            {
                if (m_State.Preferences != null)
                {
                    // Saved column order is applied when a preference ID matches the current
                    // columns or the appended columns. Both are checked against every preference.
                    foreach (GridPreferences pref in m_State.Preferences)
                    {
                        if (pref.UniqueID == Grid.GetUniquePreferenceId(m_State.Columns, m_State.UseCaption))
                        {
                            m_State.Columns.ReorderColumns(pref.ColumnPreference);
                        }

                        if (m_ColumnsToAppend.Count > 0 && pref.UniqueID == Grid.GetUniquePreferenceId(m_ColumnsToAppend, m_State.UseCaption))
                        {
                            m_ColumnsToAppend.ReorderColumns(pref.ColumnPreference);
                        }
                    }
                }


                JSONObject o = new JSONObject();

                // A requested sort also clears all rows, so the client gets the freshly ordered
                // rows instead of appending them.
                if (ClearFirst || m_PerformSort)
                {
                    o.Add("removeAllRows", true);
                }
                if (m_RowHeight > 0)
                {
                    o.Add("rowHeight", m_RowHeight);
                }
                if (ClearColumnsFirst)
                {
                    o.Add("removeAllColumns", true);
                }

                // The key column falls back in order: an explicit key, then the state's primary
                // column, then the first appended column. With none of these, no keyColumn is
                // sent.
                if (m_KeyCol == null && m_State.PrimaryColumn == null)
                {
                    if (m_ColumnsToAppend.Count > 0)
                    {
                        m_KeyCol = m_ColumnsToAppend[0];
                    }
                }
                else if (m_KeyCol == null && !string.IsNullOrWhiteSpace(m_State.PrimaryColumn))
                {
                    m_KeyCol = m_State.Columns[m_State.PrimaryColumn];
                }

                if (m_KeyCol != null)
                {
                    string keyColName = "";
                    // The key is named by Bind when UseCaption is set and by ID otherwise,
                    // matching how cell IDs are written.
                    if (m_State.UseCaption)
                    {
                        keyColName = m_KeyCol.Bind;
                    }
                    else
                    {
                        keyColName = m_KeyCol.ID;
                    }

                    if (!string.IsNullOrWhiteSpace(keyColName))
                    {
                        o.Add("keyColumn", keyColName);
                    }
                }

                foreach (GridColumn column in m_ColumnsToAppend)
                {
                    column.Page = this.Page;
                }
                o.Add("columns", m_ColumnsToAppend.GetColumns(m_State, m_State.SortColumns, m_State.UseCaption));

                bool fullAccess = m_ColumnsToAppend.HasFullAccess();

                if (!fullAccess)
                {
                    o.Add("fullAccess", false);
                }

                if (ClearAllSelectedRows)
                {
                    o.Add("clearAllSelectedRows", true);
                }

                if (m_AcceptEdits)
                {
                    o.Add("acceptEdits", true);
                }

                // Data and changed options go out only when posting is on or the bound data
                // changed. AcceptEdits turns posting off.
                if (m_PostData || m_State.BoundDataHasChanged)
                {
                    // Always want to set these options on the client if
                    // the state is different than the original since
                    // originally they can be set on columns as well
                    if (m_State.CanAdd != m_State.OriginalCanAdd ||
                        m_State.CanDelete != m_State.OriginalCanDelete ||
                        m_State.CanEdit != m_State.OriginalCanEdit)
                    {
                        o.Add("canEdit", m_State.CanEdit);
                        o.Add("canAdd", m_State.CanAdd);
                        o.Add("canDelete", m_State.CanDelete);
                    }

                    if (m_State.Bind != m_State.OriginalBind)
                    {
                        o.Add("bind", m_State.Bind);
                    }

                    if (m_State.MergeSetValue != m_State.OriginalMergeSetValue)
                    {
                        o.Add("mergeValue", Welririx.Core.XmlUtils.XmlEscapeString(m_State.MergeSetValue));
                    }

                    if (m_State.AddItemValue != m_State.OriginalAddItemValue)
                    {
                        o.Add("newItemValue", Welririx.Core.XmlUtils.XmlEscapeString(m_State.AddItemValue));
                    }

					if (m_State.SortColumns != null && m_State.SortColumns.Count > 0)
					{
						JSONArray sorts = new JSONArray();

						foreach (SortColumn sortCol in m_State.SortColumns)
						{
							// Level 2 sort columns are left out here. They are sent with each sub
							// grid instead.
							if (!string.IsNullOrWhiteSpace(sortCol.Name) && sortCol.Level != 2)
							{
								JSONObject item = new JSONObject();
								item.Add("id", sortCol.Name);

								JSONObject sortOptions = new JSONObject();
								sortOptions.Add("sortAsc", sortCol.SortAsc).Add("order", sortCol.Order).Add("field", sortCol.Field).Add("level", sortCol.Level);
								item.Add("sortOptions", sortOptions);

								sorts.Add(item);
							}
						}

						if (sorts.Count > 0)
						{
							o.Add("sortOptions", sorts);
						}
					}

                    DataView boundResultSet = m_State.Data;
                    if (m_State.DataID != null && m_State.DataID.Length > 0)
                    {
                        o.Add("DataID", m_State.DataID);
                    }

                    // A failed render throws. A warning, such as a null data source, passes
                    // through, and the options built so far are still written.
                    Result res = RenderGridData(o);
                    if (res.HasFailed)
                    {
                        throw new ResultException(res);
                    }
                }

                // Add Inline Editor Updates, so they can go ahead and override the grid data
                // even if no other grid update is required.  This makes it so the grid
                // has to update less often.  Tiny performance hit, but worth adding
                // WELRIRIX-9473
                AddInlineEditorUpdates(o);


                // The state is stored to the session on every render, and its key goes to the
                // client so it can find the state again.
                string sessKey = m_State.GetGridStateSessionKey();
                m_State.StoreGridStateToSession(sessKey);
                o.Add("SessionID", sessKey);


                // Write Actual Updated Options to Client
                writer.WriteLine(GetOutputString(o));
            }
		}

        private void AddInlineEditorUpdates(JSONObject options)
        {
            if (_inlineEditorUpdates.Count > 0)
            {
                JSONObject inlineEditorUpdate = new JSONObject();

                int colIndex;

                foreach (CellValue cell in _inlineEditorUpdates)
                {
                    colIndex = m_State.GetColumnIndex(cell.column);

                    // Updates for columns the grid state does not know are dropped silently.
                    if (colIndex > -1)
                    {
						Grid.RenderCell(inlineEditorUpdate, m_State.Columns[colIndex], cell.val, m_UseCaption);
                    }
                }

                options.Add("inlineEditorUpdates", inlineEditorUpdate);
            }
        }

		private Result RenderGridData(JSONObject options)
		{
			Result res = Result.NoDataFound;

            if (m_State == null)
            {
                res = new Result(30608, ResultSeverity.Error, "Grid cannot use new bind code without an associated GridState");
                return res;
            }

            IList list = m_State.DataSource as IList;

            if (list == null)
            {
                res = new Result("CmdModifyGrid.RenderGridData", 0, ResultSeverity.Warning, "Grid aborting render due to null data");
                return res;
            }

			bool hasMoreRecords = false;

			int gridCurrentPage = m_State.CurrentPage;
			// A non-zero system setting overrides the page size stored in the grid state. Zero
			// means the grid state decides.
			int gridPageSize = ServerApplication.SysConfig.GridPageSize == 0 ? m_State.PageSize : ServerApplication.SysConfig.GridPageSize;
			int gridPageCount = ServerApplication.SysConfig.GridPageCount == 0 ? m_State.PageCount : ServerApplication.SysConfig.GridPageCount;
			int index, length;
			int dataSourceCount;
            int maxRecords;

			bool boundByBlockSize = false;
            bool alreadySorted = false;

			if (list is IComponentCollection)
			{
				CheckForAgencyLinks((IComponentCollection) list).Assert();
			}

			IPager pager = list as IPager;

			bool needsReload = false;
			dataSourceCount = list.Count;

			if (m_State.CanSort)
			{
				needsReload = SortRecords(list, m_State, out alreadySorted);
			}

			// Filters run after sorting and carry its reload flag forward, so either step can
			// force the pager to reload.
			needsReload = SetRecordFilters(m_State.Filters, list, m_State, needsReload);

			if (pager != null && pager.IsPagingSupported && pager.AutoPage)
			{
				// The pager takes a one based record index, while gridCurrentPage is zero based.
				// Example: page 2 with page size 25 starts at record 51.
				index = (gridCurrentPage) * gridPageSize + 1;
				// A paged grid fetches a block of page count times page size records. An unpaged
				// grid is capped at the configured GridMaxUnpaged.
				maxRecords = (m_State.CanPage ? gridPageCount * gridPageSize : ServerApplication.SysConfig.GridMaxUnpaged);
				list = pager.GetPage(index, maxRecords, needsReload);
				if (pager.HasMoreRecords != null)
				{
					hasMoreRecords = pager.HasMoreRecords.Value;
					//WELRIRIX-8686 show a More link if the pager indicates there might be more, including the possibility
					//            that the # of records returned is exactly the page size
					if (!hasMoreRecords && dataSourceCount > maxRecords && list.Count >= maxRecords)
					{
						hasMoreRecords = true;
					}
				}
				//WELRIRIX-3028 - don't indicate more if there are not enough results to page
				else
				//WELRIRIX-8686 show a More link if the # of records returned is exactly the page size
				{
					// Without a pager answer, a full block is taken to mean more rows may follow.
					// A block of exactly maxRecords rows therefore still shows More.
					hasMoreRecords = list.Count >= maxRecords;
				}

				// The pager has already cut the list to the requested block. Rendering then starts
				// at 0 instead of the page offset.
				boundByBlockSize = true;
			}
			else
			{
				//if we exceed the count go back to the first page
				if ((gridCurrentPage) * gridPageSize + gridPageSize > list.Count)
				{
					// Moves back to the last page that has rows. Example: 25 rows, page size 10,
					// current page 5 gives ceiling(2.5) - 1 = 2. With an empty list this becomes
					// -1.
					gridCurrentPage = (int)Math.Ceiling((decimal)list.Count / gridPageSize) - 1;
				}

				// More records exist when the list reaches past the pages shown from the current
				// page. Example: page 0, size 10, count 3 shows 30 rows, so 31 or more rows sets
				// the flag.
				hasMoreRecords = list.Count > ((gridCurrentPage) * gridPageSize + (gridPageSize * gridPageCount));
			}

			// Re-read after paging, because list may now be only the block returned by the pager.
			dataSourceCount = list.Count;
			length = gridPageSize * gridPageCount;

			JSONObject datasetInfo = new JSONObject();
			// Paging info is sent only when the data came by block or exceeds one page. Also the
			// grid must allow paging, or the data must be over the unpaged limit. Otherwise every
			// row is rendered and currentPage is fixed at 1.
			if ((boundByBlockSize || dataSourceCount > gridPageSize) &&
				(m_State.CanPage || dataSourceCount > ServerApplication.SysConfig.GridMaxUnpaged))
			{
				if (dataSourceCount < length)
				{
					// Shrinks the page count to the pages actually filled. Example: 23 rows, page
					// size 10 gives 3 pages.
					gridPageCount = (int)Math.Ceiling((decimal)dataSourceCount / gridPageSize);
				}

				bool resetCount = m_State.TotalRecordCount == null ? true : false;

				if (m_State.ClearSelectionNeeded)
				{
					m_State.ClearSelections();
				}

				datasetInfo.Add("totalRecordCount", dataSourceCount);
				datasetInfo.Add("currentPage", gridCurrentPage);
				datasetInfo.Add("pageCount", gridPageCount);
				datasetInfo.Add("resetCount", resetCount);
				datasetInfo.Add("pageSize", gridPageSize);
			}
			else
			{
				length = dataSourceCount;
				datasetInfo.Add("currentPage", 1);
			}
            datasetInfo.Add("actualPage", m_State.ActualPage);

			datasetInfo.Add("hasMoreRecords", hasMoreRecords);

            if (m_State.CurrentlyPaging)
            {
                datasetInfo.Add("currentlyPaging", true);
            }

			JSONArray set = new JSONArray();
			JSONArray selection = new JSONArray();

            // Setup a pre-render js event
            if (m_State.OnRender != null)
            {
                m_State.OnRender(m_State);
            }

            // An offset of 0 is used for block-bound data because the pager already returned only
            // the requested block.
            RenderSortedListRecords(set, selection, list, m_State, boundByBlockSize ? 0 : gridCurrentPage * gridPageSize, length, alreadySorted).Assert();

            datasetInfo.Add("selection", selection);
            options.Add("datasetInfo", datasetInfo);
            options.Add("dataset", set);

            return res;
		}

        private bool ShouldIncludeRecord(GridColumn column, object value)
        {
            bool matchesFilter = true;

            if (_applicationFilter != null && _applicationFilter.Count > 0)
            {
                object convertedVal;

                foreach (FilterField f in _applicationFilter)
                {
                    // Each filter applies only to the column with the same ID (Bind when UseCaption
                    // is set). The first filter that fails ends the check.
                    if (f.Id == (m_UseCaption ? column.Bind : column.ID))
                    {
                        if (value != null)
                        {
                            // The cell value is turned into text and converted back to the
                            // column's data type, so the filter compares like types. Null is
                            // passed to the filter unchanged.
                            convertedVal = Converter.StringToObject(value.ToString(),
                                                                    GridTypes.TypeToString(column.DataType));

                            matchesFilter = f.PassesFilter(convertedVal);
                        }
                        else
                        {
                            matchesFilter = f.PassesFilter(value);
                        }

                        if (!matchesFilter)
                        {
                            break;
                        }
                    }
                }
            }

            return matchesFilter;
        }

        private FilterField GetFilter(IFilteredListPager filtered, string bind, GridColumn col, ColumnFilter filter, string id)
        {
            DataType localDataType = col.DataType;

            // Date and date-time formatted columns are always filtered as timestamps, whatever
            // data type is declared.
            if (col.Format == EditBox.TextFormats.Date ||
                col.Format == EditBox.TextFormats.DateAndTime)
            {
                if (localDataType != DataType.Timestamp)
                    localDataType = DataType.Timestamp;
            }

            object value = Converter.StringToObject(filter.Value, GridTypes.TypeToString(localDataType));

            FilterField field;
            if (filtered != null)
            {
                field = filtered.GenerateFilterField(bind, filter.Operator, value);
            }
            else
            {
                field = new FilterField();
                field.Value = value;
                field.Operator = Converter.StringToComparisonOperator(filter.Operator);
            }

            field.Id = id;

            if (localDataType == DataType.Enumerated && !string.IsNullOrWhiteSpace(col.EnumType))
            {
                Type enumType = Type.GetType(col.EnumType);
                field.Value = Enum.Parse(enumType, (string)value);
            }
            else if (localDataType == DataType.Boolean)
            {
                // Boolean filters always compare against "Y", whatever value was entered.
                field.Value = "Y";
            }

            return field;
        }


        /// <summary>
        /// Sets any filter values the grid needs to apply to the IPager object, if one exists.  The IPager
        /// supports filtering for performance reasons
        /// </summary>
        /// <param name="list">Items to be filtered</param>
        /// <param name="source">The datasource for the list</param>
        /// <param name="colSource">The source of the column information/filter
        /// NOTE: required in a few circumstances</param>
        /// <param name="needsReload">Indicates if the current dataset in the grid will need a reload.  If this is
        /// false, you must manually re-load the dataset every time it is sent out to the grid.  It is suggested
        /// that you set this to TRUE in the event there are multiple filters that you want to be applied.</param>
        /// <returns>True if the dataset needs to be reloaded</returns>
        private bool SetRecordFilters(IList<ColumnFilter> list, IList source, GridState colSource, bool needsReload)
        {
            bool reloadDataset = needsReload;

            IFilteredListPager boundFilterable = source as IFilteredListPager;
            IPager boundPager = source as IPager;

            if (colSource.Filters != null)
            {
                bool pagingSupported = boundPager != null && boundPager.IsPagingSupported;

                // Application filters are rebuilt on each call, so filters from an earlier render
                // do not carry over.
                _applicationFilter.Clear();

                List<FilterField> appletFilter = new List<FilterField>();
                foreach (ColumnFilter filter in list)
                {
                    int columnIndex = colSource.GetColumnIndex(filter.ID);

                    if (columnIndex > -1)
                    {
                        GridColumn col = colSource.Columns[columnIndex];
                        if (col != null)
                        {
                            string bindName = col.Bind;
                            string colId = m_UseCaption ? col.Bind : col.ID;

                            bool sortProviderColumnMatchesBind = true;
                            // With no Bind, the sort provider name stands in as the bind name and
                            // always counts as matching.
                            if (string.IsNullOrWhiteSpace(bindName) && col.SortProviderAs != null)
                            {
                                bindName = col.SortProviderAs;
                                sortProviderColumnMatchesBind = true;
                            }
                            else
                            {
                                sortProviderColumnMatchesBind = string.IsNullOrWhiteSpace(col.SortProviderAs) || col.SortProviderAs == colId;
                            }

                            FilterField field = GetFilter(boundFilterable, bindName, col, filter, colId);

                            // A filter goes to the data provider only under these conditions. The
                            // column sorts by provider with a matching provider name, the source
                            // pages and is filterable, and any SortAs equals Bind. Every other
                            // filter is checked row by row in ShouldIncludeRecord.
                            bool okToSortViaProvider = col.SortMethod == GridColumnSortMethod.Provider &&
                                                       sortProviderColumnMatchesBind &&
                                                       pagingSupported &&
                                                       boundFilterable != null &&
                                                       (string.IsNullOrWhiteSpace(col.SortAs) || col.SortAs == col.Bind);

                            if (okToSortViaProvider && boundFilterable != null && boundFilterable.ApplyFilterFunction != null)
                            {
                                AddFilterToList(field, appletFilter);
                            }
                            else
                            {
                                // WELRIRIX-1022
                                AddFilterToList(field, _applicationFilter);
                            }
                        }
                    }
                }

                // Apply Filter if needed
                if (appletFilter.Count > 0)
                {
                    bool results = boundFilterable.ApplyFilterFunction(appletFilter.ToArray());

                    // A successful provider filter restarts paging at the first page, because the
                    // old page may no longer exist.
                    if (results)
                    {
                        boundPager.AutoPage = true;

                        reloadDataset = true;

                        // Reset to first page
                        boundPager.Reset();
                        m_State.ResetPage();
                    }
                }

            }
            else if (boundFilterable != null && boundFilterable.ClearFilterFunction != null)
            {
                bool results = boundFilterable.ClearFilterFunction();

                if (results)
                {
                    reloadDataset = true;

                    // Reset to first page
                    m_State.ResetPage();
                    if (boundPager != null)
                    {
                        boundPager.AutoPage = true;
                        boundPager.Reset();
                    }
                }
            }
            return reloadDataset;
        }

        /// <summary>
        /// Adds The filter to the list, and automatically splits a date equals filter into a range
        /// </summary>
        /// <param name="filter"></param>
        private void AddFilterToList(FilterField filter, List<FilterField> list)
        {
            // An equals filter on a DateTime becomes a range from the value through the value plus
            // one day. The lower end is inclusive and the upper end exclusive. Example: the first
            // of a month gives >= that day and < the next day at midnight.
            if (filter.Operator == ComparisonOperator.Equals && filter.Value is DateTime)
            {
                DateTime tempDate = ((DateTime)filter.Value);
                filter.Operator = ComparisonOperator.GreaterThanEquals;
                list.Add(filter);

                // splitting value      
                FilterField secondFilter = new FilterField
                    {
                        Operator = ComparisonOperator.LessThan,
                        Table = filter.Table,
                        Id = filter.Id,
                        Family = filter.Family,
                        Field = filter.Field,
                        Value = tempDate.AddDays(1)
                    };

                list.Add(secondFilter);
            }
            else
            {
                list.Add(filter);
            }
        }

		private bool SortRecords(System.Collections.IList list, GridState colSource, out bool alreadySorted)
		{
			bool needReload = false;
            alreadySorted = false;

            IBindingListPager boundSortable = list as IBindingListPager;

            List<SortField> setSortFields = new List<SortField>();
            List<string> setSortStrings = new List<string>();

			foreach (SortColumn col in m_State.SortColumns)
			{
				if (!string.IsNullOrWhiteSpace(col.Name))
				{
					GridColumn column = m_State.Columns[col.Name];

					// Only level 1 sort columns sort the main list. Level 2 applies to sub grids
					// in RenderRecord.
					if (column != null && col.Level == 1)
					{
                        // Only sort if the currently selected sort column is the primary column
						bool okToSortViaProvider = false;

                        // The provider is tried only when the source auto-pages and the column
                        // asks for provider sorting. The column also needs a Bind or a sort
                        // provider name, and the source must support sorting.
                        if (boundSortable != null && boundSortable.AutoPage && column.SortMethod == GridColumnSortMethod.Provider)
                        {
                            ServerApplication.LogEntry("Grid:Sorting", ResultSeverity.Warning, -1, "Sorting grid data via the provider on column " + column.DisplayName);

                            // WELRIRIX-1044
                            if ((!string.IsNullOrEmpty(column.Bind) || !string.IsNullOrEmpty(column.SortProviderAs)) &&
                                boundSortable.SupportsSorting)
                            {
                                string[] sortStrings = colSource.GetColumnSortStringArray(column);
                                SortField[] fields = boundSortable.GenerateSortFields(sortStrings, col.SortAsc ? OrderByDirection.ASC : OrderByDirection.DES);
                                setSortFields.AddRange(fields);
                                okToSortViaProvider = true;

                                ServerApplication.LogEntry("Grid:Sorting", ResultSeverity.Warning, -1,
                                    string.Format("Successfully applied provider sorting on column {0}.  Need to reload: {1}.  Bind Array: {2}",
                                    column.DisplayName, needReload.ToString(), string.Join("|", sortStrings)));
                            }
                            else
                            {
                                okToSortViaProvider = false;
                                ServerApplication.LogEntry("Grid:Sorting", ResultSeverity.Warning, -1,
                                    string.Format("Failed while attempting to apply provider sorting to column {0}.  Bind: {1}.  SupportsSorting: {2}",
                                    column.DisplayName, column.Bind, boundSortable.SupportsSorting));
                            }
                        }

						// Can't always use a sorting function directly on a datatable, only dataview
                        // WELRIRIX-4043 need to make sure that we were NOT able to sort the data via the component provider method
                        // if so we need to sort somehow in the local scope
						if (!okToSortViaProvider)
						{
							if (list is DataView)
							{
								setSortStrings.AddRange(m_State.GetSortString(col.Name, col.SortAsc, list as System.Data.DataView, false));
							}
							else if (list is DataViewPager)
							{
								setSortStrings.AddRange(m_State.GetSortString(col.Name, col.SortAsc, (list as DataViewPager).View, false));
							}
							else 
							{
								// WELRIRIX-1363 AC sorting is broken when the search is performed, but 
								// there are new attributes/columns added in the current view
								if (list is IComponentCollection)
								{
                                    var components = list as IComponentCollection;
									
                                    Comparison<IComponent> comp = (a, b) =>
                                    {
                                        return CompareValues(a, b, colSource);
                                    };
									components.Sort(comp);
								}
								else
								{
									Comparison<object> comp = (a, b) =>
									{
										return CompareValues(a, b, colSource);
									};
									List<object> collection = new List<object>();
									foreach (object obj in list)
									{
										collection.Add(obj);
									}
									SortStable<object> sorter = new SortStable<object>(collection);
									sorter.Sort(comp, true);
									// The sorted order is copied back into the caller's list when it
									// can be written. alreadySorted stays false for this case.
									if (!list.IsReadOnly)
									{
										for (int i = 0; i < collection.Count; i++)
											list[i] = collection[i];
									}
									list = collection;
								}
							}

                            ServerApplication.LogEntry("Grid:Sorting", ResultSeverity.Warning, -1,
                                string.Format("Successfully applied application sorting on column {0}.  SortMethod: {1}",
                                column.DisplayName, column.SortMethod.ToString()));
						}
					}
				}
			}

            // Apply setSortString updates
            if (setSortFields.Count > 0)
            {
                needReload = boundSortable.ApplySortFunction(setSortFields.ToArray());
                alreadySorted = true;
            }

            if (setSortStrings.Count > 0)
            {
                if (list is System.Data.DataView)
                {
                    (list as System.Data.DataView).Sort = String.Join(",", setSortStrings.ToArray());
                    alreadySorted = true;
                }
                else if (list is DataViewPager)
                {
                    (list as DataViewPager).View.Sort = String.Join(",", setSortStrings.ToArray());
                    alreadySorted = true;
                }
            }

			return needReload;
		}

		/// <summary>
		/// Both values are fetched through the grid state's single sort column. A failed fetch
		/// throws so that the sort stops.
		/// </summary>
		private int CompareValues(object a, object b, GridState colSource)
		{
			Result res;
			object objA = GetSortValue(a, colSource, out res);

			if (res.HasFailed)
			{
				throw new ResultException(res);
			}

			object objB = GetSortValue(b, colSource, out res);

			if (res.HasFailed)
			{
				throw new ResultException(res);
			}

			IComparable compA = objA as IComparable;
			IComparable compB = objB as IComparable;

			// Both values must implement IComparable, otherwise the comparison throws.
			if (compA != null && compB != null)
			{
				return compA.CompareTo(compB);
			}

			throw new InvalidOperationException("Unable to compare object of type " + compA.GetType().FullName);
		}

        private object GetDataValue(object source, GridColumn col, out Result res)
        {
            object value = null;

            res = Result.NoDataFound;

            if (source is DataRow)
            {
                value = m_State.GetColVal(source as DataRow, col);
                res = Result.Success;
            }
            else if (source is DataRowView)
            {
                value = m_State.GetColVal(((DataRowView)source).Row, col);
                res = Result.Success;
            }
            else if (col.IsAgencyColumn)
            {
                // The agency path casts the source to IComponent, so a source of any other type
                // throws here.
                IComponent c = (IComponent)source;
                IEnhancedComponent ec;
                res = c.LoadPersonalizedComponent(col.Moniker, out ec);
                if (res.IsSuccess)
                {
                    // Only the property name after the first dot of Bind is read from the
                    // personalized component.
                    value = ((IComponent)ec).GetProperty(col.Bind.Substring(col.Bind.IndexOf(".") + 1));
                }
            }
            else
            {
                value = Applet.GetObjectProperty(source, col.Bind, out res);
            }

            // Decimal values in Integer or Long formatted columns are converted to Int32 or Int64.
            // A value outside that range makes Convert throw an OverflowException.
            if (value is decimal && col.Format == EditBox.TextFormats.Integer)
            {
                return Convert.ChangeType(value, TypeCode.Int32);
            }
            else if (value is decimal && col.Format == EditBox.TextFormats.Long)
            {
                return Convert.ChangeType(value, TypeCode.Int64);
            }
            // WELRIRIX-3382 - set grid bool columns to lowercase true/false
            // This is because the client script took out capitalization for true and false
            else if (value is string && col.DataType == DataType.Boolean)
            {
                string lVal = value as string;
                
                switch (lVal.ToLower())
                {
                    case "y":
                    case "true":
                    case "yes":
                    case "1":
                        return true;

                    case "n":
                    case "false":
                    case "no":
                    case "0":
                    default:
                        return false;
                }
            }

            return value;
        }

        /// <summary>
        /// Used for obtaining a string value for a given component-based item and column
        /// that is in the proper EditBox formatting 
        /// </summary>
        /// <param name="source">The source object.  Recommended to use type <see cref="IComponent"/> if at
        /// all possible.  If you don't know the types and want to mix, you should
        /// cast with the "as" keyword</param>
        /// <param name="col">GridColumn pointing to the value you want to retrieve</param>
        /// <param name="res">Will contain any output results from the bind operation</param>
        /// <returns>String value for the given column bind, or String.Empty if no data was found</returns>
        public string GetDataStringValue(object source, GridColumn col, out Result res)
        {
            string val = String.Empty;

            object objVal = GetDataValue(source, col, out res);
            if (res.IsSuccess)
            {
                // On failure the result is an empty string, not a formatted null.
                val = Grid.FormatString(objVal, col.Format);
            }

            return val;
        }

        private object GetSortValue(object source, iGridColumnSource colSource, out Result res)
        {
            return GetDataValue(source, colSource.Columns[colSource.SortColumn], out res);
        }

		private Result RenderSortedListRecords(JSONArray dataset, JSONArray selection, IList list, iGridColumnSource colSource, int start, int count, bool alreadySorted)
		{
			Result res = Result.NoDataFound;

			int end;
			// A negative count means render every row from start to the end of the list; sub grids
			// pass -1. Otherwise end is clamped to list.Count, so a page past the data renders
			// nothing.
			if (count > -1)
			{
				end = Math.Min(start + count, list.Count);
			}
			else
			{
				end = list.Count;
			}

			// Rows are only rendered when the column source names a primary column. Without one
			// the result stays NoDataFound and the dataset stays empty.
			if (colSource.PrimaryColumn != null && colSource.PrimaryColumn.Length > 0)
			{
				GridColumn keyCol = colSource.Columns[colSource.PrimaryColumn];

				if (keyCol != null)
				{
                    // Ascending order or a list sorted by the provider or a DataView is walked
                    // forward. Otherwise the list is read backwards to show it in descending
                    // order.
                    if (alreadySorted || colSource.SortAscending)
					{
						// No need to save results
						bool addRecord = true;

						for (int i = start; res.IsSuccess && i < end; i++)
						{
							JSONObject item = new JSONObject();
							res = RenderRecord(item, list[i], keyCol, colSource, selection, out addRecord);

                            if (addRecord)
                            {
                                dataset.Add(item);
                            }
						}
					}
					else
					{
						// Reverse walk for descending order when the list was not already sorted:
						// indexes run from startIndex down to but excluding endIndex. Example:
						// Count 10, start 0, end 5 gives startIndex 9 and endIndex 4, so rows
						// 9,8,7,6,5 are rendered.
						int endIndex = (list.Count - end - 1);
						int startIndex = (list.Count - start - 1);

						// No need to save results
						bool addRecord = true;

						for (int i = startIndex; res.IsSuccess && i > endIndex; i--)
						{
							JSONObject item = new JSONObject();
							res = RenderRecord(item, list[i], keyCol, colSource, selection, out addRecord);

                            if (addRecord)
                            {
                                dataset.Add(item);
                            }
						}
					}
				}
				else
				{
					res = new Result(30605, ResultSeverity.Failure, "Grid " + m_State.ID + " has an invalid primary key");
				}
			}
			return res;
		}

        private JSONObject GetCellStyles(JSONObject dataset, IDictionary<string, JSONObject> row)
        {
            JSONObject rowItem = new JSONObject();

            foreach (var cell in row.ToList())
            {
                rowItem.Add(cell.Key, cell.Value);
            }

            return rowItem;
        }

		private Result RenderRecord(JSONObject dataset, object record, GridColumn keyCol, iGridColumnSource colSource, JSONArray selection, out bool addRecord)
		{
			Result res = Result.NoDataFound;

            object value = null;

			addRecord = true;

            if (keyCol != null)
                value = GetDataValue(record, keyCol, out res);

            // Selection state is keyed by the string form of the row key, so keys of different
            // types with equal text share one entry.
            if (value != null && m_State.SelectedList.ContainsKey(value.ToString()))
			{
				JSONObject rowObj = new JSONObject();
				rowObj.Add("key", value).Add("select", m_State.SelectedList[value.ToString()]);

				selection.Add(rowObj);
			}

			// Check to see if we have updated values that need to make it to the client
            CellValue val = null;
            object rowKey = value;
            var cellAttributes = m_State.GetCellAttributes();

            // Cell styles are also looked up by the row key's string form.
            if (cellAttributes.Count > 0 && value != null && cellAttributes.ContainsKey(value.ToString()))
            {
                dataset.Add("_style", GetCellStyles(dataset, cellAttributes[value.ToString()]));
            }

            if (m_ValueUpdates.Count > 0)
            {
                // Matching here uses Equals on the key object, so a key stored as a string will
                // not match a numeric row key.
                foreach (CellValue v in m_ValueUpdates)
                {
                    if (value != null && v.key.Equals(value))
                    {
                        val = v;
                        // Don't Continually Override This!!!
                        m_ValueUpdates.Remove(v);
                        break;
                    }
                }
            }

            // Sub Grids
            foreach (GridColumn column in colSource.Columns)
            {
                if (column is GridSubColumnLink)
                {
                    GridSubColumnLink link = column as GridSubColumnLink;
                    GridColumn subPrimary = link.Columns[link.PrimaryColumn];

                    ICollection subData = null;

                    // With a shared sub data source, the view's RowFilter is reset for each parent
                    // row to that row's key. Numeric key types are written unquoted. Other types
                    // are quoted, with single quotes doubled.
                    if (m_State.SubDataSource != null)
                    {
                        subData = m_State.SubDataSource as ICollection;

                        if (subData is DataTable)
                            subData = (subData as DataTable).DefaultView;

                        if (subData is DataView)
                        {
                            DataView view = (DataView)subData;

                            if (subPrimary.DataType == DataType.Decimal || subPrimary.DataType == DataType.Double ||
                                subPrimary.DataType == DataType.Float || subPrimary.DataType == DataType.Int ||
                                subPrimary.DataType == DataType.Short)
                            {
                                view.RowFilter = string.Format("{0}={1}", subPrimary.ID, rowKey.ToString());
                            }
                            else
                            {
                                view.RowFilter = string.Format("{0}='{1}'", subPrimary.ID, rowKey.ToString().Replace("'", "''"));
                            }
                        }
                    }
                    else
                    {
                        // Get the child collection
                        subData = GetDataValue(record, column, out res) as ICollection;
                    }



                    if (res.IsSuccess && subData != null && subData.Count > 0)
                    {
                        JSONArray subItems = new JSONArray();

                        GridSubColumnLink subCol = (GridSubColumnLink)column;

                        // Only the first level 2 sort column is applied to the sub grid. Level 1
                        // sorts belong to the main grid.
                        if (m_State.SortColumns != null && m_State.SortColumns.Count > 0)
                        {
                            foreach (SortColumn c in m_State.SortColumns)
                            {
                                if (c.Level == 2)
                                {
                                    // Set the subgrid sort info
                                    subCol.SortAscending = c.SortAsc;
                                    subCol.SortColumn = c.Name;

                                    break;
                                }
                            }
                        }

                        // Sub rows are always rendered in full from index 0. Their selections go
                        // into the same selection array as the parent rows.
                        RenderSortedListRecords(subItems, selection, subData as IList, subCol, 0, -1, false);

                        JSONObject options = new JSONObject();
                        options.Add("dataset", subItems);

                        JSONObject subInfo = new JSONObject();
                        subInfo.Add("hasMoreRecords", false);
                        options.Add("datasetInfo", subInfo);

                        // Add in Sorting
                        if (!String.IsNullOrWhiteSpace(link.SortColumn))
                        {
                            string sortColumn = link.SortColumn;
                            // Drops everything up to the first dot, so a qualified name becomes
                            // the bare field name. A name without a dot is kept whole.
                            sortColumn = sortColumn.Substring(sortColumn.IndexOf(".") + 1);

                            // Add in Sort Information
                            JSONArray sorts = new JSONArray();

                            JSONObject item = new JSONObject();
                            item.Add("id", sortColumn);

                            JSONObject sortOptions = new JSONObject();
                            sortOptions.Add("sortAsc", ((GridSubColumnLink)column).SortAscending).Add("order", 0).Add("field", sortColumn).Add("level", 2);
                            item.Add("sortOptions", sortOptions);

                            sorts.Add(item);

                            options.Add("sortOptions", sorts);
                        }

                        dataset.Add("_subGridOptions", options);
                    }
                }
                else
                {
                    value = GetDataValue(record, column, out res);

                    string id = m_UseCaption ? column.Bind : column.ID;

                    // A pending SetCellValue update replaces the bound value for its column only.
                    // The match uses Bind when UseCaption is set and ID otherwise.
                    if (val != null && id == val.column)
                    {
                        // Bad Hack until get back to javascript
                        value = val.val;
                    }

                    if (res.IsSuccess)
                    {
                        // Any column failing an application-side filter drops the whole row. The
                        // early return skips the remaining columns, so a partly filled item is
                        // discarded.
                        addRecord = ShouldIncludeRecord(column, value);
                        if (!addRecord)
                        {
                            return res;
                        }
                        // Internal columns are written raw only when InsertMultiple is false.
                        // Style definition columns go under _AUTO_STYLE, and an empty style is
                        // left out.
                        if (!m_InsertMultiple && column is GridInternalColumn)
                        {
                            if (column is GridStyleDefColumn)
                            {
                                JSONObject autoStyle = GetDataValue(record, column, out res) as JSONObject;
                                if (!autoStyle.IsEmpty)
                                    dataset.Add("_AUTO_STYLE", autoStyle);
                            }
                            else
                            {
                                dataset.Add(column.ID, value);
                            }
                        }
                        else
                        {
                            Grid.RenderCell(dataset, column, value, m_UseCaption);
                        }
                    }
                }

                // The first failing column stops the row. The failed result then stops the calling
                // render loop too.
                if (res.HasFailed)
                {
                    break;
                }
            }

            return res;
		}

        public abstract class Cell
        {
            public Cell(string c, object k) { column = c; key = k; }
            public string column;
            public object key;
        }

        public class CellValue : Cell
        {
            public CellValue(string c, object k, object v) : base(c, k) { val = v; }
            public object val;
        }

		private string GetOutputString(JSONObject options)
		{
			string gridParent = String.Empty;

			// Compare Grid vs Parent Grid
			if (!m_IsGridInParentApplet)
			{
				// By default the grid is looked up by view and grid ID. In parent-applet mode the
				// opener grid is used, and ViewId is not used.
				gridParent = String.Format("var grid = GetView('{0}').getControl('{1}', 'ipsDataGrid');", ViewId, GridID);
			}
			else
			{
				gridParent = String.Format("var grid = gview.getOpenerGrid();", ViewId);
			}

            // The script does nothing when no grid is found. The options, the sort flag and the
            // grid ID go to refresh.
            return String.Format("  \n{0}if(grid) grid.refresh({1}, {2}, '{3}');", gridParent, options.ToString(), CanSort.ToString().ToLower(), GridID);
		}

        /// <summary>
        /// Will return true/false to indicate if this command needs to use sortable grid columns.
        /// True when the grid state allows sorting, otherwise false.
        /// </summary>
        private bool CanSort
        {
            get
            {
                return m_State != null && m_State.CanSort;
            }
        }

		internal object Data
		{
			get { return m_Data; }
		}

        /// <summary>
        /// Set the current column with which to sort.  Optional.  If no column is specified
        /// the grid will just return values from any sort defined in the view.
        /// 
        /// This is NOT used if the data has been pre-sorted via something like a DataView
        /// </summary>
        public GridColumn SortColumn 
        { 
            get 
            {
                // The state's sort column wins over the local one when set.
                if (m_State != null && m_State.SortColumn != null && m_State.SortColumn.Length > 0)
                    return m_State.Columns[m_State.SortColumn];

                return m_SortCol;
            } 
            set 
            {
                // Setting also sorts the attached state at once.
                if (m_State != null)
                    m_State.Sort(value);

                m_SortCol = value;
            }
        }
        /// <summary>
        /// Set to true to tell the grid that the data underlying the grid has already been sorted
        /// and the client should simply open its sort options to this column.
        /// </summary>
        public bool PerformSort 
        { 
            get 
            {
                return m_PerformSort;
            }
            set 
            {
                m_PerformSort = value;
            }
        }

        public bool PostData
        {
            get { return m_PostData; }
            set { m_PostData = value; }
        }

        /// <summary>
        /// If do not call Grid.SetValue and want to set the key column on the client
        /// you should set UpdateKey to true and call Data() to modify all of the
        /// rows with sApp.Trans.Execute(DataSet) by iterating over all of hte rows
        /// in the DataSet returned from Data() and setting the new KeyColumn value as desired
        /// </summary>
        public bool UpdateKey { get { return m_UpdateKey; } set { m_UpdateKey = value; } }

		#region ICommand Members
		/// <summary>
		/// Get the raw javascript portion of the command 
		/// </summary>
		public string Script
		{
			get { return string.Empty; }
		}
        #endregion

        #region IPageDependantCommand Members

        public Page DependentPage
        {
            // Only pages that implement IWelririxPage are kept. Anything else is stored as null.
            get { return m_Page as Page ; }
            set { m_Page = value as IWelririxPage; }
        }
        

        #endregion


    }
}
