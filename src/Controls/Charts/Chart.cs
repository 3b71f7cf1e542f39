using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Welririx.Core;
using Welririx.Core.ConfigurationNew.Derived.Dashboard;
using Welririx.Core.Data;

// ReSharper disable once CheckNamespace
namespace Welririx.UI.Web.Controls.Charts
{
    #region Chart
    [Serializable]
    public abstract class Chart
    {
        //colors for gauges, used for labels, borders, etc.

        public static Color StandardColor1 = Color.FromArgb(43, 172, 248);
        public static Color StandardHighlightColor1 = Color.FromArgb(0, 138, 255);
        public static Color StandardColor2 = Color.FromArgb(158, 217, 39);
        public static Color StandardHighlightColor2 = Color.FromArgb(45, 179, 41);
        public static Color StandardColor3 = Color.FromArgb(247, 122, 25);
        public static Color StandardHighlightColor3 = Color.FromArgb(246, 78, 0);
        public static Color StandardColor4 = Color.FromArgb(51, 204, 255);
        public static Color StandardHighlightColor4 = Color.FromArgb(60, 168, 223);
        public static Color StandardColor5 = Color.FromArgb(255, 83, 31);
        public static Color StandardHighlightColor5 = Color.FromArgb(213, 0, 14);
        public static Color StandardColor6 = Color.FromArgb(134, 137, 143);
        public static Color StandardHighlightColor6 = Color.FromArgb(104, 107, 115);
        public static Color StandardColor7 = Color.FromArgb(250, 184, 24);
        public static Color StandardHighlightColor7 = Color.FromArgb(248, 153, 29);
        public static Color StandardColor8 = Color.FromArgb(254, 219, 0);
        public static Color StandardHighlightColor8 = Color.FromArgb(251, 195, 17);
        public static Color StandardColor9 = Color.FromArgb(0, 194, 180);
        public static Color StandardHighlightColor9 = Color.FromArgb(0, 153, 142);
        public static Color StandardColor10 = Color.FromArgb(193, 232, 0);
        public static Color StandardHighlightColor10 = Color.FromArgb(137, 191, 27);
        public static Color StandardColor11 = Color.FromArgb(76, 141, 237);
        public static Color StandardHighlightColor11 = Color.FromArgb(0, 92, 230);
        public static Color StandardColor12 = Color.FromArgb(230, 50, 98);
        public static Color StandardHighlightColor12 = Color.FromArgb(179, 0, 48);
        public static Color StandardColor13 = Color.FromArgb(112, 121, 219);
        public static Color StandardHighlightColor13 = Color.FromArgb(51, 64, 204);
        public static Color StandardColor14 = Color.FromArgb(117, 51, 166);
        public static Color StandardHighlightColor14 = Color.FromArgb(67, 20, 102);
        public static Color StandardColor15 = Color.FromArgb(193, 232, 0);
        public static Color StandardHighlightColor15 = Color.FromArgb(137, 191, 27);
        public static Color StandardColor16 = Color.FromArgb(255, 83, 31);
        public static Color StandardHighlightColor16 = Color.FromArgb(213, 0, 14);

        /// <summary>
        /// Pixel size used for the error texts and item labels; the fonts use GraphicsUnit.Pixel,
        /// so the size does not follow the device DPI.
        /// </summary>
        public static int FontSize = 12; // for measuring pixel

        [Serializable]
        public class ChartVisualSettings
        {
            /// <summary>
            /// Initializes the settings and sets up the title format.
            /// </summary>
            public ChartVisualSettings()
            {
                // _TitleFormat is static, so every new settings object rewrites the one
                // StringFormat shared by all charts; the values never vary, and OR-ing LineLimit
                // again leaves the flags unchanged.
                _TitleFormat.Alignment = StringAlignment.Center;
                _TitleFormat.FormatFlags |= StringFormatFlags.LineLimit;
                _TitleFormat.Trimming = StringTrimming.EllipsisCharacter;
            }

