using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using ServerControls.Tests.AssetManagement;
using Welririx.Core;
using Welririx.Stubs.SmtpServer;
using Welririx.UI.Web;
using Xunit;

namespace ServerControls.Tests.Start
{
    /// <summary>
    /// The start's endpoints as it serves them (bash web/start first): the rule endpoint, the record page its applet
    /// opens, the AJAX endpoint, and the error report written under Log/ and mailed to the SMTP stand-in.
    /// </summary>
    public class StartTests : IClassFixture<StartSite>
    {
        private const string Applet = "Welririx.Start.RecordApplet";
        private readonly StartSite m_Site;

        public StartTests(StartSite site)
        {
            m_Site = site;
        }

        /// <summary>Opens the record applet on a seeded record through the rule endpoint; its instance id.</summary>
        private string Open(int key, string vid)
        {
            string script = m_Site.Rule(Applet, null, "InitView", vid, null, null, "<PARAM val='" + key + "' type='System.Int32'/>");
            // The third argument of loadView is the new instance id.
            Match view = Regex.Match(script, @"loadView\(""Record.aspx"",""" + Applet + @""",""([^""]+)""");
            Assert.True(view.Success, script);
            return view.Groups[1].Value;
        }

        [Fact]
        public void The_record_page_starts_its_applet_and_shows_the_record_it_was_opened_with()
        {
            string apid = Open(1, "VID_11");
            string html = m_Site.Get("/Record.aspx", "monk=" + Applet + "&apid=" + HttpUtility.UrlEncode(apid) + "&vid=VID_11");

            Assert.Contains("<div id=\"NAME\">", html);
            Assert.Contains("'bind': \"Record.NAME\"", html);
            Assert.Contains("'textValueNoFire': \"Fence at 12 Oak Street\"", html);
            Assert.Contains("'labelText': \"A fence higher than six feet.\"", html);
            Assert.Contains("'dataset': [{'NOTE': \"Application received.\",'DISPLAYORDER': 1},{'NOTE': \"Site visit booked.\",'DISPLAYORDER': 2}]", html);
            Assert.Contains("'title': \"Complaints\"", html);
            Assert.Contains("ShowHeader('VID_11',\"\", 63, 'clerk (Casey Clerk)');", html);
        }

        [Fact]
        public void The_next_button_rule_answers_with_the_next_record_values_that_differ_from_the_posted_ones()
        {
            string apid = Open(1, "VID_12");
            // The posted values are record 1's. The answer for record 2 sets the controls whose
            // values differ.
            string data = "<DATA><COMP id='Record' apid='" + apid + "'><ITEM name='NAME' dest='NAME' val='Fence at 12 Oak Street'/>" +
                          "<ITEM name='STATUS' dest='STATUS' val='Open'/></COMP></DATA>";
            string script = m_Site.Rule(Applet, apid, "InfoNextButtonClicked", "VID_12", "NextButton", data,
                "<PARAM val='2' type='System.Int32'/><PARAM val='False' type='System.Boolean'/>");

            Assert.Contains("var cview=GetView('VID_12');", script);
            Assert.Contains("getControl(\"NAME\"); if (ctrl_", script);
            Assert.Contains(".setControlValue(\"Noise on Main Street\");", script);
            Assert.Contains(".setControlValue(\"Closed\");", script);
            Assert.DoesNotContain("openErrorMsg", script);
        }

        [Fact]
        public void An_ajax_envelope_runs_the_applet_methods_it_names_and_answers_with_their_results()
        {
            string apid = Open(1, "VID_13");
            string envelope = "{'AppletEnvelopes':[{'AppletID':'" + apid + "','Moniker':'" + Applet + "','AppletEvents':[" +
                              "{'MethodName':'ClearPreference','VID':'VID_13','Parameters':{'0':'NotesGrid'}}," +
                              "{'MethodName':'ClearAllPreference','Source':'btn','VID':'VID_13'}]}],'SessionEvents':[],'Actions':[]}";
            // The envelope is written with single quotes and turned into JSON by swapping them for
            // double quotes. Its values therefore cannot hold an apostrophe.
            string json = m_Site.Post("/ServerSession.ashx", "application/json", envelope.Replace('\'', '"'));

            var answer = new JavaScriptSerializer().Deserialize<System.Collections.Generic.Dictionary<string, object>>(json);
            Assert.Equal(new object[] { Result.NoDataFound.ToString() }, ((System.Collections.ArrayList)answer["Results"]).ToArray());
            Assert.Empty((System.Collections.ArrayList)answer["Actions"]);
        }

        [Fact]
        public void A_failed_rule_writes_its_error_report_under_Log_and_the_report_is_mailed()
        {
            string apid = Open(3, "VID_14");
            string script = m_Site.Rule(Applet, apid, "NoSuchRule", "VID_14", null, null, null);
            // The error box carries the message, the mail address and the report path under
            // /welririx/Log/. The file name ends in "e", 32 hex digits and ".XML", and group 2
            // captures that file name.
            Match box = Regex.Match(script, @"openErrorMsg\('Error Result','([^']*)','','support@localhost','\\/welririx\\/Log\\/([0-9a-f-]+e[0-9a-f]{32}\.XML)'");
            Assert.True(box.Success, script);
            Assert.Contains("has no method NoSuchRule", box.Groups[1].Value);
            string report = Path.Combine(m_Site.Folder, "Log", box.Groups[2].Value);
            Assert.Contains("NoSuchRule", File.ReadAllText(report));

            ServerApplication.Initialize(SignedIn.Web);
            string title = "Report " + Guid.NewGuid().ToString("N");
            Result sent = VisualApplet.SendErrorMessage(ServerApplication.SysConfig.ErrorAddress, title, "detail", report, "Unexpected.");
            Assert.True(sent.IsSuccess, sent.ToString());

            string mail = Directory.GetFiles(SmtpListener.DefaultFolder, "*.eml").Select(File.ReadAllText).Single(m => m.Contains("Subject: " + title));
            Assert.Contains("X-Envelope-To: <support@localhost>", mail);
            Assert.Contains("Unexpected.", mail);
            Assert.Contains("has no method NoSuchRule", mail);
            // The report is attached under its own file name.
            Assert.Contains("filename=\"" + box.Groups[2].Value + "\"", mail);
        }

        [Fact]
        public void A_new_session_signs_in_the_user_of_the_operating_system_name_and_its_pages_show_it()
        {
            // No sign-in is posted, so the header comes from the session's automatic sign-in.
            m_Site.NewSession();
            string html = m_Site.Get("/ChoicePage.aspx", "");

            Assert.Contains("ShowHeader('VID_0',\"\", 63, 'clerk (Casey Clerk)');", html);
        }
    }
}
