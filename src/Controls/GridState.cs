using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data.Paging;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Server side state of a client grid: its columns, data, paging, sorting, filters, selections and the
	/// rows the user added, changed or deleted. A grid makes one from its own settings; a post from the
	/// browser makes one from the GRID XML (the form <see cref="GridStateConverter"/> writes), joined to the
	/// state kept in the session under its DataID, which holds the data and the full columns.
	/// <see cref="Refresh"/> queues one <see cref="CmdModifyGrid"/> on the page that sends the rows.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(GridStateConverter))]
	public class GridState : iGridColumnSource
	{
		private const string PreferenceKeySuffix = "_PREFS";

		private Grid m_Grid;
		private IWelririxPage m_Page;
		private object m_DataSource;
		private int m_PageSize;
		private int m_PageCount;
		private string m_AppletID;
		private string m_Moniker;
		private CmdModifyGrid m_RefreshCommand;
		private Dictionary<string, IDictionary<string, JSONObject>> m_CellAttributes = new Dictionary<string, IDictionary<string, JSONObject>>();
		internal string m_GridStateSessionKey;

		#region Construction

		/// <summary>
		/// The state of a grid on the page, taken from the grid's settings; the columns and sort columns
		/// are the grid's own.
		/// </summary>
		public GridState(Grid grid)
		{
			m_Grid = grid;
			ID = grid.ID;
			Columns = grid.Columns;
			SortColumns = grid.SortColumns;
			UseCaption = grid.UseBindForId;
			PrimaryColumn = grid.KeyColumn;
			Bind = grid.Bind;
			OrderIndexColumn = grid.OrderIndexColumn;
			ForeignKeySource = grid.ForeignKeySource;
			ForeignKeyDestination = grid.ForeignKeyDestination;
			CanSort = grid.CanSort;
			CanAdd = grid.CanAdd;
			CanEdit = grid.CanEdit;
			CanDelete = grid.CanDelete;
			CanPage = grid.CanPage;
			MultiSelect = grid.MultiSelect;
			MaxSelectCount = grid.MaxSelectCount;
			HiliteSubData = grid.HiliteSubData;
			MergeSetValue = grid.MergeSetValue == null ? null : Converter.CastToString(grid.MergeSetValue);
			AddItemValue = grid.NewItemValue == null ? null : Converter.CastToString(grid.NewItemValue);
			SelectedKey = grid.SelectedKey;
			RowHeight = grid.RowHeight;
			CountSource = grid.CountSource;
			SetOriginals();
		}

		/// <summary>
		/// A state read from GRID XML. With <paramref name="restore"/> the state kept in the session under
		/// its DataID gives the data, the full columns and the preferences.
		/// </summary>
		public GridState(string xml, string componentId, bool restore)
		{
			ComponentId = componentId;
			Read(xml, restore);
		}

		/// <summary>
		/// A state posted from the page's browser, joined to the one kept in the page's session.
		/// </summary>
		public GridState(string xml, string componentId, IWelririxPage page)
		{
			m_Page = page;
			ComponentId = componentId;
			Read(xml, true);
		}

		private void SetOriginals()
		{
			OriginalCanAdd = CanAdd;
			OriginalCanEdit = CanEdit;
			OriginalCanDelete = CanDelete;
			OriginalBind = Bind;
			OriginalMergeSetValue = MergeSetValue;
			OriginalAddItemValue = AddItemValue;
		}

		#endregion

		#region Properties

		public string ID { get; set; }
		public string DataID { get; set; }
		/// <summary>Id of the posted component the grid belongs to.</summary>
		public string ComponentId { get; private set; }
		public string Bind { get; set; }
		public string PrimaryColumn { get; set; }
		public string OrderIndexColumn { get; set; }
		public string ForeignKeySource { get; set; }
		public string ForeignKeyDestination { get; set; }
		public string MergeSetValue { get; set; }
		public string AddItemValue { get; set; }
		public bool UseCaption { get; set; }
		public bool HiliteSubData { get; set; }
		public bool CanAdd { get; set; }
		public bool CanEdit { get; set; }
		public bool CanDelete { get; set; }
		public bool CanSort { get; set; }
		public bool CanPage { get; set; }
		public bool MultiSelect { get; set; }
		public int MaxSelectCount { get; set; }
		public int RowHeight { get; set; }
		public GridCountSource CountSource { get; set; }

		public bool OriginalCanAdd { get; private set; }
		public bool OriginalCanEdit { get; private set; }
		public bool OriginalCanDelete { get; private set; }
		public string OriginalBind { get; private set; }
		public string OriginalMergeSetValue { get; private set; }
		public string OriginalAddItemValue { get; private set; }

		public GridColumnCollection Columns { get; private set; } = new GridColumnCollection();
		public List<SortColumn> SortColumns { get; private set; } = new List<SortColumn>();
		/// <summary>Column filters the browser set; null when it set none.</summary>
		public List<ColumnFilter> Filters { get; set; }
		public List<GridPreferences> Preferences { get; private set; } = new List<GridPreferences>();

		public int CurrentPage { get; set; }
		/// <summary>Pages sent at once; a grid's state takes the grid's setting when none is set.</summary>
		public int PageCount
		{
			get { return m_PageCount > 0 || m_Grid == null ? m_PageCount : m_Grid.PageCount; }
			set { m_PageCount = value; }
		}
		public int PageSize
		{
			get { return m_PageSize > 0 || m_Grid == null ? m_PageSize : m_Grid.MaxRows; }
			set { m_PageSize = value; }
		}
		/// <summary>The page the browser asked for.</summary>
		public int ActualPage { get { return CurrentPage; } }
		/// <summary>True when the browser asked for another page than the one it had.</summary>
		public bool CurrentlyPaging { get; set; }
		public int? TotalRecordCount { get; set; }

		public object SelectedKey { get; set; }
		public object EditorKey { get; set; }
		public string LastZoomColumn { get; set; }
		/// <summary>Selected rows by the text of their key.</summary>
		public Dictionary<string, bool> SelectedList { get; private set; } = new Dictionary<string, bool>();
		public List<GridRow> SelectedRows { get; private set; } = new List<GridRow>();
		public bool ClearSelectionNeeded { get; set; }

		public List<GridRow> AddedRows { get; private set; } = new List<GridRow>();
		public List<GridRow> UpdatedRows { get; private set; } = new List<GridRow>();
		public List<object> DeletedKeys { get; private set; } = new List<object>();
		public bool AutoAdd { get; set; }
		public bool AutoUpdate { get; set; }
		public bool AutoDelete { get; set; }

		/// <summary>Called with the state before its rows are written.</summary>
		public Action<GridState> OnRender { get; set; }

		public string AppletID
		{
			get { LocateApplet(); return m_AppletID; }
			set { m_AppletID = value; }
		}

		public string Moniker
		{
			get { LocateApplet(); return m_Moniker; }
			set { m_Moniker = value; }
		}

		public IWelririxPage Page
		{
			get { return m_Page ?? (m_Grid != null ? m_Grid.Page as IWelririxPage : null); }
			set { m_Page = value; }
		}

		/// <summary>The rows: a list, collection, DataView or pager. Setting it marks the bound data changed.</summary>
		public object DataSource
		{
			get { return m_DataSource; }
			set
			{
				m_DataSource = value is DataTable ? ((DataTable)value).DefaultView : value;
				BoundDataHasChanged = true;
			}
		}

		/// <summary>Rows of the sub grids, filtered per parent row.</summary>
		public object SubDataSource { get; set; }

		/// <summary>The data as a DataView, when it is tabular.</summary>
		public DataView Data
		{
			get
			{
				if (m_DataSource is DataView) return (DataView)m_DataSource;
				if (m_DataSource is DataViewPager) return ((DataViewPager)m_DataSource).View;
				return null;
			}
		}

		public bool BoundDataHasChanged { get; private set; }

		private HttpSessionState Session
		{
			get
			{
				IWelririxPage page = Page;
				if (page != null && page.Session != null) return page.Session;
				return HttpContext.Current != null ? HttpContext.Current.Session : null;
			}
		}

		private void LocateApplet()
		{
			if (m_AppletID == null && m_Grid != null && m_Grid.Page != null && m_Grid.Page.Form != null)
				ServerControlUtils.FindAppletBase(out m_AppletID, out m_Moniker, m_Grid);
		}

		#endregion

		#region Reading the posted XML

		private static string Attr(XmlElement e, string name)
		{
			return e.HasAttribute(name) ? e.GetAttribute(name) : null;
		}

		private static bool Flag(XmlElement e, string name, bool def)
		{
			bool b;
			return bool.TryParse(Attr(e, name), out b) ? b : def;
		}

		private static int Number(XmlElement e, string name)
		{
			int i;
			return int.TryParse(Attr(e, name), out i) ? i : 0;
		}

		private void Read(string xml, bool restore)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<STATE>" + xml + "</STATE>");
			XmlElement grid = doc.DocumentElement["GRID"] ?? doc.DocumentElement;
			if (grid.Name == "GRID")
			{
				ID = Attr(grid, "name");
				UseCaption = Flag(grid, "cap", false);
				HiliteSubData = Flag(grid, "hiliteSubData", false);
				CanAdd = Flag(grid, "add", true);
				CanEdit = Flag(grid, "edt", true);
				CanDelete = Flag(grid, "del", true);
				MergeSetValue = Attr(grid, "msv");
				AddItemValue = Attr(grid, "aiv");
				ForeignKeySource = Attr(grid, "fks");
				ForeignKeyDestination = Attr(grid, "fkd");
				OrderIndexColumn = Attr(grid, "odc");
				m_AppletID = Attr(grid, "apid");
				m_Moniker = Attr(grid, "monk");
				Bind = Attr(grid, "dest");
				DataID = Attr(grid, "did");
				PageSize = Number(grid, "psz");
				CurrentPage = Number(grid, "cpg");
				PageCount = Number(grid, "pct");
				if (grid.HasAttribute("edkey"))
					EditorKey = Converter.StringToObject(Attr(grid, "edkey"), Attr(grid, "edtype"));
				CanSort = Flag(grid, "srt", true);
				if (!string.IsNullOrEmpty(Attr(grid, "scl")))
					SortColumns.Add(new SortColumn { Name = Attr(grid, "scl"), SortAsc = Flag(grid, "sas", true), Level = 1 });
				CanPage = Flag(grid, "canpg", true);
				MultiSelect = Flag(grid, "mlt", false);
				MaxSelectCount = Number(grid, "maxselect");
			}
			m_GridStateSessionKey = DataID;

			GridColumnCollection posted = new GridColumnCollection();
			foreach (XmlElement col in grid.SelectNodes("COLS/COL"))
			{
				GridColumn c = new GridColumn(Attr(col, "id"), Attr(col, "title"), Attr(col, "bind"));
				c.InternalColumnID = Attr(col, "internalcolumnid");
				c.Format = (EditBox.TextFormats)Enum.Parse(typeof(EditBox.TextFormats), Attr(col, "fmt") ?? "General", true);
				c.DecimalPlaces = (short)Number(col, "dec");
				c.Mask = Attr(col, "mask");
				c.ReadOnly = Flag(col, "rdo", false);
				c.IsUnique = Flag(col, "unique", false);
				c.DataType = GridTypes.StringToType(Attr(col, "type"));
				c.Moniker = Attr(col, "monk");
				c.SortAs = Attr(col, "sort");
				c.SortProviderAs = Attr(col, "sortProvAs");
				c.HideAlways = Flag(col, "hide", false);
				if (Flag(col, "primary", false))
					PrimaryColumn = c.ID;
				posted.Add(c);
			}

			GridState saved = restore && DataID != null && Session != null ? Session[DataID] as GridState : null;
			if (saved != null)
			{
				m_DataSource = saved.m_DataSource;
				SubDataSource = saved.SubDataSource;
				Columns = saved.Columns;
				if (PrimaryColumn == null)
					PrimaryColumn = saved.PrimaryColumn;
				Preferences = Session[GetGridPreferenceSessionKey()] as List<GridPreferences> ?? saved.Preferences;
				m_CellAttributes = saved.m_CellAttributes;
				OnRender = saved.OnRender;
				RowHeight = saved.RowHeight;
				CountSource = saved.CountSource;
				TotalRecordCount = saved.TotalRecordCount;
				if (Filters == null)
					Filters = saved.Filters;
				CurrentlyPaging = CurrentPage != saved.CurrentPage;
				if (m_PageSize <= 0)
					m_PageSize = saved.PageSize;
				if (m_PageCount <= 0)
					m_PageCount = saved.PageCount;
				OriginalCanAdd = saved.OriginalCanAdd;
				OriginalCanEdit = saved.OriginalCanEdit;
				OriginalCanDelete = saved.OriginalCanDelete;
				OriginalBind = saved.OriginalBind;
				OriginalMergeSetValue = saved.OriginalMergeSetValue;
				OriginalAddItemValue = saved.OriginalAddItemValue;
			}
			else
			{
				Columns = posted;
				SetOriginals();
			}

			foreach (XmlElement e in grid.ChildNodes.OfType<XmlElement>())
			{
				switch (e.Name)
				{
					case "SEL":
						SelectedKey = Converter.StringToObject(Attr(e, "val"), Attr(e, "type"));
						break;
					case "CHG":
						AutoUpdate = Flag(e, "auto", false);
						UpdatedRows.Add(ReadRow(e, "UPD", posted));
						break;
					case "INS":
						AutoAdd = Flag(e, "auto", false);
						AddedRows.Add(ReadRow(e, "ADD", posted));
						break;
					case "DLT":
						AutoDelete = Flag(e, "auto", false);
						DeletedKeys.Add(Converter.StringToObject(Attr(e, "val"), Attr(e, "type")));
						break;
					case "SEL_ROW":
						GridRow row = ReadRow(e, "FIELD", posted);
						SelectedRows.Add(row);
						GridCell key = PrimaryColumn == null ? null : row.Cells[PrimaryColumn];
						if (key != null && key.Value != null)
							SelectedList[key.Value.ToString()] = true;
						break;
					case "FLT":
						if (Filters == null || (saved != null && Filters == saved.Filters))
							Filters = new List<ColumnFilter>();
						Filters.Add(new ColumnFilter { ID = Attr(e, "id"), Operator = Attr(e, "op"), Value = Attr(e, "val") });
						break;
				}
			}
		}

		private GridRow ReadRow(XmlElement row, string cellTag, GridColumnCollection posted)
		{
			GridRow gridRow = new GridRow();
			foreach (XmlElement cell in row.GetElementsByTagName(cellTag))
			{
				string id = Attr(cell, "id");
				GridColumn col = Columns[id] ?? posted[id] ?? new GridColumn(id, id);
				gridRow.Cells.Add(new GridCell(col, Converter.StringToObject(Attr(cell, "val"), GridTypes.TypeToString(col.DataType))));
			}
			return gridRow;
		}

		#endregion

		#region Refresh and session

		/// <summary>
		/// Queues the grid refresh (one command per state and page) that sends the rows again;
		/// <paramref name="clearFirst"/> makes the browser drop its rows first.
		/// </summary>
		public Result Refresh(bool clearFirst)
		{
			Result result;
			CmdModifyGrid cmd = RefreshCommand(out result);
			if (cmd != null)
			{
				cmd.ClearFirst = cmd.ClearFirst || clearFirst;
				cmd.PostData = true;
			}
			return result;
		}

		private CmdModifyGrid RefreshCommand(out Result result)
		{
			result = Result.Success;
			if (m_RefreshCommand == null)
			{
				IWelririxPage page = Page;
				if (page == null)
				{
					result = new Result(30611, ResultSeverity.Error, "Grid " + ID + " has no page to refresh");
					return null;
				}
				m_RefreshCommand = new CmdModifyGrid(this);
				result = page.AddCommand(m_RefreshCommand);
			}
			return m_RefreshCommand;
		}

		/// <summary>Starts over on the page: the next refresh queues a new command there.</summary>
		public void ResetCommand(IWelririxPage page)
		{
			m_Page = page;
			m_RefreshCommand = null;
		}

		/// <summary>The pending rows are saved: they are dropped here and the browser accepts its edits.</summary>
		public Result AcceptEdits()
		{
			AddedRows.Clear();
			UpdatedRows.Clear();
			DeletedKeys.Clear();
			Result result;
			CmdModifyGrid cmd = RefreshCommand(out result);
			if (cmd != null)
				cmd.AcceptEdits(true);
			return result;
		}

		public void ResetPage()
		{
			CurrentPage = 0;
		}

		public Result ClearSelections()
		{
			SelectedList.Clear();
			SelectedRows.Clear();
			SelectedKey = null;
			ClearSelectionNeeded = false;
			return Result.Success;
		}

		public bool RowIsSelected(object key)
		{
			bool selected;
			return key != null && SelectedList.TryGetValue(key.ToString(), out selected) && selected;
		}

		public string GetGridStateSessionKey()
		{
			if (string.IsNullOrEmpty(m_GridStateSessionKey))
			{
				if (string.IsNullOrEmpty(DataID))
					DataID = Grid.GetUniqueGridId(AppletID, ID);
				m_GridStateSessionKey = DataID;
			}
			return m_GridStateSessionKey;
		}

		public string GetGridPreferenceSessionKey()
		{
			return GetGridStateSessionKey() + PreferenceKeySuffix;
		}

		/// <summary>Keeps this state in the session, where the next post of the grid finds it.</summary>
		public void StoreGridStateToSession(string key)
		{
			if (Session != null)
				Session[key] = this;
			BoundDataHasChanged = false;
		}

		public void StoreGridPreferenceToSession()
		{
			if (Session != null)
				Session[GetGridPreferenceSessionKey()] = Preferences;
		}

		/// <summary>
		/// A preference the user saved replaces the one of the same id kept for its grid (named by the
		/// grid state's session key), so the next refresh lays the columns out by it.
		/// </summary>
		public static void AppendGridPreferenceToSession(GridPreferences pref)
		{
			HttpSessionState session = HttpContext.Current != null ? HttpContext.Current.Session : null;
			if (session == null || string.IsNullOrEmpty(pref.SessionId))
				return;
			string key = pref.SessionId + PreferenceKeySuffix;
			List<GridPreferences> prefs = session[key] as List<GridPreferences> ?? new List<GridPreferences>();
			prefs.RemoveAll(p => p.ID == pref.ID);
			prefs.Add(pref);
			session[key] = prefs;
		}

		#endregion

		#region Data

		public Result AddData(object list)
		{
			return AddData(list, false, UseCaption);
		}

		/// <summary>
		/// Binds a list (IList, IListSource, DataTable, DataView, DataRowCollection or DataRow); with
		/// <paramref name="append"/> the rows of a table are added to the tabular data already bound.
		/// </summary>
		public Result AddData(object list, bool append, bool caption)
		{
			UseCaption = caption;
			IEnumerable<DataRow> rows = list is DataRow ? new[] { (DataRow)list } : list is DataRowCollection ? ((DataRowCollection)list).Cast<DataRow>() : null;
			if (append && Data != null && (rows != null || list is DataTable || list is DataView))
			{
				if (rows == null)
					rows = list is DataTable ? ((DataTable)list).Rows.Cast<DataRow>() : ((DataView)list).Cast<DataRowView>().Select(v => v.Row);
				foreach (DataRow row in rows.ToList())
					Data.Table.ImportRow(row);
				BoundDataHasChanged = true;
			}
			else if (rows != null)
			{
				DataRow first = rows.FirstOrDefault();
				DataTable table = first == null ? new DataTable() : first.Table.Clone();
				foreach (DataRow row in rows.ToList())
					table.ImportRow(row);
				DataSource = table;
			}
			else if (list is System.ComponentModel.IListSource && !(list is DataTable))
				DataSource = ((System.ComponentModel.IListSource)list).GetList();
			else if (list == null || list is IList || list is DataTable || list is ICollection)
				DataSource = list;
			else
				return new Result(30612, ResultSeverity.Error, "The list to bind of type " + list.GetType().FullName + " is not supported");
			return Result.Success;
		}

		private DataTable EnsureTable()
		{
			if (Data == null)
			{
				DataTable table = new DataTable(ID);
				foreach (GridColumn col in Columns)
				{
					string name = col.ID ?? col.Bind;
					if (!string.IsNullOrEmpty(name) && !table.Columns.Contains(name))
						table.Columns.Add(name, col.DataType == DataType.Enumerated ? typeof(object) : GridTypes.TypeToTypeof(col.DataType));
				}
				DataSource = table;
			}
			return Data.Table;
		}

		private string RowId(DataRow row)
		{
			object key = GetColVal(row, Columns[PrimaryColumn]);
			return key != null ? Converter.CastToString(key) : row.Table.Rows.IndexOf(row).ToString();
		}

		private DataRow FindRow(string rowid)
		{
			DataTable table = Data != null ? Data.Table : null;
			if (table == null)
				return null;
			foreach (DataRow row in table.Rows)
				if (RowId(row) == rowid)
					return row;
			return null;
		}

		public string AddRow()
		{
			return AddRow(null);
		}

		/// <summary>Adds a row to the tabular data (made from the columns when there is none) and returns its id.</summary>
		public string AddRow(object key)
		{
			DataTable table = EnsureTable();
			DataRow row = table.NewRow();
			DataColumn keyCol = FindDataColumn(table, Columns[PrimaryColumn]);
			if (key != null && keyCol != null)
				row[keyCol] = key;
			table.Rows.Add(row);
			BoundDataHasChanged = true;
			return RowId(row);
		}

		public Result SetCellData(string rowid, string colid, object val)
		{
			DataRow row = FindRow(rowid);
			DataColumn col = row == null ? null : FindDataColumn(row.Table, Columns[colid]);
			if (col == null)
				return Result.NoDataFound;
			row[col] = val ?? DBNull.Value;
			BoundDataHasChanged = true;
			return Result.Success;
		}

		public object GetColVal(DataRow row, GridColumn col)
		{
			DataColumn dc = FindDataColumn(row.Table, col);
			return dc == null || row[dc] is DBNull ? null : row[dc];
		}

		/// <summary>The table's column for a grid column: by its id, then its bind, then the bind's last part.</summary>
		public DataColumn FindDataColumn(DataTable table, GridColumn col)
		{
			if (table == null || col == null)
				return null;
			DataColumn dc = col.ID != null ? table.Columns[col.ID] : null;
			if (dc == null && !string.IsNullOrEmpty(col.Bind))
				dc = table.Columns[col.Bind] ?? table.Columns[col.Bind.Substring(col.Bind.LastIndexOf('.') + 1)];
			return dc;
		}

		/// <summary>Writes the changed rows into the tabular data, each found by its value in the key column.</summary>
		public Result SynchronizeDataView(string primaryColumn)
		{
			DataView data = Data;
			GridColumn keyCol = Columns[primaryColumn];
			if (data == null || keyCol == null)
				return Result.NoDataFound;
			foreach (GridRow gridRow in UpdatedRows)
			{
				GridCell key = gridRow.Cells[primaryColumn];
				DataRow row = key == null ? null : data.Table.Rows.Cast<DataRow>().FirstOrDefault(r => Converter.CastToString(GetColVal(r, keyCol)) == Converter.CastToString(key.Value));
				if (row == null)
					continue;
				foreach (GridCell cell in gridRow.Cells)
				{
					DataColumn dc = FindDataColumn(data.Table, cell.Column);
					if (dc != null && !dc.ReadOnly)
						row[dc] = cell.Value ?? DBNull.Value;
				}
			}
			return Result.Success;
		}

		/// <summary>
		/// The component of the collection whose key column value (or primary key) has the same text as
		/// <paramref name="key"/>; NoDataFound when there is none.
		/// </summary>
		public Result FindSelectedComponent(object key, IComponentCollection collection, out IComponent comp)
		{
			comp = null;
			GridColumn keyCol = Columns[PrimaryColumn];
			string text = Converter.CastToString(key);
			foreach (IComponent item in collection)
			{
				object value = keyCol != null && !string.IsNullOrEmpty(keyCol.Bind) ? item.GetProperty(keyCol.Bind) : item.PrimaryKey;
				if (Converter.CastToString(value) == text)
				{
					comp = item;
					return Result.Success;
				}
			}
			return Result.NoDataFound;
		}

		#endregion

		#region Columns and sorting

		public string SortColumn
		{
			get { return SortColumns.Count > 0 ? SortColumns[0].Name : null; }
		}

		public bool SortAscending
		{
			get { return SortColumns.Count == 0 || SortColumns[0].SortAsc; }
			set
			{
				if (SortColumns.Count > 0)
					SortColumns[0].SortAsc = value;
				else
					SortColumns.Add(new SortColumn { SortAsc = value, Level = 1 });
			}
		}

		/// <summary>Makes the column the first sort column.</summary>
		public void Sort(GridColumn col)
		{
			if (col == null)
				return;
			if (SortColumns.Count == 0)
				SortColumns.Add(new SortColumn { SortAsc = true, Level = 1 });
			SortColumns[0].Name = UseCaption ? col.Bind : col.ID;
			SortColumns[0].Field = col.Bind;
		}

		public int GetColumnIndex(string id)
		{
			for (int i = 0; i < Columns.Count; i++)
			{
				GridColumn col = Columns[i];
				if (col.ID == id || (!string.IsNullOrEmpty(col.Bind) && col.Bind == id))
					return i;
			}
			return -1;
		}

		/// <summary>The DataView sort terms for a grid column; with <paramref name="thenByKey"/> the key column follows.</summary>
		public List<string> GetSortString(string colName, bool ascending, DataView view, bool thenByKey)
		{
			List<string> terms = new List<string>();
			DataColumn dc = FindDataColumn(view.Table, Columns[colName]);
			if (dc != null)
				terms.Add("[" + dc.ColumnName + "]" + (ascending ? " ASC" : " DESC"));
			DataColumn key = thenByKey ? FindDataColumn(view.Table, Columns[PrimaryColumn]) : null;
			if (key != null && key != dc)
				terms.Add("[" + key.ColumnName + "] ASC");
			return terms;
		}

		/// <summary>The binds a data provider sorts a column by: its SortProviderAs list, else its bind.</summary>
		public string[] GetColumnSortStringArray(GridColumn col)
		{
			string binds = !string.IsNullOrEmpty(col.SortProviderAs) ? col.SortProviderAs : col.Bind;
			return binds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
		}

		#endregion

		#region Row and cell styles

		/// <summary>Styles and value lists by row id, then column id (<see cref="Grid.RowStyle"/> for the whole row).</summary>
		public IDictionary<string, IDictionary<string, JSONObject>> GetCellAttributes()
		{
			return m_CellAttributes;
		}

		private Result Style(string rowid, string colid, string name, object value)
		{
			IDictionary<string, JSONObject> row;
			if (!m_CellAttributes.TryGetValue(rowid, out row))
				m_CellAttributes[rowid] = row = new Dictionary<string, JSONObject>();
			JSONObject style;
			if (!row.TryGetValue(colid, out style))
				row[colid] = style = new JSONObject();
			style.Add(name, value);
			return Result.Success;
		}

		public Result SetRowBackground(string rowid, Color clr)
		{
			return Style(rowid, Grid.RowStyle, "background", ColorTranslator.ToHtml(clr));
		}

		public Result SetRowForeground(string rowid, Color clr)
		{
			return Style(rowid, Grid.RowStyle, "color", ColorTranslator.ToHtml(clr));
		}

		public Result SetRowForeground(DataRow row, Color clr)
		{
			return SetRowForeground(RowId(row), clr);
		}

		public Result SetRowStyle(string rowid, bool bold, bool italic, bool title)
		{
			Style(rowid, Grid.RowStyle, "bold", bold);
			Style(rowid, Grid.RowStyle, "italic", italic);
			return Style(rowid, Grid.RowStyle, "title", title);
		}

		public Result SetCellBackground(string rowid, string colid, Color clr)
		{
			return Style(rowid, colid, "background", ColorTranslator.ToHtml(clr));
		}

		public Result SetCellForeground(string rowid, string colid, Color clr)
		{
			return Style(rowid, colid, "color", ColorTranslator.ToHtml(clr));
		}

		public Result SetCellStyle(string rowid, string colid, bool bold, bool italic)
		{
			Style(rowid, colid, "bold", bold);
			return Style(rowid, colid, "italic", italic);
		}

		/// <summary>Gives one cell its own choice of values (value to text) and default.</summary>
		public Result SetCellValueList(string rowid, string colid, IDictionary list, string def)
		{
			JSONObject values = new JSONObject();
			foreach (DictionaryEntry entry in list)
				values.Add(Converter.CastToString(entry.Key), entry.Value);
			Style(rowid, colid, "valueList", values);
			return Style(rowid, colid, "defaultValue", def);
		}

		#endregion

		#region Rows and cells

		/// <summary>A row the browser posted: its cells.</summary>
		public class GridRow
		{
			public GridCellCollection Cells { get; private set; } = new GridCellCollection();
		}

		/// <summary>The cells of a row, by position or by column id (or bind).</summary>
		public class GridCellCollection : List<GridCell>
		{
			public GridCell this[string id]
			{
				get { return this.FirstOrDefault(c => c.Column.ID == id) ?? this.FirstOrDefault(c => !string.IsNullOrEmpty(c.Column.Bind) && c.Column.Bind == id); }
			}
		}

		/// <summary>A cell: its column and its value, typed by the column's data type.</summary>
		public class GridCell
		{
			public GridCell(GridColumn column, object value)
			{
				Column = column;
				Value = value;
			}

			public GridColumn Column { get; private set; }
			public object Value { get; set; }
		}

		#endregion
	}
}
