/*
 * Draws a condition line chart for a linear asset viewer. Callers register condition indexes (name
 * and value range) and their measured segments under an index key, plus inspection types and dated
 * inspections, which go to the base feature rows. Before drawing, SortLines caches the lines in
 * registration order, and each line's segments are sorted by date and rebuilt through a
 * ContiguousIntervalManager. Each line then becomes absolutely positioned panels: horizontal value
 * grid lines, a vertical distance grid, and stepped segments. The headers draw a legend table and
 * labelled grids from the same sorted cache. All Add calls must come before rendering, and the
 * base lineage range sets the horizontal scale.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Welririx.Core.Configuration;
namespace Welririx.UI.Web.Controls.LinearAsset
{
	public abstract class LinearAssetConditionViewer : LinearAssetViewer
	{
		/// <summary>
		/// One chart line: its value range, colour, legend name and its list of segments. It sorts
		/// by SortOrder, and enumerating it yields the segments.
		/// </summary>
		private class ConditionLine : IEnumerable, IComparable
		{
			private int m_LogicalTop;
			private int m_LogicalBottom;
			private Color m_Color;
			private string m_DisplayName;
			private ArrayList m_Segments;
			private int m_SortOrder;

			private readonly string m_ConditionIndexId;

			/// <summary>
			/// The min and max arguments are swapped if needed, so MaxValue starts at or above
			/// MinValue.
			/// </summary>
			internal ConditionLine(string conditionIndexId, string displayName, int minValue, int maxValue, Color color)
			{
				m_LogicalTop = Math.Max(maxValue, minValue);
				m_LogicalBottom = Math.Min(minValue, maxValue);
				m_Color = color;
				m_DisplayName = displayName;
				m_Segments = new ArrayList();
				m_ConditionIndexId = conditionIndexId;
			}

			internal string DisplayName
			{
				get { return m_DisplayName; }
				set
				{
					m_DisplayName = value;
				}
			}

			internal Color Color
			{
				get { return m_Color; }
				set
				{
					m_Color = value;
				}
			}

			internal int MaxValue
			{
				get
				{
					return m_LogicalTop;
				}
				set
				{
					m_LogicalTop = value;
				}
			}

			internal int MinValue
			{
				get
				{
					return m_LogicalBottom;
				}
				set
				{
					m_LogicalBottom = value;
				}
			}

			public IEnumerator GetEnumerator()
			{
				return m_Segments.GetEnumerator();
			}

			internal void AddSegment(ConditionIndexData segment)
			{
				m_Segments.Add(segment);
			}

			/// <summary>
			/// Sorts the segments by date and inserts them into the interval manager oldest first.
			/// The list is then rebuilt from the intervals the manager yields, each keeping its
			/// linked segment's value and date but taking the interval's bounds. Intervals whose
			/// linked object is not a segment are dropped.
			/// </summary>
			internal void ResolveOverlaps()
			{
				m_Segments.Sort();

				ContiguousIntervalManager mgr = new ContiguousIntervalManager();
				foreach (ConditionIndexData data in m_Segments)
				{
					mgr.Insert(data, data.BeginLineage, data.EndLineage);
				}

				m_Segments.Clear();

				foreach (IContiguousInterval interval in mgr)
				{
					ConditionIndexData data = interval.LinkedObject as ConditionIndexData;
					if (data != null)
					{
						ConditionIndexData toadd = new ConditionIndexData(interval.Begin, interval.End, data.Value, data.Date);
						m_Segments.Add(toadd);
					}
				}
			}

			#region IComparable Members

			internal int SortOrder
			{
				get
				{
					return m_SortOrder;
				}
				set
				{
					m_SortOrder = value;
				}
			}

			internal string ConditionIndexId
			{
				get { return m_ConditionIndexId; }
			}

			/// <summary>
			/// A null argument sorts before this line, and an object of any other type throws, so
			/// Array.Sort on a mixed array fails.
			/// </summary>
			public int CompareTo(object obj)
			{
				if (obj == null)
				{
					return 1;
				}

				Type objType = obj.GetType();
				if (this.GetType().IsAssignableFrom(objType))
				{
					return m_SortOrder.CompareTo(((ConditionLine)obj).m_SortOrder);
				}
				else
				{
					throw new ArgumentException("These types cannot be compared");
				}
			}
			#endregion
		}

		/// <summary>
		/// One measured value over a lineage span with the date it was taken. The constructor
		/// orders the span, so BeginLineage is never above EndLineage. Instances compare by Date,
		/// so sorting puts the oldest first.
		/// </summary>
		private class ConditionIndexData : IComparable
		{
			private readonly double m_BeginLineage;
			private readonly double m_EndLineage;
			private readonly double m_Value;
			private DateTime m_Date;

			internal ConditionIndexData(double beginLineage, double endLineage, double value, DateTime date)
			{
				m_BeginLineage = Math.Min(beginLineage, endLineage);
				m_EndLineage = Math.Max(endLineage, beginLineage);
				m_Value = value;
				m_Date = date;
			}

			internal double BeginLineage
			{
				get
				{
					return m_BeginLineage;
				}
			}

			internal double EndLineage
			{
				get
				{
					return m_EndLineage;
				}
			}

			internal double Value
			{
				get
				{
					return m_Value;
				}
			}

			#region IComparable Members

			public DateTime Date
			{
				get
				{
					return m_Date;
				}
			}

			public int CompareTo(object obj)
			{
				ConditionIndexData other = obj as ConditionIndexData;
				if (obj == null)
					return 1;
				else
					return this.Date.CompareTo(other.Date);
			}

			#endregion
		}

		/// <summary>
		/// Legend and line colours, picked by registration order and cycled once all six are used.
		/// </summary>
		private static readonly Color[] defaultColors =
		{
			Color.FromArgb(0xA6C6F6),
			Color.FromArgb(0xF2B2B6),
			Color.FromArgb(0xB6E4B4),
			Color.FromArgb(0xCFE8B0),
			Color.FromArgb(0xFFE8B2),
			Color.FromArgb(0xADDFFC),
		};

		/// <summary>
		/// Lines keyed by condition index id; GetConditionLine creates entries on demand.
		/// </summary>
		private IDictionary m_Lines;
		/// <summary>
		/// Lines in SortOrder order; null means the cache must be rebuilt by SortLines.
		/// </summary>
		private ConditionLine[] m_LinesSorted;
		/// <summary>
		/// Counts registered indexes; gives each one its sort position and palette slot.
		/// </summary>
		private int sortOrder;

		public LinearAssetConditionViewer()
		{
			m_Lines = new Hashtable();
		}

		/// <summary>
		/// Registering a key again keeps its segments but gives it a new sort position and colour.
		/// The third registration, for example, gets SortOrder 2 and the third palette colour.
		/// </summary>
		public void AddConditionIndex(string conditionIndexKey,
			string displayName, int lowValue, int highValue)
		{
			ConditionLine line = GetConditionLine(conditionIndexKey);
			line.DisplayName = displayName;
			line.MinValue = Math.Min(lowValue, highValue);
			line.MaxValue = Math.Max(lowValue, highValue);
			line.Color = GetDefaultColor(sortOrder);
			line.SortOrder = sortOrder++;

			// Reset the sorted array
			m_LinesSorted = null;
		}

		/// <summary>
		/// Data may arrive before its index is registered; the line is then created with defaults
		/// and filled in later.
		/// </summary>
		public void AddConditionIndexData(string conditionIndexKey,
			double beginLineage, double endLineage, double value, DateTime date)
		{
			ConditionLine line = GetConditionLine(conditionIndexKey);
			line.AddSegment(new ConditionIndexData(beginLineage, endLineage, value, date));
		}

		public void AddInspectionType(string inspectionTypeKey, string displayName, FeatureRowType featType)
		{
			AddFeatureRow(inspectionTypeKey, displayName, featType);
		}

		/// <summary>
		/// Two inspections of the same type on the same day share one subrow. For example, entries
		/// at 09:00 and 15:45 both truncate to midnight and give the same Ticks key.
		/// </summary>
		public void AddInspection(string inspectionTypeKey, string inspectionKey, DateTime date,
			double beginLineage, double endLineage, string displayValue)
		{
			// Truncate out the hours and minutes
			date = new DateTime(date.Year, date.Month, date.Day);

			// Use Ticks as the key
			string dateKey = date.Ticks.ToString();

			AddFeatureSubrow(inspectionTypeKey, dateKey, date.ToShortDateString(), date);
			AddFeature(inspectionTypeKey, dateKey, inspectionKey, beginLineage, endLineage, displayValue,
				System.Drawing.Color.Empty);
		}



		/// <summary>
		/// Both overloads pass their arguments unchanged to the base AddMenuCommand.
		/// </summary>
		public new void AddMenuCommand(string inspectionTypeKey, bool inspectionsOnly, string displayName,
			string ruleId, int accessId, int sortOrder)
		{
			base.AddMenuCommand(inspectionTypeKey, inspectionsOnly, displayName, ruleId, accessId, sortOrder);
		}

		public new void AddMenuCommand(bool inspectionsOnly, string displayName,
			string ruleId, int accessId, int sortOrder)
		{
			base.AddMenuCommand(inspectionsOnly, displayName, ruleId, accessId, sortOrder);
		}

		/// <summary>
		/// A missing key gets a placeholder line with range 0–100 and SortOrder int.MaxValue, so
		/// until AddConditionIndex runs for it, it sorts after every registered line.
		/// </summary>
		private ConditionLine GetConditionLine(string conditionIndexId)
		{
			ConditionLine line = m_Lines[conditionIndexId] as ConditionLine;
			if (line == null)
			{
				m_Lines[conditionIndexId] = line = new ConditionLine(conditionIndexId, "", 0, 100, Color.Black);
				line.SortOrder = int.MaxValue;
			}

			return line;
		}

		/// <summary>
		/// Wraps the index into the palette: index 7 gives 7 % 6 = 1, the second colour.
		/// </summary>
		private static Color GetDefaultColor(int index)
		{
			int bandOffset = index % defaultColors.Length;

			Color result = defaultColors[bandOffset];

			return result;
		}

		private void SortLines()
		{
			if (m_LinesSorted == null)
			{
				m_LinesSorted = new ConditionLine[m_Lines.Count];
				m_Lines.Values.CopyTo(m_LinesSorted, 0);
				Array.Sort(m_LinesSorted);
			}
		}

		/// <summary>
		/// Draws one horizontal 1-px panel per grid value over the line's range, inside a full-size
		/// panel tagged with the line's id. Values map to pixels as in RenderSchematic. With
		/// SchematicHeight 202 and range 0–100, the multiplier is 200 / 100 = 2 px per unit, and
		/// the value 50 lands at 202 − 100 − 2 = 100px.
		/// </summary>
		private void RenderGridLines(Control outer, ConditionLine line, bool showLabels)
		{
			int min = Math.Min(line.MinValue, line.MaxValue);
			int max = Math.Max(line.MinValue, line.MaxValue);

			double heightToValMultiplier = (SchematicHeight - 2) / ((double)max - (double)min);

			Panel gridOuter = new Panel();
			outer.Controls.Add(gridOuter);
			gridOuter.Style[HtmlTextWriterStyle.Position] = "absolute";
			gridOuter.Style[HtmlTextWriterStyle.Top] = "0px";
			gridOuter.Style[HtmlTextWriterStyle.Left] = "0px";
			gridOuter.Style[HtmlTextWriterStyle.Width] = "100%";
			gridOuter.Style[HtmlTextWriterStyle.Height] = "100%";
			gridOuter.CssClass = "InactiveConditionGrid";
			gridOuter.Attributes["LineChartKey"] = line.ConditionIndexId;
			gridOuter.Attributes["IsGridPanel"] = "true";
			gridOuter.Style[HtmlTextWriterStyle.Overflow] = "hidden";

			// The value span covered by about 30 pixels, which ChooseNiceInterval turns into a
			// grid step. For range 0–100 on 200 usable pixels this is 100 / (200 / 30) = 15.
			double pixelsPerInspectPoint = (max - min) / ((SchematicHeight - 2) / 30.0);
			double chosenMinInterval, chosenMaxInterval;
			int numberOfDecimals;

			MiscUtils.ChooseNiceInterval(pixelsPerInspectPoint, out chosenMinInterval, out chosenMaxInterval,
				out numberOfDecimals, true);

			// Rounds min down to a multiple of the step: min 7 with step 10 starts at 0. Lines
			// below min fall past the bottom and are clipped by the hidden overflow.
			int startPoint = (int)(chosenMinInterval * Math.Floor((double)min / chosenMinInterval));

			for (int i = startPoint; i <= max; i += (int)chosenMinInterval)
			{
				int pixelValue = (int)(SchematicHeight - ((i - min) * heightToValMultiplier)) - 2;

				Panel div = new Panel();
				div.Style[HtmlTextWriterStyle.Position] = "absolute";
				div.Style[HtmlTextWriterStyle.Top] = pixelValue + "px";
				div.Style[HtmlTextWriterStyle.Left] = "0px";
				div.Style[HtmlTextWriterStyle.Width] = "100%";
				div.Style[HtmlTextWriterStyle.Height] = "1px";
				div.CssClass = "ConditionChartGrid";

				if (showLabels)
				{
					div.Controls.Add(new LiteralControl(i.ToString()));
				}

				gridOuter.Controls.Add(div);
			}
		}

		/// <summary>
		/// Draws vertical grid panels at round distance values across the viewed lineage span.
		/// Those values are in the top ruler's unit when top markers are hidden, else the bottom
		/// ruler's unit when bottom markers are hidden, else the neutral unit.
		/// </summary>
		private void RenderVerticalGridLines(int width, Control outer)
		{
			LinearUnit unitToConvertTo = null;
			if (unitToConvertTo == null && !ShowTopDistanceMarkers)
				unitToConvertTo = TopLineageRulerUnit;
			if (unitToConvertTo == null && !ShowBottomDistanceMarkers)
				unitToConvertTo = BottomLineageRulerUnit;
			if (unitToConvertTo == null)
				unitToConvertTo = this.NeutralUnit;

			double localBegin = UnitOfMeasure.Convert(m_BeginLineage, m_NeutralUnit, unitToConvertTo);
			double localEnd = UnitOfMeasure.Convert(m_EndLineage, m_NeutralUnit, unitToConvertTo);

			// The distance covered by 100 pixels. For example, a width of 500 over a span of 2000
			// gives 400.
			double distRange = 100.0 / width * (localEnd - localBegin);
			double minInterval, maxInterval;
			int numDecimals;

			MiscUtils.ChooseNiceInterval(distRange, out minInterval, out maxInterval, out numDecimals);

			// The first grid value at or after the start: start 130 with interval 100 gives 200.
			double startPoint = maxInterval * Math.Ceiling(localBegin / maxInterval);

			for (double i = startPoint; i <= localEnd; i += maxInterval)
			{
				double pixelValue = ((double)(i - localBegin) / (localEnd - localBegin)) * width;

				Panel p = new Panel();
				outer.Controls.Add(p);
				p.CssClass = "VerticalConditionChartGrid";
				p.Style[HtmlTextWriterStyle.Position] = "absolute";
				p.Style[HtmlTextWriterStyle.Top] = "0px";
				p.Style[HtmlTextWriterStyle.Left] = Math.Round(pixelValue - 1) + "px";
				p.Style[HtmlTextWriterStyle.Height] = "100%";
				p.Style[HtmlTextWriterStyle.Width] = "8px";
			}
		}

		#region LinearAsset Viewer members

		/// <summary>
		/// Builds the chart body: vertical grid first, then for each sorted line its unlabelled
		/// grid and a panel holding its segments. The grid, line panel and legend row for one index
		/// carry the same LineChartKey.
		/// </summary>
		protected override Control RenderSchematic(int width)
		{
			SortLines();

			// Pixels per lineage unit: width 500 over lineage 0–1000 gives 0.5.
			double conversion = ((double)width) / (m_EndLineage - m_BeginLineage);

			WebColorConverter wcc = new WebColorConverter();

			Panel div = new Panel();
			div.Width = new Unit((double)width, UnitType.Pixel);
			div.Height = new Unit(SchematicHeight, UnitType.Pixel);
			div.Style[HtmlTextWriterStyle.Position] = "relative";
			div.Style[HtmlTextWriterStyle.Overflow] = "hidden";
			div.ID = ClientID + "_conditionLineChart";
			div.CssClass = "ConditionLineChart";

			Panel gridOuter = new Panel();
			div.Controls.Add(gridOuter);
			gridOuter.Style[HtmlTextWriterStyle.Position] = "absolute";
			gridOuter.Style[HtmlTextWriterStyle.Left] = "0px";
			gridOuter.Style[HtmlTextWriterStyle.Top] = "0px";
			gridOuter.Style[HtmlTextWriterStyle.Width] = "100%";
			gridOuter.Style[HtmlTextWriterStyle.Height] = "100%";

			RenderVerticalGridLines(width, gridOuter);

			for (int i = 0; i < m_LinesSorted.Length; ++i)
			{
				ConditionLine line = m_LinesSorted[i];

				RenderGridLines(div, line, false);

				int min = Math.Min(line.MinValue, line.MaxValue);
				int max = Math.Max(line.MinValue, line.MaxValue);

				double heightToValMultiplier = (SchematicHeight - 2) / ((double)max - (double)min);

				line.ResolveOverlaps();

				Color c = line.Color;
				string cString = wcc.ConvertToString(c);

				// lstop is the farthest end drawn so far for this line. lastPixelValue is the
				// vertical position of the previous drawn segment, used for the connecting step.
				double lstop = double.NegativeInfinity;
				int lastPixelValue = 0;

				Panel lineOuter = new Panel();
				div.Controls.Add(lineOuter);
				lineOuter.Style[HtmlTextWriterStyle.Position] = "absolute";
				lineOuter.Style[HtmlTextWriterStyle.Top] = "0px";
				lineOuter.Style[HtmlTextWriterStyle.Left] = "0px";
				lineOuter.Style[HtmlTextWriterStyle.Width] = "100%";
				lineOuter.Style[HtmlTextWriterStyle.Height] = "100%";
				lineOuter.CssClass = "InactiveConditionLine";
				lineOuter.Attributes["LineChartKey"] = line.ConditionIndexId;
				lineOuter.Attributes["IsLinePanel"] = "true";

				foreach (ConditionIndexData data in line)
				{
					double begin = data.BeginLineage;
					// A segment that starts at or before the previous drawn end continues the line
					// and is joined to the previous level with a vertical edge. Any other segment
					// is drawn on its own.
					bool singleIndexPoint = (begin <= lstop);
					double end = data.EndLineage;
					double val = data.Value;

					// Starting at lstop keeps an overlapping part from being drawn twice.
					begin = Math.Max(lstop, begin);

					// Values outside the line's range are held at its edges.
					val = Math.Max(Math.Min(val, (double)max), (double)min);

					// Segments wholly outside the viewed lineage are skipped and do not move
					// lstop. Drawn ones are then clipped to the view.
					if (end > m_BeginLineage && begin < m_EndLineage)
					{
						lstop = Math.Max(lstop, end);

						end = Math.Min(end, m_EndLineage);
						begin = Math.Max(begin, m_BeginLineage);

						double reducedBegin = ((begin - m_BeginLineage) * conversion);
						double reducedEnd = ((end - m_BeginLineage) * conversion);
						// With height 202, range 0–100 and value 25, this gives 202 − 2 − 50 =
						// 150px from the top.
						int pixelValue = (int)(SchematicHeight - 2 - ((val - min) * heightToValMultiplier));

						Panel d = new Panel();
						lineOuter.Controls.Add(d);
						d.Style[HtmlTextWriterStyle.Overflow] = "hidden";
						d.Style[HtmlTextWriterStyle.Position] = "absolute";
						d.Style[HtmlTextWriterStyle.Left] = reducedBegin + "px";
						// The extra pixel lets neighbouring segments touch.
						d.Style[HtmlTextWriterStyle.Width] = ((reducedEnd - reducedBegin) + 1.0) + "px";
						d.CssClass = "ConditionLine";

						// The panel spans from the higher of the two levels down to the lower one,
						// and its left border forms the vertical step. For example, going from 50
						// to 80 gives top 50, a bottom border, and height max(2, |80 − 50 + 1|) =
						// 31.
						if (singleIndexPoint)
						{
							d.Style["BORDER-LEFT-COLOR"] = cString;
							d.Style["BORDER-LEFT-STYLE"] = "solid";

							d.Style[HtmlTextWriterStyle.Top] = Math.Min(pixelValue, lastPixelValue) + "px";

							if (pixelValue > lastPixelValue)
							{
								d.Style["BORDER-BOTTOM-COLOR"] = cString;
								d.Style["BORDER-BOTTOM-STYLE"] = "solid";
								d.Style[HtmlTextWriterStyle.Height] = Math.Max(2, Math.Abs(pixelValue - lastPixelValue + 1)) + "px";
							}
							else
							{
								d.Style["BORDER-TOP-COLOR"] = cString;
								d.Style["BORDER-TOP-STYLE"] = "solid";
								d.Style[HtmlTextWriterStyle.Height] = Math.Max(2, Math.Abs(pixelValue - lastPixelValue - 1)) + "px";
							}
						}
						else
						{
							d.Style["BORDER-TOP-COLOR"] = cString;
							d.Style["BORDER-TOP-STYLE"] = "solid";

							d.Style[HtmlTextWriterStyle.Top] = pixelValue + "px";
							d.Style[HtmlTextWriterStyle.Height] = "10px";
						}

						lastPixelValue = pixelValue;
					}
				}
			}

			return div;
		}

		/// <summary>
		/// Builds the legend: a row with swatch, name and range per sorted line. It also adds a
		/// 30px strip at the right of the left side, holding each line's labelled grid stacked in
		/// the same place.
		/// </summary>
		protected override Control RenderSchematicHeaders()
		{
			SortLines();

			HtmlGenericControl div = new HtmlGenericControl("div");
			div.Style[HtmlTextWriterStyle.Overflow] = "auto";
			div.Style[HtmlTextWriterStyle.Width] = LeftSideWidth + "px";
			div.Style[HtmlTextWriterStyle.Height] = SchematicHeight + "px";
			div.Attributes["CLASS"] = "ConditionChartLegend";
			div.ID = ClientID + "_conditionLineChartHeaders";

			Table t = new Table();
			div.Controls.Add(t);
			t.BorderWidth = 0;
			t.CellSpacing = 0;
			t.CellPadding = 0;
			t.Attributes["CLASS"] = "ConditionChartLegend";
			t.Width = new Unit(100, UnitType.Percentage);

			Panel gridLegend = new Panel();
			div.Controls.Add(gridLegend);
			gridLegend.Style[HtmlTextWriterStyle.Position] = "absolute";
			gridLegend.Style[HtmlTextWriterStyle.Top] = "0px";
			gridLegend.Style[HtmlTextWriterStyle.Left] = (LeftSideWidth - 30) + "px";
			gridLegend.Style[HtmlTextWriterStyle.Width] = "30px";
			gridLegend.Style[HtmlTextWriterStyle.Height] = SchematicHeight + "px";

			foreach (ConditionLine line in m_LinesSorted)
			{
				RenderGridLines(gridLegend, line, true);

				TableRow r = new TableRow();
				t.Rows.Add(r);
				r.Attributes["LineChartKey"] = line.ConditionIndexId;
				r.CssClass = "ConditionChartLegendRowUnselected";

				TableCell cellSwatch = new TableCell();
				r.Cells.Add(cellSwatch);

				Panel swatch = new Panel();
				cellSwatch.Controls.Add(swatch);
				swatch.CssClass = "ConditionChartSwatch";
				swatch.BackColor = line.Color;

				TableCell cellLabel = new TableCell();
				r.Cells.Add(cellLabel);

				HtmlGenericControl nobr = new HtmlGenericControl("nobr");
				cellLabel.Controls.Add(nobr);

				nobr.InnerText = line.DisplayName;

				TableCell cellExtents = new TableCell();
				r.Cells.Add(cellExtents);

				cellExtents.Text = string.Format("({0}-{1})", Math.Min(line.MinValue, line.MaxValue),
					Math.Max(line.MinValue, line.MaxValue));

				// Zero-width swatch and label cells shrink to their content, so the range cell
				// takes the remaining width.
				cellSwatch.Width = new Unit(0, UnitType.Pixel);
				cellLabel.Width = new Unit(0, UnitType.Pixel);
				cellExtents.Width = new Unit(100, UnitType.Percentage);

				cellSwatch.Height = new Unit(21, UnitType.Pixel);
				cellLabel.Height = new Unit(21, UnitType.Pixel);
				cellExtents.Height = new Unit(21, UnitType.Pixel);

				cellLabel.Style["PADDING-RIGHT"] = "11px";
				cellSwatch.Style["PADDING-LEFT"] = "11px";
				cellSwatch.Style["PADDING-RIGHT"] = "11px";
				cellLabel.Style["LINE-BREAK"] = "strict";
			}

			return div;
		}

		/// <summary>
		/// For each feature row, all features from every subrow are inserted, in the row's sorted
		/// order, into one interval manager. Each interval it yields becomes a new feature in the
		/// row's default subrow, with the interval's bounds and the linked feature's key and name.
		/// </summary>
		protected override void ApplyDisplaySettingsBefore(int width)
		{
			// Clean up any overlapping segments...

			foreach (FeatureRow featureRow in FeatureRows)
			{
				ContiguousIntervalManager mgr = new ContiguousIntervalManager();

				featureRow.Sort();

				foreach (FeatureSubrow subrow in featureRow.Subrows)
				{
					foreach (Feature f in subrow.Features)
					{
						mgr.Insert(f, f.BeginLineage, f.EndLineage);
					}
				}

				foreach (IContiguousInterval ival in mgr)
				{
					Feature f = ival.LinkedObject as Feature;
					if (f != null)
					{
						Feature toAdd = new Feature
						(
							f.FeatureKey,
							ival.Begin,
							ival.End,
							f.DisplayName
						);

						featureRow.DefaultSubrow.AddFeature(toAdd);
					}
				}
			}
		}

		#endregion
	}
}
