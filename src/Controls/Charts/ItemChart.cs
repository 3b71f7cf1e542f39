/*
 * Base for charts drawn from a list of labelled, optionally keyed items. Concrete item types
 * derive from ItemChartItem and are stored as ItemChartItem. DerivedItemList<T> lets one list be
 * used as IList<T> of the concrete type by casting on the way out. ItemChartVisualSettings adds
 * edge and label styling to the shared chart settings. The constructor hands the same settings
 * object to Chart and keeps a typed reference to it here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace Welririx.UI.Web.Controls.Charts
{
    #region ItemChart
    /// <summary>
    /// A class which represents any chart which has a list of items
    /// </summary>
    [Serializable]
    public abstract class ItemChart : Chart
    {
        /// <summary>
        /// Represents an Item shown on a graph.
        /// </summary>
        [Serializable]
        public abstract class ItemChartItem
        {
            private string _ItemLabel;
            /// <summary>
            /// The item's label.
            /// </summary>
            public string Label
            {
                get { return _ItemLabel; }
                set { _ItemLabel = value; }
            }
            private string _Key;
            /// <summary>
            /// The item's key.
            /// </summary>
            public string Key
            {
                get { return _Key; }
                set
                {
                    _Key = value;
                }
            }

            /// <summary>
            /// Initializes a new ChartItem.
            /// </summary>
            protected ItemChartItem()
            {
            }
            /// <summary>
            /// Initializes a new ChartItem with a label.
            /// </summary>
            /// <param name="label">The item's label.</param>
            protected ItemChartItem(string label)
                : this()
            {
                _ItemLabel = label;
            }

            /// <summary>
            /// Chains through the label constructor to the parameterless one, so both label and key
            /// are set.
            /// </summary>
            protected ItemChartItem(string key, string label) : this(label)
            {
                _Key = key;
            }

        }

        /// <summary>
        /// A non-generic holder for items of any ItemChartItem subtype; DerivedItemList&lt;T&gt;
        /// builds on it.
        /// </summary>
        [Serializable]
        internal class ItemChartItemList : List<ItemChartItem>
        { }

        /// <summary>
        /// Elements are stored as ItemChartItem, and the typed members cast them to T. If an item
        /// of another subtype is added through the base List&lt;ItemChartItem&gt; API, a later read
        /// through the indexer or enumerator throws InvalidCastException.
        /// </summary>
        [Serializable]
        internal class DerivedItemList<T> : ItemChartItemList, IList<T> where T : ItemChartItem
        {
            public void Insert(int index, T item)
            {
                base.Insert(index, item);
            }

            public T this[int index]
            {
                get { return (T)base[index]; }
                set { base[index] = value; }
            }

            public void Add(T item)
            {
                base.Add(item);
            }

            public bool Contains(T item)
            {
                return base.Contains(item);
            }

            public void CopyTo(T[] array, int arrayIndex)
            {
                base.CopyTo(array, arrayIndex);
            }

            public bool Remove(T item)
            {
                return base.Remove(item);
            }

            /// <summary>
            /// Hides List's enumerator and yields each element cast to T, lazily. The using block
            /// disposes the underlying enumerator even if the caller stops early.
            /// </summary>
            public new IEnumerator<T> GetEnumerator()
            {
                using (var enumerator = base.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                        yield return (T)enumerator.Current;
                }
            }

            /// <summary>
            /// Routes non-generic enumeration through the typed enumerator, so it yields the same
            /// cast elements.
            /// </summary>
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public int IndexOf(T item)
            {
                return base.IndexOf(item);
            }

            public bool IsReadOnly
            {
                get { return false; }
            }
        }


        [Serializable]
        public class ItemChartVisualSettings : ChartVisualSettings
        {
            /// <summary>
            /// Black at alpha 49 out of 255, a faint translucent outline.
            /// </summary>
            private Color _ItemEdgeColor = Color.FromArgb(49, Color.Black);
            public Color ItemEdgeColor
            {
                get { return _ItemEdgeColor; }
                set { _ItemEdgeColor = value; }
            }

            private Font _ItemLabelFont = new Font("Arial", Chart.FontSize, GraphicsUnit.Pixel);
            /// <summary>
            /// The font of item labels
            /// </summary>
            public Font ItemLabelFont
            {
                get { return _ItemLabelFont; }
                set { _ItemLabelFont = value; }
            }

            private Color _ItemLabelColor = Color.Black;
            /// <summary>
            /// The color of item labels
            /// </summary>
            public Color ItemLabelColor
            {
                get { return _ItemLabelColor; }
                set { _ItemLabelColor = value; }
            }

            /// <summary>
            /// Each access creates a new Pen, which the caller owns and should dispose.
            /// </summary>
            internal Pen ItemEdgePen
            {
                get
                {
                    return new Pen(_ItemEdgeColor);
                }
            }
            internal Brush ItemLabelBrush
            {
                get
                {
                    return new SolidBrush(_ItemLabelColor);
                }
            }
        }

        private readonly ItemChartVisualSettings _Settings;

        /// <summary>
        /// The list passed to the constructor is kept by reference, so the caller and the chart
        /// share the same items.
        /// </summary>
        private readonly IList<ItemChartItem> _Items;

        protected ItemChart(IList<ItemChartItem> items, ItemChartVisualSettings settings, string id)
            : base(settings, id)
        {
            _Items = items;
            _Settings = settings;
        }

        public IList<ItemChartItem> Items
        {
            get { return _Items; }
        }
        /// <summary>
        /// Returns the same object the base VisualSettings returns, typed as
        /// ItemChartVisualSettings. A caller holding a Chart reference gets the base-typed property
        /// instead.
        /// </summary>
        public ItemChartVisualSettings VisualSettings
        {
            get { return _Settings; }
        }
    }
    #endregion
}
