/*
 * Keeps an in-memory list of components read from one schema table and uses it to load, edit and
 * save those rows together. A property set under a column name becomes an equality condition
 * rather than a value. Load joins several kinds of filters into one query: the parent's key, those
 * conditions, grid filters and any extra operatives. It orders by grid sorts, then by SetOrderBy
 * entries, and asks for one row beyond the limit to learn whether more exist. NewChild seeds new
 * rows with the same key and conditions, and Add, Update and Delete walk the list until the first
 * failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Business
{
    /// <summary>
    /// The rows of a component's table under the parent's key (the table's parent column), narrowed by the values
    /// set as its properties, ordered by <see cref="SetOrderBy"/>, at most <see cref="MaxRecords"/>. It can page,
    /// filter and sort through the database for a grid.
    /// </summary>
    public class ComponentCollection : Component, IComponentCollection, IList, IBindingListPager, IFilteredListPager
    {
        /// <summary>
        /// The rows in load order, plus any added afterwards; the order changes only through Sort
        /// or the IList setters.
        /// </summary>
        private readonly List<IComponent> m_Items = new List<IComponent>();
        /// <summary>
        /// Column name to required value; names are looked up without case, so "Code" and "CODE"
        /// share one entry.
        /// </summary>
        private readonly Dictionary<string, object> m_Conditions = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly List<KeyValuePair<string, OrderByDirection>> m_OrderBy = new List<KeyValuePair<string, OrderByDirection>>();
        /// <summary>
        /// Set by the grid's filter function and kept across loads until it is replaced or cleared.
        /// </summary>
        private FilterField[] m_Filters = new FilterField[0];
        private SortField[] m_Sorts = new SortField[0];
        /// <summary>
        /// Null means unknown, as after Clear or Reset; otherwise it records whether the last Load
        /// found a row beyond the limit.
        /// </summary>
        private bool? m_HasMore;

        /// <summary>
        /// Zero or less means no limit: Load then requests every matching row.
        /// </summary>
        public int MaxRecords { get; set; }

        /// <summary>The moniker of the rows.</summary>
        public string ItemMoniker { get { return GetTheSchemaTable().Moniker; } }

        public IComponent this[int index] { get { return m_Items[index]; } }
        public int Count { get { return m_Items.Count; } }

        public override object PrimaryKey
        {
            // The collection has no key of its own and answers with the parent's; the setter
            // discards any value.
            get { return Parent == null ? null : Parent.PrimaryKey; }
            set { }
        }

        public override bool IsEffective { get { return true; } }

        #region properties are conditions
        public override object GetProperty(string name)
        {
            object value;
            // A condition set for the name wins; a column with no condition reads as null instead
            // of falling through to base, so base sees only non-column names.
            if (name != null && m_Conditions.TryGetValue(name, out value)) return value;
            return GetTheSchemaTable().Columns.GetByName(name ?? "") != null ? null : base.GetProperty(name);
        }

        /// <summary>A column's value narrows the rows that Load reads.</summary>
        public override Result SetProperty(string name, object value)
        {
            SchemaColumn column = GetTheSchemaTable().Columns.GetByName(name ?? "");
            if (column == null) return base.SetProperty(name, value);
            // A component given as a value stands for its key, so the condition compares the
            // column with that row's key.
            if (value is IReadOnlyComponent) value = ((IReadOnlyComponent)value).PrimaryKey;
            // The schema's spelling is stored, so a second set under any casing replaces the
            // first.
            m_Conditions[column.Name] = value;
            return Result.Success;
        }

        public Result SetOrderBy(string property, OrderByDirection direction)
        {
            // Entries only accumulate: earlier calls sort first and later ones break ties, and
            // nothing in this class removes them.
            m_OrderBy.Add(new KeyValuePair<string, OrderByDirection>(property, direction));
            return Result.Success;
        }
        #endregion

        #region loading
        public override Result Load() { return Load(null, 0, MaxRecords); }
        /// <summary>
        /// Both flags are ignored.
        /// </summary>
        public Result Load(bool clear, bool loadChildren) { return Load(); }
        public Result Load(DBOperativeCollection where) { return Load(where, 0, MaxRecords); }
        public override Result LoadByKey() { return Load(); }

        /// <summary>
        /// Text after the last dot of the item moniker, e.g. "A.B.Order" gives "Order"; with no dot
        /// LastIndexOf is -1 and the whole moniker is used.
        /// </summary>
        private string CompName { get { return ItemMoniker.Substring(ItemMoniker.LastIndexOf('.') + 1); } }
        private string Family { get { return Moniker.GetFamilyName(ItemMoniker); } }

        private IDOperativeByCommonID Op(string property, ComparisonOperator op, object value)
        {
            // Every operative names its column as CompName.property inside the item's family.
            return new IDOperativeByCommonID(Family, CompName + "." + property, op, value);
        }

        private Result Load(DBOperativeCollection extra, int skip, int max)
        {
            SchemaTable table = GetTheSchemaTable();
            var where = new DBOperativeCollection();
            // Rows are limited to the parent only when there is both a parent and a parent column;
            // otherwise every row of the table is a candidate.
            if (Parent != null && table.ParentColumn != null)
                where.Add(Op(table.ParentColumn, ComparisonOperator.EqualTo, Parent.PrimaryKey));
            foreach (var c in m_Conditions) where.Add(Op(c.Key, ComparisonOperator.EqualTo, c.Value));
            foreach (FilterField f in m_Filters) where.Add(Op(f.Field, f.Operator, f.Value));
            if (extra != null) where.AddRange(extra);
            var order = new DBOperativeCollection();
            // Grid sorts precede SetOrderBy entries, so they decide the order first.
            foreach (SortField s in m_Sorts) order.Add(new IDOperativeByCommonID(Family, CompName + "." + s.Field) { Direction = s.Direction });
            foreach (var o in m_OrderBy) order.Add(new IDOperativeByCommonID(Family, CompName + "." + o.Key) { Direction = o.Value });

            CDBSchema schema = new CDBSchema(Family);
            schema.Tables.Add(table);
            var source = new DataSource();
            Result r = source.Init(schema, GetProvider());
            DataSetPager pager = null;
            string sql;
            // One extra row is requested: with max 20 it asks for 21, and getting 21 back means
            // more exist. A max of 0 passes 0 through.
            if (r.IsSuccess) r = source.SelectPaged(null, where, order, null, skip, max > 0 ? max + 1 : 0, out pager, out sql);
            // On failure the previous items stay untouched.
            if (r.HasFailed) return r;

            // The old rows are dropped only after the query succeeded.
            m_Items.Clear();
            DataRowCollection rows = pager.Tables[0].Rows;
            // Unlimited loads always report no more rows.
            m_HasMore = max > 0 && rows.Count > max;
            for (int i = 0; i < rows.Count && (max <= 0 || i < max); i++)
            {
                IComponent item = NewItem();
                ((Component)item).Fill(rows[i]);
                m_Items.Add(item);
            }
            IsLoaded = true;
            // An empty result still marks the collection loaded but reports NoDataFound.
            return m_Items.Count == 0 ? Result.NoDataFound : Result.Success;
        }

        private IComponent NewItem()
        {
            IComponent item = ServerApplication.NewComponent(ItemMoniker, UserInfo, GetProvider());
            // Items share the collection's parent rather than pointing at the collection.
            item.Parent = Parent;
            return item;
        }
        #endregion

        #region items
        public IComponent NewChild() { return NewChild(true); }

        /// <summary>A new row under the parent, holding the parent's key and the collection's conditions.</summary>
        public IComponent NewChild(bool addToCollection)
        {
            IComponent item = NewItem();
            SchemaTable table = GetTheSchemaTable();
            if (Parent != null && table.ParentColumn != null) item.SetProperty(table.ParentColumn, Parent.PrimaryKey);
            // Copying the parent key and conditions makes the new row one that the same Load would
            // read back.
            foreach (var c in m_Conditions) item.SetProperty(c.Key, c.Value);
            if (addToCollection) m_Items.Add(item);
            return item;
        }

        public Result Add(IComponent child)
        {
            m_Items.Add(child);
            return Result.Success;
        }

        public Result Remove(IComponent child)
        {
            return m_Items.Remove(child) ? Result.Success : Result.NoDataFound;
        }

        /// <summary>Inserts the rows that are not in the database yet.</summary>
        public override Result Add()
        {
            Result r = Result.Success;
            // Enumerating a copy lets an item's Add change the list without breaking the loop.
            foreach (IComponent item in m_Items.ToArray())
                if (!item.IsLoaded && r.IsSuccess) r += item.Add();
            return r;
        }

        /// <summary>Writes the changed rows.</summary>
        public override Result Update()
        {
            Result r = Result.Success;
            foreach (IComponent item in m_Items)
                if (item.IsLoaded && item.IsDirty() && r.IsSuccess) r += item.Update();
            return r;
        }

        public override Result Delete()
        {
            Result r = Result.Success;
            foreach (IComponent item in m_Items.ToArray())
                if (r.IsSuccess) r += item.Delete();
            // If any delete fails, every item stays in the list, including those already deleted.
            if (r.IsSuccess) m_Items.Clear();
            return r;
        }

        public override Result Clear(bool clearChildren)
        {
            m_Items.Clear();
            // Conditions, order, filters and sorts survive; only the rows and the more-rows flag
            // are reset.
            m_HasMore = null;
            return base.Clear(clearChildren);
        }

        /// <summary>Sorts the rows in memory by the order set with SetOrderBy (stable).</summary>
        public Result Sort()
        {
            var order = m_OrderBy.ToList();
            return Sort((a, b) =>
            {
                foreach (var o in order)
                {
                    int c = FilterField.Compare(a.GetProperty(o.Key), b.GetProperty(o.Key));
                    // DES negates the comparison, so that property runs from high to low.
                    if (c != 0) return o.Value == OrderByDirection.DES ? -c : c;
                }
                return 0;
            });
        }

        public Result Sort(Comparison<IComponent> comparison)
        {
            // Stable, so rows that compare equal keep their current relative order.
            new Welririx.Core.Sorting.SortStable<IComponent>(m_Items).Sort(comparison, true);
            return Result.Success;
        }

        public IEnumerator GetEnumerator() { return m_Items.GetEnumerator(); }
        #endregion

        #region IList
        object IList.this[int index] { get { return m_Items[index]; } set { m_Items[index] = (IComponent)value; } }
        /// <summary>
        /// Non-component values throw on the cast, while Contains, IndexOf and Remove use "as" and
        /// answer false, -1 or nothing.
        /// </summary>
        int IList.Add(object value) { m_Items.Add((IComponent)value); return m_Items.Count - 1; }
        bool IList.Contains(object value) { return m_Items.Contains(value as IComponent); }
        int IList.IndexOf(object value) { return m_Items.IndexOf(value as IComponent); }
        void IList.Insert(int index, object value) { m_Items.Insert(index, (IComponent)value); }
        void IList.Remove(object value) { m_Items.Remove(value as IComponent); }
        void IList.RemoveAt(int index) { m_Items.RemoveAt(index); }
        void IList.Clear() { m_Items.Clear(); }
        bool IList.IsReadOnly { get { return false; } }
        bool IList.IsFixedSize { get { return false; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)m_Items).CopyTo(array, index); }
        object ICollection.SyncRoot { get { return ((ICollection)m_Items).SyncRoot; } }
        bool ICollection.IsSynchronized { get { return false; } }
        #endregion

        #region paging, filtering and sorting through the database
        public bool AutoPage { get; set; } = true;
        public bool IsPagingSupported { get { return true; } }
        public bool? HasMoreRecords { get { return m_HasMore; } }
        public void Reset() { m_HasMore = null; }
        public void DisableAutoPage() { AutoPage = false; }
        public void EnableAutoPage() { AutoPage = true; }

        /// <summary>Reads the rows from the one-based <paramref name="startRecord"/>, at most <paramref name="maxRecords"/>.</summary>
        public IList GetPage(int startRecord, int maxRecords, bool reload)
        {
            // Start 21 skips 20 rows; a start of 0 or below is treated as 1. The reload flag is
            // ignored, so every call queries the database, and the result goes to Assert rather
            // than being returned.
            Load(null, Math.Max(startRecord, 1) - 1, maxRecords).Assert();
            return this;
        }

        public bool SupportsSorting { get { return true; } }

        public SortField[] GenerateSortFields(string[] binds, OrderByDirection direction)
        {
            return binds.Select(b => new SortField { Family = Family, Table = CompName, Field = b, Direction = direction }).ToArray();
        }

        public bool ApplySortFunction(SortField[] fields)
        {
            // Null clears the sorts; the change takes effect at the next Load.
            m_Sorts = fields ?? new SortField[0];
            return true;
        }

        public Func<FilterField[], bool> ApplyFilterFunction { get { return fields => { m_Filters = fields ?? new FilterField[0]; return true; }; } }
        /// <summary>
        /// Returns whether any filter was in place before clearing.
        /// </summary>
        public Func<bool> ClearFilterFunction { get { return () => { bool had = m_Filters.Length > 0; m_Filters = new FilterField[0]; return had; }; } }

        public FilterField GenerateFilterField(string bind, string comparisonOperator, object value)
        {
            // The operator arrives as text and is converted; field, family and table match those
            // that Load builds.
            return new FilterField { Family = Family, Table = CompName, Field = bind, Operator = Converter.StringToComparisonOperator(comparisonOperator), Value = value };
        }

        #endregion
    }
}
