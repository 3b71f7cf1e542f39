using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Drawing.Drawing2D;

using Welririx.Core;

namespace Welririx.UI.Web.Controls.Charts
{
    /// <summary>
    /// Draws a horizontal "thermometer" chart
    /// </summary>
    [Serializable]
    [Obsolete("Use LinearGaugeChart class instead")]
    public class ThermometerChart : ItemChart
    {
        #region Private

        /// <summary>
        /// The thermometer chart specific visual settings
        /// </summary>
        private readonly ThermometerChartVisualSettings _Settings;

        /// <summary>
        /// The list of items to draw
        /// </summary>
        private IList<ThermometerChartItem> _Items;

        /// <summary>
        /// The left position of the first bar
        /// </summary>
        [NonSerialized]
        private float _BarLeft;

        /// <summary>
        /// The width of the bar
        /// </summary>
        [NonSerialized]
        private float _BarWidth;

        /// <summary>
        /// The left position of the start (0 case) of the thermometer fill
        /// </summary>
        [NonSerialized]
        private float _BarInnerLeft;

        /// <summary>
        /// The width of the thermometer fill
        /// </summary>
        [NonSerialized]
        private float _BarInnerWidth;

        /// <summary>
        /// The width of the label on the left (item labels)
        /// </summary>
        [NonSerialized]
        private float _ItemLabelWidth;

        /// <summary>
        /// Single line, trimmed label drawing format
        /// </summary>
        [NonSerialized]
        private StringFormat _ItemLabelFormat;

        /// <summary>
        /// The height (uncropped) of the bar
        /// </summary>
        [NonSerialized]
        private float _LineHeight;

        #endregion Private

        #region Construction

        /// <summary>
        /// Standard empty constructor
        /// </summary>
        public ThermometerChart()
            : this(new ThermometerChartItemList(), new ThermometerChartVisualSettings(), "")
        {
        }

        /// <summary>
        /// Constructor for the derived class
        /// </summary>
        /// <param name="items"></param>
        /// <param name="settings"></param>
        private ThermometerChart(ThermometerChartItemList items, ThermometerChartVisualSettings settings, string id)
            : base(items, settings, id)
        {
            _Items = items;
            _Settings = settings;
        }
        #endregion Construction

        /// <summary>
        /// The list of thermometer specific <see cref="ThermometerChartItem"/> items to draw
        /// </summary>
        public IList<ThermometerChartItem> Items
        {
            get
            {
                return _Items;
            }
        }

        /// <summary>
        /// The visual settings to use when drawing this chart
        /// </summary>
        public ThermometerChartVisualSettings VisualSettings
        {
            get
            {
                return _Settings;
            }
        }

        #region ItemChart overrides

        /// <summary>
        /// Override to draw the thermometer chart
        /// </summary>
        protected override void DrawChartBelowTitle(Graphics g, RectangleF area)
        {
            if (_Items.Count == 0)
            {
                DrawNoData(g, area);
                return;
            }

            // This runs before the labels and bars are drawn, because both use the widths it
            // computes.
            CalculateValues(g, area);

            // Each item gets an equal share of the height. That share is then capped at a third of
            // the bar width and is never less than four bar margins, so many items can overflow
            // the area.
            _LineHeight = area.Height / _Items.Count;
            // The lower limit keeps the inner bar height, which is the line height minus two
            // margins, at two margins or more.
            _LineHeight = Math.Max(4 * _Settings.BarMargin, Math.Min(_BarWidth / 3, _LineHeight));

            DrawItemLabels(g, area);
            DrawBars(g, area);
        }

