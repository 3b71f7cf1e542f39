using System.Text.RegularExpressions;
using System.Web;
using ServerControls.Tests.Applets;
using ServerControls.Tests.Grid;
using Xunit;

namespace ServerControls.Tests.Search
{
    /// <summary>
    /// Searches: a browser search applet (BrowserSearchApplet.DoSearch over DataSource.GetSearchResults) on its page, the
    /// SearchRange control posted through its converter, and the popup search that the record applet opens and is called
    /// back by.
    /// </summary>
    public class SearchTests : IClassFixture<RecordSite>
    {
        private const string Search = "Welririx.Start.RecordSearchApplet";
        private readonly RecordSite m_Site;

        public SearchTests(RecordSite site)
        {
            m_Site = site;
        }

        /// <summary>An argument of a rule, as the browser posts it.</summary>
        internal static string Param(string value, string type = null)
        {
            // The value is attribute-encoded because it sits inside a single-quoted attribute. The
            // type goes in as it is, so it must be a plain type name. With no type, the attribute
            // is left out.
            return "<PARAM val='" + HttpUtility.HtmlAttributeEncode(value) + "'" + (type == null ? "" : " type='" + type + "'") + "/>";
        }

        /// <summary>Opens the search applet with the name: its page (the start's RecordSearch.aspx).</summary>
        private string Open(string monk, string name, string vid, out string apid)
        {
            // Open.aspx answers with the new instance id. The name is the applet's one String
            // argument, URL-encoded because the PARAM markup holds quotes and angle brackets.
            apid = m_Site.Site.Get("Open.aspx", "monk=" + monk + "&args=" + HttpUtility.UrlEncode(Param(name, "System.String")));
            return m_Site.Site.Get("RecordSearch.aspx", "monk=" + monk + "&apid=" + HttpUtility.UrlEncode(apid) + "&vid=" + vid);
        }

        [Fact]
        public void The_record_search_lists_the_records_whose_name_starts_with_the_name_in_its_bound_box()
        {
            string apid;
            string html = Open(Search, "Garage", "VID_51", out apid);

            Assert.Contains("'bind': \"Record.NAME\"", html);
            Assert.Contains("'textValueNoFire': \"Garage\"", html);
            Assert.Contains("'dataset': [{'RECORDKEY': 3,'NAME': \"Garage at 3 Elm Road\"}]", html);
        }

        [Fact]
        public void The_data_miner_tab_Records_opens_the_start_record_search_which_lists_every_record_when_given_no_name()
        {
            string mined = AppletStateTests.Rule(m_Site.Site, "ServerControls.Tests.Address.MinerTestApplet", null, "Mine", "VID_50", null,
                Param("Address", "System.String") + Param("Main", "System.String"));
            // The tab id is the moniker, a colon and a hex instance id. It is captured so the
            // tab's instance can be opened next.
            Match tab = Regex.Match(mined, @"tab\.TabAdd\('Records','(" + Search + @":[0-9a-f]+)','" + Search + "','InitView'");
            Assert.True(tab.Success, mined);

            // The tab's applet opened as the browser opens it, without arguments.
            string apid = AppletStateTests.Loaded(AppletStateTests.Rule(m_Site.Site, Search, tab.Groups[1].Value, "InitView", "VID_50", null, null), Search);
            string html = m_Site.Site.Get("RecordSearch.aspx", "monk=" + Search + "&apid=" + HttpUtility.UrlEncode(apid) + "&vid=VID_50");

            Assert.Contains("'textValueNoFire': \"%\"", html);
            Assert.Contains("{'RECORDKEY': 1,'NAME': \"Fence at 12 Oak Street\"}", html);
            Assert.Contains("{'RECORDKEY': 2,'NAME': \"Noise on Main Street\"}", html);
            Assert.Contains("{'RECORDKEY': 3,'NAME': \"Garage at 3 Elm Road\"}", html);
        }