            /// <summary>
            /// Alpha used by ShadeBrush, LightBrush, ShadeColor and LightColor; it has no setter,
            /// so it is 90 for every instance.
            /// </summary>
            private byte _ShadingLevel = 90;
            /// <summary>
            /// gets the default shading level which the shade and light bruses use
            /// </summary>
            public byte ShadingLevel
            {
                get
                {
                    return _ShadingLevel;
                }
            }
            /// <summary>
            /// Draw insets the whole area by this on every side, and DrawTitle adds it again below
            /// the title.
            /// </summary>
            private float _GeneralMargin = 5;
            /// <summary>
            /// The default margin which is used between elements 
            /// </summary>
            public float DefaultMargin
            {
                get
                {
                    return _GeneralMargin;
                }
            }
            private float _3dDepth = 6;
            /// <summary>
            /// The depth of the 3d effects in pixels
            /// </summary>
            public float ThreeDDepth
            {
                get
                {
                    return _3dDepth;
                }
                set
                {
                    _3dDepth = value;
                }
            }
            private bool _IsCurrency;
            /// <summary>
            /// true if the chart contains money values
            /// would affect how charts place decimal points in values and how they round them
            /// </summary>
            public bool IsCurrency
            {
                get
                {
                    return _IsCurrency;
                }
                set
                {
                    _IsCurrency = value;
                }
            }
            private bool _IntegersOnly;
            /// <summary>
            /// true if the chart only contains values that can be represented using integers
            /// </summary>
            public bool IntegerValuesOnly
            {
                get
                {
                    return _IntegersOnly;
                }
                set
                {
                    _IntegersOnly = value;
                }
            }


            private Font _ValueLabelFont = new Font("Arial", 12, FontStyle.Regular, GraphicsUnit.Pixel);
            /// <summary>
            /// The font used to show values on the chart
            /// </summary>
            public Font ValueLabelFont
            {
                get { return _ValueLabelFont; }
                set { _ValueLabelFont = value; }
            }

            private Color _ValueLabelColor = Color.FromArgb(255, 255, 255);
            /// <summary>
            /// The color used to show values on the chart
            /// </summary>
            public virtual Color ValueLabelColor
            {
                get { return _ValueLabelColor; }
                set { _ValueLabelColor = value; }
            }

            private Color _TitleColor = Color.FromArgb(104, 107, 115);
            /// <summary>
            /// The color of chart titles
            /// </summary>
            public Color TitleColor
            {
                get { return _TitleColor; }
                set { _TitleColor = value; }
            }

            private Font _TitleFont = new Font("Arial", 12, FontStyle.Bold, GraphicsUnit.Pixel);
            /// <summary>
            /// The font of chart titles
            /// </summary>
            public Font TitleFont
            {
                get { return _TitleFont; }
                set { _TitleFont = value; }
            }

            /// <summary>
            /// Static and shared by every ChartVisualSettings instance and thread; changing the
            /// object returned by TitleFormat changes the title layout of every chart.
            /// </summary>
            private static readonly StringFormat _TitleFormat = new StringFormat();
            /// <summary>
            /// The string format for chart titles
            /// </summary>
            public StringFormat TitleFormat
            {
                get { return _TitleFormat; }
            }

            private string _NoDataMessage = "No Data";
            /// <summary>
            /// The message which is shown when no data is found
            /// </summary>
            public string NoDataMessage
            {
                get { return _NoDataMessage; }
                set { _NoDataMessage = value; }
            }

            private Font _NoDataFont = new Font("Arial", 20, GraphicsUnit.Pixel);
            /// <summary>
            /// The font used when displaying the no data message
            /// </summary>
            public Font NoDataFont
            {
                get { return _NoDataFont; }
                set { _NoDataFont = value; }
            }

