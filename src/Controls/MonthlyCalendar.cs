using System;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core.Calendar;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A calendar control
	/// </summary>
	[
	ToolboxDataAttribute("<{0}:MonthlyCalendar runat=server></{0}:MonthlyCalendar>"),
	Designer(typeof(CalendarDesigner))
    ]
    public class MonthlyCalendar : WebControl
    {
        /// <summary>
        /// The Element name used by Welririx Services
        /// </summary>
        public const string ElementName = "CALENDAR";

        #region Fields
        private bool m_bUseLocalDefaultWeekStart = true;
        private SummaryCalendarItemCollection m_oItems;
        private DateTime m_dtInitialSelection;
        private string m_sNeedsDataRuleId;
        #endregion

        #region Local constants
        // Try to cache some (shared) values since a Monthly Calendar object
        // can exist on each hansenbase page.
        // This is a significant memory saver and should cause no harm.
        private static DayOfWeek _WeekStart;
        private static string _WeekdayNames;
        private static string _MonthNames;
        private static string _MonthAbbreviations;
        #endregion

        /// <summary>
        /// Day and month names are read once, from the culture current when the type is first used,
        /// and shared by every calendar. Each list is written as a script array literal.
        /// </summary>
        static MonthlyCalendar()
        {
            var format = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;

            var sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < 7; ++i)
            {
                if (i != 0)
                    sb.Append(",");
                // The day names start at Sunday, whatever the week start, and the client receives
                // the week start separately.
                sb.AppendFormat("\"{0}\"", format.DayNames[i].ToString());
            }
            sb.Append("]");
            _WeekdayNames = sb.ToString();
            sb.Length = 0;

            sb.Append("[");
            for (int i = 0; i < 12; ++i)
            {
                if (i != 0)
                    sb.Append(",");
                // The culture's month-name list has thirteen entries. Only the first twelve are
                // sent.
                sb.AppendFormat("\"{0}\"", format.MonthNames[i].ToString());
            }
            sb.Append("]");
            _MonthNames = sb.ToString();
            sb.Length = 0;

            sb.Append("[");
            for (int i = 0; i < 12; ++i)
            {
                if (i != 0)
                    sb.Append(",");
                sb.AppendFormat("\"{0}\"", format.AbbreviatedMonthNames[i].ToString());
            }
            sb.Append("]");
            _MonthAbbreviations = sb.ToString();

            // This locale default is used whenever UseLocaleDefaultWeekStart is true.
            _WeekStart = format.FirstDayOfWeek;
        }

        /// <summary>
        /// Initializes the properties and fields of the calendar
        /// </summary>
        public MonthlyCalendar()
        {
            m_oItems = new SummaryCalendarItemCollection();
            InitiallySelectedDate = DateTime.Now;
        }

        /// <summary>
        /// Gets or sets the initial selected date, which is also the "current" date based
        /// on the visible weeks.
        /// </summary>
        [Browsable(false), Bindable(false)]
        public DateTime InitiallySelectedDate
        {
            get { return m_dtInitialSelection; }
            set
            {
                // We'll store the date and 
                m_dtInitialSelection = value.Date;

                // Calculate the start date
                DateTime dtStart = m_dtInitialSelection;
                // The grid starts on the week-start day on or before the first of the month. For
                // example, if the month begins on a Wednesday and the week starts Sunday, (3 - 0 +
                // 7) % 7 = 3, so the grid begins 3 days earlier.
                dtStart = new DateTime(dtStart.Year, dtStart.Month, 1);
                // The range is computed from the same week start that is sent to the client.
                DayOfWeek weekStart = m_bUseLocalDefaultWeekStart ? _WeekStart : m_iWeekStart;
                dtStart = dtStart.AddDays(-((((int)dtStart.DayOfWeek) - ((int)weekStart) + 7) % 7));
                // When the month begins exactly on the week start, a full preceding week is shown,
                // so the first day never sits in the top-left cell.
                if (dtStart.Day == 1)
                    dtStart = dtStart.AddDays(-7);

                // Calculate the end date
                DateTime dtEnd = dtStart.AddDays(7 * 6);

                // Initialize the items to the display date range
                m_oItems.SetDateRange(dtStart, dtEnd);
            }
        }

        /// <summary>
        /// The collection of Calendar Items
        /// </summary>
        [Browsable(false), Bindable(false)]
        public ICalendarItemCollection Items
        {
            get { return m_oItems; }
        }

        /// <summary>
        /// The Id of the calendar rule to run when the client indicates that server data is needed
        /// </summary>
        [Category("Welririx Rules"), Description("The server rule to run when additional calendar data is needed")]
        public string NeedsDataRule
        {
            get { return m_sNeedsDataRuleId; }
            set { m_sNeedsDataRuleId = value; }
        }

        /// <summary>
        /// Determines whether the calendar should default to the current locale's 
        /// default first day of the week for the calendar weeks.
        /// If false, WeekStart should be set to the desired first day of the week.
        /// </summary>
        [Description("Whether to use the locale's default for the first day of the week")]
        [Category("Appearance")]
        public bool UseLocaleDefaultWeekStart
        {
            get { return m_bUseLocalDefaultWeekStart; }
            set { m_bUseLocalDefaultWeekStart = value; InitiallySelectedDate = m_dtInitialSelection; }
        }

        /// <summary>
        /// The first day of the week, if not UseLocaleDefaultWeekStart
        /// </summary>
        /// <remarks>
        /// This is ignored if UseLocaleDefaultWeekStart is true
        /// </remarks>
        [Description("The first day of the week (Used only when UseLocaleDefaultWeekStart is true)")]
        [Category("Appearance")]
        public DayOfWeek WeekStart
        {
            get { return m_iWeekStart; }
            set { m_iWeekStart = value; InitiallySelectedDate = m_dtInitialSelection; }
        }
        private DayOfWeek m_iWeekStart;

        /// <summary>
        /// Raises the PreRender event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

		/// <summary>
		/// The control draws itself on the page through javascript
		/// </summary>
		/// <param name="writer"></param>
        protected override void Render(HtmlTextWriter writer)
        {
            var oBag = new ControlBag("ipsMonthlyCalendar");
            oBag.Add("id", ClientID, true);
            oBag.Add("vid", ((IWelririxPage)Page).ViewId, true);
            oBag.Add("startData", m_oItems.ToJavascript(), true);
            // Sent as yyyymmdd, the same digit layout CalendarStateConverter parses back.
            oBag.Add("initiallySelectedDate",
                String.Format("{0:0000}{1:00}{2:00}", m_dtInitialSelection.Year, m_dtInitialSelection.Month, m_dtInitialSelection.Day),
                true);
            // The rule is sent only when one is set, so the client can tell whether to request
            // more data.
            if (m_sNeedsDataRuleId != null && m_sNeedsDataRuleId != string.Empty)
                oBag.Add("needsDataRule", m_sNeedsDataRuleId, true);

            //Add the imagePath (used for loading calendar icon images) to oBag
            oBag.Add("imagePath", ((IWelririxPage)Page).BasePath + "ipsMonthlyCalendar/", true);
            // The client posts its state back tagged with this type, which is converted by
            // CalendarStateConverter.
            oBag.Add("dataType", typeof(Welririx.UI.Web.Controls.CalendarState).FullName, true);
            if (m_bUseLocalDefaultWeekStart)
            {
                oBag.Add("weekStart", ((int)_WeekStart).ToString(), true);
            }
            else
            {
                oBag.Add("weekStart", ((int)m_iWeekStart).ToString(), true);
            }
            oBag.Add("weekdayNames", _WeekdayNames, true);
            oBag.Add("monthNames", _MonthNames, true);
            oBag.Add("monthAbbreviations", _MonthAbbreviations, true);

            // Add an html tag the calendar javascript will convert into the full calendar
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            // An empty div with the client id acts as a placeholder that the client script
            // replaces with the calendar.
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();

            ((IWelririxPage)Page).Commands.Add(oBag);
        }

        #region Unused overrides
        /// <summary>
        /// Not available
        /// </summary>
		[
		Bindable(false),
		Browsable(false),
		Obsolete("This Property is not available for this control")
		]
		public override Color BackColor
		{ get { return base.BackColor; } set { base.BackColor = value; } }

        /// <summary>
        /// Not available
        /// </summary>
		[
		Bindable(false),
		Browsable(false),
		Obsolete("This Property is not available for this control")
		]
		public override Color BorderColor
		{ get { return base.BorderColor; } set { base.BorderColor = value; } }

        /// <summary>
        /// Not available
        /// </summary>
		[
		Bindable(false),
		Browsable(false),
		Obsolete("This Property is not available for this control")
		]
		public override BorderStyle BorderStyle
		{ get { return base.BorderStyle; } set { base.BorderStyle = value; } }

        /// <summary>
        /// Not available
        /// </summary>
		[
		Bindable(false),
		Browsable(false),
		Obsolete("This Property is not available for this control")
		]
		public override Unit BorderWidth
		{ get { return base.BorderWidth; } set { base.BorderWidth = value; } }

        /// <summary>
        /// Not available
        /// </summary>
		[
		Bindable(false),
		Browsable(false),
		Obsolete("This Property is not available for this control")
		]
		public override Unit Height
		{ get { return base.Height; } set { base.Height = value; } }

        /// <summary>
        /// Not available
        /// </summary>
		[
		Bindable(false),
		Browsable(false),
		Obsolete("This Property is not available for this control")
		]
		public override Unit Width
		{ get { return base.Width; } set { base.Width = value; } }

        /// <summary>
        /// Not available
        /// </summary>
		[
		Bindable(false),
		Browsable(false),
		Obsolete("This Property is not available for this control")
		]
		public override string CssClass
		{ get { return base.CssClass; } set { base.CssClass = value; } }

        /// <summary>
        /// Not available
        /// </summary>
		[
		Bindable(false),
		Browsable(false),
		Obsolete("This Property is not available for this control")
		]
		public override FontInfo Font
		{ get { return base.Font; } }

        /// <summary>
        /// Not available
        /// </summary>
		[
		Bindable(false),
		Browsable(false),
		Obsolete("This Property is not available for this control")
		]
		public override Color ForeColor
		{ get { return base.ForeColor; } set { base.ForeColor = value; } }

        /// <summary>
        /// Not available
        /// </summary>
		[
		Bindable(false),
		Browsable(false),
		Obsolete("This Property is not available for this control")
		]
		public override string AccessKey
		{ get { return base.AccessKey; } set { base.AccessKey = value; } }

        /// <summary>
        /// Not available
        /// </summary>
		[
		Bindable(false),
		Browsable(false),
		Obsolete("This Property is not available for this control")
		]
		public override bool EnableViewState
		{ get { return base.EnableViewState; } set { base.EnableViewState = value; } }

        /// <summary>
        /// Not available
        /// </summary>
		[
		Bindable(false),
		Browsable(false),
		Obsolete("This Property is not available for this control")
		]
		public override Boolean Enabled
		{ get { return base.Enabled; } set { base.Enabled = value; } }

        /// <summary>
        /// Not available
        /// </summary>
		[
		Bindable(false),
		Browsable(false),
		Obsolete("This Property is not available for this control")
		]
		public override Boolean Visible
		{ get { return base.Visible; } set { base.Visible = value; } }

        /// <summary>
        /// Not available
        /// </summary>
		[
		Bindable(false),
		Browsable(false),
		Obsolete("This Property is not available for this control")
		]
		public override string ToolTip
		{ get { return base.ToolTip; } set { base.ToolTip = value; } }
        #endregion
    }

    /// <summary>
    /// Contains the representation of the visible and target ranges
    /// </summary>
    [TypeConverterAttribute(typeof(CalendarState.CalendarStateConverter))]
    public class CalendarState
    {
        /// <summary>
        /// Built only by the converter from the client's posted string. Fields the client omitted
        /// stay DateTime.MinValue.
        /// </summary>
        internal CalendarState(
            DateTime dtBeginDisplayRange,
            DateTime dtEndDisplayRange,
            DateTime dtBeginNeededRange,
            DateTime dtEndNeededRange,
            DateTime dtSelection)
        {
            m_dtBeginDisplayRange = dtBeginDisplayRange;
            m_dtEndDisplayRange = dtEndDisplayRange;
            m_dtBeginNeededRange = dtBeginNeededRange;
            m_dtEndNeededRange = dtEndNeededRange;
            m_dtSelection = dtSelection;
        }

        /// <summary>
        /// The first day currently displayed by the calendar
        /// </summary>
        public DateTime BeginDisplayRange
        {
            get { return m_dtBeginDisplayRange; }
        }
        private readonly DateTime m_dtBeginDisplayRange;

        /// <summary>
        /// The last day currently displayed by the calendar
        /// </summary>
        public DateTime EndDisplayRange
        {
            get { return m_dtEndDisplayRange; }
        }
        private readonly DateTime m_dtEndDisplayRange;

        /// <summary>
        /// The first day data is needed for
        /// </summary>
        public DateTime BeginNeededRange
        {
            get { return m_dtBeginNeededRange; }
        }
        private readonly DateTime m_dtBeginNeededRange;

        /// <summary>
        /// The last day data is needed for
        /// </summary>
        public DateTime EndNeededRange
        {
            get { return m_dtEndNeededRange; }
        }
        private readonly DateTime m_dtEndNeededRange;

        /// <summary>
        /// The current selection
        /// </summary>
        public DateTime Selection
        {
            get { return m_dtSelection; }
        }
        private readonly DateTime m_dtSelection;

        /// <summary>
        /// Parses "name=yyyymmdd" pairs separated by ';'. Unknown names are ignored, and a pair
        /// with an empty value or no single '=' is skipped.
        /// </summary>
        internal class CalendarStateConverter : TypeConverter
        {
            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                if (value is string)
                {
                    DateTime dtBeginDisplay = DateTime.MinValue;
                    DateTime dtEndDisplay = DateTime.MinValue;
                    DateTime dtBeginNeeded = DateTime.MinValue;
                    DateTime dtEndNeeded = DateTime.MinValue;
                    DateTime dtSelection = DateTime.MinValue;

                    string[] sFieldData = ((string)value).Split(';');
                    foreach (string fieldData in sFieldData)
                    {
                        string[] fieldParts = fieldData.Split('=');
                        if (fieldParts.Length == 2 && fieldParts[1] != null && fieldParts[1] != string.Empty)
                        {
                            // A non-numeric value throws here, and an impossible month or day
                            // throws in the DateTime constructor. The digits split as value /
                            // 10000 for the year, (value % 10000) / 100 for the month, and value %
                            // 100 for the day.
                            int iDateVal = int.Parse(fieldParts[1]);
                            int iYear = iDateVal / 10000;
                            int iMonth = (iDateVal % 10000) / 100;
                            int iDay = iDateVal % 100;
                            DateTime dt = new DateTime(iYear, iMonth, iDay);
                            
                            switch (fieldParts[0])
                            {
                                case "beginDisplay":
                                    dtBeginDisplay = dt;
                                    break;
                                case "endDisplay":
                                    // The client sends an inclusive last day. Adding one day turns
                                    // it into an exclusive upper bound, the midnight after it.
                                    dtEndDisplay = dt.AddDays(1);
                                    break;
                                case "beginNeeded":
                                    dtBeginNeeded = dt;
                                    break;
                                case "endNeeded":
                                    dtEndNeeded = dt.AddDays(1);
                                    break;
                                case "selection":
                                    dtSelection = dt;
                                    break;
                            }
                        }
                    }

                    return new CalendarState(dtBeginDisplay, dtEndDisplay, dtBeginNeeded, dtEndNeeded, dtSelection);
                }

                // Non-string input yields null rather than throwing.
                return null;
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return (typeof(string).IsAssignableFrom(sourceType));
            }
        }
    }
}
