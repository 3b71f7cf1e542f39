/*
 * Draws one or more series of (x, y) points as polylines on the grid that the GridChart base
 * provides, optionally marking each point with a filled, outlined circle, and registers a
 * clickable strip along every segment. Dashboard data arrives through DashboardInitFromDataSet,
 * which validates all result sets and turns each into one series. DashboardApplyParameters then
 * picks the X label format and names the series after the query names. At draw time the overrides
 * supply the X range, the largest Y and the X tick labels: GetXRange merges custom label positions
 * with every point's X, and GetXLabels builds number, month or date labels over that range.
 */
using Welririx.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using Welririx.Core.ConfigurationNew.Derived.Dashboard;

namespace Welririx.UI.Web.Controls.Charts
{
    /// <summary>
    /// Keeps typed references to the same item list and settings objects that the base receives, so
    /// changes made through Items and VisualSettings are seen by the base drawing code.
    /// </summary>
    [Serializable]
    public class LineChart : GridChart
    {
        private LineChartItemList _Items;
        public IList<LineChartItem> Items
        {
            get { return _Items; }
        }

        /// <summary>
        /// The enum's first member is Custom, so until this is set GetXLabels returns the
        /// CustomXLabels list unchanged.
        /// </summary>
        private XLabelFormatType _XLabelFormat;
        public XLabelFormatType XLabelFormat
        {
            get { return _XLabelFormat; }
            set { _XLabelFormat = value; }
        }

        private readonly LineChartVisualSettings _Settings;
        public LineChartVisualSettings VisualSettings
        {
            get { return _Settings; }
        }

        /// <summary>
        /// Holds the caller's labels; in Custom mode they are the X labels themselves, and in every
        /// mode their values widen the X range that GetXRange reports.
        /// </summary>
        private IList<XLabelItem> _CustomXLabels;
        public IList<XLabelItem> CustomXLabels
        {
            get { return _CustomXLabels; }
        }

        /// <summary>
        /// With no id, an empty string is passed on as the chart id.
        /// </summary>
        public LineChart()
            : this(new LineChartItemList(), new LineChartVisualSettings(), "")
        {
        }

        public LineChart(string id)
            : this(new LineChartItemList(), new LineChartVisualSettings(), id)
        {
        }

        /// <summary>
        /// ThreeDDepth is forced to 0 after the base constructor runs, so line charts are drawn
        /// flat whatever the settings default is.
        /// </summary>
        private LineChart(LineChartItemList items, LineChartVisualSettings settings, string id)
            : base(items, settings, id)
        {
            _Items = items;
            _Settings = settings;
            _Settings.ThreeDDepth = 0;
            _CustomXLabels = new List<XLabelItem>();
        }

