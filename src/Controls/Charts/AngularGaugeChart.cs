/*
 * Draws a semicircular gauge dial with one needle per item. Each draw loads a background image and
 * an overlay image from disk, fits the background into the inner rectangle without changing its
 * aspect ratio, and records the resulting area, scaling factor, pivot point and effective maximum
 * value. ValueToAngle and AngleToXY read these fields, so CalculateScaling must run before the
 * zone, scale and needle drawing steps. Items come from dashboard datasets
 * (DashboardInitFromDataSet), and colored value ranges come from the gauge configuration
 * (DashboardApplyParameters).
 */
using System;
using System.Web.UI;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;

using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Web;
using Newtonsoft.Json;
using Welririx.Core;
using static Welririx.Core.ServerApplication;
using Path = System.IO.Path;

namespace Welririx.UI.Web.Controls.Charts
{
    /// <summary>
    /// Only the configuration, items, subtitle and minimum maximum are serialized; the fields
    /// marked NonSerialized are per-draw state that DrawInnerChart rebuilds each time.
    /// </summary>
    [Serializable]
    public class AngularGaugeChart : LegendedItemChart
    {
        /// <summary>
        /// One needle on the dial; Value is measured on the same scale as the chart's MaxValue.
        /// </summary>
        [Serializable]
        public class AngularGaugeChartItem : ItemChart.ItemChartItem
        {
            private double _Value;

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

            public AngularGaugeChartItem(string label, double value)
                : base(label)
            {
                _Value = value;
            }

            public AngularGaugeChartItem()
                : base()
            {
            }
        }

        /// <summary>
        /// The constructor passes one instance of this list to the base chart and also keeps it as
        /// _Items, so both see the same items.
        /// </summary>
        [Serializable]
        private class AngularGaugeChartItemList : ItemChart.DerivedItemList<AngularGaugeChartItem>
        {
            public AngularGaugeChartItemList()
                : base()
            {
            }
        }


        /// <summary>
        /// Geometry values are in pixels of the background image and are multiplied by the per-draw
        /// scaling factor before use; ZeroAngle and MaxAngle are in degrees.
        /// </summary>
        [Serializable]
        public class AngularGaugeChartVisualSettings : LegendedItemChart.LegendedItemChartVisualSettings
        {
            private Color _ScaleColor = Color.Black;
            private float _NeedleWidth = 2;
            private float _MajorTickLength = 10;
            private float _MinorTickLength = 5;
            private bool _ShowOdometer;
            private Color _SubtitleColor = Color.Black;
            /// <summary>
            /// Pixel units keep the size independent of the target's DPI.
            /// </summary>
            private Font _SubtitleFont = new Font("Arial", (float)Chart.FontSize, GraphicsUnit.Pixel);
            private string _BackgroundPath = "Client/Images/Core/Charts/Gauge_Base.png";
            private string _OverlayPath = "Client/Images/Core/Charts/Gauge_Pivot.png";
            /// <summary>
            /// PivotX and PivotY give the dial's center in background-image pixels;
            /// CalculateScaling maps them into chart coordinates.
            /// </summary>
            private float _PivotX = 125;
            private float _PivotY = 126;
            /// <summary>
            /// Defaults to 0, so the needle base starts exactly at the pivot.
            /// </summary>
            private float _PivotRadius;
            private float _NeedleRadius = 80;
            private float _OuterLabelRadius = 100;
            /// <summary>
            /// Defaults to 0; DrawZones raises the scaled value to at least 1, so zones become
            /// wedges that reach almost to the pivot.
            /// </summary>
            private float _InnerZoneRadius;
            private float _OuterZoneRadius = 105;
            private float _OverlayX = 76;
            private float _OverlayY = 111;
            /// <summary>
            /// GDI+ angles grow clockwise from the positive x axis with y pointing down, so 180 is
            /// left, 270 is straight up and 360 is right, and the dial sweeps over the top.
            /// </summary>
            private float _ZeroAngle = 180;
            private float _MaxAngle = 360;
            private float _SubtitleCenterX = 125;
            private float _SubtitleCenterY = 74;
            private float _SubtitleWidth = 102;
            private float _SubtitleHeight = 45;
            private float _OdometerHeight = 20;
            private float _OdometerTop = 80;

            public float NeedleWidth
            {
                get { return _NeedleWidth; }
                set { _NeedleWidth = value; }
            }