            private Color _NoDataColor = Color.FromArgb(104, 107, 115);
            /// <summary>
            /// The color of no data messages
            /// </summary>
            public Color NoDataColor
            {
                get { return _NoDataColor; }
                set { _NoDataColor = value; }
            }

            private Color _BackgroundColor = Color.FromArgb(255, 255, 255);
            /// <summary>
            /// The color used as the background of a chart
            /// </summary>
            public Color BackgroundColor
            {
                get { return _BackgroundColor; }
                set { _BackgroundColor = value; }
            }

            private Color _ErrorColor = Color.DarkRed;
            /// <summary>
            /// The color used for error messages
            /// </summary>
            public Color ErrorColor
            {
                get { return _ErrorColor; }
                set { _ErrorColor = value; }
            }

            private Font _ErrorFont = new Font("Arial", 14, GraphicsUnit.Pixel);
            /// <summary>
            /// The font used for error messages
            /// </summary>
            public Font ErrorFont
            {
                get { return _ErrorFont; }
                set { _ErrorFont = value; }
            }
            
            /// <summary>
            /// The byte type limits the value to 0–255, the same range as a colour's alpha.
            /// </summary>
            private byte _ZoneOpacity = 150;
            /// <summary>
            /// The opacity of zones. Should be between 0 and 255 like a color's alpha 
            /// </summary>
            public byte ZoneOpacity
            {
                get { return _ZoneOpacity; }
                set {
                   _ZoneOpacity = value;
                }
            }

            //contains some basic parameters for the visual phases of the charts
            internal Brush NoDataBrush
            {
                get
                {
                    // Each brush getter builds a new SolidBrush on every read; the object returned
                    // is not shared with any other caller.
                    return new SolidBrush(_NoDataColor);
                }
            }
            internal Brush BackgroundBrush
            {
                get
                {
                    return new SolidBrush(_BackgroundColor);
                }
            }
            internal Brush ShadeBrush
            {
                get
                {
                    // Black with alpha ShadingLevel: 90 of 255, about 35% opacity, darkens
                    // whatever lies beneath.
                    return new SolidBrush(Color.FromArgb(_ShadingLevel, Color.Black));
                }
            }
            internal Brush LightBrush
            {
                get
                {
                    return new SolidBrush(Color.FromArgb(_ShadingLevel, Color.White));
                }
            }
            internal Brush TitleBrush
            {
                get
                {
                    return new SolidBrush(_TitleColor);
                }
            }
            internal Color LightColor
            {
                get
                {
                    return Color.FromArgb(_ShadingLevel, Color.White);
                }
            }
            internal Color ShadeColor
            {
                get
                {
                    return Color.FromArgb(_ShadingLevel, Color.Black);
                }
            }
            internal Brush ErrorBrush
            {
                get
                {
                    return new SolidBrush(_ErrorColor);
                }
            }
            internal Brush ValueLabelBrush
            {
                // Reads the virtual ValueLabelColor property rather than the field, so an override
                // in a derived settings class changes this brush; the other brushes read their
                // fields directly.
                get { return new SolidBrush(ValueLabelColor); }
            }

            protected const string _Font = "Arial";
            
        }

        /// <summary>
        /// Represents a zone in a chart.
        /// </summary>
        [Serializable]
        public class Zone
        {
            private double _Start;
            /// <summary>
            /// The value at which this zone starts.
            /// </summary>
            public double Start
            {
                get { return _Start; }
                set { _Start = value; }
            }

            private Color _Color;
            /// <summary>
            /// The color of the zone.
            /// </summary>
            public Color Color
            {
                get { return _Color; }
                set { _Color = value; }
            }

            /// <summary>
            /// There is no setter; only the three-argument constructor sets the label, so it is
            /// null otherwise.
            /// </summary>
            private string _Label;
            /// <summary>
            /// The zone's label as shown on a gantt or pie chart.
            /// </summary>
            public string Label
            {
                get { return _Label; }
            }

