// Stand-ins for the reporting module's applets, Welririx.Core.ReportViewer.ReportViewerApplet and
// Welririx.Core.ReportManagement.ReportManagementApplet, that VisualApplet.OnReport and DefaultPrintRule open: each shows
// the report it was asked for (page, component list and report, or a dashboard's report path) and its parameters.
using System.Collections;
using Welririx.Core;
using Welririx.Stubs.OtherModules;
using Welririx.UI.Web;

namespace Welririx.Stubs.OtherModules
{
    public abstract class ReportApplet : StandInApplet
    {
        public Result InitView(string page, string compListId, string reportId, VisualApplet caller)
        {
            return Open("Report " + reportId, null, page, compListId);
        }

        public Result InitView(string page, string compListId, string reportId, VisualApplet caller, IDictionary parameters)
        {
            return Open("Report " + reportId, null, page, compListId, parameters);
        }

        public Result InitView(string reportPath)
        {
            return Open("Report " + reportPath, null);
        }

        public Result InitView(string reportPath, IDictionary parameters)
        {
            return Open("Report " + reportPath, null, parameters);
        }
    }
}

namespace Welririx.Core.ReportViewer
{
    public class ReportViewerApplet : ReportApplet { }
}

namespace Welririx.Core.ReportManagement
{
    public class ReportManagementApplet : ReportApplet { }
}