            /// <summary>
            /// DrawScale scales this value when it places the tick circle, but uses it unscaled as
            /// the drawn length of a major tick.
            /// </summary>
            public float MajorTickLength
            {
                get { return _MajorTickLength; }
                set { _MajorTickLength = value; }
            }

            public float MinorTickLength
            {
                get { return _MinorTickLength; }
                set { _MinorTickLength = value; }
            }

            public bool ShowOdometer
            {
                get { return _ShowOdometer; }
                set { _ShowOdometer = value; }
            }

            public Color ScaleColor
            {
                get { return _ScaleColor; }
                set { _ScaleColor = value; }
            }

            public Color SubtitleColor
            {
                get { return _SubtitleColor; }
                set { _SubtitleColor = value; }
            }

            public Font SubtitleFont
            {
                get { return _SubtitleFont; }
                set { _SubtitleFont = value; }
            }

            /// <summary>
            /// Each access creates a new Pen.
            /// </summary>
            internal Pen ScalePen
            {
                get
                {
                    return new Pen(_ScaleColor, 1);
                }
            }

            internal float MaxAngle
            {
                get { return _MaxAngle; }
            }

            internal float ZeroAngle
            {
                get { return _ZeroAngle; }
            }

            internal string BackgroundPath
            {
                get { return _BackgroundPath; }
            }

            internal string OverlayPath
            {
                get { return _OverlayPath; }
            }

            internal float PivotX
            {
                get { return _PivotX; }
            }

            internal float PivotY
            {
                get { return _PivotY; }
            }

            internal float NeedleRadius
            {
                get { return _NeedleRadius; }
            }

            internal float PivotRadius
            {
                get { return _PivotRadius; }
            }

            internal float OuterLabelRadius
            {
                get { return _OuterLabelRadius; }
            }

            internal float InnerZoneRadius
            {
                get { return _InnerZoneRadius; }
            }

            internal float OuterZoneRadius
            {
                get { return _OuterZoneRadius; }
            }

            internal float OverlayX
            {
                get { return _OverlayX; }
            }

            internal float OverlayY
            {
                get { return _OverlayY; }
            }

            internal float SubtitleCenterX
            {
                get { return _SubtitleCenterX; }
            }

            internal float SubtitleCenterY
            {
                get { return _SubtitleCenterY; }
            }

            internal float SubtitleWidth
            {
                get { return _SubtitleWidth; }
            }

            internal float SubtitleHeight
            {
                get { return _SubtitleHeight; }
            }

            /// <summary>
            /// Each access creates a new SolidBrush.
            /// </summary>
            internal Brush SubtitleBrush
            {
                get
                {
                    return new SolidBrush(_SubtitleColor);
                }
            }

            internal float OdometerTop
            {
                get { return _OdometerTop; }
            }

            internal float OdometerHeight
            {
                get { return _OdometerHeight; }
            }
        }

        private readonly AngularGaugeChartVisualSettings _Settings;
        private IList<AngularGaugeChartItem> _Items;
        private string _Subtitle;

        /// <summary>
        /// Only a lower bound: CalculateScaling raises the dial's real maximum to the largest item
        /// value if any item exceeds it.
        /// </summary>
        private double _MinimumMaxValue;
        public double MaxValue
        {
            get
            {
                return _MinimumMaxValue;
            }
            set
            {
                _MinimumMaxValue = value;
            }
        }

        /// <summary>
        /// Set by CalculateScaling in chart coordinates and shared by every drawing helper through
        /// AngleToXY.
        /// </summary>
        [NonSerialized]
        private float _PivotX;
        [NonSerialized]
        private float _PivotY;
        [NonSerialized]
        private Image _OverlayImage;
        [NonSerialized]
        private Image _BackgroundImage;
        /// <summary>
        /// Effective top of the scale, computed per draw. ValueToAngle divides by it.
        /// </summary>
        [NonSerialized]
        private double _MaxValue;
        [NonSerialized]
        private RectangleF _Area;
        [NonSerialized]
        private float _Scaling;

        public IList<AngularGaugeChartItem> Items
        {
            get
            {
                return _Items;
            }
        }

        public AngularGaugeChartVisualSettings VisualSettings
        {
            get
            {
                return _Settings;
            }
        }

        public string Subtitle
        {
            get
            {
                return _Subtitle;
            }
            set
            {
                _Subtitle = value;
            }
        }