        /// <summary>
        /// Given the drawing surface and area available for the chart, calculate all the values necessary to draw using cached values.
        /// No actual drawing is performed.
        /// </summary>
        private void CalculateValues(Graphics g, RectangleF area)
        {
            // Create the item label format
            _ItemLabelFormat = new StringFormat(
                StringFormatFlags.NoWrap | StringFormatFlags.LineLimit);
            _ItemLabelFormat.Trimming = StringTrimming.EllipsisCharacter;
            _ItemLabelFormat.LineAlignment = StringAlignment.Center;
            _ItemLabelFormat.Alignment = StringAlignment.Far;


            // Calculate the width of the labels so we can calculate the width of the bar
            _ItemLabelWidth = 0;
            string label;
            SizeF size;
            foreach (ThermometerChartItem item in _Items)
            {
                label = item.Label;
                size = g.MeasureString(label, _Settings.ItemLabelFont, area.Size, _ItemLabelFormat);
                _ItemLabelWidth = Math.Max(_ItemLabelWidth, size.Width);
            }
            // Labels may use up to half the width at most. Longer labels are cut with an ellipsis
            // by the format.
            _ItemLabelWidth = Math.Min(_ItemLabelWidth, area.Width / 2);

            // Calculate the horizontal values
            _BarLeft = area.Left + _ItemLabelWidth + _Settings.DefaultMargin;
            // The bar takes the width left after the labels and the margin, so the inner fill
            // starts and ends one bar margin inside that width.
            _BarWidth = area.Width - _ItemLabelWidth - _Settings.DefaultMargin;
            _BarInnerLeft = _BarLeft + _Settings.BarMargin;
            _BarInnerWidth = _BarWidth - 2 * _Settings.BarMargin;
        }

        /// <summary>
        /// Helper method to draw labels on the left for each thermometer item
        /// </summary>
        private void DrawItemLabels(Graphics g, RectangleF area)
        {
            for (int i = 0; i < _Items.Count; i++)
            {
                // The label rows use the same line height as the bars, so each label lines up with
                // its own bar.
                float lineTop = _LineHeight * i + area.Top;
                RectangleF labelArea = new RectangleF(area.Left, lineTop, _ItemLabelWidth, _LineHeight);

                g.DrawString(_Items[i].Label,
                    _Settings.ItemLabelFont,
                    _Settings.ItemLabelBrush,
                    labelArea,
                    _ItemLabelFormat);

                // Record the click area
                AddClickArea(ClientArea.CreateRectangle(labelArea, _Items[i].Key, _Items[i].Label, ChartClientId));
            }
        }

        /// <summary>
        /// Helper method to draw the thermometer bars
        /// </summary>
        private void DrawBars(Graphics g, RectangleF area)
        {
            float lineTop = 0;

            for (int i = 0; i < _Items.Count; i++)
            {
                lineTop = _LineHeight * i + area.Top;
                RectangleF barArea = new RectangleF(_BarLeft, lineTop, _BarWidth, _LineHeight);

                DrawBar(g, barArea, _Items[i]);
                AddClickArea(ClientArea.CreateRectangle(barArea, _Items[i].Key, _Items[i].Label, ChartClientId));
            }
        }

