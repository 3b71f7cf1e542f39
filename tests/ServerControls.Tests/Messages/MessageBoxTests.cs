/*
 * Defines a visual applet whose methods queue message and question boxes, a navigation and a child
 * browser, then tests the client script the site writes for them. Rule runs a method on a fresh
 * applet instance through AppletStateTests.Rule and replaces the instance id with APID, so scripts
 * compare literally. The last test opens the applet, whose InitialLoad adds a user warning and a
 * message, and renders it through a page copied from AgencyExtensionFlowTests.
 */
using System.IO;
using ServerControls.Tests.Agency;
using ServerControls.Tests.Applets;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Xunit;

namespace ServerControls.Tests.Messages
{
    /// <summary>An applet that asks and tells the user things.</summary>
    public class MessageTestApplet : VisualApplet
    {
        public Result Ask(string id)
        {
            // The id names a localized question text; Answered is the callback the script names
            // for the user's answer.
            return OpenQuestionBox(id, new EventDelegate(Answered));
        }

        public Result Answered(params object[] args)
        {
            return Result.Success;
        }

        /// <summary>A box, then the navigation it holds back until the user closes it, and a window it does not.</summary>
        public Result Save()
        {
            // The text's newline reaches the script as <br>, and the image and title are written
            // as given.
            OpenMessageBox("Saved.\nRecord 3", CmdShowMessageBox.MessageBoxType.Informational, "Saved", "info.png", new EventDelegate(Answered), CmdShowMessageBox.MessageBoxButton.Ok);
            // Queued after the box, so the script wraps this navigation in the box's close
            // callback.
            Page.AddCommand(new CmdNavigateView("Record.aspx", "Welririx.Start.RecordApplet", "Welririx.Start.RecordApplet:3", "VID_2"));
            // The child browser opens at once, outside that callback.
            return Page.AddCommand(new CmdOpenChildBrowser("http://127.0.0.1/help", 640, 480));
        }

        public Result Twice()
        {
            OpenMessageBox("First it's this.");
            // Two boxes in one answer merge into one box, their texts joined with <br>, and the
            // script shows the second box's Warning type.
            return OpenMessageBox("Then that.", CmdShowMessageBox.MessageBoxType.Warning);
        }

        protected override Result InitialLoad()
        {
            // A warning put on the web context before the box appears ahead of the welcome text in
            // the same box.
            ServerApplication.AddUserWarningToWebContext(new Result(0, ResultSeverity.Warning, "The map layer Parcels is not available."));
            Result result = OpenMessageBox("Welcome back.");
            // A failed box stops the load; otherwise the base class's initial load runs.
            return result.HasFailed ? result : base.InitialLoad();
        }
    }

    /// <summary>Message and question boxes of applets, merged into one box per answer, and the request's user warnings.</summary>
    public class MessageBoxTests : IClassFixture<AgencySite>
    {
        private const string Monk = "ServerControls.Tests.Messages.MessageTestApplet";
        private readonly AgencySite m_Site;

        public MessageBoxTests(AgencySite site)
        {
            m_Site = site;
        }

        /// <summary>The rule's answer on a new instance of the applet, its id written APID.</summary>
        private string Rule(string method, string vid, string data, string args)
        {
            string script = AppletStateTests.Rule(m_Site, Monk, null, method, vid, data, args);
            // Instance ids are the moniker, a colon and 32 hex digits; replacing them keeps the
            // expected scripts the same for each new instance.
            return System.Text.RegularExpressions.Regex.Replace(script, System.Text.RegularExpressions.Regex.Escape(Monk) + ":[0-9a-f]{32}", "APID");
        }

        [Fact]
        public void A_question_box_asks_the_localized_question_and_calls_the_applet_back()
        {
            string script = Rule("Ask", "VID_1", null, "<PARAM val='VisualApplet_CloseMessage' type='System.String'/>");
            Assert.Contains("openMessageBox('Question','Question','There are unsaved changes. Close anyway?','','YesNo','APID','" + Monk +
                            "','Answered','support@localhost','','','','',-1,-1,'False',null,undefined);", script);

            // Without a text of that id, the id itself is asked.
            script = Rule("Ask", "VID_1", null, "<PARAM val='NoSuchQuestion' type='System.String'/>");
            Assert.Contains("openMessageBox('Question','Question','NoSuchQuestion','','YesNo'", script);
        }

        [Fact]
        public void Boxes_of_one_answer_merge_into_the_last_which_holds_back_the_navigation_queued_with_them()
        {
            string script = Rule("Save", "VID_1", null, null);
            Assert.Contains("openMessageBox('Informational','Saved','Saved.<br>Record 3','info.png','Ok','APID','" + Monk + "','Answered','support@localhost','','','','',-1,-1,'False',null," +
                            "function() { instance.frames['cblock'].loadView(\"Record.aspx\",\"Welririx.Start.RecordApplet\",\"Welririx.Start.RecordApplet:3\",\"VID_2\", null, null);//*LSURL:Record.aspx", script);
            Assert.Contains("openChildBrowser(\"http:\\/\\/127.0.0.1\\/help\",'640','480'", script);
            // From the first callback to its closing "});" the text must not hold
            // openChildBrowser, which keeps the child browser out of the held-back navigation.
            string callback = script.Substring(script.IndexOf("function() {", System.StringComparison.Ordinal));
            Assert.DoesNotContain("openChildBrowser(", callback.Substring(0, callback.IndexOf("});", System.StringComparison.Ordinal)));

            script = Rule("Twice", "VID_1", null, null);
            Assert.Contains("openMessageBox('Warning','Warning','First it\\'s this.<br>Then that.','','Spacer,Close',", script);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(script, "openMessageBox\\("));
        }

        [Fact]
        public void A_pages_user_warnings_are_shown_before_its_message_in_one_box()
        {
            File.WriteAllText(Path.Combine(m_Site.Folder, "Message.aspx"), AgencyExtensionFlowTests.Page);
            // Open.aspx answers with the new instance's id, which is passed escaped to the page.
            string apid = m_Site.Get("Open.aspx", "monk=" + Monk);

            string html = m_Site.Get("Message.aspx", "monk=" + Monk + "&apid=" + System.Uri.EscapeDataString(apid));

            Assert.Contains("openMessageBox('Message','Message','The map layer Parcels is not available.<br>Welcome back.','','Spacer,Close',", html);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(html, "openMessageBox\\("));
        }
    }
}
