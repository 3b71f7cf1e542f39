/*
 * Emits a script that tells the weekly calendar an employee drag succeeded. It passes the employee
 * id and that employee's schedule, serialized by CmdRefreshWeeklyCalendar.ScheduleToArray.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Calendar;

namespace Welririx.UI.Web.Controls
{
    public class CmdDragSuccessOnCalendar : Command, IQuickStringCommand
    {
        public CmdDragSuccessOnCalendar(string id, string empid, IDetailCalendarItemCollection schedule)
        {
            this.Id = id;
            this.EmpId = empid;
            this.Schedule = schedule;
        }

        public string Id { get; set; }
        public string EmpId { get; set; }
        public IDetailCalendarItemCollection Schedule { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(Script);
        }

        public string Script
        {
            // The schedule is serialized on every read of Script, so items changed after
            // construction are reflected.
            get { return string.Format("cview.getControl('{0}', 'ipsWeeklyCalendar').setDragSuccess('{1}', {2});", Id, EmpId, CmdRefreshWeeklyCalendar.ScheduleToArray(Schedule).ToString()); }
        }
    }
}