        /// <summary>
        /// For each series j, maps its points to pixels through the base's CalculateXPosition and
        /// CalculateYPosition, strokes them in the series colour and adds one click area per
        /// segment. When ShowPoints is on, it also puts a circle on every point.
        /// </summary>
        private void DrawLines(Graphics g)
        {
            float currentYPosition = 0;
            float currentXPosition = 0;
            float pointRadius = 0;
            float pointDiameter = 0;

            for (int j = 0; j < _Items.Count; j++)
            {
                // Sorts a copy of the list, so the item's stored point order is left as the caller
                // built it.
                List<double[]> points = new List<double[]>(_Items[j].Points);
                // Orders only by X so the line runs left to right, for example (3,5),(1,2) becomes
                // (1,2),(3,5); points with equal X have no fixed relative order.
                points.Sort(delegate(double[] a, double[] b) { return a[0].CompareTo(b[0]); });
                Pen linePen = new Pen(_Settings.GetItemBrush(j), _Settings.LineWidth);
                linePen.LineJoin = LineJoin.Round;
                linePen.EndCap = LineCap.Round;

                PointF[] linePoints = new PointF[points.Count];
                for (int i = 0; i < points.Count; i++)
                {
                    currentYPosition = CalculateYPosition(points[i][1]);
                    currentXPosition = CalculateXPosition(points[i][0]);
                    linePoints[i] = new PointF(currentXPosition, currentYPosition);
                }

                // A series with one point has no segment, and Graphics.DrawLines needs at least
                // two points, so such a series shows only its dot, and only when ShowPoints is on.
                if (linePoints.Length > 1)
                {
                    g.DrawLines(linePen, linePoints);
                    // n points give n-1 click areas, each a line of width 7.0 tagged with the
                    // series key and label for the client.
                    for (int i = 0; i < linePoints.Length - 1; i++)
                    {
                        AddClickArea(ClientArea.CreateLine(linePoints[i].X, linePoints[i].Y, linePoints[i + 1].X, linePoints[i + 1].Y, 7.0F, _Items[j].Key, _Items[j].Label, ChartClientId));
                    }
                }
                if (_Settings.ShowPoints)
                {
                    Brush pointBrush = _Settings.GetItemBrush(j);
                    Pen pointPen = _Settings.ItemEdgePen;
                    pointRadius = _Settings.PointRadius;
                    // The ellipse box is offset by the radius so the circle is centred on the
                    // point; radius 2 gives a 4 by 4 box starting at (x-2, y-2).
                    pointDiameter = 2 * pointRadius;
                    foreach (PointF p in linePoints)
                    {
                        g.FillEllipse(pointBrush, p.X - pointRadius, p.Y - pointRadius, pointDiameter, pointDiameter);
                        g.DrawEllipse(pointPen, p.X - pointRadius, p.Y - pointRadius, pointDiameter, pointDiameter);
                    }
                    pointBrush.Dispose();
                    pointPen.Dispose();
                }

                linePen.Dispose();
            }
        }

        /// <summary>
        /// Checks every result set and stops at the first problem. It needs at least one table, a
        /// first column that is numeric or DateTime, a numeric second column, no database nulls
        /// and no negative Y values. The first warning, or null, goes to SetNiceError.
        /// </summary>
        private bool DashboardValidateDataSet(DataSet[] data)
        {
            String warning = null;
            int iDataSetNum = 0;
            foreach (DataSet rs in data)
            {
                // A set that has already failed ends the scan, so only the first problem is
                // reported.
                if(warning != null) break;
                iDataSetNum++;
                
                if (rs.Tables.Count < 1)
                {
                    warning = "Invalid query: The query did not return any tables";
                    continue;
                }

                DataTable dt = rs.Tables[0];

                if (dt.Columns.Count < 2)
                {
                    warning = String.Format("Invalid query: The query did not return two numeric columns.");
                    continue;
                }
                else
                {
                    if (!(Chart.IsNumeric(dt.Columns[0].DataType) || dt.Columns[0].DataType == typeof (DateTime))
                        || !Chart.IsNumeric(dt.Columns[1].DataType))
                    {
                        warning = String.Format("Invalid query: The query did not return two numeric columns.");
                        continue;
                    }
                }

                foreach (DataRow dr in dt.Rows)
                {
                    // Stops reading rows as soon as one row has failed.
                    if (warning != null) break;
                    if (dr[0] is DBNull || dr[1] is DBNull)
                    {
                        warning = String.Format("Invalid query: the data contained empty values.");
                        continue;
                    }
                    if (Convert.ToDouble(dr[1]) < 0)
                    {
                        warning = String.Format("Invalid query: the data contained negative values.");
                        continue;
                    }
                }
            }

            // Called on success as well, with null.
            SetNiceError(warning);
            return (warning == null);
        }

        /// <summary>
        /// Starts from 0, so the result is never below 0 and is 0 when no series has points; Y
        /// values 3 and 7 give 7.
        /// </summary>
        protected override double GetMaxY()
        {
            double max = 0;
            for (int j = 0; j < _Items.Count; j++)
            {
                foreach (double[] point in _Items[j].Points)
                {
                    max = Math.Max(point[1], max);
                }
            }
            return max;
        }

        protected override bool ShowVerticalLines
        {
            get { return true; }
        }

        protected override bool ShowHorizontalLines
        {
            get { return true; }
        }