            /// <summary>
            /// Initializes a new Zone without a start value.
            /// </summary>
            public Zone()
            {

            }
            /// <summary>
            /// Initializes a new Zone with a color and start value.
            /// </summary>
            /// <param name="start">The value at which the zone starts.</param>
            /// <param name="color">The zone's color.</param>
            public Zone(double start, Color color)
            {
                _Color = color;
                _Start = start;
            }
            /// <summary>
            /// Initializes a new Zone with a label, color and start value.
            /// </summary>
            /// <param name="label">The label of the zone.</param>
            /// <param name="start">The value at which the zone starts.</param>
            /// <param name="color">The zone's color.</param>
            public Zone(string label, double start, Color color)
            {
                _Color = color;
                _Start = start;
                _Label = label;
            }
        }

        private readonly ChartVisualSettings _Settings;
        private string _Title;
        private string _TitleTooltip;
        private IList<Zone> _Zones;

        /// <summary>
        /// Not serialized; after deserialization it is null and AddClickArea does nothing until
        /// Draw stores a map again.
        /// </summary>
        [NonSerialized]
        private ClientImageMap _Map;
        /// <summary>
        /// Nothing shown clears _NiceError, so once set, every later Draw of this instance shows
        /// the error instead of the chart. It is not serialized and is null again after
        /// deserialization.
        /// </summary>
        [NonSerialized]
        private string _NiceError;

        /// <summary>
        /// Receives the area already reduced by the margins and the title. It runs only when no
        /// error has been set.
        /// </summary>
        protected abstract void DrawChartBelowTitle(Graphics g, RectangleF area);

        /// <summary>
        /// Zones always starts as an empty list; settings are kept as given and are not copied.
        /// </summary>
        public Chart(ChartVisualSettings settings, string id)
        {
            _Settings = settings;
            _Zones = new List<Zone>();
            ChartClientId = id;
        }

        public ChartVisualSettings VisualSettings
        {
            get { return _Settings; }
        }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        public string TitleTooltip
        {
            get { return _TitleTooltip; }
            set { _TitleTooltip = value; }
        }

        /// <summary>
        /// Draw the chart in the specified rectangle using the specified graphics object.
        /// </summary>
        /// <param name="g">The graphics object to draw the chart using.</param>
        /// <param name="map">The clickable areas by the chart (like a gauge & its value round).</param>
        /// <param name="area">The rectangle to draw in.</param>
        public void Draw(Graphics g, ClientImageMap map, RectangleF area)
        {
            // Draw runs under a lock on this instance because it stores the map in _Map and reads
            // _NiceError, which are per-instance state; concurrent draws of one chart would
            // otherwise mix click areas between maps.
            lock (this)
            {
                //let derived classes prepare before drawing
                OnBeforeDraw();

                // These modes are set on the caller's Graphics and are not restored after drawing.
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                // Fill the area with the bg color
                g.FillRectangle(_Settings.BackgroundBrush, area);

                //get chart area from Title() if there is one
                var chartArea = new RectangleF(area.Left + _Settings.DefaultMargin, area.Top + _Settings.DefaultMargin,
                    area.Width - (2 * _Settings.DefaultMargin), area.Height - (2 * _Settings.DefaultMargin));

                //keep the map so click areas can be added to it
                _Map = map;
                //draw title outside of chart
                chartArea = DrawTitle(g, chartArea);

                //draw chart
                if (_NiceError == null)
                {
                    //draw the chart which contains zones and everything
                    DrawChartBelowTitle(g, chartArea);
                    // This click area covers the whole area, margins and title included, and is
                    // added after DrawChartBelowTitle, so areas added by the derived chart come
                    // earlier in the map's list.
                    AddClickArea(ClientArea.CreateRectangle(area, null, _TitleTooltip, this.ChartClientId));

                }
                else
                {
                    //draw description of error if any
                    DrawNiceError(g, map, chartArea);
                }
            }
        }   
        /// <summary>
        /// Draws the title of the chart in the specified area.
        /// </summary>
        /// <param name="g">The graphics object to draw using.</param>
        /// <param name="area">The area to draw in.</param>
        /// <returns>The area for the chart.</returns>
        private RectangleF DrawTitle(Graphics g, RectangleF area)
        {
            // A null title, or an area of 1 pixel or less in either direction, leaves the area
            // unchanged.
            var chartArea = area;
            //make sure that the title is only drawn when the size>1
            if (_Title != null && area.Height > 1 && area.Width > 1)
            {
                //give area for title with 1/8 of height and area width
                var formatSize = new SizeF(area.Width, area.Height / 8);
                //size of text - returns size of string not area
                var textArea = g.MeasureString(_Title, _Settings.TitleFont, formatSize, _Settings.TitleFormat);
                //area for text which is the size give above
                var fromArea = new RectangleF(area.Location, formatSize);
                //draws text onto graphics
                g.DrawString(_Title, _Settings.TitleFont, _Settings.TitleBrush, fromArea, _Settings.TitleFormat);
                //overrides area values to not include gap for title
                chartArea = new RectangleF(area.Left, area.Top + textArea.Height + _Settings.DefaultMargin,
                    area.Width, area.Height - textArea.Height - _Settings.DefaultMargin);
            }
            //chart area doesnt need to show title
            return chartArea;
        }

