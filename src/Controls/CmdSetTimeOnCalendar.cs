/*
 * Accumulates per-employee schedules and emits a single setEmployeeTimes call for the weekly
 * calendar with the given id.
 */
using System.Web.UI.WebControls;
using Welririx.Core;
using System.Web.UI;
using Welririx.Core.Calendar;

namespace Welririx.UI.Web.Controls
{
    public class CmdSetTimeOnCalendar : Command, IQuickStringCommand
    {
        public CmdSetTimeOnCalendar(string id)
        {
            this.Id = id;
        }

        public string Id { get; set; }
        private JSONArray _list = new JSONArray();

        /// <summary>
        /// Each call appends a new entry, so calling twice for the same employee sends two entries.
        /// The schedule is serialized when SetTime runs, not when Script is read.
        /// </summary>
        public void SetTime(string employee, IDetailCalendarItemCollection schedule)
        {
            var item = new JSONObject();
            item.Add("empid", employee, true, "")
                .Add("schedule", CmdRefreshWeeklyCalendar.ScheduleToArray(schedule), true, "");
            _list.Add(item);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(Script);
        }

        public string Script
        {
            get { return string.Format("cview.getControl('{0}', 'ipsWeeklyCalendar').setEmployeeTimes({1});", Id, _list.ToString()); }
        }
    }
}