        /// <summary>
        /// Shows the no-data drawing when there are no series or none of them has a point;
        /// otherwise draws the lines.
        /// </summary>
        protected override void DrawGridItems(Graphics g, RectangleF gridFront)
        {
            bool noData = false;
            if (_Items.Count == 0 || !_Items.HasPoints)
            {
                noData = true;
            }
            if (!noData)
            {
                noData = true;
                foreach (LineChartItem item in _Items)
                {
                    if (item.Points.Count != 0)
                    {
                        noData = false;
                        break;
                    }
                }
            }
            if (noData)
            {
                DrawNoData(g, gridFront);
            }
            else
            {
                DrawLines(g);
            }
        }
        /// <summary>
        /// Builds tick labels across the raw X range that GetXRange returns, in the form chosen by
        /// XLabelFormat.
        /// </summary>
        protected override IList<XLabelItem> GetXLabels(float innerWidth)
        {
            IList<XLabelItem> labels;
            double niceMin, niceMax;
            bool n, noData;
            GetXRange(out niceMin, out niceMax, out n, out noData);
            double diff = niceMax - niceMin;
            switch (_XLabelFormat)
            {
                case XLabelFormatType.Number:
                    double tickIncrement;
                    Int32 decimalPlaces;
                    int precision;
                    // GetNiceIncrement returns the tick step and the decimal places used to format
                    // each label.
                    ChartUtils.GetNiceIncrement(diff, innerWidth, 20, false, out tickIncrement, out decimalPlaces, out precision);
                    // The extra .001 keeps the last tick when the range is an exact multiple: a
                    // range of 10 with step 2 gives Ceiling(5.001) = 6 ticks, so both ends get a
                    // label.
                    int tickCount = (int)Math.Ceiling(diff / tickIncrement + .001);
                    // Index of the first multiple of the step at or above the minimum: a minimum
                    // of 3 with step 2 gives Ceiling(1.5) = 2, so the first label is at 4.
                    int minTick = (int)Math.Ceiling(niceMin / tickIncrement);
                    labels = new List<XLabelItem>();
                    string numFormat = ChartUtils.GetNumericFormat(false, decimalPlaces);
                    for (int i = 0; i < tickCount; i++)
                    {
                        double value = (i + minTick) * tickIncrement;
                        labels.Add(new XLabelItem(value, String.Format(numFormat, value)));
                    }
                    break;
                case XLabelFormatType.Month:
                    labels = new List<XLabelItem>();
                    // Month mode treats X as a month number, truncates the minimum to an integer
                    // and always emits 12 labels, at X positions from that integer up by one.
                    Int32 intNiceMin = (int)niceMin;
                    for (int i = 0; i < 12; i++)
                    {
                        // Wraps the sequence into 1..12: starting at 11, i = 0 gives 11 and i = 2
                        // gives (12 % 12) + 1 = 1.
                        int monthNum = ((i + intNiceMin - 1) % 12) + 1;
                        // C# % keeps the sign of the left operand, so a start of 0 gives (-1 % 12)
                        // + 1 = 0, which becomes 12.
                        if (monthNum <= 0)
                        {
                            monthNum += 12;
                        }
                        // Month names come from the current culture's abbreviations.
                        labels.Add(new XLabelItem(intNiceMin + i, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(monthNum)));
                    }
                    break;
                case XLabelFormatType.ShortDate:
                case XLabelFormatType.LongDate:
                    labels = new List<XLabelItem>();
                    // X values in this mode are DateTime ticks, so they are turned back into
                    // dates; with no data the range is 0 to 0, which is DateTime.MinValue.
                    DateTime minDateTime = new DateTime((long)niceMin);
                    DateTime maxDateTime = new DateTime((long)niceMax);
                    // The result holds a year, month and day step, used in that order when the
                    // loop advances; the branches below look at the year step first, then the
                    // month step.
                    int[] incs = ChartUtils.GetNiceDateIncrement(minDateTime, maxDateTime, innerWidth, 50);
                    if (incs[0] != 0)
                    {
                        // With a year step, the start moves to the next January 1 unless it is
                        // already on day 1 of a year, then rounds down to a multiple of the step:
                        // a minimum past the first day of year 13 becomes year 14 and, with step
                        // 5, year 10.
                        if (minDateTime.DayOfYear != 1)
                        {
                            minDateTime = minDateTime.AddYears(1);
                        }
                        minDateTime = new DateTime((int)(Math.Floor((double)minDateTime.Year / incs[0]) * incs[0]), 1, 1);
                    }
                    else if (incs[1] != 0)
                    {
                        // With a month step, the start moves to the first of the next month unless
                        // it is already on a first, then rounds the month down to a multiple of
                        // the step: month 5 past day 1 becomes 6, and with step 3 Floor(5 / 3) * 3
                        // % 12 + 1 gives month 4.
                        if (minDateTime.Day != 1)
                        {
                            minDateTime = minDateTime.AddMonths(1);
                        }
                        minDateTime = new DateTime(minDateTime.Year, (int)(Math.Floor((double)(minDateTime.Month - 1) / incs[1]) * incs[1]) % 12 + 1, 1);
                    }
                    // Drops the time of day, which matters for day steps, so every label sits at
                    // midnight.
                    minDateTime = minDateTime.Date;
                    // -1 matches no year, so the first month or day label always shows its year.
                    int lastYear = -1;
                    while (minDateTime <= maxDateTime)
                    {
                        String label;
                        // Year steps show only the two-digit year; for month and day steps the
                        // year is added only when it differs from the previous label's year.
                        if (incs[0] != 0)
                        {
                            label = minDateTime.ToString("yy");
                        }
                        else if (incs[1] != 0)
                        {
                            if (lastYear == minDateTime.Year)
                            {
                                label = minDateTime.ToString("MMM");
                            }
                            else
                            {
                                // The year is written after an apostrophe, for example a month
                                // abbreviation followed by the two-digit year.
                                label = minDateTime.ToString("MMM'\\''yy");
                            }
                        }
                        else if (lastYear == minDateTime.Year)
                        {
                            label = minDateTime.ToString("MMM'-'dd");
                        }
                        else
                        {
                            label = minDateTime.ToString("MMM'-'dd'\\''yy");
                        }
                        // The label's X value is the date's ticks, the same unit as the points.
                        labels.Add(new XLabelItem(minDateTime.Ticks, label));
                        lastYear = minDateTime.Year;
                        // Adds the year, month and day steps in that order, and the loop ends once
                        // the date passes the maximum.
                        minDateTime = minDateTime.AddYears(incs[0]);
                        minDateTime = minDateTime.AddMonths(incs[1]);
                        minDateTime = minDateTime.AddDays(incs[2]);
                    }
                    break;
                default:
                    // Custom mode, and any value not handled above, returns the caller's list
                    // itself, not a copy.
                    labels = _CustomXLabels;
                    break;
            }
            return labels;
        }
        /// <summary>
        /// Takes the smallest and largest X over both the custom labels and all points: labels at 2
        /// and 9 with point X values from 4 to 12 give 2 to 12.
        /// </summary>
        protected override void GetXRange(out double start, out double end, out bool integerCentered, out bool noData)
        {
            start = double.PositiveInfinity;
            end = double.NegativeInfinity;
            
            foreach (XLabelItem item in _CustomXLabels)
            {
                start = Math.Min(start, item.Value);
                end = Math.Max(end, item.Value);
            }
            foreach (LineChartItem item in _Items)
            {
                foreach (double[] point in item.Points)
                {
                    start = Math.Min(start, point[0]);
                    end = Math.Max(end, point[0]);
                }
            }

            // Always false for this chart.
            integerCentered = false;
            
            
            // Start stays at positive infinity only when neither custom labels nor points were
            // seen; the range is then reported as 0 to 0 with noData set.
            if (double.IsInfinity(start))
            {
                noData = true;
                start = 0;
                end = 0;
                return;
            }
            noData = false;
        }
        /// <summary>
        /// Appends one series per result set without clearing Items first. If any set fails
        /// validation, every new series stays empty, and the method still returns Success; the
        /// problem is reported only through SetNiceError.
        /// </summary>
        public override Result DashboardInitFromDataSet(DataSet[] data)
        {
            bool valid = DashboardValidateDataSet(data);
            for (int i = 0; i < data.Length; i++)
            {
                // The item is added even for invalid data, so the number of series always matches
                // the number of result sets and the query names applied later.
                LineChartItem item = new LineChartItem();
                Items.Add(item);
                if (valid)
                {
                    DataSet rs = data[i];
                    for (int j = 0; j < rs.Tables[0].Rows.Count; j++)
                    {
                        object x = rs.Tables[0].Rows[j][0];
                        // A date is kept as its ticks, the X values that the date labels read.
                        double[] point = new double[] { x is DateTime ? ((DateTime)x).Ticks : Convert.ToDouble(x), Convert.ToDouble(rs.Tables[0].Rows[j][1]) };
                        item.Points.Add(point);
                    }
                }
            }
            
            return Result.Success;
        }

