/*
 * Draws an item chart that sets aside a legend grid along the bottom of its drawing area and
 * passes the rest to a subclass's DrawInnerChart. The nested settings class picks a colour for
 * each item: an explicit per-index override if one is set, otherwise a 16-entry default palette.
 * Items past the first pass through the palette get hatch brushes, so that repeated colours can
 * still be told apart. Legend swatches are filled with GetItemBrush for the same index as each
 * item, so swatch and item colours match.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Welririx.UI.Web.Controls.Charts
{
    [Serializable]
    public abstract class LegendedItemChart : ItemChart
    {
        #region LegendedItemChartVisualSettings
        [Serializable]
        public class LegendedItemChartVisualSettings : ItemChartVisualSettings
        {
            #region default colors
            private static Color[] _DefaultColors = new Color[]
            {
                StandardColor1,
                StandardColor2,
                StandardColor3,
                StandardColor4,
                StandardColor5,
                StandardColor6,
                StandardColor7,
                StandardColor8,
                StandardColor9,
                StandardColor10,
                StandardColor11,
                StandardColor12,
                StandardColor13,
                StandardColor14,
                StandardColor15,
                StandardColor16
            };
            private static Color[] _DefaultHighlightColors = new Color[]
            {
                StandardHighlightColor1,
                StandardHighlightColor2,
                StandardHighlightColor3,
                StandardHighlightColor4,
                StandardHighlightColor5,
                StandardHighlightColor6,
                StandardHighlightColor7,
                StandardHighlightColor8,
                StandardHighlightColor9,
                StandardHighlightColor10,
                StandardHighlightColor11,
                StandardHighlightColor12,
                StandardHighlightColor13,
                StandardHighlightColor14,
                StandardHighlightColor15,
                StandardHighlightColor16
            };

            /// <summary>
            /// Chosen by cycle % 3. Cycle 0 always gets a solid brush, so cycle 1 uses
            /// DarkUpwardDiagonal, 2 uses DarkHorizontal and 3 uses DarkDownwardDiagonal.
            /// </summary>
            private static HatchStyle[] _DefaultHatches = new HatchStyle[]
            {
                HatchStyle.DarkDownwardDiagonal,
                HatchStyle.DarkUpwardDiagonal,
                HatchStyle.DarkHorizontal
            };
            #endregion

            #region member variables
            /// <summary>
            /// Starts at 255 (opaque). It replaces the alpha of every item and highlight colour,
            /// overrides included.
            /// </summary>
            private byte _ItemAlpha = byte.MaxValue;
            /// <summary>
            /// Null until the first SetItemColor call. Entries are nullable, so a null entry or an
            /// index past the end falls back to the default palette.
            /// </summary>
            private IList<Color?> _ItemColors = null;
            private IList<Color?> _ItemHighlightColors = null;

            private Color _LegendBackgroundColor = Color.White;
            private Color _LegendEdgeColor = Color.White;

            private SizeF _LegendSwatchSize = new SizeF(8, 8);
            private Font _DirectItemLabelFont = new Font("Arial", Chart.FontSize, GraphicsUnit.Pixel);
            #endregion

            #region Methods
            /// <summary>
            /// The override wins only when the index is inside the list and its entry has a value;
            /// it reports cycle 0, so its brush is always solid. Otherwise the palette wraps: index
            /// 20 gives _DefaultColors[4] and cycle 20 / 16 = 1.
            /// </summary>
            private Color GetItemColor(int itemIndex, out int cycle)
            {
                Color result;
                if (_ItemColors != null && itemIndex < _ItemColors.Count && _ItemColors[itemIndex].HasValue)
                {
                    result = _ItemColors[itemIndex % _ItemColors.Count].Value;
                    cycle = 0;
                }
                else
                {
                    result = _DefaultColors[itemIndex % _DefaultColors.Length];
                    cycle = itemIndex / _DefaultColors.Length;
                }


                return Color.FromArgb(_ItemAlpha, result);
            }
            /// <summary>
            /// Resolves the highlight colour the same way as GetItemColor, but from the highlight
            /// overrides and the highlight palette. Since the cycle is computed the same way, an
            /// item's highlight brush is hatched in the same cases as its normal brush.
            /// </summary>
            private Color GetItemHighlightColor(int itemIndex, out int cycle)
            {
                Color result;
                if (_ItemHighlightColors != null && itemIndex < _ItemHighlightColors.Count && _ItemHighlightColors[itemIndex].HasValue)
                {
                    result = _ItemHighlightColors[itemIndex % _ItemHighlightColors.Count].Value;
                    cycle = 0;
                }
                else
                {
                    result = _DefaultHighlightColors[itemIndex % _DefaultHighlightColors.Length];
                    cycle = itemIndex / _DefaultHighlightColors.Length;
                }

                return Color.FromArgb(_ItemAlpha, result);
            }
            #endregion

            #region Properties
            public SizeF LegendSwatchSize
            {
                get { return _LegendSwatchSize; }
                set { _LegendSwatchSize = value; }
            }
            public Color LegendEdgeColor
            {
                get { return _LegendEdgeColor; }
                set { _LegendEdgeColor = value; }
            }
            public Color LegendBackgroundColor
            {
                get { return _LegendBackgroundColor; }
                set { _LegendBackgroundColor = value; }
            }
            /// <summary>
            /// Pads the list with null entries up to the given index, so overrides line up with
            /// item indexes. Passing null removes the override and sends that index back to the
            /// palette.
            /// </summary>
            public void SetItemColor(int item, Color? color)
            {
                if (_ItemColors == null)
                {
                    _ItemColors = new List<Color?>();
                }

                while (_ItemColors.Count <= item)
                {
                    _ItemColors.Add(null);
                }

                _ItemColors[item] = color;
            }
            /// <summary>
            /// Pads the highlight list with nulls in the same way as SetItemColor; a null colour
            /// brings back the default highlight.
            /// </summary>
            public void SetItemHighlightColor(int item, Color? color)
            {
                if (_ItemHighlightColors == null)
                {
                    _ItemHighlightColors = new List<Color?>();
                }

                while (_ItemHighlightColors.Count <= item)
                {
                    _ItemHighlightColors.Add(null);
                }

                _ItemHighlightColors[item] = color;
            }
            /// <summary>
            /// Public wrapper that drops the cycle count, so callers get only the colour with the
            /// current opacity applied.
            /// </summary>
            public Color GetItemColor(int i)
            {
                int cycle;
                return GetItemColor(i, out cycle);
            }
            public Color GetItemHighlightColor(int i)
            {
                int cycle;
                return GetItemHighlightColor(i, out cycle);
            }
            /// <summary>
            /// Returns a draw-ready hatch or solid brush for a given item
            /// </summary>
            internal Brush GetItemBrush(int itemIndex)
            {
                int cycle;
                Color c = GetItemColor(itemIndex, out cycle);
                // A non-zero cycle comes only from the default palette, for items at index 16 and
                // above; the hatch is drawn in the item colour. A new brush is built on each call.
                if (cycle > 0)
                {
                    return new HatchBrush(_DefaultHatches[cycle % _DefaultHatches.Length], c);
                }
                else
                {
                    return new SolidBrush(c);
                }
            }
            /// <summary>
            /// Returns a draw-ready hatch or solid brush for a given item
            /// </summary>
            internal Brush GetItemHighlightBrush(int itemIndex)
            {
                int cycle;
                Color c = GetItemHighlightColor(itemIndex, out cycle);
                // Same choice as GetItemBrush. Because the highlight palette has the same length,
                // hatching starts at the same indexes.
                if (cycle > 0)
                {
                    return new HatchBrush(_DefaultHatches[cycle % _DefaultHatches.Length], c);
                }
                else
                {
                    return new SolidBrush(c);
                }
            }
            public byte ItemOpacity
            {
                get { return _ItemAlpha; }
                set { _ItemAlpha = value; }
            }
            /// <summary>
            /// Font to use when directly labeling items
            /// </summary>
            public Font DirectItemLabelFont
            {
                get { return _DirectItemLabelFont; }
                set { _DirectItemLabelFont = value; }
            }

            private bool _ShowLegend = true;
            public bool ShowLegend
            {
                get { return _ShowLegend; }
                set { _ShowLegend = value; }
            }

            /// <summary>
            /// Builds a new Pen each time it is read, from the current edge colour.
            /// </summary>
            internal Pen LegendEdgePen
            {
                get { return new Pen(_LegendEdgeColor); }
            }
            internal Brush LegendBackgroundBrush
            {
                get { return new SolidBrush(_LegendBackgroundColor); }
            }
            #endregion
        }
        #endregion

        #region member variables
        /// <summary>
        /// The same settings instance that was passed to the base constructor, so changes made
        /// through either reference show up in both.
        /// </summary>
        private readonly LegendedItemChartVisualSettings _Settings;
        private readonly IList<ItemChartItem> _Items;
        #endregion

        #region Methods
        protected LegendedItemChart(
            IList<ItemChartItem> items,
            LegendedItemChartVisualSettings settings,
            string id)
            : base(items, settings, id)
        {
            _Settings = settings;
            _Items = items;
        }
        /// <summary>
        /// The legend must be drawn first: DrawLegend returns the area left over after its height
        /// is taken off, and only that smaller rectangle is given to the subclass.
        /// </summary>
        protected override void DrawChartBelowTitle(Graphics g, RectangleF area)
        {
            RectangleF inner = DrawLegend(g, area);
            DrawInnerChart(g, inner);
        }
        protected abstract void DrawInnerChart(Graphics g, RectangleF inner);
        public override void DashboardApplyParameters(
            IDictionary<string, string> parameters,
            DashboardGaugeUserConfig config,
            IList<string> queryNames)
        {
            // bool.Parse accepts only "true" or "false", in any letter case; any other value
            // throws FormatException before the base parameters are applied.
            if (parameters.ContainsKey("showLegend"))
            {
                VisualSettings.ShowLegend = bool.Parse(parameters["showLegend"]);
            }
            base.DashboardApplyParameters(parameters, config, queryNames);
        }
        private RectangleF DrawLegend(Graphics g, RectangleF area)
        {
            RectangleF inner = area;
            #region check qualifications
            // When there is no legend to draw, the whole area is returned unchanged for the inner
            // chart.
            if (!_Settings.ShowLegend || area.Width <= 1 || area.Height <= 1 || _Items.Count == 0)
            {
                return inner;
            }
            string[] labels = new string[_Items.Count];
            bool labelsExist = false;
            // Null labels are turned into empty strings for measuring and drawing. If every label
            // is empty, no legend is drawn.
            for (int i = 0; i < labels.Length; i++)
            {
                if (_Items[i].Label == null || _Items[i].Label == string.Empty)
                {
                    labels[i] = string.Empty;
                }
                else
                {
                    labelsExist = true;
                    labels[i] = _Items[i].Label;
                }
            }

            if (!labelsExist)
            {
                return inner;
            }
            #endregion

            float margin = _Settings.DefaultMargin;
            float doubleMargin = margin * 2;
            float swatchWidth = _Settings.LegendSwatchSize.Width;
            float swatchHeight = _Settings.LegendSwatchSize.Height;

            // NoWrap together with ellipsis trimming keeps each label on one line. Text is cut
            // with "…" when a cell is later narrowed below its measured width.
            StringFormat stringFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.LineLimit);
            stringFormat.Trimming = StringTrimming.EllipsisCharacter;

            //Measure Text, adding the swatch and its spacing to each label
            SizeF sizeOfLabels = new SizeF(0, 0);
            // Every cell is sized to the largest label. Width is text + margin + swatch, height is
            // the larger of text and swatch, which gives all cells one size.
            for (int i = 0; i < labels.Length; i++)
            {
                SizeF labelSize = g.MeasureString(
                    labels[i],
                    _Settings.ItemLabelFont);

                labelSize = new SizeF(
                    (labelSize.Width + margin + swatchWidth),
                    Math.Max(labelSize.Height, swatchHeight));

                sizeOfLabels = new SizeF(
                    Math.Max(sizeOfLabels.Width, labelSize.Width),
                    Math.Max(sizeOfLabels.Height, labelSize.Height));
            }

            // The legend may take the full width minus side margins, but only a third of the
            // height minus top and bottom margins.
            SizeF tryArea = new SizeF(area.Width - 2 * margin, area.Height / 3 - 2 * margin);
            // Cells are separated by doubleMargin. Adding one gap to both sides of the division
            // counts n cells with n−1 gaps; for example a width of 300, margin 5 and cells 90 wide
            // give floor(310 / 100) = 3 columns.
            int columns = (int)Math.Floor((tryArea.Width + doubleMargin) / (sizeOfLabels.Width + doubleMargin));
            // Clamped to at least 1 and at most one column per item.
            columns = Math.Min(_Items.Count, Math.Max(1, columns));
            int rows = (int)Math.Ceiling(((float)_Items.Count) / ((float)columns));
            float needHeight = rows * (sizeOfLabels.Height + margin) - margin;
            // Adds columns until the rows fit the height budget or everything is on one row. This
            // can need more width than measured, which is why labelWidth shrinks below.
            while (columns < _Items.Count && needHeight > tryArea.Height)
            {
                columns++;
                rows = (int)Math.Ceiling(((float)_Items.Count) / ((float)columns));
                needHeight = rows * (sizeOfLabels.Height + margin) - margin;
            }
            // If even the best layout is too tall, the whole area is returned and no legend is
            // drawn.
            if (needHeight > tryArea.Height)
            {
                return area;
            }

            // Removes columns that do not lower the row count. With 7 items and 6 columns (2
            // rows), it steps down to 4 columns, because 3 columns would need 3 rows.
            while (rows == (int)Math.Ceiling(((float)_Items.Count) / ((float)(columns - 1))))
            {
                columns--;
            }
            // Shares the available width evenly among the columns, but never makes a cell wider
            // than the widest measured label.
            float labelWidth = (tryArea.Width + doubleMargin) / columns - doubleMargin;
            labelWidth = Math.Min(labelWidth, sizeOfLabels.Width);
            float labelHeight = sizeOfLabels.Height;

            // The text gets what remains of the cell after the swatch and its gap.
            float widthForText = labelWidth - swatchWidth - margin;
            float heightForText = labelHeight;

            // The width includes one margin on each outer side. The height puts a margin above
            // each row and one more below the last row.
            float legendWidth = columns * (labelWidth + doubleMargin) - doubleMargin + 2 * margin;
            float legendHeight = rows * (labelHeight + margin) + margin;
            // The legend sits on the bottom edge of the area and is centred across it.
            float legendTop = area.Bottom - legendHeight;
            float lx = area.Left + (area.Width - legendWidth) / 2;

            g.FillRectangle(_Settings.LegendBackgroundBrush, lx, legendTop, legendWidth, legendHeight);
            g.DrawRectangle(_Settings.LegendEdgePen, lx, legendTop, legendWidth, legendHeight);

            int row = 0;
            int col = 0;
            float xloc = 0f;
            float yloc = 0f;
            float labelX = 0f;
            float labelY = 0f;
            // Items fill the grid column by column. With 7 items in 2 rows, item 3 goes to row 1,
            // column 1.
            for (int i = 0; i < labels.Length; i++)
            {
                row = i % rows;
                col = i / rows;
                xloc = lx + margin + col * (labelWidth + doubleMargin);
                yloc = legendTop + margin + row * (labelHeight + margin);

                //Draw Swatch
                labelX = xloc;
                // GetItemBrush is given the same index as the item, so the swatch shows the item's
                // colour or hatch at the current opacity.
                g.FillRectangle(
                    _Settings.GetItemBrush(i),
                    labelX,
                    yloc,
                    _Settings.LegendSwatchSize.Width,
                    _Settings.LegendSwatchSize.Height);
                g.DrawRectangle(
                    _Settings.ItemEdgePen,
                    labelX,
                    yloc,
                    _Settings.LegendSwatchSize.Width,
                    _Settings.LegendSwatchSize.Height);

                //Draw Text
                labelX = xloc + swatchWidth + margin;
                labelY = yloc;
                RectangleF layOutRect = new RectangleF(labelX, labelY, widthForText, heightForText);
                g.DrawString(
                    labels[i],
                    _Settings.ItemLabelFont,
                    _Settings.ItemLabelBrush,
                    layOutRect,
                    stringFormat);

                // The click area covers the swatch and the text cell, tagged with the item's key
                // and label.
                AddClickArea(ClientArea.CreateRectangle(xloc, yloc, labelWidth, labelHeight,
                    _Items[i].Key, _Items[i].Label, ChartClientId));
            }

            // Takes the legend height plus one more margin off the bottom, so the inner chart
            // stays clear of the legend.
            inner = new RectangleF(area.Left, area.Top, area.Width, area.Height - legendHeight - _Settings.DefaultMargin);
            return inner;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the same instance passed to the constructor; changes to it take effect on the
        /// next draw.
        /// </summary>
        public LegendedItemChartVisualSettings VisualSettings
        {
            get { return _Settings; }
        }
        #endregion
    }
}
