/*
 * Draws a bar chart with a 3D look on a grid, with one slot per X position and one series per
 * item. Each item's Values list supplies one value per slot, and XLabels names the slots.
 * GetXCount takes the larger of the label count and the longest series, and both the Y scaling in
 * GetMaxY and the drawing loop in DrawBars use that count. DashboardApplyParameters chooses the X
 * labels from the configured axis format before calling the base class. DashboardInitFromDataSet
 * turns each row of the first table into a one-value series.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Data;
using System.Globalization;

using Welririx.Core;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.ConfigurationNew.Derived.Dashboard;

namespace Welririx.UI.Web.Controls.Charts
{
    /// <summary>
    /// Draws a bar chart
    /// </summary>
    [Serializable]
    public class BarChart : GridChart
    {
        #region Private

        private BarChartItemList _Items;
        /// <summary>
        /// Labels for the X slots. The label count is also a lower bound on the number of slots
        /// that GetXCount reports, even when every series is shorter.
        /// </summary>
        public List<string> _XLabels;

        /// <summary>
        /// The bar chart specific visual settings
        /// </summary>
        private readonly BarChartVisualSettings _Settings;

        #endregion Private

        #region Public

        #region Items

        /// <summary>
        /// The list of items to be draw on this bar chart
        /// </summary>
        public IList<BarChartItem> Items
        {
            get
            {
                return _Items;
            }
        }

        public IList<string> XLabels
        {
            get
            {
                return _XLabels;
            }
        }

        /// <summary>
        /// Here count is the span of months walked, not the number of labels, because i advances by
        /// monthStep. For example, startMonth 11, monthStep 1 and count 3 give months
        /// (10+0)%12+1=11, 12 and (10+2)%12+1=1, which are Nov, Dec and Jan. With monthStep 3 and
        /// count 12, i takes 0, 3, 6 and 9, so only four labels are made.
        /// </summary>
        public void SetMonthXLabels(int startMonth, int monthStep, int count, CultureInfo culture)
        {
            _XLabels.Clear();
            for (int i = 0; i < count; i += monthStep)
            {
                int month = (startMonth - 1 + i) % 12 + 1;
                string label = culture.DateTimeFormat.GetAbbreviatedMonthName(month);
                _XLabels.Add(label);
            }
        }

        /// <summary>
        /// Here count is the number of labels, and each label is the abbreviated month name, an
        /// apostrophe and the two-digit year, such as "Nov'05". The DateTime constructor throws
        /// ArgumentOutOfRangeException if startMonth is not 1 to 12.
        /// </summary>
        public void SetMonthXLabels(int startMonth, int startYear, int monthStep, int count, CultureInfo culture)
        {
            _XLabels.Clear();

            DateTime date = new DateTime(startYear, startMonth, 1);
            for (int i = 0; i < count; i++)
            {
                int month = date.Month;
                string monthName = culture.DateTimeFormat.GetAbbreviatedMonthName(month);
                // Taking the year modulo 100 keeps its last two digits, and the {1:00} format pads
                // them, so a year ending in 5 shows "05".
                int year = date.Year % 100;
                _XLabels.Add(string.Format("{0}'{1:00}", monthName, year));
                date = date.AddMonths(monthStep);
            }
        }

        /// <summary>
        /// Makes count labels spaced by increment. For example, start 1, count 3 and increment 5
        /// give "1", "6" and "11".
        /// </summary>
        public void SetIntegerXLabels(int start, int count, int increment)
        {
            _XLabels.Clear();
            for (int i = 0; i < count; i++)
            {
                int t = start + (i * increment);
                _XLabels.Add(t.ToString());
            }
        }

        /// <summary>
        /// Replaces all existing labels with the given ones, in order.
        /// </summary>
        public void SetCustomXLabels(params string[] labels)
        {
            _XLabels.Clear();
            _XLabels.AddRange(labels);
        }

        #endregion Items

        #region VisualSettings

        /// <summary>
        /// The visual settings to used when drawing this chart
        /// </summary>
        public BarChartVisualSettings VisualSettings
        {
            get
            {
                return _Settings;
            }
        }

        #endregion VisualSettings

        #endregion Public

        #region Construction

        public BarChart()
            : this(new BarChartItemList(), new BarChartVisualSettings(), "")
        {
        }

        public BarChart(string id)
            : this(new BarChartItemList(), new BarChartVisualSettings(), id)
        {
        }

        /// <summary>
        /// The same list and settings objects go to the base class and into the typed fields, so
        /// changes made through Items or VisualSettings are what the base chart draws.
        /// </summary>
        private BarChart(BarChartItemList items, BarChartVisualSettings settings, string id)
            : base(items, settings, id)
        {
            _Settings = settings;
            _Items = items;
            _XLabels = new List<string>();
        }
        #endregion Construction

        #region GridChart overrides

        /// <summary>
        /// <see cref="GridChart.GetMaxY"/>
        /// </summary>
        protected override double GetMaxY()
        {
            // Scales the Y axis to the tallest slot. A slot's height is the sum of the series
            // values when stacked, or the largest value when side by side, and a missing value
            // counts as 0. For example, series A [2,5] and B [4] give stacked heights 6 and 5, so
            // 6; unstacked they give 4 and 5, so 5. Because maxY starts at 0, negative values
            // never push the result below 0.
            double maxY = 0;

            double barHeight = 0;
            double itemValue = 0;
            int count = GetXCount();
            for (int i = 0; i < count; i++)
            {
                barHeight = 0;
                foreach (BarChartItem item in _Items)
                {
                    if (i < item.Values.Count)
                    {
                        itemValue = item.Values[i];
                    }
                    else
                    {
                        itemValue = 0;
                    }
                    if (_Settings.IsStacked)
                    {
                        barHeight += itemValue;
                    }
                    else
                    {
                        barHeight = Math.Max(itemValue, barHeight);
                    }
                }
                maxY = Math.Max(maxY, barHeight);
            }

            return maxY;
        }

        /// <summary>
        /// Never show vertical lines on bar charts
        /// </summary>
        protected override bool ShowVerticalLines
        {
            get { return false; }
        }

        /// <summary>
        /// Never show horizontal lines on bar charts
        /// </summary>
        protected override bool ShowHorizontalLines
        {
            get { return false; }
        }

        /// <summary>
        /// <see cref="GridChart.DrawGridItems"/>
        /// </summary>
        protected override void DrawGridItems(Graphics g, RectangleF gridFront)
        {
            // The no-data message is shown when there are no series, even if labels exist, or when
            // there are no X slots at all.
            if (_Items.Count == 0 || GetXCount() == 0)
            {
                DrawNoData(g, gridFront);
                return;
            }

            DrawBars(g, gridFront);
        }

        /// <summary>
        /// <see cref="GridChart.GetXLabels"/>
        /// </summary>
        protected override IList<XLabelItem> GetXLabels(float innerWidth)
        {
            // Each label becomes an XLabelItem at its own slot index.
            XLabelItem[] items = new XLabelItem[_XLabels.Count];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new XLabelItem(i, _XLabels[i]);
            }
            return items;
        }

        /// <summary>
        /// The X range runs from 0 to the slot count, and integerCentered is set true. noData is
        /// reported only when both the series and the labels are empty.
        /// </summary>
        protected override void GetXRange(out double start, out double end, out bool integerCentered, out bool noData)
        {
            start = 0;
            end = GetXCount();
            integerCentered = true;
            noData = _Items.Count == 0 && _XLabels.Count == 0;
        }

        #endregion GridChart overrides

        #region ItemChart overrides

        /// <summary>
        /// Rebuilds Items from the first table of the first DataSet, making one series per row with
        /// a single value at slot 0. Column 0 is the value, with DBNull read as 0. Column 1 is the
        /// label. Column 2 is the key, falling back to column 1. Any exception returns an error
        /// Result with code 34003, and items added before the failure stay in the list.
        /// </summary>
        public override Result DashboardInitFromDataSet(DataSet[] data)
        {
            try
            {
                this.Items.Clear();
                double value = 0.0;

                foreach (DataRow row in data[0].Tables[0].Rows)
                {
                    string label = String.Empty;

                    if (row.ItemArray.Length >= 2)
                    {
                        label = row[1].ToString();
                    }

                    value = 0;
                    if (row[0] is DBNull)
                    {
                        value = 0;
                    }
                    else
                    {
                        double val = Convert.ToDouble(row[0]);
                        // A fractional value is rounded to two places, so 3.14159 becomes 3.14. A
                        // whole value goes through Convert.ToInt32, so 7.0 becomes 7, and a whole
                        // value outside the int range throws, which ends in the error Result.
                        if (val != Math.Floor(val))
                            value = Math.Round(val, 2);
                        else
                            value = Convert.ToInt32(row[0]);
                    }

                    string key = String.Empty;

                    if (row.ItemArray.Length >= 3)
                    {
                        key = row[2].ToString();
                    }
                    else if (row.ItemArray.Length >= 2)
                    {
                        key = row[1].ToString();
                    }

                    // The value is appended to the label, so "North" with 3.14 becomes "North
                    // (3.14)".
                    label = string.Format("{0} ({1})", label, value);
                    BarChartItem item = new BarChartItem();
                    item.Key = key;
                    item.Label = label;
                    item.Values.Add(value);

                    this.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                return new Result(34003L, ResultSeverity.Error, ex);
            }

            return Result.Success;
        }
        #endregion

        /// <summary>
        /// DateMonthly gives 12 labels from January in steps of one month, using the system
        /// culture. Custom clears the labels, so the slot count then comes only from the series
        /// lengths. Any other format gives the labels "1" to "10".
        /// </summary>
        public override void DashboardApplyParameters(System.Collections.Generic.IDictionary<string, string> parameters, DashboardGaugeUserConfig config, System.Collections.Generic.IList<string> queryNames)
        {
            switch (config.DashboardGaugeGlobalConfig.XAxisFormat)
            {
                case ControlConfigElement.AxisFormats.DateMonthly:
                    SetMonthXLabels(1, 1, 12, ServerApplication.SysConfig.Culture);
                    break;
                case ControlConfigElement.AxisFormats.Custom:
                    XLabels.Clear();
                    break;
                default:
                    SetIntegerXLabels(1, 10, 1);
                    break;
            }

            base.DashboardApplyParameters(parameters, config, queryNames);
        }

        #region Support code

        #region Bar data calculations

        #region BarChartItem class

        /// <summary>
        /// A class to represent a series on a BarChart
        /// </summary>
        [Serializable]
        public class BarChartItem : ItemChartItem
        {
            /// <summary>
            /// One value per X slot. GetMaxY and DrawBars treat positions past the end of this list
            /// as 0.
            /// </summary>
            private IList<double> _Values;

            /// <summary>
            /// A list of values, one value per X axis position.
            /// </summary>
            public IList<double> Values
            {
                get
                {
                    return _Values;
                }
            }

            /// <summary>
            /// Empty construction
            /// </summary>
            public BarChartItem()
            {
                _Values = new List<double>();
            }

            /// <summary>
            /// Construction with label
            /// </summary>
            /// <param name="label"></param>
            public BarChartItem(string label)
                : base(label)
            {
                _Values = new List<double>();
            }

            /// <summary>
            /// Construction with values
            /// </summary>
            /// <param name="values"></param>
            public BarChartItem(params double[] values)
            {
                _Values = new List<double>(values);
            }

            /// <summary>
            /// Construction with label and values
            /// </summary>
            /// <param name="label"></param>
            /// <param name="values"></param>
            public BarChartItem(string label, params double[] values)
                : base(label)
            {
                _Values = new List<double>(values);
            }
        }

        /// <summary>
        /// List for the ItemsChartItems which are BarChartItems, really only here for the 'protected' constructor
        /// </summary>
        [Serializable]
        class BarChartItemList : DerivedItemList<BarChartItem>
        {
            public BarChartItemList()
            {
            }
        }
        #endregion 

        #endregion

        #region VisualSettings

        #region BarChartVisualSettings class

        /// <summary>
        /// The visual setting to be used when rending a BarChart
        /// </summary>
        [Serializable]
        public class BarChartVisualSettings : GridChartVisualSettings
        {
            #region IsStacked
            /// <summary>
            /// Changes both how GetMaxY scales the Y axis and how DrawBars places and sizes each
            /// bar.
            /// </summary>
            private bool _IsStacked;

            /// <summary>
            /// If true, draw a stacked bar chart: each series on top of another. If false, draw each series next to each other.
            /// </summary>
            public bool IsStacked
            {
                get
                {
                    return _IsStacked;
                }
                set
                {
                    _IsStacked = value;
                }
            }
            #endregion IsStacked

            /// <summary>
            /// This property has no storage of its own: reading or writing it reads or writes
            /// TitleColor, so changing one changes the other.
            /// </summary>
            public override System.Drawing.Color ValueLabelColor
            {
                get
                {
                    return this.TitleColor;
                }
                set
                {
                    this.TitleColor = value;
                }
            }


        }
        #endregion

        #endregion VisualSettings

        #region Drawing code

        /// <summary>
        /// Helper method to draw the bars
        /// </summary>
        private void DrawBars(Graphics g, RectangleF gridFront)
        {
            // barSize is the width of one X slot. depthX is the inset on each side of the slot,
            // the larger of half the 3D depth and a fifth of the slot. depthY shifts the top and
            // side faces right and up. For example, a 50-pixel slot with ThreeDDepth 10 gives
            // depthX max(5,10)=10 and a bar width of 50-20=30. Unstacked with 3 series, each bar
            // is 10 wide.
            float barSize = CalculateXSize(1);
            float depthX = Math.Max(_Settings.ThreeDDepth / 2, barSize / 5);
            float depthY = _Settings.ThreeDDepth;

            Brush lightBrush = _Settings.LightBrush;
            Brush shadeBrush = _Settings.ShadeBrush;

            // The minimum of 3 pixels applied below can make side-by-side bars wider than their
            // share of the slot, so they can spill past it.
            float individualBarSize = barSize - depthX * 2;
            if (!_Settings.IsStacked)
            {
                individualBarSize = individualBarSize / _Items.Count;
            }
            // Force it on at least 3 pixels wide
            individualBarSize = Math.Max(individualBarSize, 3);
            for (int i = 0, c = GetXCount(); i < c; i++)
            {
                // Each slot starts at the grid floor. When stacked, each series then builds on the
                // previous series' top.
                float barBottom = gridFront.Bottom;

                for (int j = 0; j < _Items.Count; j++)
                {
                    Brush barBrush = _Settings.GetItemBrush(j);
                    float barLeft = CalculateXPosition(i) + depthX;
                    if (!_Settings.IsStacked)
                    {
                        // Side-by-side bars are placed left to right in series order within the
                        // slot.
                        barLeft += j * individualBarSize;
                    }

                    double itemValue = 0;
                    if (i < _Items[j].Values.Count)
                    {
                        itemValue = _Items[j].Values[i];
                    }
                    // CalculateYSize turns the value into a pixel height, and barTop is measured
                    // upward from barBottom.
                    float height = CalculateYSize(itemValue);

                    float barTop = barBottom - height;
                    float barRight = barLeft + individualBarSize;

                    // Draw the main bar
                    PointF[] main = new PointF[]
                    {
                        new PointF( barLeft,    barTop   ),
                        new PointF( barLeft,    barBottom),
                        new PointF( barRight,   barBottom),
                        new PointF( barRight,   barTop   )
                    };

                    // Draw the top
                    PointF[] top = new PointF[]
                    {
                        new PointF( barLeft,            barTop          ),
                        new PointF( barLeft  +depthY,   barTop   -depthY),
                        new PointF( barRight +depthY,   barTop   -depthY),
                        new PointF( barRight,           barTop          )
                    };

                    // Draw the side
                    PointF[] side = new PointF[]
                    {
                        new PointF( barRight            , barTop   ),
                        new PointF( barRight+depthY     , barTop-depthY),
                        new PointF( barRight+depthY     , barBottom-depthY),
                        new PointF( barRight            , barBottom)
                    };

                    // The series brush fills all three faces first. The light and shade brushes
                    // then paint over the top and side faces to give the 3D shading, so this order
                    // must be kept.
                    g.FillPolygon(barBrush, main);
                    g.FillPolygon(barBrush, top);
                    g.FillPolygon(barBrush, side);

                    g.FillPolygon(lightBrush, top);
                    g.FillPolygon(shadeBrush, side);
                    
                    // Outlines are drawn last so that no fill covers them.
                    g.DrawPolygon(_Settings.ItemEdgePen, main);
                    g.DrawPolygon(_Settings.ItemEdgePen, top);
                    g.DrawPolygon(_Settings.ItemEdgePen, side);

                    // Only the front face is clickable, and it carries the series key and label.
                    // Each series therefore gets one click area at every X slot.
                    AddClickArea(ClientArea.CreatePolygon(main, _Items[j].Key, _Items[j].Label, ChartClientId));

                    // For the next bar, the bottom depends on if we're stacked
                    if (_Settings.IsStacked)
                    {
                        // Stacking moves the next series' base up to this bar's top. Unstacked
                        // bars all return to the grid floor.
                        barBottom = barTop;
                    }
                    else
                    {
                        barBottom = gridFront.Bottom;
                    }
                }
            }
        }

        /// <summary>
        /// The slot count is the larger of the label count and the longest Values list. For
        /// example, 10 labels with one-value series give 10 slots, and series of length 12 with no
        /// labels give 12 slots.
        /// </summary>
        private int GetXCount()
        {
            int count = _XLabels.Count;
            foreach (BarChartItem item in _Items)
            {
                count = Math.Max(count, item.Values.Count);
            }
            return count;
        }

        #endregion Drawing code

        #endregion Support code
    }
}