        public override void DashboardApplyParameters(IDictionary<string, string> parameters, DashboardGaugeUserConfig config, IList<string> queryNames)
        {
            // bool.Parse accepts only "true" or "false" in any letter case and throws on other
            // text.
            if (parameters.ContainsKey("showpoints"))
            {
                VisualSettings.ShowPoints = bool.Parse(parameters["showpoints"]);
            }

            // LongDate is mapped to ShortDate, and any format not listed falls back to Number.
            switch (config.DashboardGaugeGlobalConfig.XAxisFormat)
            {
                case ControlConfigElement.AxisFormats.ShortDate:
                case ControlConfigElement.AxisFormats.LongDate:
                    XLabelFormat = XLabelFormatType.ShortDate;
                    break;
                case ControlConfigElement.AxisFormats.Month:
                    XLabelFormat = XLabelFormatType.Month;
                    break;
                case ControlConfigElement.AxisFormats.Number:
                default:
                    XLabelFormat = XLabelFormatType.Number;
                    break;
            }

            base.DashboardApplyParameters(parameters, config, queryNames);

            // Series i takes query name i as both label and key, so Items must already hold at
            // least as many series as there are names.
            for(int i=0; i<queryNames.Count; i++)
            {
                Items[i].Label = queryNames[i];
                Items[i].Key = queryNames[i];
            }
        }