        /// <summary>
        /// Draws an individual thermometer bar
        /// </summary>
        /// <param name="g"></param>
        /// <param name="outerBarArea">The entire bar area, calculated inside DrawBars</param>
        /// <param name="item">The thermometer chart item that contains tinformation we need for the bar</param>
        private void DrawBar(Graphics g, RectangleF outerBarArea, ThermometerChartItem item)
        {
            // Calculate the inner area of the bar, with values % value
            RectangleF barArea = new RectangleF(
                _BarInnerLeft,
                outerBarArea.Top + _Settings.BarMargin,
                _BarInnerWidth,
                outerBarArea.Height - 2 * _Settings.BarMargin);

            // Use value display
            string value = item.ValueDisplay;

            double doubleValue = item.Value;
            // The value is clamped to 0..Max before scaling. For example, a value of 150 with Max
            // 100 fills the full width.
            doubleValue = Math.Max(0, Math.Min(item.Max, doubleValue));

            double max = item.Max;
            // A Max of zero or less is replaced with 1 to avoid dividing by zero. After clamping
            // to such a Max, the value is at most zero, so no fill is drawn.
            if (max <= 0)
            {
                max = 1;
            }

            // The fill is proportional to the value. For a value of 30 with Max 120 on a 200 wide
            // inner bar, the fill is 50 wide.
            float barWidth = (float)(barArea.Width * doubleValue / max);

            float barRight = barArea.Left + barWidth;

            // Draw the thermometer bar
            // If the full portion has nonzero width, draw it.
            if (barWidth > 0)
            {
                // Draw the "full portion" of the thermometer
                Brush fillBrush = new SolidBrush(item.BarColor);
                RectangleF fullArea = new RectangleF(barArea.Left, barArea.Top, barWidth, barArea.Height);
                g.FillRectangle(fillBrush, fullArea);

                // Draw the highlights on the right end of the full portion
                float highlightWidth = barWidth * 0.25f;
                RectangleF highlightArea = new RectangleF(barRight - highlightWidth, barArea.Top, highlightWidth, barArea.Height);
                Brush highlightBrush = new LinearGradientBrush(highlightArea, item.BarColor, item.BarHighlightColor, LinearGradientMode.Horizontal);
                g.FillRectangle(highlightBrush, highlightArea);
            }

            // Draw the numbers
            SizeF valueSize = g.MeasureString(value, _Settings.ValueLabelFont);

            // If value after bar, make sure there is enough rooom between barWidth and barArea.Width to display
            // Otherwise, make sure barWidth is enough to display
            bool drawInside;
            // When the value goes after the bar, it is drawn past the fill only if it fits in the
            // space left. When the value goes inside the bar, a fill too narrow to hold the text
            // also sends the text outside.
            if (_Settings.ValueAfterBar)
            {
                drawInside = valueSize.Width < barArea.Width - barWidth;
            }
            else
            {
                drawInside = valueSize.Width > barWidth;
            }
            // Text outside the fill is drawn in black. Text on the fill uses a color that
            // contrasts with the settings bar color, not with the item's own color.
            Color textColor = drawInside ? Color.Black : ChartUtils.GetContrastingColor(_Settings.BarColor);

            // Text inside the fill is aligned right, so its right edge meets the end of the fill.
            float valueLeft = drawInside ? barRight : barRight - valueSize.Width;

            float valueTop = (barArea.Height - valueSize.Height) / 2 + barArea.Top;
            g.DrawString(value, _Settings.ValueLabelFont, new SolidBrush(textColor), valueLeft, valueTop);
        }

        /// <summary>
        /// Fills the items from the first table, as the linear gauge does: column 0 the value (DBNull is 0),
        /// column 1 the key, column 2 the label (else the key). Every bar is scaled to the largest value.
        /// </summary>
        public override Result DashboardInitFromDataSet(DataSet[] data)
        {
            try
            {
                Items.Clear();
                DataRowCollection rows = data[0].Tables[0].Rows;
                double max = 0;
                foreach (DataRow row in rows)
                    max = Math.Max(max, row[0] is DBNull ? 0 : Convert.ToDouble(row[0]));
                foreach (DataRow row in rows)
                {
                    string key = row.ItemArray.Length >= 2 ? row[1].ToString() : "";
                    string label = row.ItemArray.Length >= 3 ? row[2].ToString() : key;
                    Items.Add(new ThermometerChartItem(key, label, row[0] is DBNull ? 0 : Convert.ToDouble(row[0]), max > 0 ? max : 1.0));
                }
                return Result.Success;
            }
            catch (Exception ex)
            {
                return new Result(34003, ResultSeverity.Failure, ex);
            }
        }

        #endregion ItemChart overrides

        #region ThermometerChartItem

        /// <summary>
        /// An item to draw on this thermometer chart
        /// </summary>
        [Serializable]
        public class ThermometerChartItem : ItemChartItem
        {
            private double _Value;
            /// <summary>
            /// The default Max is 1, so a bare item treats Value as a fraction from 0 to 1.
            /// </summary>
            private double _Max = 1.0;
            public Color _BarColor = StandardColor1;
            public Color _BarHighlightColor = StandardHighlightColor1;
            public string _ValueDisplay;

            /// <summary>
            /// This is the value that determines how much of the bar will be shown.
            /// Valid values are [0, <see cref="Max"/>].
            /// </summary>
            public double Value
            {
                get
                {
                    return _Value;
                }
                set
                {
                    _Value = value;
                }
            }