        /// <summary>
        /// Draws the no data message centered in the chart area.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="area"></param>
        protected virtual void DrawNoData(Graphics g, RectangleF area)
        {
            //get message which is to say that no data was found
            var message = _Settings.NoDataMessage;
            //gets size of message for placing at center
            var size = g.MeasureString(message, _Settings.NoDataFont);
            //gets the graphic area which will be used to say no data found in it centered
            var con = g.BeginContainer();
            //translate to allow for placing of text in the center of the charts ara
            g.TranslateTransform(area.Width / 2 + area.Left, area.Height / 2 + area.Top, MatrixOrder.Append);
            // The origin is moved to the centre of the area, so drawing at minus half the measured
            // size centres the text. The container restores the previous transform afterwards.
            // Append applies the move after any transform already set on g.
            g.DrawString(message, _Settings.NoDataFont, _Settings.NoDataBrush,
                -size.Width / 2, -size.Height / 2);
            //draws the graphics area
            g.EndContainer(con);
        }

        /// <summary>
        /// Draws # ERROR in a chart 
        /// </summary>
        /// <param name="g"></param>
        /// <param name="map"></param>
        /// <param name="area"></param>
        private void DrawNiceError(Graphics g, ClientImageMap map, RectangleF area)
        {
            //fill background with gradient pink to white
            var theGB = new LinearGradientBrush(
                new PointF(area.Left, area.Top), new PointF(area.Right, area.Bottom),
                Color.Pink, Color.FromArgb(255, 254, 246));
            // Pink at the top-left corner fades to off-white by the midpoint of the diagonal and
            // stays off-white for the second half.
            theGB.InterpolationColors = new ColorBlend(3)
            {
                Colors = new[] { Color.Pink, Color.FromArgb(255, 254, 246), Color.FromArgb(255, 254, 246) },
                Positions = new[] { 0, 0.5f, 1.0f }
            };
            g.FillRectangle(theGB, area);

            //write an error message at the top of the area
            var theMessage = "Image Error";
            var theFont = new Font("Arial", FontSize, FontStyle.Bold, GraphicsUnit.Pixel);
            var theStringFormat = new StringFormat(StringFormatFlags.LineLimit);
            theStringFormat.Alignment = StringAlignment.Center;
            // Measured with the same format and bounds as the draw below, so the area shrinks by
            // exactly the height of the heading.
            var theSize = g.MeasureString(theMessage, theFont, area.Size, theStringFormat);
            var theColor = Color.DarkRed;
            g.DrawString(theMessage, theFont, new SolidBrush(theColor), area, theStringFormat);

            //update area to not include error message
            area = new RectangleF(area.Left,
                                    area.Top + theSize.Height,
                                    area.Width,
                                    area.Height - theSize.Height);

            //write error message into graphics area
            var theHtml = _NiceError;
            theFont = new Font("Arial", FontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            theStringFormat = new StringFormat(StringFormatFlags.LineLimit);
            // _NiceError is drawn as plain text; text that does not fit is cut at a word and ends
            // with an ellipsis.
            theStringFormat.Trimming = StringTrimming.EllipsisWord;
            theColor = Color.Black;
            var changingArea = g.MeasureString(theHtml, theFont, area.Size, theStringFormat);
            g.DrawString(theHtml, theFont, new SolidBrush(theColor), area, theStringFormat);

            //update area so that it includes only the area below the error message
            area = new RectangleF(area.Left,
                                    area.Top + changingArea.Height + 5,
                                    area.Width,
                                    area.Height - changingArea.Height - 5);
        }
        //add a clickable area to the image map
        protected void AddClickArea(ClientArea area)
        {
            // Does nothing when no map is attached. Each area is stamped with the dashboard ids,
            // which stay empty until DashboardSetId is called.
            if (_Map != null)
            {
                area.SetDashboard(_DashboardPanelId, _DashboardGaugeId);
                _Map.Areas.Add(area);
            }
        }
        /// <summary>
        /// This method will be called before anything in the Draw method is called,
        /// and allows the graph class to change anything before drawing, such as setting an error.
        /// </summary>
        protected virtual void OnBeforeDraw()
        {
        }

        /// <summary>
        /// This method sets if the error message should be shown and cancells drawing of the chart
        /// after that.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="parameters"></param>
        protected void SetNiceError(string message, params object[] parameters)
        {
            // Only the first non-null message is kept; later calls are ignored. The message is a
            // composite format string even with no parameters, so literal braces must be doubled
            // or string.Format throws FormatException.
            if (_NiceError == null && message != null)
            {
                _NiceError = string.Format(message, parameters);
            }
        }

        public IList<Zone> Zones
        {
            get { return _Zones; }
        }

        public string ChartClientId { get; set; }


        [NonSerialized]
        private string _DashboardPanelId = string.Empty;
        [NonSerialized]
        private string _DashboardGaugeId = string.Empty;

        /// <summary>
        /// Only the listed types count; short, ushort and char return false.
        /// </summary>
        protected static bool IsNumeric(Type type)
        {
            return type == typeof(double) || type == typeof(long) ||
                   type == typeof(float) || type == typeof(decimal) ||
                   type == typeof(int) ||
                   type == typeof(byte) || type == typeof(sbyte) ||
                   type == typeof(uint) || type == typeof(ulong);
        }

        /// <summary>
        /// Replaces any Title or TitleTooltip set earlier with the values from config; config and
        /// its DashboardGaugeGlobalConfig must be non-null.
        /// </summary>
        public virtual void DashboardApplyParameters(
            IDictionary<string, string> parameters,
            DashboardGaugeUserConfig config,
            IList<string> queryNames)
        {
            _Title = config.DashboardGaugeGlobalConfig.Title;
            _TitleTooltip = config.DashboardGaugeGlobalConfig.Explanation;
        }

        public virtual void DashboardApplyTemplateParameters(
            Dictionary<string, string> parameters,
            PanelConfigElement config,
            IList<string> queryNames)
        {}
        /// <summary>
        /// These ids are copied onto every click area by AddClickArea, so they must be set before
        /// Draw for the areas to carry them.
        /// </summary>
        public virtual void DashboardSetId(string panelId, string gaugeId)
        {
            _DashboardPanelId = panelId;
            _DashboardGaugeId = gaugeId;
        }

        public abstract Result DashboardInitFromDataSet(DataSet[] data);
    }
    #endregion
}
