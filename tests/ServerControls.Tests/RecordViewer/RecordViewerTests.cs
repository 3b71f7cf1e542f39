/*
 * Tests the start's record viewer by posting its rules as the browser would and checking the
 * script each rule returns. Open runs InitView to create an applet for a record key, then loads a
 * page under the same view id. Data and Item build the posted DATA XML, with one COMP per applet.
 * Sql sends a statement through the site's Run and returns the first value, and tests use it to
 * set up, check and restore rows in START.RECORD. Tests that change data work on records of their
 * own or restore the shared row in finally.
 */
using System.Text.RegularExpressions;
using System.Web;
using ServerControls.Tests.Agency;
using ServerControls.Tests.Controls;
using Welririx.Core.Data;
using Xunit;

namespace ServerControls.Tests.RecordViewer
{
    /// <summary>
    /// The start's record viewer (Welririx.Start.RecordApplet, an InfoViewerApplet) on web/Record.aspx, and on
    /// Pages/Viewer.aspx with a contained note applet, driven by its rules as the browser posts them: previous, edit and
    /// save (the record and its contained applets updated in one transaction). Opening, showing and next are tested
    /// through the served start (Start/StartTests).
    /// </summary>
    public class RecordViewerTests : IClassFixture<AgencySite>
    {
        private const string Applet = "Welririx.Start.RecordApplet";
        private readonly AgencySite m_Site;

        public RecordViewerTests(AgencySite site)
        {
            m_Site = site;
        }

        private string Open(object key, string vid, string page = "Record.aspx")
        {
            // InitView is called without an apid, which creates the applet; LoadedApplet takes its
            // new apid from the rule's script. The page is then requested with the same vid, so
            // later rules run against a loaded view.
            string apid = TestPages.LoadedApplet(TestPages.Rule(m_Site, Applet, null, "InitView", vid, null, null, "<PARAM val='" + key + "' type='System.Int32'/>"));
            m_Site.Get(page, "monk=" + Applet + "&apid=" + HttpUtility.UrlEncode(apid) + "&vid=" + vid);
            return apid;
        }

        private static string Data(string apid, string items, string comp = "Record")
        {
            // Wraps the items posted for one applet. The Note applet in the rollback test gets its
            // own COMP with its own apid.
            return "<COMP id='" + comp + "' apid='" + apid + "'>" + items + "</COMP>";
        }

        private static string Item(string name, string value)
        {
            return "<ITEM name='" + name + "' dest='" + name + "' val='" + value + "'/>";
        }

        private string Sql(string sql, object key, object value = null)
        {
            // The statement and its values travel in a Query object whose Run is executed through
            // the site.
            return m_Site.Run(new Query { Sql = sql, Key = key, Value = value }.Run);
        }

        /// <summary>SQL run in the site's domain by the clerk: its first value.</summary>
        [System.Serializable]
        private class Query
        {
            public string Sql;
            public object Key, Value;

            public string Run()
            {
                // @key is always bound. @value is bound only when a value is given, so statements
                // that use only @key need no second argument.
                var parameters = new DBParameterCollection { new DBParameter("@key", Key) };
                if (Value != null) parameters.Add(new DBParameter("@value", Value));
                object result;
                DataServices.ExecSQLScalar(AgencySite.Clerk().UsersDefaultProvider, Sql, parameters, out result).Assert();
                // A null result is passed on as null; any other value becomes its string form, so
                // NewRecord parses the returned key.
                return result == null ? null : result.ToString();
            }
        }

        /// <summary>A record of the test's own, removed after it.</summary>
        private int NewRecord(string name)
        {
            // The key argument fills RECORDTYPE with 1 and the value argument fills NAME. Every
            // new record starts as Open.
            return int.Parse(Sql("INSERT INTO START.RECORD (NAME, STATUS, RECORDTYPE) VALUES (@value, 'Open', @key) RETURNING RECORDKEY", 1, name));
        }