            /// <summary>
            /// This is the maximum amount shown on the thermometer chart.
            /// </summary>
            public double Max
            {
                get
                {
                    return _Max;
                }
                set
                {
                    _Max = value;
                }
            }

            /// <summary>
            /// The solid color of the filled portion of this item's bar.
            /// </summary>
            public Color BarColor
            {
                get
                {
                    return _BarColor;
                }
                set
                {
                    _BarColor = value;
                }
            }

            /// <summary>
            /// The highlight color on the right-side of the filled portion of this item's bar.
            /// </summary>
            public Color BarHighlightColor
            {
                get
                {
                    return _BarHighlightColor;
                }
                set
                {
                    _BarHighlightColor = value;
                }
            }

            /// <summary>
            /// Set value to display on the Thermometer bar
            /// </summary>
            public string ValueDisplay
            {
                get { return _ValueDisplay; }
                set { _ValueDisplay = value; }
            }

            /// <summary>
            /// This is the only constructor that sets ValueDisplay. With the other constructors
            /// ValueDisplay stays null and no value text is drawn.
            /// </summary>
            public ThermometerChartItem(string key, string label, double value, double max, string valueDisplay, Color barColor, Color barHighlightColor)
                : base(key, label)
            {
                _Value = value;
                _Max = max;
                _BarColor = barColor;
                _BarHighlightColor = barHighlightColor;
                _ValueDisplay = valueDisplay;
            }

            public ThermometerChartItem(string key, string label, double value, double max)
                : base(key, label)
            {
                _Value = value;
                _Max = max;
            }

            public ThermometerChartItem(string label, double value, double max)
                : base(label)
            {
                _Value = value;
                _Max = max;
            }

            public ThermometerChartItem()
                : base()
            {
            }
        }

        /// <summary>
        /// List for the ItemsChartItems which are ThermometerChartItems, really only here for the 'protected' constructor
        /// </summary>
        [Serializable]
        class ThermometerChartItemList : DerivedItemList<ThermometerChartItem>
        {
            public ThermometerChartItemList()
            {
            }
        }
        #endregion ThermometerChartItem

        #region ThermometerChartVisualSettings

        /// <summary>
        /// The visual settings to be used when drawing the thermometer chart
        /// </summary>
        [Serializable]
        public class ThermometerChartVisualSettings : ItemChartVisualSettings
        {
            private Color _BarBackgroundColor = Color.White;

            /// <summary>
            /// Decide whether to draw the value avobe or inside the bar
            /// </summary>
            public bool ValueAfterBar
            {
                get
                {
                    return _ValueAfterBar;
                }
                set
                {
                    _ValueAfterBar = value;
                }
            }

            private Color _BarColor = StandardColor1;

            /// <summary>
            /// The color to use for the thermometer bars.
            /// </summary>
            public Color BarColor
            {
                get
                {
                    return _BarColor;
                }
                set
                {
                    _BarColor = value;
                }
            }

            private Color _BarHighlightColor = StandardHighlightColor1;

            /// <summary>
            /// The color to use for the highlight on the thermometer bar.
            /// </summary>
            public Color BarHighlightColor
            {
                get
                {
                    return _BarHighlightColor;
                }
                set
                {
                    _BarHighlightColor = value;
                }
            }

            /// <summary>
            /// The inner bar is inset by this amount on every side. Twice this amount is the
            /// smallest inner height that DrawChartBelowTitle allows.
            /// </summary>
            private float _BarMargin = 4;

            internal float BarMargin
            {
                get
                {
                    return _BarMargin;
                }
            }

            /// <summary>
            /// Each read returns a new brush.
            /// </summary>
            internal Brush BarBrush
            {
                get
                {
                    return new SolidBrush(_BarColor);
                }
            }

            /// <summary>
            /// Values are drawn after the fill by default.
            /// </summary>
            private bool _ValueAfterBar = true;

            public ThermometerChartVisualSettings()
            {
            }
        }
        #endregion ThermometerChartVisualSettings
    }
}
