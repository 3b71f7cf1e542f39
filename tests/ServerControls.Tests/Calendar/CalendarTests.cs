/*
 * Checks the monthly and weekly calendars built from the seeded schedule blocks inside the site's
 * request with the clerk signed in. The monthly test fills a MonthlyCalendar through
 * ScheduleCalendarPopulator, adds a holiday and renders it. It also parses a posted CalendarState.
 * The weekly test queues commands that add employees, refresh the week and set their times on the
 * page, then moves a block to another employee and back, and renders the queued commands.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Web.UI;
using ServerControls.Tests.Agency;
using ServerControls.Tests.AssetManagement;
using Welririx.Core;
using Welririx.Core.Calendar;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ServerControls.Tests.Calendar
{
    /// <summary>The employees' schedule blocks of the week of 3 June 2024 (db/seed.sql).</summary>
    public class CalendarTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public CalendarTests(AgencySite site)
        {
            m_Site = site;
        }

        [Fact]
        public void The_monthly_calendar_shows_each_employees_day_counts_and_holidays_and_reads_its_posted_state()
        {
            string output = SignedIn.In(m_Site, () =>
            {
                // The selected date reaches the rendered bag as a yyyyMMdd string.
                var calendar = new MonthlyCalendar { ID = "mc", InitiallySelectedDate = new DateTime(2024, 6, 5) };
                var page = SignedIn.Page();
                page.Controls.Add(calendar);
                new ScheduleCalendarPopulator(page.CurrentUser).GetSummaryCalendarItems(calendar.Items, new[] { "E100", "E200" }, false, true).Assert();
                // The holiday both becomes a day item and is listed among the holidays.
                calendar.Items.AddHoliday(new SummaryCalendarItem(new DateTime(2024, 6, 19), "Juneteenth"));
                return SignedIn.Render(calendar);
            }).Replace("\\\"", "\"");

            Assert.Contains("type: 'ipsMonthlyCalendar'", output);
            Assert.Contains("'initiallySelectedDate': \"20240605\"", output);
            Assert.Contains("{date:20240603,items:[{disp:\"E100 (1)\"}]}", output);
            Assert.Contains("{date:20240607,items:[{disp:\"E100 (1)\"}]}", output);
            // A count without an employee prefix belongs to work with no employee.
            Assert.Contains("{date:20240606,items:[{disp:\"(1)\"}]}", output);
            // The schedule has no block for E200 in this month, so its id never appears.
            Assert.DoesNotContain("E200", output);
            Assert.Contains("{date:20240619,items:[{disp:\"Juneteenth\"}]}", output);
            Assert.Contains("holidays:[20240619]", output);

            // The converter parses semicolon-separated name=yyyyMMdd pairs.
            var state = (CalendarState)TypeDescriptor.GetConverter(typeof(CalendarState)).ConvertFrom("beginDisplay=20240526;endDisplay=20240706;beginNeeded=20240707;endNeeded=20240713;selection=20240710");
            // Both end ranges come back one day after the posted last day, while the selection
            // stays as posted.
            Assert.Equal(new DateTime(2024, 7, 7), state.EndDisplayRange);
            Assert.Equal(new DateTime(2024, 7, 14), state.EndNeededRange);
            Assert.Equal(new DateTime(2024, 7, 10), state.Selection);
        }

        [Fact]
        public void The_weekly_calendar_shows_the_employees_times_and_a_dragged_block_moves()
        {
            string output = SignedIn.In(m_Site, () =>
            {
                var page = SignedIn.Page();
                var populator = new ScheduleCalendarPopulator(page.CurrentUser);
                // Despite its name, sunday holds the day seven days after monday, and it is used
                // as the week's end.
                DateTime monday = new DateTime(2024, 6, 3), sunday = new DateTime(2024, 6, 10);
                populator.InitView().Assert();
                page.AddCommand(new CmdAddEmployeesToCalendar("wc", new[] { "E100" }, id => "Casey Clerk", "Unassigned work", true, true, "Vacation", "Sick leave"));
                page.AddCommand(new CmdRefreshWeeklyCalendar("wc", monday, sunday, true, 60, "#ADDEFC", "#D1D2D6"));
                var times = new CmdSetTimeOnCalendar("wc");
                // The empty id stands for unassigned work; its pass sets the populator's last
                // flag, which is false for E100.
                foreach (string employee in new[] { "E100", "" })
                {
                    var week = new DetailCalendarItemCollection(monday, sunday);
                    week.SetCanReschedule(true, "WorkOrder");
                    populator.GetDetailCalendarItems(week, new[] { employee }, false, employee == "").Assert();
                    // Each employee's week goes into the same command, which emits one
                    // setEmployeeTimes call.
                    times.SetTime(employee, week);
                }
                page.AddCommand(times);

                try
                {
                    // A start outside the calendar's week is refused.
                    if (populator.OnRescheduleItem("1", "E200", new DateTime(2024, 7, 1, 13, 0, 0), new DetailCalendarItemCollection(monday, sunday)).IsSuccess)
                        return "moved outside the week";
                    // Moves item 1 to E200. The E200 week is reloaded and sent as a drag success.
                    populator.OnRescheduleItem("1", "E200", new DateTime(2024, 6, 5, 13, 0, 0), new DetailCalendarItemCollection(monday, sunday)).Assert();
                    var moved = new DetailCalendarItemCollection(monday, sunday);
                    populator.GetDetailCalendarItems(moved, new[] { "E200" }, true, false).Assert();
                    page.AddCommand(new CmdDragSuccessOnCalendar("wc", "E200", moved));
                }
                finally
                {
                    // Moves item 1 back to E100 at its seeded time, so other tests see the seeded
                    // schedule even after a failure.
                    populator.OnRescheduleItem("1", "E100", new DateTime(2024, 6, 3, 8, 0, 0), new DetailCalendarItemCollection(monday, sunday)).Assert();
                }
                var writer = new StringWriter();
                // The commands render in the order they were queued.
                page.Commands.RenderContent(new HtmlTextWriter(writer));
                return writer.ToString();
            });

            Assert.Contains("addEmployees({'showLink': true,'allowLeave': true,'sickLeave': \"Sick leave\",'vacation': \"Vacation\",'employees': [{'empid': \"\",'name': \"Unassigned work\"},{'empid': \"E100\",'name': \"Casey Clerk\"}]});", output);
            // JavaScript Date months are zero-based, so month index 5 in the script is the sixth
            // month.
            Assert.Contains("cview.getControl('wc', 'ipsWeeklyCalendar').refresh({'start': new Date(2024,5,3,0,0,0,0),'end': new Date(2024,5,10,0,0,0,0),'weekDayOnly': true,", output);
            Assert.Contains("setEmployeeTimes([{'empid': \"E100\",'schedule': [{'mon': \"Welririx.WorkManagement.WorkOrderApplet\",'key': \"1\",'start': new Date(2024,5,3,8,0,0,0),'end': new Date(2024,5,3,12,0,0,0),'type': \"WorkOrder\",'display': \"Repave Main Street\",'draggable': true}", output);
            // Inspection blocks are rendered with draggable false, while the work order block
            // above is draggable.
            Assert.Contains("'key': \"2\",'start': new Date(2024,5,4,13,0,0,0),'end': new Date(2024,5,4,15,0,0,0),'type': \"Inspection\",'display': \"Inspect the bench by the pond\",'draggable': false}", output);
            Assert.Contains("{'empid': \"\",'schedule': [{'mon': \"Welririx.WorkManagement.WorkOrderApplet\",'key': \"5\"", output);
            Assert.Contains("setDragSuccess('E200', [{'mon': \"\",'key': \"4\"", output);
            // Item 1 now starts at 13:00 on the week's third day in E200's drag-success list.
            Assert.Contains("'key': \"1\",'start': new Date(2024,5,5,13,0,0,0),'end': new Date(2024,5,5,17,0,0,0),'type': \"WorkOrder\"", output);
        }
    }
}
