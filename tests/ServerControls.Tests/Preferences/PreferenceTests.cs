/*
 * Tests how the record applet stores and applies a user's layout preferences in CORE.PRESENTATION
 * for user key 1. The browser posts an XML PREF element through ProcessPreferences, and a later
 * page of the applet reads it back as column order and widths, or as tab order and titles. A
 * stored layout also adds a "Restore Default" menu entry. ClearPreference removes one type and
 * ClearAllPreference removes everything. Every test deletes the stored row both before it runs (in
 * the constructor) and in its finally block, so no layout carries over between tests. The last
 * test checks a single named preference in CORE.USERS instead.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using ServerControls.Tests.AssetManagement;
using ServerControls.Tests.Grid;
using Welririx.Core;
using Welririx.Core.Data;
using Xunit;

namespace ServerControls.Tests.Preferences
{
    /// <summary>
    /// The clerk's grid and tab layouts, posted by the browser (ProcessPreferences), kept in Core.PRESENTATION for the record
    /// applet, laid out when a page of the applet opens, and cleared by type or all together.
    /// </summary>
    public class PreferenceTests : IClassFixture<RecordSite>
    {
        /// <summary>The record applet on a page of two tabs.</summary>
        private const string TabsPage =
            "<%@ Page Language=\"C#\" Inherits=\"Welririx.UI.Web.Controls.InfoViewerPage\" %>\n" +
            "<%@ Register TagPrefix=\"hwc\" Namespace=\"Welririx.UI.Web.Controls\" Assembly=\"ServerControls\" %>\n" +
            "<html><body><form id=\"Form1\" runat=\"server\">\n" +
            "<hwc:TabPane id=\"RecordTabs\" runat=\"server\" style=\"position:absolute;left:10px;top:10px\" width=\"400px\" height=\"200px\"><Pages>\n" +
            "<hwc:TabPage ID=\"Details\" Title=\"Details\" runat=\"server\" /><hwc:TabPage ID=\"History\" Title=\"History\" runat=\"server\" />\n" +
            "</Pages></hwc:TabPane>\n</form></body></html>\n";
        /// <summary>
        /// Puts DISPLAYORDER first at 60 pixels and NOTE second at 200, the reverse of the grid's
        /// designed order. The page path is given with a folder prefix, yet it is stored as
        /// Record.aspx.
        /// </summary>
        private const string GridLayout = "<PREF page='/welririx/Record.aspx' type='grid' id='NotesGrid' colPrefs='|DISPLAYORDER-60-False-False||NOTE-200-False-False|' />";
        /// <summary>
        /// Moves History ahead of Details and shows it with the title Past, while Details keeps its
        /// own title.
        /// </summary>
        private const string TabLayout = "<PREF page='RecordTabs.aspx' type='tabs' id='RecordTabs' tabPrefs='|History!Past|Details!Details|'/>";
        private readonly RecordSite m_Site;

        public PreferenceTests(RecordSite site)
        {
            m_Site = site;
            // xUnit builds a new instance for each test, so the tab page is rewritten into the
            // site folder each time. Forget then starts every test without stored layouts.
            File.WriteAllText(Path.Combine(site.Site.Folder, "RecordTabs.aspx"), TabsPage);
            Forget();
        }

        private static string Param(string text)
        {
            // The preference XML carries its own quotes, so it is attribute-encoded to fit inside
            // the single-quoted val of the PARAM.
            return "<PARAM val='" + HttpUtility.HtmlAttributeEncode(text) + "' type='System.String'/>";
        }

        /// <summary>The clerk's preferences of the record applet, as stored.</summary>
        private static string Stored()
        {
            object data;
            // Reads the DATA column for user key 1 and the record applet. The as-cast turns
            // anything that is not a string into null, which is what the clear-all test expects.
            DataServices.ExecSQLScalar(SignedIn.Clerk().UsersDefaultProvider, "SELECT DATA FROM CORE.PRESENTATION WHERE USERKEY = 1 AND APPLET = @a",
                new DBParameterCollection { new DBParameter("@a", RecordSite.Monk) }, out data);
            return data as string;
        }

        private static void Forget()
        {
            DataServices.ExecSQLNonSelect(SignedIn.Clerk().UsersDefaultProvider, "DELETE FROM CORE.PRESENTATION WHERE USERKEY = 1 AND APPLET = @a",
                new DBParameterCollection { new DBParameter("@a", RecordSite.Monk) });
        }

        /// <summary>The record page of a newly opened record applet.</summary>
        private string RecordPage(string vid, out string apid)
        {
            // Each call opens a fresh applet on record 1, so the page is laid out from stored
            // preferences and not from state left in an earlier applet.
            apid = m_Site.OpenRecord(1);
            return m_Site.Page(apid, vid);
        }

        private string TabsOf(string vid, out string apid)
        {
            apid = m_Site.OpenRecord(1);
            return m_Site.Site.Get("RecordTabs.aspx", "monk=" + RecordSite.Monk + "&apid=" + HttpUtility.UrlEncode(apid) + "&vid=" + vid);
        }

        /// <summary>The grid's column ids and widths as the page sends them.</summary>
        private static string Columns(string html)
        {
            // First cuts out the columns array that ends before 'idProperty', then captures each
            // column's id and its width when one is present. A layout gives
            // "DISPLAYORDER:60,NOTE:200", and the designed grid gives "NOTE,DISPLAYORDER".
            var columns = Regex.Matches(Regex.Match(html, @"'columns': \[.*?\]\,'idProperty'").Value, @"'id': ""(\w+)"",.*?'showHTML': false,('width': (\d+),)?");
            var seen = new System.Collections.Generic.List<string>();
            foreach (Match c in columns) seen.Add(c.Groups[1].Value + (c.Groups[3].Success ? ":" + c.Groups[3].Value : ""));
            return string.Join(",", seen);
        }

        [Fact]
        public void A_grid_layout_posted_by_the_browser_is_kept_for_the_user_and_lays_out_the_grid_when_the_page_opens_again()
        {
            try
            {
                string apid;
                // Without a stored layout the grid sends its designed order and no widths.
                Assert.Equal("NOTE,DISPLAYORDER", Columns(RecordPage("VID_31", out apid)));
                m_Site.Post(apid, "ProcessPreferences", "VID_31", null, null, Param(GridLayout));

                // The page is stored under its file name alone, although the posted layout named
                // /welririx/Record.aspx.
                Assert.Contains("<PAGE id=\"Record.aspx\"><PREFS><PREF type=\"grid\" id=\"NotesGrid\"", Stored());
                string html = RecordPage("VID_32", out apid);
                Assert.Equal("DISPLAYORDER:60,NOTE:200", Columns(html));
                // Once a grid layout is applied, the applet's settings menu offers an entry that
                // clears the grid preferences.
                Assert.Contains("addModuleSettings([{'disp': \"Restore Default Grid\",'js': \"clearPreferences(\\u0027grid\\u0027);\"", html);
            }
            finally
            {
                Forget();
            }
        }

        [Fact]
        public void A_tab_layout_renames_and_reorders_the_tabs_and_is_cleared_by_its_type_while_the_grid_layout_stays()
        {
            try
            {
                string apid;
                string html = TabsOf("VID_33", out apid);
                Assert.Contains("'tabs': [{'id': \"Details\"", html);
                m_Site.Post(apid, "ProcessPreferences", "VID_33", null, null, Param(TabLayout));
                // Both layouts are posted to the same applet, so one stored record holds a tabs
                // entry and a grid entry, which lets the clear below be checked as removing only
                // one type.
                m_Site.Post(apid, "ProcessPreferences", "VID_33", null, null, Param(GridLayout));

                html = TabsOf("VID_34", out apid);
                Assert.Contains("'tabs': [{'id': \"History\",", html);
                // History now comes first with the title Past and carries index 1, and Details
                // follows it.
                Assert.Contains("'index': 1,'VisibleTitle': \"Past\"},{'id': \"Details\"", html);
                Assert.Contains("Restore Default Tabs", html);

                // Removes only the tabs entry. The grid layout is still applied on the record page
                // afterwards.
                m_Site.Post(apid, "ClearPreference", "VID_34", null, null, Param("tabs"));
                Assert.DoesNotContain("type=\"tabs\"", Stored());
                Assert.Contains("type=\"grid\"", Stored());
                Assert.Contains("'tabs': [{'id': \"Details\"", TabsOf("VID_35", out apid));
                Assert.Equal("DISPLAYORDER:60,NOTE:200", Columns(RecordPage("VID_36", out apid)));
            }
            finally
            {
                Forget();
            }
        }

        [Fact]
        public void Clearing_all_preferences_removes_the_users_layouts_and_the_page_opens_as_designed()
        {
            try
            {
                string apid;
                RecordPage("VID_37", out apid);
                m_Site.Post(apid, "ProcessPreferences", "VID_37", null, null, Param(GridLayout));
                // Clears every layout of the user for the applet. Afterwards Stored finds nothing,
                // and the page has neither widths nor the settings menu.
                string script = m_Site.Post(apid, "ClearAllPreference", "VID_37", "btn", null, null);

                Assert.DoesNotContain("openErrorMsg", script);
                Assert.Null(Stored());
                string html = RecordPage("VID_38", out apid);
                Assert.Equal("NOTE,DISPLAYORDER", Columns(html));
                Assert.DoesNotContain("addModuleSettings", html);
            }
            finally
            {
                Forget();
            }
        }

        [Fact]
        public void A_grid_layout_saved_for_other_columns_is_not_applied()
        {
            try
            {
                string apid;
                RecordPage("VID_39", out apid);
                // Names AUTHOR, which is not a column of NotesGrid. The whole layout is then
                // ignored, and even the NOTE width is not used.
                m_Site.Post(apid, "ProcessPreferences", "VID_39", null, null,
                    Param("<PREF page='Record.aspx' type='grid' id='NotesGrid' colPrefs='|AUTHOR-80-False-False||NOTE-200-False-False|' />"));

                string html = RecordPage("VID_40", out apid);
                Assert.Equal("NOTE,DISPLAYORDER", Columns(html));
                Assert.DoesNotContain("addModuleSettings", html);
            }
            finally
            {
                Forget();
            }
        }

        [Fact]
        public void A_grid_layout_saved_while_the_grid_is_open_orders_the_cells_of_its_next_refresh()
        {
            // A record of the test's own, so the grid has exactly one row to refresh, and the
            // finally block deletes it.
            int record = RecordSite.NewRecord("Layout", "One");
            try
            {
                string apid = m_Site.OpenRecord(record);
                // The grid's DataID from the page is passed as the layout's sessionId, which ties
                // the layout to this open grid.
                string did = Regex.Match(m_Site.Page(apid, "VID_41"), "'DataID': \"([^\"]+)\"").Groups[1].Value;
                m_Site.Post(apid, "ProcessPreferences", "VID_41", null, null, Param(GridLayout.Replace(" />", " sessionId='" + did + "' />")));
                // A change posted to the open grid makes it send its dataset again. The cells come
                // in the saved order, DISPLAYORDER before NOTE.
                string script = m_Site.Post(apid, "HandleGridEvents", "VID_41", "NotesGrid",
                    GridTests.Grid(apid, did, "", "<CHG auto='true'><UPD id='NOTE' val='One'/><UPD id='DISPLAYORDER' val='2'/></CHG>"), null);

                Assert.Contains("'dataset': [{'DISPLAYORDER': 2,'NOTE': \"One\"}]", script);
            }
            finally
            {
                RecordSite.Delete(record);
                Forget();
            }
        }

        [Fact]
        public void A_single_preference_is_kept_in_the_users_preferences()
        {
            CDBProvider provider = SignedIn.Clerk().UsersDefaultProvider;
            object before;
            // The current PREFERENCES value is saved so the finally block can write it back. A
            // null is written as DBNull.
            DataServices.ExecSQLScalar(provider, "SELECT PREFERENCES FROM CORE.USERS WHERE USERKEY = 1", null, out before);
            try
            {
                string apid = m_Site.OpenRecord(1);
                // The four parameters are the preference name, its group, its value and the
                // value's type.
                string script = m_Site.Post(apid, "SaveSinglePreference", "VID_42", null, null,
                    Param("ShowContentManagerButton") + Param("General") + Param("true") + Param("System.Boolean"));

                Assert.DoesNotContain("openErrorMsg", script);
                Assert.True(new Welririx.Core.Prefs.UserPreferences(SignedIn.Clerk()).ShowContentManagerButton);
            }
            finally
            {
                DataServices.ExecSQLNonSelect(provider, "UPDATE CORE.USERS SET PREFERENCES = @p WHERE USERKEY = 1",
                    new DBParameterCollection { new DBParameter("@p", before ?? System.DBNull.Value) });
            }
        }
    }
}
