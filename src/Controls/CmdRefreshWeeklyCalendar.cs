/*
 * Produces the script that refreshes a weekly calendar control with a date range, weekday-only
 * flag, duration and two colors. It also supplies the schedule serializer that the drag-success
 * and set-time commands use.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Calendar;

namespace Welririx.UI.Web.Controls
{
    public class CmdRefreshWeeklyCalendar : Command, IQuickStringCommand
    {
        public CmdRefreshWeeklyCalendar(string id, DateTime start, DateTime end, bool weekDayOnly, double duration, string dynamicColor, string staticColor)
        {
            this.Id = id;
            this.Start = start;
            this.End = end;
            this.WeekDayOnly = weekDayOnly;
            this.Duration = duration;
            this.DynamicColor = dynamicColor;
            this.StaticColor = staticColor;
        }

        public string Id { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public bool WeekDayOnly { get; set; }

        public double Duration { get; set; }

        public string DynamicColor { get; set; }

        public string StaticColor { get; set; }

        /// <summary>
        /// Each item becomes {mon, key, start, end, type, display, draggable}, and an empty
        /// collection gives an empty array. Every element is cast to DetailCalendarItem, so any
        /// other element type throws InvalidCastException.
        /// </summary>
        public static JSONArray ScheduleToArray(IDetailCalendarItemCollection schedule)
        {
            var sched = new JSONArray();
            foreach (DetailCalendarItem s in schedule)
            {
                var item = new JSONObject();
                item.Add("mon", s.AppletMoniker, true, "")
                    .Add("key", s.Key, true, "")
                    .Add("start", s.Start, true, "")
                    .Add("end", s.End, true, "")
                    .Add("type", s.ItemType, true, "")
                    .Add("display", s.DisplayText, true, "")
                    .Add("draggable", s.CanReschedule, true, "");
                sched.Add(item);
            }
            return sched;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(Script);
        }

        public string Script
        {
            get
            {
                // The arguments are rebuilt on each read, so property changes after construction
                // appear in the next script.
                var args = new JSONObject();
                args.Add("start", Start, true, "")
                    .Add("end", End, true, "")
                    .Add("weekDayOnly", WeekDayOnly, true, "")
                    .Add("duration", Duration, true, "")
                    .Add("dynamicColor", DynamicColor, true, "")
                    .Add("staticColor", StaticColor, true, "");

                // Id sits inside single quotes in the script, while the arguments object is
                // embedded as a JSON literal.
                return string.Format("cview.getControl('{0}', 'ipsWeeklyCalendar').refresh({1});", Id, args.ToString());
            }
        }
    }
}