        /// <summary>
        /// Uses an empty string as the id.
        /// </summary>
        public AngularGaugeChart()
            : this(new AngularGaugeChartItemList(), new AngularGaugeChartVisualSettings(), "")
        {
        }

        public AngularGaugeChart(string id)
            : this(new AngularGaugeChartItemList(), new AngularGaugeChartVisualSettings(), id)
        {
        }

        /// <summary>
        /// Hands the same list and settings objects to the base class, so changes made through
        /// Items or VisualSettings reach the base drawing code.
        /// </summary>
        private AngularGaugeChart(AngularGaugeChartItemList items, AngularGaugeChartVisualSettings settings, string id)
            : base(items, settings, id)
        {
            _Settings = settings;
            _Items = items;

            // Scale labels default to a 12-pixel font and to integer steps, which DrawScale passes
            // to GetNiceIncrement.
            _Settings.ValueLabelFont = new Font("Arial", 12, GraphicsUnit.Pixel);
            _Settings.IntegerValuesOnly = true;
        }

        /// <summary>
        /// Loads both images, sizes the dial, then paints in layer order. Later layers cover
        /// earlier ones, so the needles sit above the zones and scale, and the overlay covers the
        /// needle bases.
        /// </summary>
        protected override void DrawInnerChart(Graphics g, RectangleF inner)
        {
            string serverRoot;
            if (HttpContext.Current == null)
            {
                // we're running in a WinForm app, not a web app, so there will be an equivalent directory under StartupPath
                serverRoot = Application.StartupPath;
            }
            else
            {
                // Image paths in the settings are relative, so they are combined with the web
                // application's physical root.
                serverRoot = HttpContext.Current.Request.PhysicalApplicationPath;
            }

            string overlayPath = System.IO.Path.Combine(serverRoot, _Settings.OverlayPath);
            string backgroundPath = System.IO.Path.Combine(serverRoot, _Settings.BackgroundPath);

            // A missing or unreadable file makes Image.FromFile throw, and nothing in this method
            // catches it.
            _OverlayImage = Image.FromFile(overlayPath);
            _BackgroundImage = Image.FromFile(backgroundPath);

            // Must come before any Draw call because it sets _Area, _Scaling, the pivot and
            // _MaxValue.
            CalculateScaling(inner);

            // Skips all painting when the fitted area is a pixel or less on either side; the
            // images are still disposed below.
            if (_Area.Width > 1 && _Area.Height > 1)
            {
                DrawBackground(g);
                DrawZones(g);
                DrawScale(g);
                DrawNeedles(g);
                DrawOverlay(g);

                // With a single needle, a localized text carrying that item's value is appended to
                // the title tooltip on every draw.
                if (_Items.Count == 1)
                {
                    TitleTooltip = TitleTooltip + Strings.LoadLocalString("Dashboard_AngularChartShowTotal", null, _Items[0].Value.ToString());
                }
            }

            // The images are read again on the next draw, so the files are released now.
            _OverlayImage.Dispose();
            _BackgroundImage.Dispose();
        }

        /// <summary>
        /// Turns the dashboard gauge configuration into zones. The first range starts at 0 and is
        /// added only when it has a color. The second and third ranges are added only when their
        /// start value is positive. Order does not matter because DrawZones sorts by start.
        /// </summary>
        public override void DashboardApplyParameters(IDictionary<string, string> parameters, DashboardGaugeUserConfig config, IList<string> queryNames)
        {
            MaxValue = config.MaxValue;

            bool hasWarningRange = (config.Range2StartValue > 0);
            bool hasDangerRange = (config.Range3StartValue > 0);

            if (config.Range1Color != Color.Empty)
            {
                Zones.Add(new Zone(0, config.Range1Color));
            }

            if (hasWarningRange || hasDangerRange)
            {
                if (hasWarningRange)
                {
                    Zones.Add(new Zone(config.Range2StartValue, config.Range2Color));
                }

                if (hasDangerRange)
                {
                    Zones.Add(new Zone(config.Range3StartValue, config.Range3Color));
                }
            }


            _Settings.ShowOdometer = config.ShowOdometer;

            // The base call runs last, after the zones and odometer flag are set.
            base.DashboardApplyParameters(parameters, config, queryNames);
        }

