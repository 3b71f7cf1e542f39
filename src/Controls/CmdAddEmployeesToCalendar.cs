/*
 * Builds a client script that adds employees to the weekly calendar control with the given id. The
 * constructor collects an optional unassigned entry and one {empid, name} object per employee,
 * along with the link, leave and leave-text options, into one JSON object. Script embeds that
 * object in an addEmployees call, and Render writes it.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    public class CmdAddEmployeesToCalendar : Command, IQuickStringCommand
    {
        public CmdAddEmployeesToCalendar(string id, string[] listOfEmployees, Func<string, string> getEmployeeName,
            string unassignedWork, bool showLink, bool allowLeave, string vacationLeaveText, string sickLeaveText)
        {
            this.Id = id;
            var employees = new JSONArray();
            // The unassigned entry is added first with an empty empid, so it leads the list; a
            // null or whitespace label leaves it out.
            if (!string.IsNullOrWhiteSpace(unassignedWork))
            {
                var noone = new JSONObject();
                noone.Add("empid", string.Empty, true, "")
                     .Add("name", unassignedWork, true, "");
                employees.Add(noone);
            }
            foreach (var emp in listOfEmployees)
            {
                // The name callback runs once per employee id, in array order.
                var name = getEmployeeName.Invoke(emp);
                var item = new JSONObject();
                item.Add("empid", emp, true, "")
                    .Add("name", name, true, "");
                employees.Add(item);
            }
            options.Add("showLink", showLink, true, "")
                .Add("allowLeave", allowLeave, true, "")
                .Add("sickLeave", sickLeaveText, true, "")
                .Add("vacation", vacationLeaveText, true, "")
                .Add("employees", employees, true, "");
        }

        public string Id { get; set; }
        /// <summary>
        /// Field initializers run before the constructor body, so options already exists when the
        /// constructor adds to it.
        /// </summary>
        private JSONObject options = new JSONObject();

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(Script);
        }

        public string Script
        {
            get { return string.Format("cview.getControl('{0}', 'ipsWeeklyCalendar').addEmployees({1});", Id, options.ToString()); }
        }
    }
}
