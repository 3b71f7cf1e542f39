/*
 * Builds an abstract linear viewer whose horizontal axis is time. Every lineage value is a
 * DateTime tick count, and the properties convert between DateTime values and the double-valued
 * lineage fields. A private ruler turns the visible tick range into tick marks and date or time
 * labels, stepping from a rounded-down start in units chosen by MiscUtils.ChooseNiceTimeInterval.
 * Schedule blocks are added as features coloured by their enum value, through one colour table
 * shared by every instance. Subclasses supply only the ruler header text.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Globalization;
using Welririx.UI.Web.Controls.LinearAsset;
using System.Collections;
using Welririx.Core;
using Welririx.Core.Configuration;
using System.ComponentModel;

namespace Welririx.UI.Web.Controls.TimeViewer
{
	
	/// <summary>
	/// A server control derived from LinearViewer which interprets the horizontal scale in terms 
	/// of time.  It is highly recommended to read the documentation for LinearViewer before 
	/// using this class.
	/// </summary>
	[Designer(typeof(TimeLineViewerDesigner))]
	public abstract class TimeLineViewer : LinearViewer
	{
		#region Ruler class & related methods

		[ToolboxItem(false)]
		private class TimeRuler : Ruler
		{
			/// <summary>
			/// Both inner divs are created by SetUpTickAreas and must exist before AddRulerTick or
			/// AddRulerNumber add children to them; RenderAllSegments calls it first for that
			/// reason.
			/// </summary>
			private HtmlGenericControl m_InnerTickDiv;
			private HtmlGenericControl m_InnerNumberDiv;
						
			/// <summary>
			/// The base Ruler receives the tick counts of begin and end, so positions on this ruler
			/// are DateTime ticks.
			/// </summary>
			internal TimeRuler(System.DateTime begin, System.DateTime end) 
				: base(begin.Ticks, end.Ticks)
			{
			}

			protected void SetUpTickAreas(System.Web.UI.Control ticksDiv, 
				System.Web.UI.Control numbersDiv)
			{
				// Both inner divs span the ruler's full pixel width, start one pixel to its left
				// and hide overflow, so a label running past the right edge is clipped.
				double triangleLeft = 0;
				double triangleRight = m_PixelWidth;

				m_InnerTickDiv = new HtmlGenericControl("div");
				ticksDiv.Controls.Add(m_InnerTickDiv);
				m_InnerTickDiv.Attributes["class"] = "RulerMarkingsSection";
				m_InnerTickDiv.Style["POSITION"] = "absolute";
				m_InnerTickDiv.Style["TOP"] = "0px";
				m_InnerTickDiv.Style["LEFT"] = (triangleLeft - 1) + "px";
				m_InnerTickDiv.Style["HEIGHT"] = "100%";
				m_InnerTickDiv.Style["WIDTH"] = (triangleRight - triangleLeft) + "px";
				m_InnerTickDiv.Style["OVERFLOW"] = "hidden";
				m_InnerTickDiv.Style["BORDER-LEFT-WIDTH"] = 0 + "px";
				m_InnerTickDiv.Style["BORDER-RIGHT-WIDTH"] = 0 + "px";

				m_InnerNumberDiv = new HtmlGenericControl("div");
				numbersDiv.Controls.Add(m_InnerNumberDiv);
				m_InnerNumberDiv.Attributes["class"] = "RulerMarkingsSection";
				m_InnerNumberDiv.Style["POSITION"] = "absolute";
				m_InnerNumberDiv.Style["TOP"] = "0px";
				m_InnerNumberDiv.Style["LEFT"] = (triangleLeft - 1) + "px";
				m_InnerNumberDiv.Style["HEIGHT"] = "100%";
				m_InnerNumberDiv.Style["WIDTH"] = ((triangleRight) - (triangleLeft) + 0) + "px"; 
				m_InnerNumberDiv.Style["OVERFLOW"] = "hidden";
				m_InnerNumberDiv.Style["BORDER-LEFT-WIDTH"] = 0 + "px";
				m_InnerNumberDiv.Style["BORDER-RIGHT-WIDTH"] = 0 + "px";
			}


			protected void AddRulerTick(double lineage)
			{
				// Maps a lineage linearly onto pixels. With start 0, end 100 and a 500-pixel
				// ruler, lineage 25 lands at 125px; the result is then rounded to whole pixels.
				double triangleX = (lineage - m_StartLineage)/(m_EndLineage-m_StartLineage) * m_PixelWidth;
				double triangleWidth = 0;

				HtmlGenericControl indicator = new HtmlGenericControl("div");
				m_InnerTickDiv.Controls.Add(indicator);
				indicator.Style["BORDER-LEFT"]="solid black 1px;";
				indicator.Style["POSITION"] = "absolute";
				indicator.Style["TOP"] = "0px";
				indicator.Style["LEFT"] = Math.Round(triangleX-triangleWidth-0) + "px";
				indicator.Style["HEIGHT"] = "100%";
            }


			/// <summary>
			/// Uses the same pixel mapping as AddRulerTick, so the label's left edge sits on its
			/// tick position.
			/// </summary>
			protected void AddRulerNumber(double lineage, String text)
			{
                double triangleX = (lineage - m_StartLineage) / (m_EndLineage - m_StartLineage) * m_PixelWidth;
                double triangleWidth = 0; 

				HtmlGenericControl indicator = new HtmlGenericControl("div");
				m_InnerNumberDiv.Controls.Add(indicator);
				indicator.Attributes["CLASS"] = "rulerTick";
				indicator.Style["BORDER-LEFT-WIDTH"]="1px;"; 
				indicator.Style["POSITION"] = "absolute";
				indicator.Style["TOP"] = "0px";
				indicator.Style["LEFT"] = Math.Round(triangleX-triangleWidth-0)+ "px";
				indicator.Style["HEIGHT"] = "100%";
				indicator.InnerText = text;
			}

			/// <summary>
			/// Any type not listed, including Year, steps by years. Month and year steps use
			/// DateTime calendar arithmetic, so month lengths and leap years are respected.
			/// </summary>
			private DateTime AddToDate(DateTime date, int interval, MiscUtils.TimeIncrementType intervalType)
			{
				switch (intervalType)
				{
					case(MiscUtils.TimeIncrementType.Second):
						return date.AddSeconds(interval);
					case(MiscUtils.TimeIncrementType.Minute):
						return date.AddMinutes(interval);
					case(MiscUtils.TimeIncrementType.Hour):
						return date.AddHours(interval);
					case(MiscUtils.TimeIncrementType.Day):
						return date.AddDays(interval);
					case(MiscUtils.TimeIncrementType.Month):
						return date.AddMonths(interval);
					case(MiscUtils.TimeIncrementType.Year):
					default:
						return date.AddYears(interval);
				}
			}

			/// <summary>
			/// Rounds the date down to the start of the next larger unit so that steps land on
			/// round values. Second steps start at the top of the minute, Minute steps at the top
			/// of the hour, Hour steps at midnight, Day steps on the first of the month and Month
			/// steps on the first of January. Year steps start on the first year of the decade, so
			/// a year ending in 7 drops back to the one ending in 0.
			/// </summary>
			private DateTime ChooseStartingPoint(DateTime date, 
				int interval, MiscUtils.TimeIncrementType intervalType)
			{
				switch (intervalType)
				{
					case(MiscUtils.TimeIncrementType.Second):
						return new DateTime(date.Year, date.Month, date.Day, 
							date.Hour, date.Minute, 0, 0);
					case(MiscUtils.TimeIncrementType.Minute):
						return new DateTime(date.Year, date.Month, date.Day, 
							date.Hour, 0, 0, 0);
					case(MiscUtils.TimeIncrementType.Hour):
						return new DateTime(date.Year, date.Month, date.Day, 
							0, 0, 0, 0);
					case(MiscUtils.TimeIncrementType.Day):
						return new DateTime(date.Year, date.Month, 1);
					case(MiscUtils.TimeIncrementType.Month):
						return new DateTime(date.Year, 1, 1);
					case(MiscUtils.TimeIncrementType.Year):
					default:
						return new DateTime((date.Year/10)*10, 1, 1);
				}
			}

			/// <summary>
			/// A label includes the larger unit only when it has changed since the previous label.
			/// Day steps add the year when the year differs, and Hour, Minute and Second steps add
			/// the date when the day of the month differs. Only the day of the month is compared,
			/// so with previous at DateTime.MinValue (day 1), the first label is short when it
			/// falls on a month's first day.
			/// </summary>
			private string GetTimeFormat(MiscUtils.TimeIncrementType incrementType, 
				DateTime previous, DateTime current)
			{
				switch (incrementType)
				{
					case (MiscUtils.TimeIncrementType.Year):
						return "yyyy";
					case (MiscUtils.TimeIncrementType.Month):
						return "MMM yyyy";
					case (MiscUtils.TimeIncrementType.Day):
						if (previous.Year == current.Year)
							return "dd MMM";
						return "dd MMM yyyy";
					case (MiscUtils.TimeIncrementType.Minute):
					case (MiscUtils.TimeIncrementType.Hour):
						if (previous.Day == current.Day)
							return "HH:mm";
						return "dd MMM HH:mm";
					case (MiscUtils.TimeIncrementType.Second):
					default:
						if (previous.Day == current.Day)
							return "HH:mm:ss";
						return "dd MMM HH:mm:ss";
				}
			}

			protected override void RenderAllSegments(System.Web.UI.Control ticksDiv, 
				System.Web.UI.Control numbersDiv)
			{
				CultureInfo culture = ServerApplication.SysConfig.Culture;
				
				SetUpTickAreas(ticksDiv,numbersDiv);

				double start = m_StartLineage;
				double end = m_EndLineage;

				// Converts the ideal spacing in pixels into a span of ticks. For example, 100
				// ideal pixels on a 1000-pixel ruler covering 10 hours is a tenth of the span, one
				// hour of ticks.
				long pixelSpacing = 
					(long)(m_IdealTickSpacing / (double)m_PixelWidth * (double)(end - start));

				int idealInterval;

				MiscUtils.TimeIncrementType incrementType;

				int smallerTickFactor;

				// Gives the labelled step, idealInterval units of incrementType, and the smaller
				// tick step, smallerTickFactor units of the same type; the two loops below advance
				// by these counts.
				MiscUtils.ChooseNiceTimeInterval(
					pixelSpacing,
					out idealInterval,
					out incrementType,
					out smallerTickFactor);

				// Set the biggest, numbered ticks:
				DateTime beginTime = new DateTime(ChooseStartingPoint(new DateTime((long)start), 
					idealInterval, incrementType).Ticks);
				// beginTime lies at or before the ruler start, so both loops begin before the
				// visible range, skip positions left of StartLineage, and include endTime itself.
				DateTime endTime = new DateTime((long)end);

				// Write the little ticks:
				DateTime currentTime = beginTime;
				while (currentTime <= endTime)
				{
					long ticks = currentTime.Ticks;
					// start and end are this ruler's own bounds, so the expression maps the tick
					// count onto itself and lineage equals ticks.
					double lineage = (ticks - start) / (end - start) * (m_EndLineage - m_StartLineage) + m_StartLineage;
					if (lineage >= StartLineage)
						AddRulerTick(lineage);
					currentTime = AddToDate(currentTime, smallerTickFactor, incrementType);
				}

				// Write the big ticks & numbers:
				DateTime previous = DateTime.MinValue;
				DateTime currentTimePart2 = beginTime;
				while (currentTimePart2 <= endTime)
				{
					string timeFormat = GetTimeFormat(incrementType, previous, currentTimePart2);
					long ticks = currentTimePart2.Ticks;
					double lineage = (ticks - start) / (end - start) * (m_EndLineage - m_StartLineage) + m_StartLineage;
					// Formatting uses the configured culture, so month abbreviations follow
					// SysConfig.Culture.
					string formattedTextWithUnits = string.Format(culture, "{0:" + timeFormat + "}", currentTimePart2);
					// previous moves only when a label is emitted, so skipped positions before the
					// start do not affect the next label's format.
					if (lineage >= StartLineage)
					{
						AddRulerNumber(lineage, formattedTextWithUnits);
						previous = currentTimePart2;
					}
					currentTimePart2 = AddToDate(currentTimePart2, idealInterval, incrementType);
				}
			}
		}

		#endregion

		#region Schedulle Block Color

		/// <summary>
		/// Ten colours, handed out in order and reused cyclically by GetScheduleBlockTypeColor.
		/// </summary>
		private static readonly System.Drawing.Color[] m_ScheduleBlockColors = new System.Drawing.Color[] {
			System.Drawing.Color.FromArgb(0xD1D2D6),
			System.Drawing.Color.FromArgb(0xADDEFC),
			System.Drawing.Color.FromArgb(0xDEF2B5),
			System.Drawing.Color.FromArgb(0xFFE8B2),
			System.Drawing.Color.FromArgb(0xB3B3B3),
			System.Drawing.Color.FromArgb(0xF6B7C8),
			System.Drawing.Color.Aqua,
			System.Drawing.Color.BlueViolet,
			System.Drawing.Color.Azure,
			System.Drawing.Color.Crimson };
		/// <summary>
		/// Shared by all viewers and all enum types. Keys are boxed enum values, so equal numbers
		/// from different enum types remain separate keys.
		/// </summary>
		private static System.Collections.IDictionary m_ScheduleBlockColorTable;
		/// <summary>
		/// On the first lookup of any member of an enum type, colours every member of that type in
		/// the order EnumerationUtil yields them, cycling through the ten colours; the twelfth
		/// member gets the second colour because 11 % 10 is 1. Creating and filling the table
		/// happen under a lock. A value still absent after filling reads back as null, and the
		/// unboxing cast then throws.
		/// </summary>
		public static System.Drawing.Color GetScheduleBlockTypeColor(System.Enum value)
		{
			lock (typeof(ScheduleViewer))
			{
				if (m_ScheduleBlockColorTable == null)
					m_ScheduleBlockColorTable = new System.Collections.Hashtable();

				if (!m_ScheduleBlockColorTable.Contains(value))
				{
					int iColorStep=0;
					System.Web.UI.WebControls.WebColorConverter wc = new System.Web.UI.WebControls.WebColorConverter();

					EnumerationUtil enumUtil = ServerApplication.EnumerationsConfig.GetEnumerationUtil(value.GetType());

					foreach (System.Enum item in enumUtil)
					{
						m_ScheduleBlockColorTable[item] = m_ScheduleBlockColors[iColorStep % m_ScheduleBlockColors.Length];
						iColorStep++;
					}
				}
			}
			return (System.Drawing.Color)m_ScheduleBlockColorTable[value];
		}

		#endregion

		protected abstract string GetRulerHeaderString();

		#region properties

		[Browsable(false)]
		public System.DateTime BeginTime
		{
			get
			{
				// Lineages are held as doubles, so a tick count read back is rounded to a value a
				// double can hold; for tick counts between 2^59 and 2^60, which covers current
				// dates, that step is 128 ticks.
				return new DateTime((long)m_BeginLineage);
			}
			set
			{
				m_BeginLineage = value.Ticks;
			}
		}

		[Browsable(false)]
		public System.DateTime EndTime
		{
			get
			{
				return new DateTime((long)m_EndLineage);
			}
			set
			{
				m_EndLineage = value.Ticks;
			}
		}

		[Browsable(false)]
		public System.DateTime ScrollCenterTime
		{
			get
			{
				return new DateTime((long)m_ScrollCenter);
			}
			set
			{
				m_ScrollCenter = value.Ticks;
			}
		}

		/// <summary>
		/// This property defines the scaling of the linear viewer by specifying how _actual_screen pixels
		/// the space between BeginTime and EndTime represents.  It is important to note 
		/// that simply using the hidden in-browser view in an attempt to estimate screen pixels
		/// will FAIL since the hidden view may have a different aspect ratio than 
		/// the visible view.  (However, it should be fine to use horizontal aspect ratio information.)
		/// </summary>
		/// <remarks>
		/// This property is _required_ to be set on the server at all times.
		/// </remarks>
		[Browsable(false)]
		public double DisplayPixelsPerHour
		{
			get
			{
				// Stored as pixels per tick, so 70 pixels per hour is kept as 70 / 36,000,000,000,
				// about 1.94e-9.
				return (m_PixelsPerUnit * TimeSpan.TicksPerHour);
			}
			set
			{
				// Zero or negative values throw ArgumentException and leave the stored scale
				// unchanged.
				if (value > 0)
					m_PixelsPerUnit = value / TimeSpan.TicksPerHour;
				else
					throw new ArgumentException(
						"value must be greater than zero", "PixelsPerUnit");
			}
		}

		/// <summary>
		/// This property defines the scaling of the linear viewer by specifying how _actual_screen pixels
		/// the space between BeginTime and EndTime represents.  It is important to note 
		/// that simply using the hidden in-browser view in an attempt to estimate screen pixels
		/// will FAIL since the hidden view may have a different aspect ratio than 
		/// the visible view.  (However, it should be fine to use horizontal aspect ratio information.)
		/// </summary>
		/// <remarks>
		/// This property is _required_ to be set on the server at all times.
		/// </remarks>
		[Browsable(false)]
		public double DisplayPixelsPerDay
		{
			// Goes through DisplayPixelsPerHour, so 1680 pixels per day is 70 per hour and the
			// same positive-value check applies.
			get { return DisplayPixelsPerHour*24.0; }
			set { DisplayPixelsPerHour = value/24.0; }
		}

		[Category("Welririx Rules"), 
		Description("The server method to call to zoom on a schedule block")]
		public string ScheduleBlockZoomRuleName
		{
			// These two properties expose the base feature-zoom fields under schedule-block names.
			get { return m_FeatureZoomRuleName; }
			set { m_FeatureZoomRuleName = value; }
		}

		[Category("Access"), 
		Description("The access Id required to zoom on a schedule block")]
		public int ScheduleBlockZoomAccessId
		{
			get { return m_FeatureZoomAccessId; }
			set { m_FeatureZoomAccessId = value; }
		}

		#endregion properties

		#region various overrides

		protected override Ruler[] GetRulers()
		{
			// Only slot 1 holds a ruler; slot 0 is left null.
			Ruler[] rulers = new Ruler[2];
			rulers[1] = new TimeRuler(new DateTime((long)m_BeginLineage), new DateTime((long)m_EndLineage));
			return rulers;
		}

		protected override System.Web.UI.Control RenderRulerHeaders()
		{
			Panel controlPanel = new Panel();
			controlPanel.CssClass = "RulerLegend";
			controlPanel.Width = new Unit(LeftSideWidth, UnitType.Pixel);
            // The height is 10 pixels less than RulerHeight, matching the 10px top padding set
            // below.
            controlPanel.Height = new Unit((RulerHeight - 10), UnitType.Pixel);

			HtmlGenericControl controlDataContainer = new HtmlGenericControl("div");
			controlPanel.Controls.Add(controlDataContainer);
			controlDataContainer.InnerText = GetRulerHeaderString();
			controlPanel.Style["TEXT-ALIGN"] = "left";
			controlPanel.Style["PADDING-LEFT"] = "18px";
			controlPanel.Style["PADDING-TOP"] = "10px";
			controlPanel.Style["TEXT_TRANSFORM"] = "uppercase";

			return controlPanel;
		}

		/// <summary>
		/// These protected methods forward unchanged to the base feature methods under
		/// line-oriented names for subclasses.
		/// </summary>
		protected void AddMenuCommandToLine(string sLineId, bool bScheduledBlocksOnly, 
			string sDisplayName, string sRuleId, int iAccessId, int iSortOrder)
		{
			AddMenuCommand(sLineId, bScheduledBlocksOnly, sDisplayName, sRuleId, 
				iAccessId, iSortOrder);
		}

		protected void AddMenuCommandToAllLines(bool bScheduledBlocksOnly, 
			string sDisplayName, string sRuleId, int iAccessId, int iSortOrder)
		{
			AddMenuCommand(bScheduledBlocksOnly, sDisplayName, sRuleId, 
				iAccessId, iSortOrder);
		}

		protected void AddLine(string sLineId, string sDisplayName, FeatureRowType featType, int iSortOrder)
		{
			AddFeatureRow(sLineId, sDisplayName, featType, iSortOrder);
		}

		protected void AddScheduleBlock(string sLineId, string sScheduleBlockId, 
			DateTime dtBegin, DateTime dtEnd, string sDisplayName, System.Enum iScheduleBlockType)
		{
			AddScheduleBlock(sLineId, sScheduleBlockId, dtBegin, dtEnd, 
				sDisplayName, iScheduleBlockType, false);
		}

		protected void AddScheduleBlock(string sLineId, string sScheduleBlockId, 
			DateTime dtBegin, DateTime dtEnd, string sDisplayName, System.Enum iScheduleBlockType, bool completeDays)
		{
			// completeDays widens the block to whole days. A begin at 14:00 moves back to 00:00
			// that day, and an end at 09:30 moves to 23:59:59.999 of its own day.
			if (completeDays)
			{
				dtBegin = new DateTime(dtBegin.Year, dtBegin.Month, dtBegin.Day);
				dtEnd = new DateTime(dtEnd.Year, dtEnd.Month, dtEnd.Day, 23, 59, 59, 999);
			}
			// The colour depends only on the block's enum value, looked up through the shared
			// table, before the block is added as a feature spanning its tick range.
			System.Drawing.Color color = GetScheduleBlockTypeColor(iScheduleBlockType);
			AddFeature(sLineId, null, sScheduleBlockId, dtBegin.Ticks, dtEnd.Ticks, 
				sDisplayName, color);
		}

		public TimeLineViewer()
		{
			// The default scale is set through the property, so the positive check and the
			// per-tick conversion apply; ruler rescaling is turned off.
			DisplayPixelsPerHour = 70.0;
			m_AllowRulerRescale = false;
		}
		#endregion
	}
}
