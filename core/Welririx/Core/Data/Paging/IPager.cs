using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Welririx.Core.Data.Paging
{
    /// <summary>A list that hands out its records a block at a time.</summary>
    public interface IPager : IEnumerable
    {
        bool AutoPage { get; set; }
        bool IsPagingSupported { get; }
        /// <summary>Whether records follow the last block; null when unknown.</summary>
        bool? HasMoreRecords { get; }
        /// <summary>The records from the one-based <paramref name="startRecord"/>, at most <paramref name="maxRecords"/>.</summary>
        IList GetPage(int startRecord, int maxRecords, bool reload);
        void Reset();
        void DisableAutoPage();
        void EnableAutoPage();
    }

    /// <summary>A pager that can filter through its provider.</summary>
    public interface IFilteredListPager : IPager
    {
        Func<FilterField[], bool> ApplyFilterFunction { get; }
        Func<bool> ClearFilterFunction { get; }
        FilterField GenerateFilterField(string bind, string comparisonOperator, object value);
    }

    /// <summary>A pager that can sort through its provider.</summary>
    public interface IBindingListPager : IPager
    {
        bool SupportsSorting { get; }
        SortField[] GenerateSortFields(string[] binds, OrderByDirection direction);
        bool ApplySortFunction(SortField[] fields);
    }

    /// <summary>Pages through the rows of a view (in memory).</summary>
    public class DataViewPager : IPager
    {
        private bool? m_HasMore;

        public DataViewPager(DataView view) { View = view; AutoPage = true; }

        public DataView View { get; private set; }
        public bool AutoPage { get; set; }
        public bool IsPagingSupported { get { return true; } }
        public bool? HasMoreRecords { get { return m_HasMore; } }
        public int Count { get { return View.Count; } }

        public IList GetPage(int startRecord, int maxRecords, bool reload)
        {
            var page = new List<DataRowView>();
            for (int i = Math.Max(startRecord, 1) - 1; i < View.Count && (maxRecords <= 0 || page.Count < maxRecords); i++)
                page.Add(View[i]);
            m_HasMore = Math.Max(startRecord, 1) - 1 + page.Count < View.Count;
            return page;
        }

        public void Reset() { m_HasMore = null; }
        public void DisableAutoPage() { AutoPage = false; }
        public void EnableAutoPage() { AutoPage = true; }
        public IEnumerator GetEnumerator() { return View.GetEnumerator(); }
    }

    /// <summary>Pages through the rows of a table.</summary>
    public class DataTablePager : DataViewPager
    {
        public DataTablePager(DataTable table) : base(table.DefaultView) { DataTable = table; }

        public DataTable DataTable { get; private set; }
        public DataRowCollection Rows { get { return DataTable.Rows; } }
        public DataColumnCollection Columns { get { return DataTable.Columns; } }
    }

    /// <summary>The tables of a query's result, each with its pager.</summary>
    public class DataSetPager : IEnumerable
    {
        private readonly List<DataTablePager> m_Tables = new List<DataTablePager>();

        public DataSetPager(DataSet data)
        {
            DataSet = data;
            foreach (DataTable table in data.Tables) m_Tables.Add(new DataTablePager(table));
        }

        public DataSet DataSet { get; private set; }
        public IList<DataTablePager> Tables { get { return m_Tables; } }
        public IEnumerator GetEnumerator() { return m_Tables.GetEnumerator(); }
    }
}