        [Fact]
        public void A_search_applet_that_gives_no_search_parameters_gets_an_error_and_not_a_stack_overflow()
        {
            string apid;
            string html = Open("ServerControls.Tests.Search.RecordListApplet", "Garage", "VID_52", out apid);

            Assert.Contains("openErrorMsg('Error Result','A search needs at least one field.'", html);
            // No grid refresh is sent when the search cannot run.
            Assert.DoesNotContain("grid.refresh", html);
        }

        [Fact]
        public void A_posted_date_range_sets_its_component_from_the_first_minute_to_the_last_of_its_days_and_is_sent_back()
        {
            string apid;
            string html = Open(Search, "Garage", "VID_54", out apid);
            Assert.Contains("{ type: 'ipsSearchRange', options: {'id': \"Effective\",", html);
            Assert.Contains("'bind': \"RecordType.EXPIREDATE\"", html);
            Assert.Contains("showDualQuickDates(\\u0027EffectiveFrom\\u0027, \\u0027EffectiveTo\\u0027, e);", html);

            // The From item is a date alone and the To item carries a time. The expected answer is
            // 12:00 AM for the From item and the posted time for the To item. The operators are
            // written &gt;= and &lt;= because they sit inside XML attributes.
            string data = "<DATA><COMP id='RecordType' apid='" + apid + "'><SEARCHRANGE name='Effective' type='Welririx.UI.Web.Controls.SearchRange'>" +
                          "<ITEM name='EffectiveFrom' dest='EFFECTIVEDATE' val='03/01/2024' type='System.DateTime' op='&gt;='/>" +
                          "<ITEM name='EffectiveTo' dest='EXPIREDATE' val='03/05/2024 10:30 AM' type='System.DateTime' op='&lt;='/></SEARCHRANGE></COMP></DATA>";
            string script = m_Site.Site.Get("Rule.aspx", "monk=" + Search + "&apid=" + HttpUtility.UrlEncode(apid) +
                                                         "&method=FinishProcessingEvent&vid=VID_54&data=" + HttpUtility.UrlEncode(data));

            Assert.Contains("getControl(\"EffectiveFrom\"); if (", script);
            Assert.Contains(".setControlValue(\"03\\/01\\/2024 12:00 AM\"); }", script);
            Assert.Contains(".setControlValue(\"03\\/05\\/2024 10:30 AM\"); }", script);

            // Only the To item loses its time, so the same post checks that a date alone in the To
            // item becomes the last minute of that day, 11:59 PM.
            data = data.Replace("03/05/2024 10:30 AM", "03/05/2024");
            script = m_Site.Site.Get("Rule.aspx", "monk=" + Search + "&apid=" + HttpUtility.UrlEncode(apid) +
                                                  "&method=FinishProcessingEvent&vid=VID_54&data=" + HttpUtility.UrlEncode(data));
            Assert.Contains(".setControlValue(\"03\\/05\\/2024 11:59 PM\"); }", script);

            // A range posted without a name is passed over, and the rule still answers.
            script = m_Site.Site.Get("Rule.aspx", "monk=" + Search + "&apid=" + HttpUtility.UrlEncode(apid) + "&method=FinishProcessingEvent&vid=VID_54&data=" +
                                                  HttpUtility.UrlEncode(data.Replace("<SEARCHRANGE name='Effective' ", "<SEARCHRANGE ")));
            // The answer starts with the rule's usual prelude, which shows that the nameless range
            // was skipped without the rule failing.
            Assert.StartsWith("if (!this.backButtonUsed", script);
        }

