/*
 * Holds the ordered column list of a Grid and keeps it in step with that grid. Added, inserted and
 * restored columns get the grid as their ParentGrid, and Remove, RemoveAt and InsertAt also update
 * the grid's Controls collection. Columns can be found by index, by exact ID, by an ID ending in
 * '.' plus the column ID, or by bind name. Through IStateManager the column list itself is saved
 * to and restored from view state. ReorderColumns rebuilds the order from user preferences, and
 * GetColumns turns the columns and any matching sort settings into the JSON array sent to the
 * client.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Newtonsoft.Json.Linq;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// GridColumnCollection tracks the columns within a grid
    /// </summary>
    public class GridColumnCollection : System.Collections.CollectionBase, IStateManager
    {
        /// <summary>
        /// Set by TrackViewState and only reported back through IsTrackingViewState; nothing else
        /// in this class reads it.
        /// </summary>
        private bool m_Track;
        /// <summary>
        /// Grid passed to the constructor. When non-null, columns added, inserted or restored get
        /// it as ParentGrid, and removals also take the column out of its Controls.
        /// </summary>
        private Grid m_Parent;               // the parent, only used in pages as no support for children

        /// <summary>
        /// TRUE if tracking viewstate
        /// </summary>
        public bool IsTrackingViewState
        {
            get
            {
                return this.m_Track;
            }
        }

        /// <summary>
        /// Index property (obvious reasons)
        /// </summary>
        private GridColumn this[int i]
        {
            get
            {
                // Uses 'as', so an entry that is not a GridColumn reads as null; an out-of-range
                // index throws from the underlying list.
                return List[i] as GridColumn;
            }
            set
            {
                List[i] = value;
            }
        }

        /// <summary>
        /// Retrieve column by ID
        /// </summary>
        private GridColumn this[string id]
        {
            get
            {
                // Three passes in order of priority: exact ID, then an ID ending in '.' plus the
                // column ID, then the bind name. The first column found in a pass wins and later
                // passes are skipped; null is returned when nothing matches.
                GridColumn found = null;
                foreach (GridColumn col in List)
                {
                    if (col.ID == id)
                    {
                        // found it by id
                        found = col;
                        break;
                    }
                }
                if (found == null)
                {
                    // try the id with all '.' preceding removed
                    foreach (GridColumn col in List)
                    {
                        // Example: looking up "grid1.Name" finds the column with ID "Name".
                        // Because the '.' is part of the match, "xName" would not match "Name".
                        if (id != null && id.EndsWith("." + col.ID))
                        {
                            found = col;
                            break;
                        }
                    }
                }
                if (found == null)
                {
                    // try the bind name (column names will returned from the Grid Control as bind names)
                    foreach (GridColumn col in List)
                    {
                        // Lets names that come back from the client as bind names resolve to their
                        // column.
                        if (col.Bind == id)
                        {
                            found = col;
                            break;
                        }
                    }
                }
                return found;
            }
            set
            {
                // Unlike the getter, replacement matches an exact ID only; if no column has that
                // ID the assignment does nothing.
                for (int loop = 0; loop < List.Count; loop++)
                {
                    if (this[loop].ID == id)
                    {
                        this[loop] = value;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Access the columns via the id or by index
        /// </summary>
        public GridColumn this[object o]
        {
            get
            {
                // Boxed ints go to the index lookup; any other object is looked up by its
                // ToString() text through the three-pass string search.
                if (o == null)
                    return null;
                else if (o is int)
                    return this[(int)o];
                else
                    return this[o.ToString()];
            }
            set
            {
                if (o is int)
                    this[(int)o] = value;
                else
                    this[o.ToString()] = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GridColumnCollection()
            : base()
        {
            // Without a parent, added columns keep their current ParentGrid and no grid's Controls
            // are touched; ReorderColumns relies on this for its scratch list.
            m_Parent = null;
        }

        /// <summary>
        /// Constructor using parent as argument
        /// </summary>
        public GridColumnCollection(Grid par)
            : base()
        {
            m_Parent = par;
        }

        /// <summary>
        /// Implement IStateManager::TrackViewState
        /// </summary>
        public void TrackViewState()
        {
            m_Track = true;
        }

        /// <summary>
        /// Implement IStateManager::LoadViewState
        /// </summary>
        /// <param name="state"></param>
        public void LoadViewState(object state)
        {
            // Restoring replaces the whole list. The state is expected to be the IList from
            // SaveViewState holding only GridColumn entries, otherwise the foreach cast throws.
            List.Clear();
            foreach (GridColumn column in (System.Collections.IList)state)
            {
                // Re-links restored columns to this collection's grid, as Add does.
                if (m_Parent != null)
                    column.ParentGrid = m_Parent;
                List.Add(column);
            }
        }

        /// <summary>
        /// Implement IStateManager::SaveViewState()
        /// </summary>
        /// <returns></returns>
        public object SaveViewState()
        {
            // Returns the collection's own list rather than a copy, which LoadViewState later
            // reads back as an IList.
            return List;
        }

        /// <summary>
        /// Add column to our collection
        /// </summary>
        /// <param name="col"></param>
        public void Add(GridColumn col)
        {
            // Unnamed columns get a default display name from their new position: adding to a
            // collection of 2 columns names the new one "Col3".
            if (col.DisplayName == null || col.DisplayName.Length == 0)
                col.DisplayName = "Col" + (List.Count + 1).ToString();

            // this also stops the parent column being added as an actual column to the grid.
            if (col is GridSubColumnLink)
            {
                // there can be only one grid subcolumnlink in a collection.
                foreach (GridColumn c in List)
                {
                    // At most one GridSubColumnLink, or a subclass such as GridSubColumnBind, may
                    // be held. A second one throws ResultException 30611 before anything is added,
                    // so the collection is left unchanged.
                    if (c is GridSubColumnLink)
                        throw new ResultException(new Result(30611L, ResultSeverity.Error, "Grid collection does not allow more than one sub grid link"));
                }
            }
            // Unlike InsertAt, Add does not put the column into the parent grid's Controls; it
            // only links the column to the grid.
            List.Add(col);
            if (m_Parent != null)
                col.ParentGrid = m_Parent;
        }

        /// <summary>
        /// Remove column from collection
        /// </summary>
        /// <param name="x"></param>
        public void Remove(GridColumn x)
        {
            // Removes the column from the list and, when a parent exists, also from the grid's
            // Controls, mirroring what InsertAt adds.
            List.Remove(x);

            if (m_Parent != null)
            {
                m_Parent.Controls.Remove(x);
            }
        }

        /// <summary>
        /// Override RemoveAt() to provide removing from column set
        /// </summary>
        /// <param name="index"></param>
        public new void RemoveAt(int index)
        {
            // 'new' hides CollectionBase.RemoveAt, so this version runs only when called through a
            // GridColumnCollection reference. The column is read before removal so it can also be
            // taken out of the grid's Controls.
            GridColumn col = this[index];
            if (col != null && m_Parent != null)
            {
                m_Parent.Controls.Remove(col);
            }
            base.RemoveAt(index);
        }

        /// <summary>
        /// Insert a column at position
        /// </summary>
        /// <param name="index"></param>
        /// <param name="col"></param>
        public void InsertAt(int index, GridColumn col)
        {
            // Same default naming as Add, counted before the insert.
            if (col.DisplayName == null || col.DisplayName.Length == 0)
                col.DisplayName = "Col" + (List.Count + 1).ToString();

            List.Insert(index, col);
            if (m_Parent != null)
            {
                // Need to add a controls collection for the column to sit in
                m_Parent.Controls.AddAt(index, col);
                col.ParentGrid = m_Parent;
            }
        }

        /// <summary>
        /// ReorderColumns()
        /// </summary>
        /// <param name="prefs"></param>
        public void ReorderColumns(GridColumnPreference[] prefs)
        {
            // A null or empty preference array leaves order, widths and visibility untouched.
            if (prefs != null && prefs.Length > 0)
            {
                System.Web.UI.Page owner = null;
                // A parentless collection serves as scratch space, so building it touches neither
                // the grid's Controls nor ParentGrid links.
                GridColumnCollection newOrder = new GridColumnCollection();
                foreach (GridColumnPreference pref in prefs)
                {
                    // Each preference id goes through the three-pass string lookup, so prefixed
                    // IDs and bind names both resolve; ids that match nothing are skipped.
                    GridColumn gridCol = this[pref.id];
                    if (gridCol != null)
                    {
                        // A width of 0 or less keeps the current width, and hide is applied only
                        // when the preference sets it.
                        if (pref.width > 0)
                        {
                            gridCol.Width = new System.Web.UI.WebControls.Unit(pref.width, UnitType.Pixel);
                        }
                        if (pref.hide != null)
                        {
                            gridCol.HideAlways = (bool)pref.hide;
                        }

                        // The Page of the first matched column is kept and later given to every
                        // column, including those not named in the preferences.
                        if (owner == null)
                            owner = gridCol.Page;
                        newOrder.Add(gridCol);
                        // Removing from the inner list directly, rather than through Remove, keeps
                        // the column in the grid's Controls while it is moved. It also means a
                        // column named twice in the preferences is not matched a second time.
                        List.Remove(gridCol);
                    }
                }

                // Columns without a preference keep their relative order and follow the preferred
                // ones. Example: columns A,B,C,D with preferences for C then A end as C,A,B,D.
                foreach (GridColumn gridCol in this)
                {
                    newOrder.Add(gridCol);
                }
                // Re-adding through Add restores the ParentGrid links. Add also re-checks the
                // single sub-grid-link rule, which still holds because the set of columns is
                // unchanged.
                Clear();
                foreach (GridColumn gridCol in newOrder)
                {
                    gridCol.Page = owner;
                    Add(gridCol);
                }
            }
        }

        /// <summary>
        /// GetColumns
        /// </summary>
        /// <param name="state"></param>
        /// <param name="sortColumns"></param>
        /// <param name="useBind"></param>
        /// <returns></returns>
        public JSONArray GetColumns(GridState state, List<SortColumn> sortColumns, bool useBind)
        {
            JSONArray cols = new JSONArray();

            for (int i = 0; i < this.Count; i++)
            {
                GridColumn c = this[i];

                // Columns whose GetAttributes returns null, such as a GridSubColumnBind with no
                // sub-columns, are left out of the array.
                JSONObject columnAttributes = c.GetAttributes(state);
                if (columnAttributes != null)
                {
                    cols.Add(columnAttributes);

                    SortColumn sortCol = GetSortColumn(sortColumns, c, useBind);
                    if (sortCol != null)
                    {
                        JSONObject sortAttributes = new JSONObject();
                        // 'order' is the column's index in this collection, not in the output
                        // array. Example: a sorted column at index 2 after one skipped column sits
                        // at array position 1 but reports order 2.
                        sortAttributes.Add("sortCol", sortCol.Name)
                            .Add("sortAsc", sortCol.SortAsc)
                            .Add("order", i)
                            .Add("field", sortCol.Field)
                            .Add("level", sortCol.Level);

                        columnAttributes.Add("sortOptions", sortAttributes);
                    }
                }
            }

            return cols;
        }

        /// <summary>
        /// Returns the first entry of sortColumns whose Name equals the column's ID or, when
        /// useBind is set and the column has a non-empty Bind, its bind name; returns null when
        /// none match.
        /// </summary>
        private SortColumn GetSortColumn(List<SortColumn> sortColumns, GridColumn column, bool useBind)
        {
            foreach (SortColumn sortCol in sortColumns)
            {
                string bindName = "";
                if (useBind && column.Bind != null && column.Bind.Length > 0)
                    bindName = column.Bind;
                else
                    bindName = column.ID;
                if (bindName == sortCol.Name || column.ID == sortCol.Name)
                    return sortCol;
            }

            return null;
        }


        /// <summary>
        /// True only if every column reports HasAccess. It stops at the first column without
        /// access, and an empty collection counts as full access.
        /// </summary>
        public bool HasFullAccess()
        {
            bool hasAccess = true;
            foreach (GridColumn col in this)
            {
                hasAccess = col.HasAccess();
                if (!hasAccess)
                {
                    break;
                }
            }

            return hasAccess;
        }
    }
}
