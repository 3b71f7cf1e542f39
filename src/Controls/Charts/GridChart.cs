/*
 * Draws a value grid chart with a back panel offset up and right by ThreeDDepth to give a 3D look.
 * DrawInnerChart runs the steps in order: it draws the outer axis titles and shrinks the area,
 * then CalculateGridValues fills the non-serialized layout fields (Y scale, label texts and
 * positions, X pixel scale, X label step). The drawing helpers and the protected Calculate*
 * conversions all read those fields. Subclasses supply the X range, the largest Y value, the X
 * labels and the item drawing through abstract members. The nested settings class holds colors,
 * fonts and margins, and builds a new pen or brush on each read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;
using System.Drawing.Drawing2D;
using static Welririx.Core.ConfigurationNew.Derived.Dashboard.ControlConfigElement;

namespace Welririx.UI.Web.Controls.Charts
{
    [Serializable]
    public abstract class GridChart
		:
		LegendedItemChart
    {
		#region XLabelItem
		/// <summary>
		/// Pairs a logical X value with its display text; CalculateGridValues maps Value to a pixel
		/// position, and the text may be null.
		/// </summary>
		[Serializable]
		public class XLabelItem
		{
			private string _Label;
			private double _Value;

			public string Label
			{
				get
				{
					return _Label;
				}
				set
				{
					_Label = value;
				}
			}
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
			public XLabelItem(double value,string label)
			{
				_Label = label;
				_Value = value;
			}
		}
		#endregion
		#region GridChartVisualSettings
		[Serializable]
        public class GridChartVisualSettings : LegendedItemChart.LegendedItemChartVisualSettings
        {
            public GridChartVisualSettings()
                :
                base()
            {
                // _AxisLabelFormat is static, so every new settings object applies these changes
                // to the one format that all instances share.
                _AxisLabelFormat.Alignment = StringAlignment.Center;
                _AxisLabelFormat.FormatFlags |= StringFormatFlags.LineLimit;
                _AxisLabelFormat.Trimming = StringTrimming.EllipsisCharacter;
            }

            private Color _GridBackgroundColor = Color.White;

			public Color GridBackgroundColor
			{
				get { return this._GridBackgroundColor; }
				set { this._GridBackgroundColor = value; }
			}

            private Color _GridEdgeColor = Color.FromArgb(148, Color.Black);

			public Color GridEdgeColor
			{
				get { return this._GridEdgeColor; }
				set { this._GridEdgeColor = value; }
			}

            private float _GridMargin = 3;

            public float GridMargin
            {
                get { return this._GridMargin; }
            }

			/// <summary>
			/// Aliases TitleColor, so setting either property changes both.
			/// </summary>
			public override Color ValueLabelColor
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

            private Color _AxisLabelColor = Color.Black;

            public Color AxisLabelColor
            {
                get { return this._AxisLabelColor; }
                set { this._AxisLabelColor = value; }
            }

            private Font _AxisLabelFont = new Font("Arial", FontSize, FontStyle.Regular, GraphicsUnit.Pixel);

            public Font AxisLabelFont
            {
                get { return this._AxisLabelFont; }
                set { this._AxisLabelFont = value; }
            }

            /// <summary>
            /// A single StringFormat shared by all settings instances; DrawOuterAxisLabels copies
            /// it before changing any flags.
            /// </summary>
            private static readonly StringFormat _AxisLabelFormat = new StringFormat();

            public StringFormat AxisLabelFormat
            {
                get { return _AxisLabelFormat; }
            }

            private Color _MinorLineColor = Color.FromArgb(180, 180, 180);

            public Color MinorLineColor
            {
                get { return this._MinorLineColor; }
                set { this._MinorLineColor = value; }
            }

            private Color _MajorLineColor = Color.FromArgb(180, 180, 180);

            public Color MajorLineColor
            {
                get { return this._MajorLineColor; }
                set { this._MajorLineColor = value; }
            }

            /// <summary>
            /// Each read builds a new brush from the current color, so a later color change affects
            /// only later reads.
            /// </summary>
            internal Brush GridBackgroundBrush
            {
                get { return new SolidBrush(this._GridBackgroundColor); }
            }

            internal Pen GridEdgePen
            {
                get { return new Pen(this._GridEdgeColor, 1); }
            }

            internal Pen MinorLinePen
            {
                get { return new Pen(this._MinorLineColor, 1); }
            }

            internal Pen MajorLinePen
            {
                get { return new Pen(this._MajorLineColor, 1); }
            }

            internal Brush AxisLabelBrush
            {
                get { return new SolidBrush(this._AxisLabelColor); }
            }

            // This is the margin between the graph and the axis itself.
            internal float GridInnerMargin
            {
                get { return _GridInnerMargin; }
            }
            /// <summary>
            /// Kept on both sides of the plot, so CalculateGridValues subtracts it twice from the
            /// grid width to get the usable X width.
            /// </summary>
            private float _GridInnerMargin = 10;

        }
			

		private string _XLabel;
		public string XLabel
		{
			get
			{
				return _XLabel;
			}
			set
			{
				_XLabel = value;
			}
		}
		private string _YLabel;
		public string YLabel
		{
			get
			{
				return _YLabel;
			}
			set
			{
				_YLabel = value;
			}
		}
        #endregion

        #region GridChartProperties
        /// <summary>
        /// Lowest allowed top of the Y axis, in data units; CalculateGridValues raises it further
        /// to at least 1, and DashboardApplyParameters overwrites it from the config.
        /// </summary>
        private double _MinimumMaximum = 1;

		private readonly GridChartVisualSettings _Settings;
		public GridChartVisualSettings VisualSettings
		{
			get
			{
				return _Settings;
			}
		}

        
        public double MaxValue
        {
            get
            {
                return _MinimumMaximum;
            }
            set
            {
                _MinimumMaximum = value;
            }
        }
        #endregion

        #region members
        /// <summary>
        /// These layout values are not serialized; CalculateGridValues recomputes them during
        /// DrawInnerChart.
        /// </summary>
        [NonSerialized]
        private double _YMajorIncrement;
        [NonSerialized]
        private int _YLabelDecimalPlaces;
        [NonSerialized]
        private int _YMinorIncrementsPerMajor;
        [NonSerialized]
        private string _YLabelFormat;
        [NonSerialized]
        private int _YMajorIncrementCount;
        [NonSerialized]
        private int _YMinorIncrementCount;
        [NonSerialized]
        private double _YMinorIncrement;
        [NonSerialized]
        private float _LabelHeight;
        /// <summary>
        /// Top of the Y axis in data units, set to at least 1 so the scale divisions by it never
        /// divide by zero.
        /// </summary>
        [NonSerialized]
        protected double _MaxY = 0;

        [NonSerialized]
        private float[] _YLabelPositions;
        [NonSerialized]
        private float[] _XLabelPositions;
		[NonSerialized]
		private IList<XLabelItem> _XLabels = null;
        [NonSerialized]
        private IList<string> _YLabelTexts;
        [NonSerialized]
        private float _YLabelWidth;
        [NonSerialized]
        private float _XLabelHeight;
        [NonSerialized]
        private int _XStep;
        [NonSerialized]
        private float _GridWidth;
        [NonSerialized]
        private float _GridHeight;
        [NonSerialized]
        private float _GridLeft;
        [NonSerialized]
        private float _GridBottom;
        [NonSerialized]
        private float _ZoneLabelLeft;
        [NonSerialized]
        private float _ZoneLabelWidth;
        [NonSerialized]
        private float _XPixelsPerUnit;
        [NonSerialized]
        private double _XStartValue;
        [NonSerialized]
        private double _XEndValue;
        [NonSerialized]
        private bool _IntegerCentered;
        [NonSerialized]
        private bool _NoData;
        #endregion

        #region construction and abstract members
        protected GridChart(IList<ItemChart.ItemChartItem> items, GridChartVisualSettings settings)
            :
            base(items, settings, "")
        {
            _Settings = settings;
        }

        protected GridChart(IList<ItemChart.ItemChartItem> items, GridChartVisualSettings settings, string id)
            :
            base(items, settings, id)
        {
            _Settings = settings;
        }

        protected abstract void DrawGridItems(Graphics g, RectangleF gridFront);

        protected abstract double GetMaxY();
        protected abstract bool ShowVerticalLines { get; }
        protected abstract bool ShowHorizontalLines { get; }

        protected abstract IList<XLabelItem> GetXLabels(float innerWidth);

        protected abstract void GetXRange(out double start, out double end, out bool integerCentered, out bool noData);
        #endregion

        #region graph
        
		#region private
		/// <summary>
		/// The X title's available width depends on the Y title's rotated thickness, and the Y
		/// title's length depends on the X title's height, so both are re-measured until neither
		/// size changes. Then the X title is drawn in a bottom strip, the Y title is drawn rotated
		/// in a left strip, and the area minus both strips and DefaultMargin is returned. For
		/// example, a Y title 14 pixels thick leaves the X title area.Width - 14 pixels.
		/// </summary>
		private RectangleF DrawOuterAxisLabels(Graphics g, RectangleF area)
        {
			RectangleF inner = area;		
			StringFormat sf = _Settings.AxisLabelFormat;
			sf = new StringFormat(sf);
			// Works on a copy so the shared static format is left unchanged, and clears NoClip so
			// the titles are clipped to their strips.
			sf.FormatFlags &= ~StringFormatFlags.NoClip;
			SizeF xs = new SizeF(0, 0);
			SizeF ys = new SizeF(0, 0);
			SizeF oxs = xs;
			SizeF oys = ys;
			do
			{
				oxs = xs;
				oys = ys;
				// measure the x label with room for the y label
				if (_XLabel != null)
				{
					SizeF avail = new SizeF(area.Width - ys.Height,area.Height / 5);
					xs = g.MeasureString(_XLabel, _Settings.AxisLabelFont, avail, sf);
				}
				if(_YLabel != null)
				{
					SizeF avail = new SizeF(area.Height - xs.Height,area.Width / 5);
					ys = g.MeasureString(_YLabel, _Settings.AxisLabelFont,avail, sf);
				}
			}
			while (!oxs.Equals(xs) || !oys.Equals(ys));
			// A zero or negative measurement, as from a null title, collapses to zero so that no
			// strip is reserved.
			if (xs.Width <= 0 || xs.Height <= 0)
			{
				xs = new Size(0, 0);
			}
			if (ys.Width <= 0 || ys.Height <= 0)
			{
				ys = new Size(0, 0);
			}
			RectangleF xr = new RectangleF(area.Left + ys.Height, area.Bottom - xs.Height, area.Width - ys.Height, xs.Height);
			RectangleF yr = new RectangleF(area.Left, area.Top, ys.Height, area.Height - xs.Height);
			if (_XLabel != null && xr.Width > 1 && xr.Height > 1)
			{
				g.DrawString(_XLabel, _Settings.AxisLabelFont, _Settings.AxisLabelBrush, xr, sf);
			}
			if (_YLabel != null && yr.Width > 1 && yr.Height > 1)
			{
				System.Drawing.Drawing2D.GraphicsContainer c = g.BeginContainer();
				RectangleF translate = new RectangleF(0, 0, yr.Height, yr.Width);
				// Maps the unrotated box's top-left corner to yr's bottom-left, its top-right to
				// yr's top-left, and its bottom-left to yr's bottom-right, turning the text 90
				// degrees so it reads bottom to top; the container restores the previous
				// transform.
				Matrix trans = new Matrix(translate, new PointF[] { new PointF(yr.Left, yr.Bottom), new PointF(yr.Left, yr.Top), new PointF(yr.Right, yr.Bottom) });
				g.Transform = trans;
				g.DrawString(_YLabel, _Settings.AxisLabelFont, _Settings.AxisLabelBrush, translate, sf);
				g.EndContainer(c);

			}
			inner = new RectangleF(area.Left + ys.Height + _Settings.DefaultMargin, area.Top, area.Width - ys.Height - _Settings.DefaultMargin, area.Height - xs.Height - _Settings.DefaultMargin);
			return inner;		
		}
		/// <summary>
		/// Draws the Y value labels right-aligned at the major positions, starting at index 1 so
		/// zero gets no label, and draws every _XStep-th X label centered under its position.
		/// Returns the grid rectangle from the computed fields, or the input unchanged when the
		/// grid has no size.
		/// </summary>
		private RectangleF DrawInnerAxisLabels(Graphics g, RectangleF outerGrid)
        {
            RectangleF grid = outerGrid;
            if (_GridHeight > 0 && _GridWidth > 0)
            {
                #region y label
                StringFormat sf = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.LineLimit);
                
                sf.Alignment = StringAlignment.Far;
                for (int i = 1; i < _YMajorIncrementCount; i++)
                {
                    RectangleF r = new RectangleF(outerGrid.Left, _YLabelPositions[i] - (_LabelHeight / 2), _YLabelWidth, _LabelHeight);
                    g.DrawString(_YLabelTexts[i], _Settings.ValueLabelFont, _Settings.ValueLabelBrush, r, sf);
                }
                #endregion
                #region x label
                StringFormat sf2 = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.LineLimit);
                sf2.Alignment = StringAlignment.Center;
                sf2.Trimming = StringTrimming.None;

                for (int i = 0; i < _XLabels.Count; i += _XStep)
                {
                    // A 2000-pixel box centered on the tick, used with center alignment and
                    // NoWrap, lets a long label spread both ways without wrapping.
                    RectangleF r = new RectangleF(_XLabelPositions[i] - 1000, outerGrid.Bottom - _XLabelHeight, 2000, _XLabelHeight);
                    string label = _XLabels[i].Label ?? string.Empty;
                    g.DrawString(label, _Settings.ValueLabelFont, _Settings.ValueLabelBrush, r, sf2);
                }
				#endregion
				grid = new RectangleF(_GridLeft, _GridBottom - _GridHeight, _GridWidth, _GridHeight);
            }
			return grid;
        }
		/// <summary>
		/// Fills the back panel, which sits ThreeDDepth right and up from the front rectangle, and
		/// draws the zones on it. It then fills the left wall with the shade brush and the floor
		/// with the light brush, and outlines the front edges, the back panel and the connecting
		/// diagonals.
		/// </summary>
		private void DrawGridSkeleton(Graphics g, RectangleF grid)
        {
			RectangleF gridShadow = new RectangleF(grid.Left + _Settings.ThreeDDepth, grid.Top - _Settings.ThreeDDepth, grid.Width, grid.Height);
			g.FillRectangle(_Settings.GridBackgroundBrush, gridShadow);
			DrawZones(g, grid);
			//draw shade
			g.FillPolygon(_Settings.ShadeBrush, new PointF[] { new PointF(grid.Left, grid.Top), new PointF(grid.Left, grid.Bottom), new PointF(gridShadow.Left, gridShadow.Bottom), new PointF(gridShadow.Left, gridShadow.Top) });
			//draw light
			g.FillPolygon(_Settings.LightBrush, new PointF[] { new PointF(grid.Left, grid.Bottom), new PointF(grid.Right, grid.Bottom), new PointF(gridShadow.Right, gridShadow.Bottom), new PointF(gridShadow.Left, gridShadow.Bottom) });
			//draw lines
			g.DrawLine(_Settings.GridEdgePen, grid.Left, grid.Top, grid.Left, grid.Bottom);
			g.DrawLine(_Settings.GridEdgePen, grid.Left, grid.Bottom, grid.Right, grid.Bottom);
			g.DrawLine(_Settings.GridEdgePen, gridShadow.Left, gridShadow.Top, gridShadow.Left, gridShadow.Bottom);
			g.DrawLine(_Settings.GridEdgePen, gridShadow.Left, gridShadow.Bottom, gridShadow.Right, gridShadow.Bottom);
			g.DrawLine(_Settings.GridEdgePen, gridShadow.Left, gridShadow.Top, gridShadow.Right, gridShadow.Top);
			g.DrawLine(_Settings.GridEdgePen, gridShadow.Right, gridShadow.Top, gridShadow.Right, gridShadow.Bottom);
			g.DrawLine(_Settings.GridEdgePen, grid.Left, grid.Top, gridShadow.Left, gridShadow.Top);
			g.DrawLine(_Settings.GridEdgePen, grid.Left, grid.Bottom, gridShadow.Left, gridShadow.Bottom);
			g.DrawLine(_Settings.GridEdgePen, grid.Right, grid.Bottom, gridShadow.Right, gridShadow.Bottom);
        }
		/// <summary>
		/// Draws a horizontal line at each minor step strictly above zero, across the back panel,
		/// plus a diagonal down to the front left edge. Every _YMinorIncrementsPerMajor-th line
		/// uses the major pen: with a major step of 20 and 4 minors per major the minor step is 5,
		/// so i = 4 draws the line at 20 in the major pen.
		/// </summary>
		private void DrawYLines(Graphics g, RectangleF grid)
        {
			RectangleF gridShadow = new RectangleF(grid.Left + _Settings.ThreeDDepth, grid.Top - _Settings.ThreeDDepth, grid.Width, grid.Height);
			double yl = 0;
			float y = 0;
			for (int i = 1; i < _YMinorIncrementCount; i++)
			{
				yl = i * _YMinorIncrement;
				y = _GridBottom - (float)(yl * _GridHeight / _MaxY);
				Pen p = i % _YMinorIncrementsPerMajor == 0 ? _Settings.MajorLinePen : _Settings.MinorLinePen;
				g.DrawLine(p, gridShadow.Left, y - _Settings.ThreeDDepth, gridShadow.Right, y - _Settings.ThreeDDepth);
				g.DrawLine(p, gridShadow.Left, y - _Settings.ThreeDDepth, grid.Left, y);
			}
        }
		/// <summary>
		/// Draws a vertical line at every X label position; indexes that are multiples of _XStep,
		/// which are the ones that get labels, use the major pen.
		/// </summary>
		private void DrawXLines(Graphics g, RectangleF grid)
        {
			RectangleF gridShadow = new RectangleF(grid.Left + _Settings.ThreeDDepth, grid.Top - _Settings.ThreeDDepth, grid.Width, grid.Height);
			float x = 0;
			for (int i = 0; i < _XLabelPositions.Length; i++)
			{
				x = _XLabelPositions[i];
				Pen p = i % _XStep == 0 ? _Settings.MajorLinePen : _Settings.MinorLinePen;
				g.DrawLine(p, x + _Settings.ThreeDDepth, gridShadow.Bottom, x + _Settings.ThreeDDepth, gridShadow.Top);
				g.DrawLine(p, x + _Settings.ThreeDDepth, gridShadow.Bottom, x, grid.Bottom);
			}
		}
		/// <summary>
		/// Y ticks stick out left of the grid at each major step above zero; X ticks hang below the
		/// grid at every label position, both GridMargin long. The y variable is reused for the X
		/// coordinate in the second loop.
		/// </summary>
		private void DrawTicks(Graphics g, RectangleF grid)
        {
			Pen p = _Settings.MajorLinePen;
			double yl = 0;
			float y = 0;
			for (int i = 1; i < _YMajorIncrementCount; i++)
			{
				yl = i * _YMajorIncrement;
				y = _GridBottom - (float)(yl * _GridHeight / _MaxY);
				g.DrawLine(p, grid.Left, y, grid.Left - _Settings.GridMargin, y);
			}
			for(int i=0; i < _XLabelPositions.Length; i++)
			{
				y = _XLabelPositions[i];
				g.DrawLine(p, y, grid.Bottom, y, grid.Bottom + _Settings.GridMargin);
			}
		}
		private void CalculateGridValues(Graphics g, RectangleF outerGrid, double maxY)
        {
			// When the subclass reports no data, none of the layout below is computed.
			GetXRange(out _XStartValue, out _XEndValue, out _IntegerCentered, out _NoData);
			if(_NoData)
			{
				return;
			}
            // For example, a largest value of 0.3 with _MinimumMaximum 1 gives an axis top of 1.
            _MaxY = Math.Max(1, Math.Max(_MinimumMaximum, maxY));
			
			#region y ticks
			_LabelHeight = g.MeasureString("0", _Settings.ValueLabelFont).Height;
			_XLabelHeight = _LabelHeight;
        
			// The bottom leaves room for one row of X labels plus the tick length, and the height
			// also loses ThreeDDepth because the back panel rises above the front.
			_GridBottom = outerGrid.Bottom - _XLabelHeight - _Settings.GridMargin;
			_GridHeight = _GridBottom - outerGrid.Top - _Settings.ThreeDDepth;
			// Passes the data top, the pixel height and a minimum spacing of 1.5 label heights;
			// receives the major step, the label decimal places and the number of minor steps per
			// major.
			ChartUtils.GetNiceIncrement(_MaxY,
				_GridHeight, _LabelHeight * 1.5f, _Settings.IntegerValuesOnly,
				out _YMajorIncrement,
				out _YLabelDecimalPlaces,
				out _YMinorIncrementsPerMajor);
			_YLabelFormat = ChartUtils.GetNumericFormat(_Settings.IsCurrency, _YLabelDecimalPlaces);
			// The small nudge keeps an exact fit inclusive: 100 / 20 gives ceil(5.0001) = 6
			// entries, labels 0 to 100, while 90 / 20 gives 5 entries, labels 0 to 80.
			_YMajorIncrementCount = (int)Math.Ceiling(_MaxY / _YMajorIncrement + 0.0001);
			_YMinorIncrement = _YMajorIncrement / _YMinorIncrementsPerMajor;
			_YMinorIncrementCount = (int)Math.Ceiling(_MaxY / _YMinorIncrement + 0.0001);
			_YLabelPositions = new float[_YMajorIncrementCount];
			double yLabelVal = 0;
			for (int i = 0; i < _YMajorIncrementCount; i++)
			{
				yLabelVal = i * _YMajorIncrement;
				// Worked example: with _GridBottom 300, _GridHeight 200 and _MaxY 100, the value
				// 40 sits at 300 - 80 = 220.
				_YLabelPositions[i] = (float)(_GridBottom - yLabelVal * _GridHeight / _MaxY);
			}

			_YLabelTexts = new List<string>();
			for (int i = 0; i < _YMajorIncrementCount; i++)
			{
				// Formats with the system's configured culture, using the currency or decimal
				// format chosen above.
				string t = string.Format(Core.ServerApplication.SysConfig.Culture, _YLabelFormat, i * _YMajorIncrement);
				_YLabelTexts.Add(t);
			}
			
			// The widest Y label sets the width of the left label column, which shifts _GridLeft.
			_YLabelWidth = 0;
			foreach (string t in _YLabelTexts)
			{
				SizeF s = g.MeasureString(t, _Settings.ValueLabelFont);
				_YLabelWidth = Math.Max(_YLabelWidth, s.Width);
			}

			// Each zone label is measured wrapped to a sixth of the area's width; the widest one
			// reserves a strip at the right edge.
			_ZoneLabelWidth = 0;
            foreach (Zone z in Zones)
            {
                SizeF zs = g.MeasureString(z.Label, _Settings.ValueLabelFont, (int)(outerGrid.Width/6));
                _ZoneLabelWidth = Math.Max(zs.Width,_ZoneLabelWidth);
            }
			_ZoneLabelLeft = outerGrid.Right - _ZoneLabelWidth;
			_GridLeft = outerGrid.Left + _YLabelWidth + _Settings.GridMargin;
			// The grid width excludes the Y label column, the tick margin, the 3D offset,
			// DefaultMargin and the zone label strip.
			_GridWidth = outerGrid.Right - _GridLeft - _Settings.ThreeDDepth - _Settings.DefaultMargin - _ZoneLabelWidth;

			#endregion
			#region x ticks
			float innerWidth = _GridWidth - 2 * _Settings.GridInnerMargin;
            // Equals _GridLeft + GridInnerMargin, the same base that CalculateXPosition uses.
            float origin = outerGrid.Left + _Settings.GridInnerMargin + _YLabelWidth + _Settings.GridMargin;
			// A range below one unit is treated as one. For example, start 0, end 10 and an inner
			// width of 400 give 40 pixels per unit.
			_XPixelsPerUnit = (float)(innerWidth / Math.Max(1, _XEndValue - _XStartValue));
			_XLabels = GetXLabels(innerWidth);
			_XLabelPositions = new float[_XLabels.Count];
			double x = 0;
			for (int i = 0; i < _XLabels.Count; i++)
			{
				x = _XLabels[i].Value;
				_XLabelPositions[i] = (float)(origin + _XPixelsPerUnit * (x - _XStartValue));
				// Centers each integer value in its one-unit slot: x = 3 lands 120 + 20 = 140
				// pixels from the origin.
				if (_IntegerCentered)
				{
					_XLabelPositions[i] += _XPixelsPerUnit / 2;
				}
			}

			float largestWidth = 0;
			if(_XLabels != null)
			{
				foreach (XLabelItem i in _XLabels)
				{
					string label = i.Label;
					if (label != null)
					{
						SizeF s1 = g.MeasureString(label, _Settings.ValueLabelFont);
						largestWidth = Math.Max(largestWidth, s1.Width);
					}
				}
			}
			// Finds the smallest step whose spacing fits the widest label. With an inner width of
			// 400 and 20 labels the spacing is 20, so a widest label of 45 gives step 3, since 60
			// >= 45.
			_XStep = 1;
			float spacing = innerWidth / _XLabelPositions.Length;
			while (_XStep <= _XLabelPositions.Length && largestWidth > _XStep * spacing)
			{
				_XStep++;
			}
						
			#endregion

        }
		/// <summary>
		/// Sorts a copy of the zones by Start. Each band runs from its start up to the next zone's
		/// start, or to _MaxY for the last zone, and is filled at ZoneOpacity on the back panel. A
		/// zone's label is centered vertically on its start line in the right strip, and a zone
		/// with an empty Color gets no fill.
		/// </summary>
		private void DrawZones(Graphics g, RectangleF gridFront)
		{
            List<Zone> sortZones = new List<Zone>(Zones);
            sortZones.Sort(delegate(Zone a, Zone b)
            {
                return a.Start.CompareTo(b.Start);
            });
            double prevStart = 0;
            double start = 0;
            float yTop = 0;
            float yBottom = 0;
            for (int i = 0; i < sortZones.Count; i++)
            {
				start = sortZones[i].Start;
                prevStart = i + 1 < sortZones.Count ? sortZones[i + 1].Start : _MaxY;
                

                yTop = CalculateYPosition(start);
                yBottom = CalculateYPosition(prevStart);
				Color zc = sortZones[i].Color;
				if (!zc.IsEmpty)
				{
					using (Brush z = new SolidBrush(Color.FromArgb((int)_Settings.ZoneOpacity, zc)))
					{
						// yBottom is the upper edge on screen because larger values map to smaller
						// y, so yTop - yBottom is the positive height.
						RectangleF zoneRec = new RectangleF(gridFront.Left + _Settings.ThreeDDepth, yBottom - _Settings.ThreeDDepth, gridFront.Width, yTop - yBottom);
						g.FillRectangle(z, zoneRec);
					}
				}

				string label = sortZones[i].Label;
				if (label != null && label != string.Empty)
				{
					SizeF labelSize = g.MeasureString(label, _Settings.ValueLabelFont, (int)Math.Ceiling(_ZoneLabelWidth));
					RectangleF labelRec = new RectangleF(_ZoneLabelLeft, yTop - labelSize.Height / 2, _ZoneLabelWidth, labelSize.Height);
					g.DrawString(label, _Settings.ValueLabelFont, _Settings.ValueLabelBrush, labelRec);
				}
			}
		}

		/// <summary>
		/// Order matters: the titles shrink the area before the layout is computed, and the layout
		/// must exist before the value labels, skeleton, lines and items are drawn. The Y top is
		/// raised to cover every zone start and _MinimumMaximum. An area smaller than 15 +
		/// ThreeDDepth stops after the labels, and without data the skeleton is still drawn,
		/// followed by the no-data output.
		/// </summary>
		protected override void DrawInnerChart(Graphics g, RectangleF inner)
		{
			inner = DrawOuterAxisLabels(g, inner);
            double maxY = GetMaxY();
			foreach (Zone item in Zones)
			{
				maxY = Math.Max(item.Start, maxY);
			}
			maxY = Math.Max(maxY, _MinimumMaximum);
            
			CalculateGridValues(g, inner, maxY);
			
			if (inner.Width < 1 || inner.Height < 1)
			{
				return;
			}
			inner = DrawInnerAxisLabels(g, inner);
			if (inner.Width < 15 + _Settings.ThreeDDepth || inner.Height < 15 + _Settings.ThreeDDepth)
			{
				return;
			}
            DrawGridSkeleton(g, inner);
			if (!_NoData)
			{
				DrawTicks(g, inner);
				if (ShowHorizontalLines)
				{
					DrawYLines(g, inner);
				}
				if (ShowVerticalLines)
				{
					DrawXLines(g, inner);
				}
			}
			if (_NoData)
			{
				DrawNoData(g, inner);
			}
			else
			{
				DrawGridItems(g, inner);
			}
		}
        /// <summary>
        /// Copies the axis titles from the global config, sets currency formatting only when the Y
        /// format is Money, and takes the config's MaxValue as the Y minimum top before passing on
        /// to the base class.
        /// </summary>
        public override void DashboardApplyParameters(IDictionary<string, string> parameters, DashboardGaugeUserConfig config, IList<string> queryNames)
        {
            XLabel = config.DashboardGaugeGlobalConfig.XAxisName;
            YLabel = config.DashboardGaugeGlobalConfig.YAxisName;
            AxisFormats yaf = config.DashboardGaugeGlobalConfig.YAxisFormat;
            if (yaf == AxisFormats.Money)
            {
                VisualSettings.IsCurrency = true;
            }
            else
            {
                VisualSettings.IsCurrency = false;
            }
			_MinimumMaximum = config.MaxValue;
            base.DashboardApplyParameters(parameters, config, queryNames);
        }
        #endregion        
 
        

        #endregion

		#region graph utilities
        
        /// <summary>
        /// Scales data units to pixels and clamps negatives to zero: with _GridHeight 200 and _MaxY
        /// 100, a size of 40 gives 80 pixels.
        /// </summary>
        protected float CalculateYSize(double logicalYSize)
        {
            return Math.Max(0, (float)(logicalYSize * _GridHeight / _MaxY));
        }
        /// <summary>
        /// Measured upward from _GridBottom, so a negative value lands on the bottom edge.
        /// </summary>
        protected float CalculateYPosition(double logicalY)
        {
            return _GridBottom - CalculateYSize(logicalY);
        }
        protected float CalculateXSize(double logicalXSize)
        {
            return (float)logicalXSize * _XPixelsPerUnit;
        }
        /// <summary>
        /// Counts from the same origin as the X labels but does not add the half-unit shift used
        /// when _IntegerCentered is set.
        /// </summary>
        protected float CalculateXPosition(double logicalX)
        {
            return _GridLeft + _Settings.GridInnerMargin + CalculateXSize(logicalX - _XStartValue);
        }
		#endregion

    }



 }