        [Fact]
        public void The_popup_search_opens_the_search_window_modal_for_its_control_listing_the_rows_and_the_row_picked_calls_the_opener_back()
        {
            string record = m_Site.OpenRecord(1);
            m_Site.Page(record, "VID_55");
            string script = m_Site.Post(record, "SystemPopupSearch", "VID_55", "STATUS", null,
                Param("Welririx.Start.Record", "System.String") + Param("Record.STATUS", "System.String"));

            // The captured id is the popup's instance. The page and the Pick rule are both asked
            // for it.
            Match open = Regex.Match(script, "openModalChild\\(\"OtherModule.aspx\",\"Welririx.Search.SearchApplet\",\"(Welririx.Search.SearchApplet:\\w+)\",\"STATUS\",null,null,\"Search Welririx.Start.Record for Record.STATUS\"");
            Assert.True(open.Success, script);
            string search = open.Groups[1].Value;
            // The popup is served under its own view id. Its form carries the opener's method,
            // instance and moniker in pmtd, paid and pmon.
            string popup = m_Site.Site.Get("OtherModule.aspx", "monk=Welririx.Search.SearchApplet&apid=" + HttpUtility.UrlEncode(search) + "&vid=VID_56");
            string form = Regex.Match(popup, "<form .*?>").Value;
            Assert.Contains(" pmtd=\"SystemPopupClosed\"", form);
            Assert.Contains(" paid=\"" + record + "\"", form);
            Assert.Contains(" pmon=\"" + RecordSite.Monk + "\"", form);
            // The records, ordered by the bound column.
            Assert.Contains("\"Fence at 12 Oak Street\"", popup);
            // The bound column is STATUS, so "Closed" sorts before "Open".
            Assert.True(popup.IndexOf("\"Closed\"") < popup.IndexOf("\"Open\""), popup);

            // The row picked goes back to the opener's SystemPopupClosed.
            string picked = m_Site.Site.Get("Rule.aspx", "monk=Welririx.Search.SearchApplet&apid=" + HttpUtility.UrlEncode(search) + "&method=Pick&vid=VID_56&args=" +
                HttpUtility.UrlEncode(Param("<GRID name='Found'><COLS><COL id='RECORDKEY' type='System.Int32' primary='true'/></COLS><SEL val='2' type='System.Int32'/>" +
                                            "<SEL_ROW><FIELD id='RECORDKEY' val='2'/></SEL_ROW></GRID>", "Welririx.UI.Web.Controls.GridState")));
            // The picked grid state comes back HTML-encoded inside a PARAM. Its quotes and slashes
            // are escaped because it sits in a JavaScript string.
            Assert.Contains("closeModalWindowEvent(\"" + record + "\",\"" + RecordSite.Monk + "\",\"SystemPopupClosed\",\"<PARAM val=\\'&lt;GRID name=&quot;Found&quot;", picked);
            Assert.Contains("&lt;SEL val=&quot;2&quot; type=&quot;System.Int32&quot; \\/&gt;&lt;SEL_ROW&gt;&lt;FIELD id=&quot;RECORDKEY&quot; val=&quot;2&quot; \\/&gt;&lt;\\/SEL_ROW&gt;&lt;\\/GRID&gt;\\' type=\\'Welririx.UI.Web.Controls.GridState\\'\\/>\", \"VID_56\");", picked);
        }

        [Fact]
        public void Closing_the_popup_search_puts_the_chosen_key_or_the_chosen_column_into_the_control_it_was_opened_for()
        {
            string record = m_Site.OpenRecord(1);
            m_Site.Page(record, "VID_57");
            string found = Param("<GRID name='Found'><COLS><COL id='KEY' type='System.Int32' primary='true'/><COL id='STATUS' type='System.String'/></COLS>" +
                                 "<SEL val='2' type='System.Int32'/><SEL_ROW><FIELD id='KEY' val='2'/><FIELD id='STATUS' val='Closed'/></SEL_ROW></GRID>",
                                 "Welririx.UI.Web.Controls.GridState");

            string key = m_Site.Post(record, "SystemPopupClosed", "VID_57", "STATUS", null, found);
            // The same grid is posted again with one more String argument naming a column. The
            // control then gets that column's value, "Closed", and not the primary key, 2.
            string column = m_Site.Post(record, "SystemPopupClosed", "VID_57", "STATUS", null, found + Param("STATUS", "System.String"));

            Assert.Contains("getControl(\"STATUS\"); if (", key);
            Assert.Contains(".setControlValue(\"2\"); }", key);
            Assert.Contains("var temp = GetControl(\"STATUS\",document, 'VID_57');", key);
            Assert.Contains(".setControlValue(\"Closed\"); }", column);
        }
    }
}