        [Fact]
        public void The_previous_button_rule_shows_the_previous_record_and_says_when_there_is_none_or_the_lookup_closed()
        {
            string apid = Open(3, "VID_51");
            string posted = "<DATA>" + Data(apid, Item("NAME", "Garage at 3 Elm Road") + Item("STATUS", "Open")) + "</DATA>";

            // The first parameter 1 is the key of the previous record in the lookup, and the
            // boolean says whether the lookup form is closed. That record's name is set on the
            // page, its unchanged Open status is not set again, and the page is marked clean.
            string script = TestPages.Rule(m_Site, Applet, apid, "InfoPreviousButtonClicked", "VID_51", "PreviousButton", posted,
                "<PARAM val='1' type='System.Int32'/><PARAM val='False' type='System.Boolean'/>");
            Assert.Contains("var cview=GetView('VID_51');", script);
            Assert.Contains(".setControlValue(\"Fence at 12 Oak Street\");", script);
            Assert.DoesNotContain(".setControlValue(\"Open\");", script);
            Assert.Contains("SetCleanFlag(true, 'VID_51');", script);

            // An empty key gives the first-record message, and a true boolean gives the
            // closed-lookup message even with a key.
            Assert.Contains("'First Record<br>No Previous Record For The Lookup'", TestPages.Rule(m_Site, Applet, apid, "InfoPreviousButtonClicked", "VID_51",
                "PreviousButton", posted, "<PARAM val='' type='System.String'/><PARAM val='False' type='System.Boolean'/>"));
            Assert.Contains("'Closed Form<br>The Lookup Form Has Been Closed'", TestPages.Rule(m_Site, Applet, apid, "InfoPreviousButtonClicked", "VID_51",
                "PreviousButton", posted, "<PARAM val='1' type='System.Int32'/><PARAM val='True' type='System.Boolean'/>"));
        }

        [Fact]
        public void The_edit_rule_puts_the_page_into_editing_and_reloads_with_a_warning_a_record_changed_since_it_was_shown()
        {
            int key = NewRecord("Shed at 9 Pine Lane");
            try
            {
                string apid = Open(key, "VID_52");
                string posted = "<DATA>" + Data(apid, Item("NAME", "Shed at 9 Pine Lane")) + "</DATA>";

                string script = TestPages.Rule(m_Site, Applet, apid, "InfoEditButtonClicked", "VID_52", "EditButton", posted, "<PARAM val='EditButton' type='System.String'/>");
                // With an unchanged record, editing switches the edit button to its alternate
                // mode, marks the page not clean and shows no message.
                Assert.Contains("cview.setBtnAlternateMode(\"VID_52\",\"EditButton\",true);SetCleanFlag(false, 'VID_52');", script);
                Assert.DoesNotContain("openMessageBox", script);

                // Changes the name and moves the modified time a minute forward, so the record
                // counts as changed since the page loaded it. The edit then warns, shows the new
                // name and still enters edit mode.
                Sql("UPDATE START.RECORD SET NAME = @value, LASTMODIFIEDDATETIME = LASTMODIFIEDDATETIME + INTERVAL '1 minute' WHERE RECORDKEY = @key", key, "Shed at 11 Pine Lane");
                script = TestPages.Rule(m_Site, Applet, apid, "InfoEditButtonClicked", "VID_52", "EditButton", posted, "<PARAM val='EditButton' type='System.String'/>");
                Assert.Contains("'Warning, data has changed since this form was loaded.'", script);
                Assert.Contains(".setControlValue(\"Shed at 11 Pine Lane\");", script);
                Assert.Contains("cview.setBtnAlternateMode(\"VID_52\",\"EditButton\",true);", script);
            }
            finally
            {
                Sql("DELETE FROM START.RECORD WHERE RECORDKEY = @key", key);
            }
        }

