/*
 * Draws a tilted three-dimensional pie: an elliptical top face with one gradient wedge for each
 * positive item, a side wall under the visible front half, wedge outlines and rounded percent
 * labels. OnBeforeDraw first merges the smallest items into one "Other" item, using MinimumPercent
 * and MaximumItems, which dashboard config can set. DrawInnerChart then calls CalculateValues,
 * which sizes the face and fills the angle, fraction and percent arrays; the fill, wall, outline
 * and text methods read those arrays, so they must run after it. Angles are kept in radians in
 * [-π, π) and turned into the degrees the Graphics arc calls take by GetPerspectiveAngle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using Welririx.Core;
using Welririx.Core.ConfigurationNew.Derived.Dashboard;

namespace Welririx.UI.Web.Controls.Charts
{
    [Serializable]
    public class PieChart : LegendedItemChart
    {
        private IList<PieChartItem> _Items;
        public IList<PieChartItem> Items
        {
            get { return _Items; }
        }

        private readonly PieChartVisualSettings _Settings;
        public PieChartVisualSettings VisualSettings
        {
            get { return _Settings; }
        }

        /// <summary>
        /// The face's height-to-width ratio is clamped between these two values by CalculateValues.
        /// </summary>
        private float _MaxAspect = .8F;
        private float _MinAspect = .4F;

        /// <summary>
        /// The following fields are per-draw results rebuilt by CalculateValues. _Angles has Count
        /// + 1 entries, and wedge i runs from _Angles[i] to _Angles[i + 1].
        /// </summary>
        [NonSerialized]
        private double[] _Angles;
        [NonSerialized]
        private RectangleF _Face;
        [NonSerialized]
        private RectangleF _BackFace;
        [NonSerialized]
        private double[] _Fractions;
        [NonSerialized]
        private bool _NoData;
        [NonSerialized]
        private int[] _Percents;

        public PieChart()
            : this(new PieChartItemList(), new PieChartVisualSettings(), "")
        {
        }

        public PieChart(string id)
            : this(new PieChartItemList(), new PieChartVisualSettings(), id)
        {
        }

        /// <summary>
        /// ThreeDDepth of 10 sets how far the back face sits below the top face, which is the
        /// height of the side wall.
        /// </summary>
        private PieChart(PieChartItemList items, PieChartVisualSettings settings, string id)
            : base(items, settings, id)
        {
            _Items = items;
            _Settings = settings;
            _Settings.ThreeDDepth = 10;
        }
        /// <summary>
        /// Keeps the largest items and replaces the rest with one "Other" item whose value is their
        /// positive total, appended at the end of the list. Values 50, 30, 10, 4, 3, 3 with 5%
        /// become 50, 30, 10 and "Other (10)". Values 50, 30, 10, 6, 4 stay unchanged, because a
        /// single small item is never folded on its own.
        /// </summary>
        private void ApplyMinimumWedgePercent(double minimumPercent, int maxWedges)
        {
            // A limit of at least 1 keeps the kept-item count at 0 or more; with a limit of 1,
            // every item goes into "Other" when there are two or more.
            minimumPercent = Math.Min(minimumPercent, 100);
            maxWedges = Math.Max(maxWedges, 1);

            PieChartItem[] original = new PieChartItem[_Items.Count];
            _Items.CopyTo(original, 0);

            double sum = 0;
            foreach (PieChartItem item in original)
            {
                sum += Math.Max(0, item.Value);
            }

            Array.Sort<PieChartItem>(
                original,
                delegate(PieChartItem a, PieChartItem b)
                {
                    int diff = -a.Value.CompareTo(b.Value);
                    if (diff == 0)
                    {
                        // Equal values keep their list order, so the earlier item is kept first.
                        diff = _Items.IndexOf(a).CompareTo(_Items.IndexOf(b));
                    }
                    return diff;
                }
            );

            // At most maxWedges - 1 items are kept, which leaves room for the "Other" wedge, so no
            // more than maxWedges wedges remain.
            int maxIndex = Math.Min(original.Length, maxWedges - 1);
            double minimumValue = sum * minimumPercent / 100;

            for(int i = 0; i < maxIndex; i++)
            {
                if(original[i].Value < minimumValue)
                {
                    maxIndex = i;
                    break;
                }
            }
            if (maxIndex < (original.Length - 1))
            {
                double otherValue = 0;
                for (int i = maxIndex; i < original.Length; i++)
                {
                    otherValue += Math.Max(0, original[i].Value);
                    _Items.Remove(original[i]);
                }
                // The label shows the merged total in the default number format of the current
                // culture.
                Items.Add(new PieChartItem(String.Format("Other ({0})", otherValue), otherValue));
            }
        }

        /// <summary>
        /// CalculateValues must come first, because every call after it reads the face and angle
        /// arrays it fills. Nothing is drawn when the face is under one pixel in either direction,
        /// and percent text is drawn last so it sits on top.
        /// </summary>
        protected override void DrawInnerChart(Graphics g, RectangleF inner)
        {
            CalculateValues(inner);
            if(_Face.Width < 1 || _Face.Height < 1)
            {
                //no space to draw this thing :(
                return;
            }
            if (_NoData)
            {
                DrawNoData(g, inner);
            }
            else
            {
                FillPies(g);
                FillPieEdges(g);
                DrawSkeleton(g, true);
            }
            if (!_NoData && _Settings.ShowPercentText)
            {
                DrawPercentText(g);
            }
        }

        /// <summary>
        /// Ignores the area passed in and uses the face ellipse from CalculateValues, so the
        /// outline and message fit the pie shape.
        /// </summary>
        protected override void DrawNoData(Graphics g, RectangleF area)
        {
            g.DrawEllipse(_Settings.ItemEdgePen, _Face);
            base.DrawNoData(g, _Face);
        }

        /// <summary>
        /// Reads only the first table of the first result set: column 0 is the value, column 1 the
        /// label and column 2 the key. The key falls back to the label, then to empty. Any
        /// exception returns a warning Result with code 34003 and keeps the items added before the
        /// failing row.
        /// </summary>
        public override Result DashboardInitFromDataSet(DataSet[] data)
        {
            try
            {
                Items.Clear();
                foreach (DataRow dr in data[0].Tables[0].Rows)
                {
                    string minorLabel = "";
                    if (dr.ItemArray.Length >= 2)
                    {
                        minorLabel = dr[1].ToString();
                    }

                    int majorLabel;
                    if (dr[0] is DBNull)
                    {
                        majorLabel = 0;
                    }
                    else
                    {
                        // Convert.ToInt32 rounds fractional values to the nearest integer, with
                        // halves going to the even one, so 2.5 becomes 2.
                        majorLabel = Convert.ToInt32(dr[0]);
                    }

                    String key;
                    if (dr.ItemArray.Length >= 3)
                    {
                        key = dr[2].ToString();
                    }
                    else if (dr.ItemArray.Length >= 2)
                    {
                        key = dr[1].ToString();
                    }
                    else
                    {
                        key = "";
                    }

                    // The label gets its value in brackets, so a row of 7 and "North" is labelled
                    // "North (7)".
                    minorLabel = String.Format("{0} ({1})", minorLabel, majorLabel);

                    Items.Add(new PieChartItem(key, minorLabel, majorLabel));

                }
            }
            catch (Exception e)
            {
                return new Result(34003, ResultSeverity.Warning, e);
            }

            return Result.Success;
        }

        public override void DashboardApplyParameters(IDictionary<string, string> parameters, DashboardGaugeUserConfig config, IList<string> queryNames)
        {
            // Stored only here; the settings take effect when OnBeforeDraw merges items.
            _Settings.MinimumPercent = config.MinPercent;
            _Settings.MaximumItems = config.MaxItems;
            base.DashboardApplyParameters(parameters, config, queryNames);
        }

        protected override void OnBeforeDraw()
        {
            // Merging runs before the base step, so the base sees the reduced list.
            ApplyMinimumWedgePercent(_Settings.MinimumPercent, _Settings.MaximumItems);
            base.OnBeforeDraw();
        }

        /// <summary>
        /// The face starts as the full width and the height left after ThreeDDepth and
        /// DefaultMargin, then the larger side is shrunk to fit the clamped ratio. A width of 200
        /// with 130 left gives ratio .65 and a 200 by 130 face; with 40 left the ratio 0.2 clamps
        /// to .4, giving a 100 by 40 face.
        /// </summary>
        private void CalculateValues(RectangleF inner)
        {
            float faceWidth, faceHeight;

            faceWidth = inner.Width;
            faceHeight = inner.Height - _Settings.ThreeDDepth - _Settings.DefaultMargin;

            float faceAspect = faceHeight / faceWidth;
            faceAspect = Math.Max(_MinAspect, Math.Min(_MaxAspect, faceAspect));

            faceHeight = Math.Min(faceHeight, faceWidth * faceAspect);
            faceWidth = Math.Min(faceWidth, faceHeight / faceAspect);

            double sum = 0;
            foreach(PieChartItem item in _Items)
            {
                // Negative values are left out of the total. Only positive wedges are filled, so a
                // negative item takes no share of the angle and draws nothing.
                sum += Math.Max(0, item.Value);
            }
            // With no items, or none above zero, the angle and percent arrays are not rebuilt and
            // only the empty outline is drawn.
            if(sum == 0)
            {
                _NoData = true;
            }
            else
            {
                _NoData = false;
                _Angles = new double[_Items.Count + 1];
                _Fractions = new double[_Items.Count];
                double start = 0;
                _Angles[0] = start;

                double sweep = 0;
                double end = 0;

                // Wedges are laid out from angle 0 in list order. Values 1 and 3 give fractions
                // .25 and .75 and angles 0, π/2 and 2π.
                for(int i = 0; i < _Items.Count; i++)
                {
                    _Fractions[i] = Math.Max(0, _Items[i].Value) / sum;
                    sweep = _Fractions[i] * 2 * Math.PI;
                    end = start + sweep;
                    // Wraps each end angle into [-π, π), so the 2π above becomes 0 and the last
                    // wedge closes at the start.
                    end -= Math.Floor((end + Math.PI) / (2 * Math.PI)) * 2 * Math.PI;
                    _Angles[i + 1] = end;
                    start = end;
                }

                _Percents = CalculatePercents();
            }
            // Centres the face in the width and in the height above the depth and margin; the back
            // face is the same ellipse moved down by ThreeDDepth, and forms the bottom edge of the
            // wall.
            _Face = new RectangleF(
                inner.Left + (inner.Width - faceWidth) / 2,
                inner.Top + (inner.Height - _Settings.ThreeDDepth - _Settings.DefaultMargin - faceHeight) / 2,
                faceWidth, faceHeight
            );
            _BackFace = new RectangleF(
                inner.Left + (inner.Width - faceWidth) / 2,
                inner.Top + (inner.Height - _Settings.ThreeDDepth - _Settings.DefaultMargin - faceHeight) / 2 + _Settings.ThreeDDepth,
                faceWidth, faceHeight
            );
        }

        

        /// <summary>
        /// Uses largest remainders so the shown whole percents add to exactly 100. Each share is
        /// floored, then the items with the biggest fractional parts gain 1 until the total is 100.
        /// Three equal items give 33.33 each, a total of 99, and then 34, 33, 33; among equal
        /// remainders the sort decides which one gains.
        /// </summary>
        private int[] CalculatePercents()
        {
            double sum = 0;
            foreach(PieChartItem item in _Items)
            {
                sum += Math.Max(0, item.Value);
            }
            int[] percents = new int[_Items.Count];
            double[] remainders = new double[_Items.Count];
            int totalPercent = 0;
            double percent = 0;
            int intPercent = 0;
            for(int i = 0; i < _Items.Count; i++)
            {
                percent = Math.Max(0, _Items[i].Value) / sum * 100;
                intPercent = (int)Math.Floor(percent);
                percents[i] = intPercent;
                totalPercent += intPercent;
                remainders[i] = percent - intPercent;
            }
            if (totalPercent < 100)
            {
                int[] sortKey = new int[_Items.Count];
                for (int i = 0; i < _Items.Count; i++) sortKey[i] = i;
                Array.Sort(remainders, sortKey);
                int index = remainders.Length - 1;
                while (totalPercent < 100)
                {
                    percents[sortKey[index--]]++; 
                    totalPercent++;
                }
            }
            return percents;
        }

        /// <summary>
        /// Outlines each wedge on the top face with the item edge pen; a zero-sized wedge comes
        /// back as a 360 degree sweep, so its outline follows the whole face edge.
        /// </summary>
        private void DrawSkeleton(Graphics g, bool front)
        {
            float start, sweep, x0, y0;
            for (int i = 0; i < _Items.Count; i++)
            {
                start = 0;
                sweep = 0;
                x0 = 0;
                y0 = 0;

                GetPerspectiveSweep(_Angles[i], _Angles[i + 1], true, out start, out sweep);
                GetAngleXY(_Angles[i], 1, out x0, out y0);
                if (front)
                {
                    g.DrawPie(_Settings.ItemEdgePen, _Face.Left, _Face.Top, _Face.Width, _Face.Height, start, sweep);
                }
            }
        }

        /// <summary>
        /// The first out value is vertical and the second horizontal; radius is a fraction of the
        /// half axes, so .75 places the point three quarters of the way from the centre to the
        /// edge.
        /// </summary>
        private void GetAngleXY(double angle, float radius, out float y, out float x)
        {
            y = (float)Math.Sin(angle) * _Face.Height / 2F * radius + (_Face.Top + _Face.Bottom) / 2;
            x = (float)Math.Cos(angle) * _Face.Width / 2f * radius + (_Face.Left + _Face.Right) / 2;
        }

        /// <summary>
        /// Fills only positive items with a gradient across the face's bounding box, from the item
        /// colour to its highlight. The click area gets the unconverted angles in degrees, with a
        /// negative sweep moved up by 360: from 135 to -135 gives 90.
        /// </summary>
        private void FillPies(Graphics g)
        {
            float start = 0, sweep = 0, startDeg = 0, sweepDeg = 0;
            for (int i = 0; i < _Items.Count; i++)
            {
                if (_Items[i].Value > 0)
                {
                    start = 0;
                    sweep = 0;
                    GetPerspectiveSweep(_Angles[i], _Angles[i + 1], true, out start, out sweep);
                    Brush itemBrush = new LinearGradientBrush(new PointF(_Face.Left, _Face.Top), new PointF(_Face.Left + _Face.Width, _Face.Top + _Face.Height), _Settings.GetItemColor(i), _Settings.GetItemHighlightColor(i));
                    g.FillPie(itemBrush, _Face.Left, _Face.Top, _Face.Width, _Face.Height, start, sweep);

                    startDeg = (float)(_Angles[i] * 180 / Math.PI);
                    sweepDeg = (float)(_Angles[i + 1] * 180 / Math.PI);

                    sweep = sweepDeg - startDeg;
                    while (sweep < 0) sweep += 360;
                    AddClickArea(ClientArea.CreatePie(_Face.Left, _Face.Top, _Face.Width, _Face.Height, startDeg, sweep, _Items[i].Key, _Items[i].Label, ChartClientId));
                }
            }
        }

        /// <summary>
        /// Walls are drawn only for the part of a wedge with angles between 0 and π, the lower,
        /// front half on screen. A negative start is raised to 0, and a negative end, or one that
        /// wraps below the start, is raised to π. The path goes down at the start, along the back
        /// face arc, up at the end and back along the top face arc.
        /// </summary>
        private void FillPieEdges(Graphics g)
        {
            for (int i = 0; i < _Items.Count; i++)
            {
                if (_Items[i].Value > 0)
                {
                    //draw wall piece
                    if (_Angles[i] > 0 || _Angles[i + 1] > 0 || _Angles[i] > _Angles[i + 1])
                    {
                        double start = Math.Max(_Angles[i], 0);
                        double end = _Angles[i + 1] < 0 ? Math.PI : _Angles[i + 1];
                        if (start > 0 && end < start)
                        {
                            end = Math.PI;
                        }

                        float startPerspective, sweepPerspective;
                        GetPerspectiveSweep(start, end, true, out startPerspective, out sweepPerspective);

                        float wallTopY0 = (float)Math.Sin(start) * _Face.Height  / 2F + (_Face.Top + _Face.Bottom) / 2;
                        float wallTopX0 = (float)Math.Cos(start) * _Face.Width  / 2F + (_Face.Left + _Face.Right) / 2;
                        float wallTopY1 = (float)Math.Sin(end) * _Face.Height  / 2F + (_Face.Top + _Face.Bottom) / 2;
                        float wallTopX1 = (float)Math.Cos(end) * _Face.Width  / 2F + (_Face.Left + _Face.Right) / 2;

                        GraphicsPath wallPath = new GraphicsPath();

                        wallPath.AddLine(wallTopX0, wallTopY0, wallTopX0, wallTopY0 + _Settings.ThreeDDepth);
                        wallPath.AddArc(_BackFace, startPerspective, sweepPerspective);
                        wallPath.AddLine(wallTopX1, wallTopY1 + _Settings.ThreeDDepth, wallTopX1, wallTopY1);
                        wallPath.AddArc(_Face, startPerspective + sweepPerspective, -sweepPerspective);
                        g.FillPath(_Settings.GetItemBrush(i), wallPath);
                    }
                }
            }
        }

        private void DrawShadeGradients(Graphics g)
        {
            GraphicsPath shadePath = new GraphicsPath();
            shadePath.AddLine(_Face.Right, (_Face.Top + _Face.Bottom) / 2, _BackFace.Right, (_BackFace.Top + _BackFace.Bottom) / 2);
            shadePath.AddArc(_BackFace, 0, 180);
            shadePath.AddLine(_BackFace.Left, (_BackFace.Top + _Face.Bottom) / 2, _Face.Left, (_Face.Top + _BackFace.Bottom) / 2);
            shadePath.AddArc(_Face, 180, -180);

            Brush shadeBrush = new LinearGradientBrush(new PointF(_Face.Left, 0), new PointF(_Face.Right, 0), _Settings.LightColor, _Settings.ShadeColor);
            g.FillPath(shadeBrush, shadePath);

            Brush topBrush = new LinearGradientBrush(new PointF(0, _Face.Top), new PointF(0, _Face.Bottom), _Settings.LightColor, _Settings.ShadeColor);
            g.FillEllipse(topBrush, _Face);
        }

        /// <summary>
        /// Converts both ends, then reduces the sweep to [0, 360): from 350 to 10 clockwise gives
        /// -340 + 360 = 20. A zero sweep becomes 360, so a single item, whose end wraps back to its
        /// start, fills the whole face.
        /// </summary>
        private void GetPerspectiveSweep(double startRadians, double endRadians, bool clockwise, out float start, out float sweep)
        {
            start = GetPerspectiveAngle(startRadians);
            float end = GetPerspectiveAngle(endRadians);
            sweep = clockwise ? end - start : start - end;
            sweep = (float)(sweep - Math.Floor((double)(sweep / 360F)) * 360);
            if (sweep == 0)
            {
                sweep = 360F;
            }
        }

        /// <summary>
        /// Takes the angle used to place a point on the face, as GetAngleXY does, and returns the
        /// direction of that point from the centre in degrees in [0, 360). On a 200 by 100 face, 45
        /// degrees becomes Atan(0.5), about 26.57.
        /// </summary>
        private float GetPerspectiveAngle(double angle)
        {
            double perspectiveAngleRadians = Math.Atan2(_Face.Height * Math.Sin(angle), _Face.Width * Math.Cos(angle));
            double perspectiveAngleDegrees = perspectiveAngleRadians * 180 / Math.PI;
            double actualAngleDegrees = perspectiveAngleDegrees - Math.Floor(perspectiveAngleDegrees / 360) * 360;
            return (float)actualAngleDegrees;
        }

        /// <summary>
        /// Labels only wedges above 5% of the positive total, at three quarters of the radius along
        /// the wedge's middle angle, in a colour that contrasts with the wedge.
        /// </summary>
        private void DrawPercentText(Graphics g)
        {
            for (int i = 0; i < _Items.Count; i++)
            {
                if (_Fractions[i] > .05)
                {
                    string percentStr = String.Format("{0:0}%", _Percents[i]);
                    Color textColor = ChartUtils.GetContrastingColor(_Settings.GetItemColor(i));
                    Brush textBrush = new SolidBrush(textColor);
                    SizeF textSize = g.MeasureString(percentStr, _Settings.DirectItemLabelFont);
                    double middleAngle = 0;
                    if (_Angles[i + 1] > _Angles[i])
                    {
                        middleAngle = (_Angles[i] + _Angles[i + 1]) / 2;
                    }
                    else
                    {
                        // A wedge that wraps past π has its end below its start, so 2π is added:
                        // 3π/4 to -3π/4 gives a middle of π, the left edge.
                        middleAngle = (_Angles[i] + _Angles[i + 1] + 2 * Math.PI) / 2;
                    }
                    float textCenterY = 0, textCenterX = 0;
                    GetAngleXY(middleAngle, .75F, out textCenterY, out textCenterX);
                    g.DrawString(percentStr, _Settings.DirectItemLabelFont, textBrush, textCenterX - textSize.Width / 2, textCenterY - textSize.Height / 2);
                    textBrush.Dispose();
                }
            }
        }

        /// <summary>
        /// Value can be negative; such items count as zero in every total and are not filled.
        /// </summary>
        [Serializable]
        public class PieChartItem : ItemChart.ItemChartItem
        {
            private double _Value;
            public double Value
            {
                get { return _Value; }
                set { _Value = value; }
            }

            public PieChartItem(string key, string label, double value)
                : base(key, label)
            {
                _Value = value;
            }

            public PieChartItem(string label, double value) : base(label)
            {
                _Value = value;
            }

            public PieChartItem()
            {
            }
        }

        [Serializable]
        private class PieChartItemList : DerivedItemList<PieChartItem>
        {
        }

        /// <summary>
        /// Defaults show percent text, allow at most 10 wedges including "Other" and merge items
        /// under 5% of the total.
        /// </summary>
        [Serializable]
        public class PieChartVisualSettings : LegendedItemChartVisualSettings
        {
            private bool _ShowPercentText = true;
            public bool ShowPercentText
            {
                get { return _ShowPercentText; }
                set { _ShowPercentText = value; }
            }

            private int _MaximumItems = 10;
            public int MaximumItems
            {
                get { return _MaximumItems; }
                set { _MaximumItems = value; }
            }

            private double _MinimumPercent = 5;
            public double MinimumPercent
            {
                get { return _MinimumPercent; }
                set { _MinimumPercent = value; }
            }
        }
    }
}
