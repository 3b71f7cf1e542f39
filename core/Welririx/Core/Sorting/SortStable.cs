/*
 * Sorts the caller's own list in place with LINQ's stable ordering, in either direction, so equal
 * items keep their order and anyone holding the list sees the new order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welririx.Core.Sorting
{
    /// <summary>Sorts a list in place keeping the order of equal items.</summary>
    public class SortStable<T>
    {
        private readonly List<T> m_List;

        public SortStable(List<T> list)
        {
            m_List = list;
        }

        public void Sort(Comparison<T> comparison, bool ascending)
        {
            var comparer = Comparer<T>.Create(comparison);
            var sorted = (ascending ? m_List.OrderBy(x => x, comparer) : m_List.OrderByDescending(x => x, comparer)).ToList();
            // Clearing is safe only because ToList has already copied the sorted items; the query
            // reads m_List lazily and would see an empty list otherwise.
            m_List.Clear();
            m_List.AddRange(sorted);
        }
    }
}