        [Fact]
        public void The_save_rule_updates_the_record_with_the_posted_values_and_a_failed_update_changes_nothing()
        {
            int key = NewRecord("Pool at 4 Birch Way");
            try
            {
                string apid = Open(key, "VID_53");

                string script = TestPages.Rule(m_Site, Applet, apid, "DefaultUpdateRule", "VID_53", "SaveButton", "<DATA>" + Data(apid, Item("STATUS", "Pending")) + "</DATA>");
                // A successful save marks the page clean, ends editing and disables the controls,
                // in this order in the script.
                Assert.Contains("SetCheckCleanFlag(true, 'VID_53');\nSetCleanFlag(true, 'VID_53');\nGetNaviBar('VID_53').disableEditProcess();\ncview.switchEnabledState(false);", script);
                Assert.DoesNotContain("openErrorMsg", script);
                Assert.Equal("Pending", Sql("SELECT STATUS FROM START.RECORD WHERE RECORDKEY = @key", key));
                // The saved record is published (web/Config/ContextPublishing.config).
                Assert.Contains("window.parent.postMessage({\"trigger\":\"ContextPublish\",\"verb\":\"Publish\",\"noun\":\"Welririx.Start.Record\"", script);

                // A 101-character name exceeds NAME's varchar(100). The whole update fails, so the
                // valid Closed status is not saved either, the page stays in editing and nothing
                // is published.
                script = TestPages.Rule(m_Site, Applet, apid, "DefaultUpdateRule", "VID_53", "SaveButton",
                    "<DATA>" + Data(apid, Item("NAME", new string('x', 101)) + Item("STATUS", "Closed")) + "</DATA>");
                Assert.Contains("openErrorMsg('Error Result','22001: value too long for type character varying(100)", script);
                Assert.DoesNotContain("disableEditProcess", script);
                Assert.DoesNotContain("postMessage", script);
                Assert.Equal("Pool at 4 Birch Way Pending", Sql("SELECT NAME || ' ' || STATUS FROM START.RECORD WHERE RECORDKEY = @key", key));
            }
            finally
            {
                Sql("DELETE FROM START.RECORD WHERE RECORDKEY = @key", key);
            }
        }

        [Fact]
        public void When_a_contained_applet_fails_to_save_the_records_update_is_rolled_back()
        {
            // Record 1 and its note 1, on a page whose container holds the note applet.
            string apid = Open(1, "VID_54", "Viewer.aspx");
            // Viewer.aspx holds the note applet, and its apid is read from the page so the note's
            // values can be posted with the record's.
            string html = m_Site.Get("Viewer.aspx", "monk=" + Applet + "&apid=" + HttpUtility.UrlEncode(apid) + "&vid=VID_54");
            string note = Regex.Match(html, "apid=\"(ServerControls.Tests.Controls.NoteApplet:[0-9a-f]+)\"").Groups[1].Value;
            Assert.NotEqual("", note);
            try
            {
                // The record's change is valid, but the note's 401 characters exceed varchar(400),
                // so the save fails inside the contained applet.
                string script = TestPages.Rule(m_Site, Applet, apid, "DefaultUpdateRule", "VID_54", "SaveButton",
                    "<DATA>" + Data(apid, Item("STATUS", "Reviewed")) + Data(note, Item("NOTE", new string('x', 401)), "Note") + "</DATA>");

                Assert.Contains("openErrorMsg('Error Result','22001: value too long for type character varying(400)", script);
                // Neither the record's status nor the note changed, which shows both updates ran
                // in one transaction that was rolled back.
                Assert.Equal("Open", Sql("SELECT STATUS FROM START.RECORD WHERE RECORDKEY = @key", 1));
                Assert.Equal("Application received.", Sql("SELECT NOTE FROM START.RECORDNOTE WHERE RECORDNOTEKEY = @key", 1));
            }
            finally
            {
                // Record 1 is shared with other tests, so its status is put back even if an
                // assertion fails.
                Sql("UPDATE START.RECORD SET STATUS = 'Open' WHERE RECORDKEY = @key", 1);
            }
        }
    }
}
