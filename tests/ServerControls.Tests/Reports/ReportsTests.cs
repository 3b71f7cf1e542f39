/*
 * Tests the report and document buttons of the record page's navigation bar and the print and
 * report rules that open other modules' applets. The constructor edits the site's Reports.config,
 * but only once. It makes the letter document depend on a Closed STATUS and adds an audit report
 * that needs a right. Open creates the applet with InitView and returns the rendered page, and
 * Button picks one button's client options out of that page by its id.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using ServerControls.Tests.Agency;
using ServerControls.Tests.Controls;
using Xunit;

namespace ServerControls.Tests.Reports
{
    /// <summary>
    /// The reports and documents of the start's record page (Config/Reports.config) on its navigation bar, and the
    /// print and report rules. The site's copy of the configuration has besides a report for administrators and the
    /// letter only for closed records.
    /// </summary>
    public class ReportsTests : IClassFixture<AgencySite>
    {
        private const string Applet = "Welririx.Start.RecordApplet";
        private readonly AgencySite m_Site;

        public ReportsTests(AgencySite site)
        {
            m_Site = site;
            string config = Path.Combine(site.Folder, "Config", "Reports.config");
            string reports = File.ReadAllText(config);
            // The check on Record Audit keeps the config from being rewritten on every test, since
            // xUnit builds a new instance for each test. The replace adds the STATUS condition to
            // the RV_Word document and appends report 4 with access id 1099.
            if (!reports.Contains("Record Audit"))
                File.WriteAllText(config, reports.Replace("type=\"RV_Word\" document=\"true\" />", "type=\"RV_Word\" document=\"true\" property=\"STATUS\" value=\"Closed\" />\n" +
                    "    <REPORT id=\"4\" text=\"Record Audit\" type=\"RV_Html\" accessid=\"1099\" />"));
        }

        private string Open(int key, string vid, out string html)
        {
            // Same as the record viewer's opening: InitView with no apid creates the applet, and
            // the page is loaded under the same vid.
            string apid = TestPages.LoadedApplet(TestPages.Rule(m_Site, Applet, null, "InitView", vid, null, null, "<PARAM val='" + key + "' type='System.Int32'/>"));
            html = m_Site.Get("Record.aspx", "monk=" + Applet + "&apid=" + HttpUtility.UrlEncode(apid) + "&vid=" + vid);
            return apid;
        }

        private static string Button(string html, string id)
        {
            // Matches one button object that has no nested braces, up to its vid. The commands
            // array ends at its first closing bracket, and no match gives an empty string.
            return Regex.Match(html, @"\{'position': ""relative"",[^{}]*'id': """ + id + @""",'commands': \[[^\]]*\],'vid': ""VID_\d+""\}").Value;
        }

        [Fact]
        public void The_record_page_gets_the_report_and_document_buttons_of_its_page_with_the_reports_the_user_may_run()
        {
            string html;
            // Record 1 is open, which matters for the documents button checked below.
            Open(1, "VID_61", out html);

            // In alphabetical order; the audit needs right 1099.
            Assert.Contains("'predefinedType': \"Reports\",'tooltip': \"Reports\",'ImagePath': \"//Client/Button/\",'id': \"btReports\",'commands': [" +
                "{'disp': \"Record History\",'js': \"\",'rule': \"OnReport\",'monk': \"\",'item': \"Record.aspx:2\",'visible': true,'cmdId': \"\",'validates': false}," +
                "{'disp': \"Record Summary\",'js': \"\",'rule': \"OnReport\",'monk': \"\",'item': \"Record.aspx:1\",'visible': true,'cmdId': \"\",'validates': false}]", Button(html, "btReports"));
            Assert.DoesNotContain("Record Audit", html);
            Assert.Contains("'predefinedType': \"Documents\"", Button(html, "btDocuments"));
        }

        [Fact]
        public void A_document_shown_only_for_some_values_of_the_record_leaves_the_button_disabled_for_the_others()
        {
            string open, closed;
            Open(1, "VID_62", out open);
            Open(2, "VID_63", out closed);

            // Record 1 is not Closed, so the letter is filtered out and the documents button is
            // sent disabled with no commands.
            Assert.Contains("'predefinedType': \"Documents\",'enabled': false,'tooltip': \"Documents\",'ImagePath': \"//Client/Button/\",'id': \"btDocuments\",'commands': []", Button(open, "btDocuments"));
            // Record 2 meets the Closed condition, so its page lists the letter and leaves out the
            // 'enabled' key.
            Assert.Contains("'id': \"btDocuments\",'commands': [{'disp': \"Record Letter\",'js': \"\",'rule': \"OnReport\",'monk': \"\",'item': \"Record.aspx:3\",", Button(closed, "btDocuments"));
            Assert.DoesNotContain("'enabled'", Button(closed, "btDocuments"));
        }

        [Fact]
        public void Print_runs_the_pages_default_report_or_prints_the_view_and_a_report_opens_the_applet_of_its_type()
        {
            string html;
            string apid = Open(1, "VID_64", out html);

            // Other.aspx has no default report, so print falls back to printing the view on the
            // client, with the messages it shows for an unloaded tab or no data.
            Assert.Contains("instance.Print.DefaultPrint('This tab has not been loaded yet.','There is no data to print.', 'VID_64');",
                TestPages.Rule(m_Site, Applet, apid, "DefaultPrintRule", "VID_64", "PrintButton", null, "<PARAM val='Other.aspx' type='System.String'/>"));
            // The report viewer and the report management applets, of other modules (stubs/OtherModules), open on the report.
            string viewer = TestPages.Rule(m_Site, Applet, apid, "DefaultPrintRule", "VID_64", "PrintButton", null, "<PARAM val='Record.aspx' type='System.String'/>");
            Assert.Contains("openModalChild(\"OtherModule.aspx\",\"Welririx.Core.ReportViewer.ReportViewerApplet\",", viewer);
            Assert.Contains(",\"Report 1: Welririx.Start.RecordApplet, Record.aspx\"", viewer);
            // The item Record.aspx:2 selects report 2, which opens in the report management applet
            // rather than the viewer.
            string management = TestPages.Rule(m_Site, Applet, apid, "OnReport", "VID_64", "btReports", null, "<PARAM val='Record.aspx:2' type='System.String'/>");
            Assert.Contains("openModalChild(\"OtherModule.aspx\",\"Welririx.Core.ReportManagement.ReportManagementApplet\",", management);
            Assert.Contains(",\"Report 2: Welririx.Start.RecordApplet, Record.aspx\"", management);
            Assert.DoesNotContain("openErrorMsg", viewer + management);
        }
    }
}
