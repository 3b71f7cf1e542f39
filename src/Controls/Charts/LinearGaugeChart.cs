/*
 * Draws a horizontal gauge chart. Each item gets a labelled row with a bar, and the bar is filled
 * in proportion to the item's value against a scale shared by all rows. DashboardInitFromDataSet
 * rebuilds Items from the first table's rows, and DashboardApplyParameters sets the lower bound
 * for the scale maximum. At draw time DrawChartBelowTitle runs CalculateValues first, which fills
 * the non-serialized layout fields: label texts and width, bar geometry, maximum, and tick
 * increment and count. DrawValueLabels, DrawItemLabels and DrawBars then read those fields, so
 * they must run after it. GetValuePosition maps values to x coordinates for both the tick marks
 * and the bar fills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;

using Welririx.Core;

namespace Welririx.UI.Web.Controls.Charts 
{
	/// <summary>
	/// This chart displays items with a label and an x value, each with their own horizontal bar.
	/// </summary>	
	[Serializable] public class LinearGaugeChart : ItemChart 
	{
		#region Private Fields

        /// <summary>
        /// Smallest point size ScaleFont may shrink item labels to.
        /// </summary>
        private const int _MinLabelFontSize = 5;

		private LinearGaugeChartVisualSettings _Settings;
		private IList<LinearGaugeChartItem> _Items;

        /// <summary>
        /// The NonSerialized fields are layout state that CalculateValues recomputes on every draw,
        /// so nothing in them survives serialization.
        /// </summary>
        [NonSerialized] private double _MaxValue = 0d;
        /// <summary>
        /// _BarLeft and _BarWidth give the outer bar frame. The inner fields inset it by BarMargin
        /// on each side, and values are scaled across that inner span.
        /// </summary>
        [NonSerialized] private float _BarLeft;
        [NonSerialized] private float _BarWidth;
        [NonSerialized] private float _BarInnerLeft;
        [NonSerialized] private float _BarInnerWidth;
        [NonSerialized] private int _DecimalPlaces;
        /// <summary>
        /// Tick spacing chosen by ChartUtils.GetNiceIncrement. _IncrementCount is the number of
        /// tick labels, counting the zero tick.
        /// </summary>
        [NonSerialized] private double _Increment;
        [NonSerialized] private int _IncrementCount;
        [NonSerialized] private float _ItemLabelWidth;
        [NonSerialized] private StringFormat _ItemLabelFormat;
        [NonSerialized] private float _LineHeight;
        [NonSerialized] private float _ValueLabelHeight;
        [NonSerialized] private IList<string> _ItemLabels;
        #endregion

        #region Constructors and Initialization

        public LinearGaugeChart()
            : this(new LinearGaugeChartItemList(), new LinearGaugeChartVisualSettings(), "")
        {
        }
        public LinearGaugeChart(string id)
            : this(new LinearGaugeChartItemList(), new LinearGaugeChartVisualSettings(), id)
        {
        }

        /// <summary>
        /// Lower bound for the scale maximum, exposed as MaxValue. The scale actually used is the
        /// largest of this, the biggest item value and 1.
        /// </summary>
        double _MinimumMaxValue = 1;

        /// <summary>
		/// Create a linear gauge chart.
		/// </summary>
		private LinearGaugeChart( 
                LinearGaugeChartItemList items, LinearGaugeChartVisualSettings settings, string id)
            : base(items, settings, id)
        {
            _Items = items;
            _Settings = settings;

            // Every instance starts with integer-only ticks. CalculateValues passes this flag to
            // GetNiceIncrement when it picks the tick spacing.
            _Settings.IntegerValuesOnly = true;
		}

		#endregion

		#region Public Properties

		public IList<LinearGaugeChartItem> Items
		{
            get { return _Items; }
        }

        /// <summary>
        /// Returns the configured lower bound, not the computed scale. For example, MaxValue = 50
        /// with an item at 80 still draws a scale reaching 80.
        /// </summary>
        public double MaxValue
        {
            get { return _MinimumMaxValue; }
            set { _MinimumMaxValue = value; }
        }

        public LinearGaugeChartVisualSettings VisualSettings
        {
            get { return _Settings; }
        }

        #endregion

        #region Protected Methods

        protected override void DrawChartBelowTitle(Graphics g, RectangleF area)
        {
            if (_Items.Count == 0)
            {
                DrawNoData(g, area);
                return;
            }

            // Must come first: the tick labels, row sizes and bars all read the fields it sets.
            CalculateValues(g, area);
            // Draws tick labels along the top and returns the area with that strip and a margin
            // removed; rows are laid out in what remains.
            area = DrawValueLabels(g, area);
            
            // Example: 200 px of height for 5 items gives 40. A _BarWidth of 90 caps this at 30.
            // The floor is 4 × BarMargin (8 with the default), which keeps the inner bar some
            // height after its two margins, even if the rows then take more than the area's
            // height.
            _LineHeight = area.Height / _Items.Count;

            // Cut down the height of each bar to no more than one third of the width.
            _LineHeight = Math.Max(4f * _Settings.BarMargin, Math.Min(_BarWidth / 3f, _LineHeight));

            DrawItemLabels(g, area);
            DrawBars(g, area);
        }

		#endregion

		#region Dashboard Implementation

        /// <summary>
		/// Initialize chart data from a database reader
		/// </summary>
		/// <param name="data">dataset containing one table with chart data</param>
		/// <returns>Result.Success on success</returns>
		/// <remarks>
		/// The database reader should be sorted in exactly the
		/// order the items are to be displayed in the chart.
		/// </remarks>
        public override Result DashboardInitFromDataSet(DataSet[] data)
        {
            try
            {
                // Clearing first makes a reload replace the items rather than append to them.
                Items.Clear();
                // Only the first table of the first DataSet is read. Column 0 holds the value,
                // column 1 the key and column 2 the label. With two columns the key doubles as the
                // label; with one, the key and label are empty.
                foreach (DataRow row in data[0].Tables[0].Rows)
                {
                    string key = "";
                    if (row.ItemArray.Length >= 2)
                    {
                        key = row[1].ToString();
                    }
                    double val = 0;
                    // A DBNull value becomes 0.
                    if (!(row[0] is DBNull))
                    {
                        // Convert.ToDouble throws on values that are not numeric. The catch then
                        // turns this into a failure Result, leaving Items partly filled.
                        val = Convert.ToDouble(row[0]);
                    }
                    string label;
                    if (row.ItemArray.Length >= 3)
                    {
                        label = row[2].ToString();
                    }
                    else if (row.ItemArray.Length >= 2)
                    {
                        label = row[1].ToString();
                    }
                    else
                    {
                        label = "";
                    }
                    Items.Add(new LinearGaugeChartItem(key, label, val));
                }

                return Result.Success;
            }
            catch (Exception ex)
            {
                // Any exception, including a missing table or a non-numeric value, is returned as
                // a failure Result instead of propagating.
                return new Result(34003, ResultSeverity.Failure, ex);
            }
        }

        public override void DashboardApplyParameters(IDictionary<string, string> parameters,
                DashboardGaugeUserConfig config, IList<string> queryNames)
        {
            // The configured maximum becomes the scale's lower bound before the base class applies
            // the remaining parameters.
            MaxValue = config.MaxValue;

            base.DashboardApplyParameters(parameters, config, queryNames);
        }
        #endregion

		#region Non-Public Methods

        /// <summary>
        /// Formats _MaxValue as a sample tick label for measuring: currency in the configured
        /// culture, or else rounded to a whole number, e.g. 1234.6 gives "1235".
        /// </summary>
        string GetSampleValueLabel()
        {
            string label = String.Empty;
            if (_Settings.IsCurrency)
            {
                label = _MaxValue.ToString("C", ServerApplication.SysConfig.Culture);
            }
            else
            {
                label = _MaxValue.ToString("0");
            }
            return label;
        }

        void CalculateValues(Graphics g, RectangleF area)
        {
            // One label text per item, indexed like _Items.
            _ItemLabels = new String[_Items.Count];
            _ValueLabelHeight = g.MeasureString(GetSampleValueLabel(), 
                _Settings.ValueLabelFont).Height;

            // Labels stay on one line, are trimmed with an ellipsis, are centred vertically and
            // are right-aligned so they sit against the bars.
            _ItemLabelFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.LineLimit);
            _ItemLabelFormat.Trimming = StringTrimming.EllipsisCharacter;
            _ItemLabelFormat.LineAlignment = StringAlignment.Center;
            _ItemLabelFormat.Alignment = StringAlignment.Far;
            _ItemLabelWidth = 0f;


            for (int i = 0; i < _Items.Count; i++)
			{
                LinearGaugeChartItem item = _Items[i];
                // Appends the value with at most one decimal, e.g. Label "Sales" with 12.54 gives
                // "Sales (12.5)" and with 3 gives "Sales (3)".
                string itemLabel = String.Format("{0} ({1:0.#})", item.Label, item.Value);
                _ItemLabels[i] = itemLabel;
            }

            // Estimated row band used only to size the font. Example: height 220, tick label
            // height 15, margin 5 and 4 items give (220 − 15 − 5) / 4 × 0.8 = 40.
            RectangleF layout = new RectangleF(area.Left, area.Top + _ValueLabelHeight +
                _Settings.DefaultMargin, area.Width, (area.Height - _ValueLabelHeight -
                _Settings.DefaultMargin) / _Items.Count * 0.8f);
            SizeF extent;

            // The font is fitted to the first label only. Every label is then measured with it,
            // and the widest sets _ItemLabelWidth, capped at half the area width.
            using (Font f = ScaleFont(g, _MinLabelFontSize, _Settings.ItemLabelFont.Size,
                        layout, _ItemLabels[0], _Settings.ItemLabelFont, out extent))
            {
                for (int i = 0; i < _ItemLabels.Count; i++)
                {
                    SizeF labelSize = g.MeasureString(_ItemLabels[i], f, area.Size, _ItemLabelFormat);
                    _ItemLabelWidth = Math.Max(_ItemLabelWidth, labelSize.Width);
                }
                _ItemLabelWidth = Math.Min(_ItemLabelWidth, area.Width / 2f);
            }


			// Starting at 0 means negative item values never push the maximum below zero.
			_MaxValue = 0;
			foreach (LinearGaugeChartItem item in _Items)
			{
				_MaxValue = Math.Max(item.Value, _MaxValue);
			}
            _MaxValue = Math.Max(_MinimumMaxValue, _MaxValue);

            // Example: area left 0 and width 400, label width 120, margin 5, extra spacing 15 and
            // BarMargin 2 give _BarLeft 125, _BarWidth 260, inner left 127 and inner width 256.
            _BarLeft = area.Left + _ItemLabelWidth + _Settings.DefaultMargin;
            _BarWidth = area.Width - _ItemLabelWidth - _Settings.DefaultMargin - 
                _Settings.AdditionalHorizontalSpacing;
            _BarInnerLeft = _BarLeft + _Settings.BarMargin;
            _BarInnerWidth = _BarWidth - 2 * _Settings.BarMargin;

            // A maximum of at least 1 keeps GetValuePosition's divisor positive even when every
            // value and the lower bound are zero.
            _MaxValue = Math.Max(1, Math.Max(_MinimumMaxValue, _MaxValue));

            string largestLabel = GetSampleValueLabel();
            float largestLabelWidth = g.MeasureString(largestLabel, _Settings.ValueLabelFont).Width;
            // Tick spacing is chosen so labels at least as wide as the widest sample plus 10 px
            // fit along the bar width.
            ChartUtils.GetNiceIncrement(_MaxValue, _BarWidth, largestLabelWidth + 10f,
                    _Settings.IntegerValuesOnly, out _Increment, out _DecimalPlaces, out _IncrementCount);
            // Recomputes the count so ticks run from 0 up to the last multiple not above the
            // maximum. Maximum 95 with increment 20 gives ceil(4.751) = 5 ticks (0–80). Maximum
            // 100 gives ceil(5.001) = 6 ticks (0–100): the 0.001 adds the end tick when the
            // maximum is an exact multiple.
            _IncrementCount = (int)Math.Ceiling(_MaxValue / _Increment + 0.001);
        }

        RectangleF DrawValueLabels(Graphics g, RectangleF area)
        {
            // One format string serves every tick, built from the currency flag and the decimal
            // places GetNiceIncrement returned.
            string format = ChartUtils.GetNumericFormat(_Settings.IsCurrency, _DecimalPlaces);

            for (int i = 0; i < _IncrementCount; i++)
            {
                double val = i * _Increment;
                String valueLabel = String.Format(ServerApplication.SysConfig.Culture, format, val);
                SizeF labelSize = g.MeasureString(valueLabel, _Settings.ValueLabelFont);
                // Each label is centred horizontally on its tick's x position.
                float pos = GetValuePosition(val);

                g.DrawString(valueLabel, _Settings.ValueLabelFont,
                    _Settings.ValueLabelBrush, pos - labelSize.Width / 2f, area.Top);
            }

            // The returned area starts below the tick labels and one DefaultMargin.
            return new RectangleF(area.Left, area.Top + _ValueLabelHeight + _Settings.DefaultMargin,
                area.Width, area.Height - _ValueLabelHeight - _Settings.DefaultMargin);
        }

        /// <summary>
        /// Scales a font down to fit the specified sizing.
        /// </summary>
        /// <remarks>
        /// Use this function to calculate the right-sized font to use while drawing text that might overflow
        /// the space available. Since the calculated font will not necessarily fit the space specified,
        /// text should be drawn with the LayoutArea to ensure that clipping is enabled.
        /// </remarks>
        /// <param name="g">Graphics object.</param>
        /// <param name="minFontSize">Minimum font size allowed.</param>
        /// <param name="maxFontSize">Maximum font size allowed.</param>
        /// <param name="layoutSize">Size of the space available for text.</param>
        /// <param name="s">The string to calculate the extent of.</param>
        /// <param name="f">Base font.</param>
        /// <param name="extent">The extent of the string with the returned font.</param>
        /// <returns>A new font that is smaller than the specified font if necessary.</returns>
        public static Font ScaleFont(Graphics g, float minFontSize, float maxFontSize, RectangleF layoutSize,
                                     string s, Font f, out SizeF extent)
        {
            // When the two bounds are equal, the base font is first rebuilt at that size; the
            // final clamp gives the same size anyway.
            if (maxFontSize == minFontSize)
            {
                f = new Font(f.FontFamily, minFontSize, f.Style);
            }
            extent = g.MeasureString(s, f);
            // Uses the smaller of the height and width ratios so the text fits both ways. Example:
            // layout 200×20 and extent 100×25 at 10pt give ratios 0.8 and 2, so the size is 8pt
            // before clamping to the min and max.
            float hratio = layoutSize.Height / (extent.Height > 0 ? extent.Height : 0);
            float wratio = layoutSize.Width / (extent.Width > 0 ? extent.Width : 0);
            float ratio = (hratio < wratio ? hratio : wratio);
            float newSize = f.Size * ratio;

            if (newSize < minFontSize)
            {
                newSize = minFontSize;
            }
            else if (newSize > maxFontSize)
            {
                newSize = maxFontSize;
            }

            // Returns a new Font the caller must dispose; both callers do so through using. The
            // extent is remeasured with the final size.
            f = new Font(f.FontFamily, newSize, f.Style);
            extent = g.MeasureString(s, f);
            return f;
        }

        void DrawItemLabels(Graphics g, RectangleF area)
        {
            float lineTop;
            SizeF extent;
            // Fits the font to 80% of the real row height, which can differ from the estimate
            // CalculateValues used to measure label widths. The labels are then drawn in
            // full-height rows.
            RectangleF layout = new RectangleF(area.Left, 0, _ItemLabelWidth, _LineHeight * 0.8f);

            using (Font f = ScaleFont(g, _MinLabelFontSize, _Settings.ItemLabelFont.Size,
                layout, _ItemLabels[0], _Settings.ItemLabelFont, out extent))
            {
                for (int i = 0; i < _Items.Count; i++)
                {
                    lineTop = _LineHeight * i + area.Top;
                    layout = new RectangleF(area.Left, lineTop, _ItemLabelWidth, _LineHeight);

                    g.DrawString(_ItemLabels[i], f, _Settings.ItemLabelBrush, layout, _ItemLabelFormat);
                    // Each label row becomes a click area carrying the item's key and label.
                    AddClickArea(ClientArea.CreateRectangle(layout, _Items[i].Key, _Items[i].Label, ChartClientId));
                }
            }
        }

        /// <summary>
        /// Draws the bars for each item.
        /// </summary>
        private void DrawBars(Graphics g, RectangleF area)
        {
            float lineTop;

            for (int i = 0; i < _Items.Count; i++)
            {
                lineTop = _LineHeight * i + area.Top;

                // The outer frame covers the full row; DrawBar insets the filled bar inside it.
                RectangleF outerBarArea = new RectangleF(_BarLeft, lineTop, _BarWidth, _LineHeight);
                DrawBar(g, outerBarArea, _Items[i].Value);

                // The bar rows are also clickable, with the same key and label as the item's label
                // row.
                AddClickArea(ClientArea.CreateRectangle(outerBarArea, _Items[i].Key, _Items[i].Label, ChartClientId));
            }
        }

        private void DrawBar(Graphics g, RectangleF outerBarArea, double value)
        {
            // Inner bar: the fixed inner left and width across, and the row inset by BarMargin top
            // and bottom.
            RectangleF barArea = new RectangleF(_BarInnerLeft, outerBarArea.Top + _Settings.BarMargin,
                _BarInnerWidth, outerBarArea.Height - 2 * _Settings.BarMargin);

            // Draw sides.
            PointF topLeftOuter = new PointF(outerBarArea.Left, outerBarArea.Top);
            PointF botLeftOuter = new PointF(outerBarArea.Left, outerBarArea.Bottom);
            PointF topRightOuter = new PointF(outerBarArea.Right, outerBarArea.Top);
            PointF botRightOuter = new PointF(outerBarArea.Right, outerBarArea.Bottom);

            PointF topLeftInner = new PointF(barArea.Left, barArea.Top);
            PointF botLeftInner = new PointF(barArea.Left, barArea.Bottom);
            PointF topRightInner = new PointF(barArea.Right, barArea.Top);
            PointF botRightInner = new PointF(barArea.Right, barArea.Bottom);

            // The four trapezoids between the outer and inner rectangles form a bevelled frame.
            // The top and left fade from transparent to ShadeColor; the bottom and right fade to
            // LightColor.
            PointF[] topPoints = { topLeftOuter, topRightOuter, topRightInner, topLeftInner };
            PointF[] botPoints = { botLeftOuter, botRightOuter, botRightInner, botLeftInner };
            PointF[] leftPoints = { topLeftOuter, botLeftOuter, botLeftInner, topLeftInner };
            PointF[] rightPoints = { topRightOuter, botRightOuter, botRightInner, topRightInner };

            using (Brush topBrush = new LinearGradientBrush(
                    new PointF(0, outerBarArea.Top), new PointF(0, barArea.Top),
                    Color.Transparent, _Settings.ShadeColor))
            using (Brush botBrush = new LinearGradientBrush(
                    new PointF(0, outerBarArea.Bottom), new PointF(0, barArea.Bottom),
                    Color.Transparent, _Settings.LightColor))
            using (Brush leftBrush = new LinearGradientBrush(
                    new PointF(outerBarArea.Left, 0), new PointF(barArea.Left, 0),
                    Color.Transparent, _Settings.ShadeColor))
            using (Brush rightBrush = new LinearGradientBrush(
                    new PointF(outerBarArea.Right, 0), new PointF(barArea.Right, 0),
                    Color.Transparent, _Settings.LightColor))
            {
                g.FillPolygon(topBrush, topPoints);
                g.FillPolygon(botBrush, botPoints);
                g.FillPolygon(leftBrush, leftPoints);
                g.FillPolygon(rightBrush, rightPoints);
            }

            // The background fills the whole inner bar, so the empty part of the scale stays
            // visible beside the value fill.
            g.FillRectangle(_Settings.BarBackgroundBrush, barArea);

            float val = GetValuePosition(value);
            // Values at or below zero map to the inner left edge, giving a width of 0, so nothing
            // is filled.
            float barWidth = val - barArea.Left;

            if (barWidth > 0)
            {
                // A solid fill covers the full width, then the last quarter is overlaid with a
                // BarColor-to-LightColor gradient. For a fill of 100 px, the gradient spans from
                // 75 to 100.
                float shade = barWidth * 0.75f;

                RectangleF areaToShade = new RectangleF(barArea.Left, barArea.Top, barWidth, barArea.Height);
                g.FillRectangle(_Settings.BarBrush, areaToShade);
                RectangleF area = new RectangleF(barArea.Left + shade, barArea.Top, barWidth - shade, barArea.Height);

                using (Brush barBrush = new LinearGradientBrush(
                    area, _Settings.BarColor, _Settings.LightColor, LinearGradientMode.Horizontal))
                {
                    g.FillRectangle(barBrush, area);
                }
            }

            double val2 = 0;
            float pos = 0;

            // Starts at 1 because the zero tick falls on the bar's left edge. Lines use the same
            // increments as the tick labels, so they line up with them.
            for (int i = 1; i < _IncrementCount; i++)
            {
                val2 = i * _Increment;
                pos = GetValuePosition(val2);

                g.DrawLine(_Settings.OverlinePen, pos, barArea.Top, pos, barArea.Bottom);
            }
        }

        float GetValuePosition(double value)
        {
            // Clamps the value to [0, _MaxValue] and scales it across the inner bar. Example: max
            // 100, inner left 127, width 256: value 50 gives 255, and 150 clamps to 383.
            return (float)((Math.Min(_MaxValue, Math.Max(0, value)) / _MaxValue) * _BarInnerWidth + _BarInnerLeft);
        }
		#endregion

        #region Classes

        /// <summary>
        /// One chart row: a key and label from the base item plus the numeric value the bar shows.
        /// </summary>
        [Serializable] 
        public class LinearGaugeChartItem : ItemChartItem
        {
            private double _Value;

			public double Value
			{
				get { return _Value; }
                set { _Value = value; }
			}

            public LinearGaugeChartItem(string key, string label, double value)
                : base(key, label)
            {
                _Value = value;
            }
            public LinearGaugeChartItem(string label, double value)
                : base(label)
			{
				_Value = value;
			}
            public LinearGaugeChartItem() { }
        }

		/// <summary>
		/// Concrete list type handed to the base chart and also exposed as Items.
		/// </summary>
		[Serializable] 
        private class LinearGaugeChartItemList : DerivedItemList<LinearGaugeChartItem>
        {
            public LinearGaugeChartItemList()
                : base()
            {
            }
        }

        [Serializable] 
        public class LinearGaugeChartVisualSettings : ItemChartVisualSettings
        {
            private Color _OverlineColor = Color.White;
            /// <summary>
            /// Translucent grey (alpha 90) shown behind the value fill.
            /// </summary>
            private Color _BarBackgroundColor = Color.FromArgb(90, 180, 180, 180);
            private Color _BarColor = Chart.StandardColor1;
            private float _BarMargin = 2;
            private float _AdditionalHorizontalSpacing = 15;


            /// <summary>
            /// Tick labels share ItemLabelColor, so setting either colour changes both.
            /// </summary>
            public override Color ValueLabelColor
            {
                get { return base.ItemLabelColor; }
                set { base.ItemLabelColor = value; }
            }

            public Color OverlineColor
            {
                get { return _OverlineColor; }
                set { _OverlineColor = value; }
            }

            public Color BarBackgroundColor
            {
                get { return _BarBackgroundColor; }
                set { _BarBackgroundColor = value; }
            }

            public Color BarColor
            {
                get { return _BarColor; }
                set { _BarColor = value; }
            }


            internal float BarMargin
            {
                get { return _BarMargin; }
            }

            /// <summary>
            /// Each read builds a new object from the current colour, so colour changes apply on
            /// the next draw.
            /// </summary>
            internal Brush BarBackgroundBrush
            {
                get { return new SolidBrush(_BarBackgroundColor); }
            }

            internal float AdditionalHorizontalSpacing
            {
                get { return _AdditionalHorizontalSpacing; }
            }

            internal Brush BarBrush
            {
                get { return new SolidBrush(_BarColor); }
            }

            internal Pen OverlinePen
            {
                // Tick lines use OverlineColor at alpha 100, letting the bar show through.
                get { return new Pen(Color.FromArgb(100, _OverlineColor), 1f); }
            }
        }

        #endregion
    }
}