        /// <summary>
        /// Builds one needle per DataSet from the first table of each set. Any exception, such as a
        /// set with no tables or a non-numeric first column, is caught and returned as error result
        /// 34003. In that case the items added before the failure remain.
        /// </summary>
        public override Result DashboardInitFromDataSet(DataSet[] data)
        {
            try
            {
                int value;
                string label;

                // Old needles are removed first, so an empty data array leaves the gauge with no
                // items and still returns success.
                Items.Clear();

                foreach (DataSet set in data)
                {
                    // The item is added before its rows are read, so a table with no rows still
                    // gives a needle with value 0 and no key.
                    AngularGaugeChartItem item = new AngularGaugeChartItem();
                    Items.Add(item);

                    // value = Columns[0]
                    // label = Columns[2] if it exists, else Columns[1]
                    foreach (DataRow dr in set.Tables[0].Rows)
                    {
                        //get value
                        if (dr[0] is System.DBNull == false)
                        {
                            // Convert.ToInt32 rounds a fractional number to the nearest integer,
                            // with ties to even, so 2.5 becomes 2 and 3.5 becomes 4.
                            value = Convert.ToInt32(dr[0]);
                        }
                        else
                        {
                            value = 0;
                        }

                        // With three or more columns the third column is the label; with two, the
                        // second; with only one, the label is empty.
                        if (dr.ItemArray.Length >= 3)
                        {
                            label = dr.ItemArray[2].ToString();
                        }
                        else if (dr.ItemArray.Length >= 2)
                        {
                            label = dr.ItemArray[1].ToString();
                        }
                        else
                        {
                            label = "";
                        }

                        // Every row overwrites the same item, so only the last row of the table
                        // decides the needle's key and value.
                        item.Key = label;
                        item.Value = value;
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception is kept inside the result instead of being rethrown.
                Result result = new Result(34003, ResultSeverity.Error, exception);
                return result;
            }
            return Result.Success;
        }

        /// <summary>
        /// Fits the background image inside the inner rectangle, centers it, and derives the shared
        /// drawing state from that fit.
        /// </summary>
        private void CalculateScaling(RectangleF inner)
        {
            float backgroundAspect = (float)_BackgroundImage.Height / (float)_BackgroundImage.Width;
            float width = inner.Width;
            float height = inner.Height;

            // Example: inner 400x300 and an image half as tall as wide (aspect 0.5). Height
            // becomes min(300, 200) = 200, width becomes min(400, 400) = 400, and the area is
            // offset 50 from the top.
            height = Math.Min(height, width * backgroundAspect);
            width = Math.Min(width, height / backgroundAspect);

            _Area = new RectangleF(inner.Left + (inner.Width - width) / 2, inner.Top + (inner.Height - height) / 2, width, height);
            // One factor serves both axes because the aspect ratio is preserved. With the example
            // above and a 125-pixel-high image, this gives 1.6.
            _Scaling = height / (float)_BackgroundImage.Height;

            _PivotX = _Scaling * _Settings.PivotX + _Area.Left;
            _PivotY = _Scaling * _Settings.PivotY + _Area.Top;

            // Raising the maximum to the largest item value keeps every needle within the sweep
            // from ZeroAngle to MaxAngle.
            _MaxValue = _MinimumMaxValue;
            foreach (AngularGaugeChartItem item in _Items)
            {
                _MaxValue = Math.Max(_MaxValue, item.Value);
            }
        }

        private void DrawBackground(Graphics g)
        {
            g.DrawImage(_BackgroundImage, _Area);
        }
        /// <summary>
        /// Draws each zone as a ring segment from its start value up to the next zone's start, or
        /// up to the maximum for the last zone. The zones are copied and sorted by start so the
        /// configured order does not matter.
        /// </summary>
        private void DrawZones(Graphics g)
        {
            List<Zone> zones = new List<Zone>(Zones);
            zones.Sort(delegate (Zone a, Zone b) {
                return a.Start.CompareTo(b.Start);
            });
            // Clamped to at least 1 so the inner arc never has zero size.
            float innerRadius = Math.Max(1, (_Scaling * _Settings.InnerZoneRadius));
            float outerRadius = _Scaling * _Settings.OuterZoneRadius;
            double zoneStart = 0;
            double zoneEnd = 0;
            double startAngle = 0;
            float startAngleDeg = 0;
            double endAngle = 0;
            float endAngleDeg = 0;

            for (int i = 0; i < zones.Count; ++i)
            {
                zoneStart = zones[i].Start;

                // The list is sorted, so once one zone starts at or past the maximum, every later
                // zone does too.
                if (zoneStart >= _MaxValue)
                {
                    break;
                }

                // Example: zones at 0, 60 and 80 with maximum 100 give spans 0–60, 60–80 and
                // 80–100. A zone starting at 90 with maximum 70 is cut off by the break above.
                zoneEnd = i < (zones.Count - 1) ? zones[i + 1].Start : _MaxValue;
                zoneEnd = Math.Min(_MaxValue, zoneEnd);

                Color zoneColor = zones[i].Color;

                startAngle = ValueToAngle(zoneStart);
                startAngleDeg = (float)(startAngle * 180 / Math.PI);
                endAngle = ValueToAngle(zoneEnd);
                endAngleDeg = (float)(endAngle * 180 / Math.PI);

                // Skips empty spans, for example two zones with the same start, where the first
                // one ends where it begins.
                if (endAngle <= startAngle)
                {
                    continue;
                }

                using (GraphicsPath zonePath = new GraphicsPath())
                {
                    // The outer arc runs clockwise from start to end, and the inner arc runs back
                    // from end to start. AddArc joins them with straight lines, closing one
                    // ring-segment outline.
                    zonePath.AddArc(_PivotX - outerRadius,
                            _PivotY - outerRadius,
                            2 * outerRadius,
                            2 * outerRadius,
                            startAngleDeg,
                            endAngleDeg - startAngleDeg);
                    zonePath.AddArc(_PivotX - innerRadius,
                            _PivotY - innerRadius,
                            2 * innerRadius,
                            2 * innerRadius,
                            endAngleDeg,
                            startAngleDeg - endAngleDeg);

                    // A solid fill first, then a translucent shading pass over the same path.
                    g.FillPath(new SolidBrush(zoneColor), zonePath);

                    // Shade
                    using (PathGradientBrush shadeBrush = new PathGradientBrush(zonePath))
                    {
                        // The center color peaks at the pivot and fades to the shade color toward
                        // the outline, giving the zone a radial shading.
                        shadeBrush.SurroundColors = new Color[] { _Settings.ShadeColor };
                        shadeBrush.CenterColor = _Settings.LightColor;
                        shadeBrush.SetBlendTriangularShape(1);
                        shadeBrush.CenterPoint = new PointF(_PivotX, _PivotY);

                        g.FillPath(shadeBrush, zonePath);
                        g.DrawPath(_Settings.ItemEdgePen, zonePath);
                    }
                }
            }
        }

        /// <summary>
        /// Draws tick marks, rotated value labels and a base arc. Labels go on an outer ring, ticks
        /// sit just inside the labels and point outward, and the scale step comes from ChartUtils.
        /// </summary>
        private void DrawScale(Graphics g)
        {
            float labelHeight = g.MeasureString("0", _Settings.ValueLabelFont).Height;
            // Labels are kept one text height inside the configured outer label radius, and the
            // tick circle sits a scaled major tick length further in.
            float labelRadius = _Scaling * _Settings.OuterLabelRadius - labelHeight;
            float tickRadius = labelRadius - _Settings.MajorTickLength * _Scaling;

            // On very small dials the scale is left out entirely rather than drawn cramped.
            if (tickRadius < 15)
            {
                return;
            }

            // Half a circumference, the length of the semicircular tick arc, bounds how many
            // divisions can fit.
            float maxLength = (float)(tickRadius * Math.PI);

            double increment;
            int numDivisions;
            int divisorMultiplier;

            ChartUtils.GetNiceIncrement(_MaxValue, maxLength, 30, _Settings.IntegerValuesOnly, out increment, out numDivisions, out divisorMultiplier);

            double innerIncrement = increment / divisorMultiplier;
            // Example: maximum 100 and inner step 5 give ceil(20.001) = 21 marks, 0 to 100
            // inclusive. The small addition keeps an exact final multiple from being lost to
            // rounding.
            int numMarks = (int)Math.Ceiling(_MaxValue / innerIncrement + .001);
            string numericFormat = ChartUtils.GetNumericFormat(_Settings.IsCurrency, numDivisions);

            for (int j = 0; j < numMarks; j++)
            {
                // Every divisorMultiplier-th mark, starting with the mark at 0, is a major tick
                // and gets a label.
                bool isMajor = (j % divisorMultiplier == 0);
                double value = innerIncrement * j;
                double angle = ValueToAngle(value);
 
                float length = isMajor ? _Settings.MajorTickLength : _Settings.MinorTickLength;
                float tickX;
                float tickY;
                AngleToXY(angle, tickRadius, out tickX, out tickY);
                float tickEndX;
                float tickEndY;
                AngleToXY(angle, tickRadius + length, out tickEndX, out tickEndY);

                g.DrawLine(_Settings.ScalePen, tickX, tickY, tickEndX, tickEndY);

                if (isMajor)
                {
                    string label = string.Format(SysConfig.Culture, numericFormat, value);
                    SizeF labelSize = g.MeasureString(label, _Settings.ValueLabelFont);

                    float labelX;
                    float labelY;
                    AngleToXY(angle, labelRadius, out labelX, out labelY);

                    GraphicsContainer container = g.BeginContainer();
                    RectangleF labelRect = new RectangleF(0, 0, labelSize.Width, labelSize.Height);
                    g.TranslateTransform(labelX, labelY);
                    // Rotating by the angle plus 90 degrees lines the text up with the tangent. At
                    // 270 degrees (top) this is a full turn, so that label stands upright.
                    g.RotateTransform((float)(angle * 180 / Math.PI + 90));
                    // Shifts the text so it is centered on the label point and sits just outside
                    // it, away from the pivot.
                    g.TranslateTransform((-labelRect.Width / 2), -labelRect.Height);
                    g.DrawString(label, _Settings.ValueLabelFont, new SolidBrush(Color.FromArgb(104, 107, 115)), labelRect);
                    // Restores the transform so the next tick is drawn in unrotated coordinates.
                    g.EndContainer(container);
                }
            }
            // The base arc is fixed to the top half (180 to 360 degrees) whatever ZeroAngle and
            // MaxAngle hold.
            g.DrawArc(_Settings.ScalePen, (_PivotX - tickRadius), (_PivotY - tickRadius), (2 * tickRadius), (2 * tickRadius), 180, 180);
        }

        /// <summary>
        /// Draws one five-point needle per item. A color is chosen so the needle does not blend
        /// into a zone, a gradient is laid over the needle, and a click area is registered.
        /// </summary>
        private void DrawNeedles(Graphics g)
        {
            float needleRadius = _Scaling * _Settings.NeedleRadius;
            float pivotDiameter = _Scaling * _Settings.PivotRadius;
            // The base is one unit wider than the shaft end, so the needle tapers slightly before
            // its tip.
            float widthTop = _Settings.NeedleWidth + (1);
            float widthBottom = _Settings.NeedleWidth;

            for (int i = 0; i < _Items.Count; ++i)
            {
                double angle = ValueToAngle(_Items[i].Value);
                float cos = (float)Math.Cos(angle);
                float sin = (float)Math.Sin(angle);

                //Center of radius at pivot
                float nearCenterX = cos * pivotDiameter + _PivotX;
                float nearCenterY = sin * pivotDiameter + _PivotY;
                // The tip lies on the needle radius along the value's angle; the base center lies
                // PivotRadius out, which is the pivot itself by default.
                float farCenterX = cos * needleRadius + _PivotX;
                float farCenterY = sin * needleRadius + _PivotY;

                // (sin, -cos) is the unit vector perpendicular to the needle direction, so these
                // offsets spread the base across the needle's width.
                float topLeftX = nearCenterX + sin * widthTop / 2;
                float topLeftY = nearCenterY - cos * widthTop / 2;
                float bottomLeftX = nearCenterX - sin * widthTop / 2;
                float bottomLeftY = nearCenterY + cos * widthTop / 2;
                // The shaft ends at needleRadius/1.3 from the pivot, because the base already sits
                // pivotDiameter out. Example: scaled radius 80 puts the shaft end at about 61.5
                // and the tip at 80.
                float topRightX = nearCenterX + sin * widthBottom / 2 + cos * (needleRadius / 1.3f - pivotDiameter / 1);
                float topRightY = nearCenterY - cos * widthBottom / 2 + sin * (needleRadius / 1.3f - pivotDiameter / 1);
                float bottomRightX = nearCenterX - sin * widthBottom / 2 + cos * (needleRadius / 1.3f - pivotDiameter / 1);
                float bottomRightY = nearCenterY + cos * widthBottom / 2 + sin * (needleRadius / 1.3f - pivotDiameter / 1);
          
                PointF topLeft = new PointF(topLeftX, topLeftY);
                PointF bottomLeft = new PointF(bottomLeftX, bottomLeftY);

                // The points go around the outline in order (shaft end, base, base, shaft end,
                // tip), so the polygon does not cross itself.
                PointF[] points =
                {
                    new PointF(topRightX, topRightY),
                    topLeft,
                    bottomLeft,
                    new PointF(bottomRightX, bottomRightY),
                    new PointF(farCenterX, farCenterY)
                };

                // If any zone uses exactly the default needle color, one of two alternate colors
                // is used, depending on whether a zone is Blue or DarkBlue.
                Color needleColor = Color.FromArgb(213, 0, 14);

                if (Zones.Any(z => z.Color.Equals(needleColor)))
                {
                    if (Zones.Any(z => z.Color.Equals(Color.Blue) || z.Color.Equals(Color.DarkBlue)))
                    {
                        needleColor = Color.FromArgb(104, 107, 115);
                    }
                    else
                    {
                        needleColor = Color.FromArgb(50, 89, 122);
                    }
                }
                
                g.FillPolygon(new SolidBrush(needleColor), points);

                Brush toFill;

                // Below 270 degrees the needle is on the left half, and the gradient is reversed
                // so the lit side mirrors between the two halves.
                if (angle < 4.71238898038469) //270 Degress
                {
                    toFill = new LinearGradientBrush(bottomLeft, topLeft, _Settings.LightColor, _Settings.ShadeColor);
                }
                else
                {
                    toFill = new LinearGradientBrush(topLeft, bottomLeft, _Settings.LightColor, _Settings.ShadeColor);
                }

                g.FillPolygon(toFill, points);

                // Several needles each get their own clickable polygon; a single needle instead
                // makes the whole dial area clickable, below.
                if (_Items.Count > 1)
                {
                    // Individual needle
                    AddClickArea(ClientArea.CreatePolygon(
                        points,
                        _Items[i].Key,
                        _Items[i].Label,
                        ChartClientId));
                }
                // The gradient brush is disposed here; the SolidBrush used for the fill is not.
                toFill.Dispose();
 
            }
            // Single result
            if (_Items.Count == 1)
            {
                // The click area covers the fitted area, not the inner rectangle passed to
                // DrawInnerChart.
                AddClickArea(ClientArea.CreateRectangle(
                    _Area,
                    _Items[0].Key,
                    _Items[0].Label,
                    ChartClientId));
            }
        }

        /// <summary>
        /// Places the overlay image at its configured offset, scaled the same way as the background
        /// so it lines up with the pivot.
        /// </summary>
        private void DrawOverlay(Graphics g)
        {
            float overlayX = _Scaling * _Settings.OverlayX + _Area.Left;
            float overlayY = _Scaling * _Settings.OverlayY + _Area.Top;
            // The overlay keeps its own pixel proportions and is only multiplied by the
            // background's scaling factor.
            float overlayWidth = _Scaling * _OverlayImage.Width;
            float overlayHeight = _Scaling * _OverlayImage.Height;

            RectangleF overlayView = new RectangleF(overlayX, overlayY, overlayWidth, overlayHeight);
            g.DrawImage(_OverlayImage, overlayView);
        }

        /// <summary>
        /// Maps a value linearly from ZeroAngle to MaxAngle and converts it to radians. Example:
        /// maximum 100, value 25 and the default 180–360 give 25/100 × 180 + 180 = 225 degrees,
        /// about 3.93 radians.
        /// </summary>
        private double ValueToAngle(double value)
        {
            double angle = ((value / (_MaxValue) * (_Settings.MaxAngle - _Settings.ZeroAngle)) + _Settings.ZeroAngle) * Math.PI / 180;
            return angle;
        }

        /// <summary>
        /// Turns an angle and radius around the pivot into chart coordinates. Because y grows
        /// downward, a negative sine places points above the pivot.
        /// </summary>
        private void AngleToXY(double angle, double radius, out float x, out float y)
        {
            x = (float)(_PivotX + Math.Cos(angle) * radius);
            y = (float)(_PivotY + Math.Sin(angle) * radius);
        }
    }
}