        /// <summary>
        /// Each point is a two-element array holding X then Y. The array constructors copy only
        /// columns 0 and 1 of each row.
        /// </summary>
        [Serializable]
        public class LineChartItem : ItemChart.ItemChartItem
        {
            private IList<double[]> _Points;
            public IList<double[]> Points
            {
                get { return _Points; }
            }

            public LineChartItem()
            {
                _Points = new List<double[]>();
            }
            public LineChartItem(string label)
                : base(label)
            {
                _Points = new List<double[]>();
            }
            public LineChartItem(double[,] values)
            {
                _Points = new List<double[]>();
                for (int i = 0; i < values.GetLength(0); i++)
                {
                    _Points.Add(new double[] { values[i, 0], values[i, 1] });
                }
            }
            public LineChartItem(string label, double[,] values)
                : base(label)
            {
                _Points = new List<double[]>();
                for (int i = 0; i < values.GetLength(0); i++)
                {
                    _Points.Add(new double[] { values[i, 0], values[i, 1] });
                }
            }
        }

        [Serializable]
        private class LineChartItemList : DerivedItemList<LineChartItem>
        {
            /// <summary>
            /// True as soon as any item has a point; false for an empty list.
            /// </summary>
            public bool HasPoints
            {
                get
                {
                    foreach (LineChartItem item in this)
                    {
                        if (item.Points.Count > 0)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Defaults are points shown, a line width of 2 and a point radius of 2.
        /// </summary>
        [Serializable]
        public class LineChartVisualSettings : GridChartVisualSettings
        {
            private bool _ShowPoints = true;
            public bool ShowPoints
            {
                get { return _ShowPoints; }
                set { _ShowPoints = value; }
            }

            private float _LineWidth = 2f;
            public float LineWidth
            {
                get { return _LineWidth; }
                set { _LineWidth = value; }
            }

            private float _PointRadius = 2.0F;
            public float PointRadius
            {
                get { return _PointRadius; }
                set { _PointRadius = value; }
            }
        }

        /// <summary>
        /// Custom is the first member and so the default value; LongDate and ShortDate produce the
        /// same labels.
        /// </summary>
        [Serializable]
        public enum XLabelFormatType
        {
            Custom,
            Number,
            ShortDate,
            LongDate,
            Month,
        }
    }
}
