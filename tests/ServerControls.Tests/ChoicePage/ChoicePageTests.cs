/*
 * Drives the choice page applet through the shared site. Each test opens the applet with an
 * InitView rule under its own view id, fetches ChoicePage.aspx for the applet id it gets back, and
 * fires Rule_SwapTab as the tab control would. All tests of the class share the site, so the
 * constructor's licensed Parks tab and the remembered tab outlast a single test. A test that
 * changes the remembered tab sets it back to Records afterwards.
 */
using System.IO;
using System.Web;
using ServerControls.Tests.Agency;
using ServerControls.Tests.Controls;
using Xunit;

namespace ServerControls.Tests.ChoicePage
{
    /// <summary>
    /// The choice page applet on web/ChoicePage.aspx, opened and driven by rules as the browser fires them: the "Main"
    /// choice page of Config/Menu.config, its tabs, the items the clerk may open, the remembered tab. The site's copy of
    /// the configuration has a tab besides that needs a licence.
    /// </summary>
    public class ChoicePageTests : IClassFixture<AgencySite>
    {
        private const string Applet = "Welririx.UI.Web.ChoicePageApplet";
        private readonly AgencySite m_Site;

        public ChoicePageTests(AgencySite site)
        {
            m_Site = site;
            // This runs before every test on the shared site, and the Contains check lets the
            // insert happen only once. The Parks submenu goes in just before the Reports submenu.
            // If that exact text is absent, Replace changes nothing and the file is rewritten as
            // it was.
            string config = Path.Combine(site.Folder, "Config", "Menu.config");
            string menu = File.ReadAllText(config);
            if (!menu.Contains("Parks"))
                File.WriteAllText(config, menu.Replace("    <SUBMENU name=\"Reports\"", "    <SUBMENU name=\"Parks\" license=\"Parks\">\n      <SECTION title=\"Parks\"><ROW><ITEM name=\"Park search\" /></ROW></SECTION>\n    </SUBMENU>\n    <SUBMENU name=\"Reports\""));
        }

        /// <summary>Opens the choice page (InitView) as the menu does; its applet id.</summary>
        private string Open(string vid, string name, string showTabs = null)
        {
            // Builds the InitView argument list: the menu name as a string PARAM and, only when
            // showTabs is given, a second string PARAM after it. With null there is one PARAM.
            string args = "<PARAM val='" + name + "' type='System.String'/>" + (showTabs == null ? "" : "<PARAM val='" + showTabs + "' type='System.String'/>");
            return TestPages.LoadedApplet(TestPages.Rule(m_Site, Applet, null, "InitView", vid, null, null, args));
        }

        private string Page(string apid, string vid)
        {
            // The applet id is URL-encoded because it goes into the query string beside the
            // moniker and the view id.
            return m_Site.Get("ChoicePage.aspx", "monk=" + Applet + "&apid=" + HttpUtility.UrlEncode(apid) + "&vid=" + vid);
        }

        private string SwapTab(string apid, string vid, string tab)
        {
            // Fires the tab change on the tab_Main control with the tab name as its only string
            // argument, and returns the script the rule sends back.
            return TestPages.Rule(m_Site, Applet, apid, "Rule_SwapTab", vid, "tab_Main", null, "<PARAM val='" + tab + "' type='System.String'/>");
        }

        [Fact]
        public void The_choice_page_has_a_tab_per_submenu_and_a_tab_fills_with_the_items_the_user_may_open()
        {
            string apid = Open("VID_21", "Main");
            string html = Page(apid, "VID_21");
            string tabs = TestPages.Bag(html, "tab_Main");

            Assert.Contains("<div tbt=\"Records\" isTabPage=\"true\" id=\"Recordstab1\" containerUrl>", html);
            Assert.Contains("'tabs': [{'id': \"Records\",'tabid': \"\",'ServerSideId': \"Records\",'title': \"Records\",'appletId': \"" + apid + "\",'moniker': \"" + Applet + "\",'method': \"Rule_SwapTab\",", tabs);
            Assert.Contains("{'id': \"Reports\",", tabs);
            // The constructor's licensed Parks tab must not reach the page anywhere, neither as a
            // tab nor in its markup.
            Assert.DoesNotContain("Parks", html);
            Assert.Contains("ShowHeader('VID_21',\"Main\", 63, 'clerk (Casey Clerk)');", html);

            string script = SwapTab(apid, "VID_21", "Records");

            Assert.Contains("var tab=GetControl(\"tab_Main\",cview.document, \"\", \"\");\ntab.TabFill('Records',", script);
            Assert.Contains("choicePageGroupTitle\\\">\\n\\t\\t\\tFind\\n", script);
            Assert.Contains("<a id=\\\"_choice_Records_Find_Search\\\"><\\/a>", script);
            Assert.Contains("'id': \"_choice_Records_Find_Search\",'text': \"Record Search\",'clickRule': \"zoom(\\u0027Welririx.Start.RecordSearchApplet\\u0027,", script);
            Assert.Contains("'id': \"_choice_Records_Find_New\",'text': \"New Record\",'clickRule': \"zoom(\\u0027Welririx.Start.RecordApplet\\u0027,\\u0027new\\u0027,\\u0027System.String\\u0027,", script);
            // Record Administration needs right 1099: its row is left out.
            Assert.DoesNotContain("Admin", script);
        }

        [Fact]
        public void The_tab_last_opened_is_remembered_and_shown_first_with_tabs_or_alone_without()
        {
            string apid = Open("VID_22", "Main");
            try
            {
                // Swapping to Reports is what the choice page remembers, so the next page load for
                // the same applet lists Reports as initialTab.
                Assert.Contains("tab.TabFill('Reports',", SwapTab(apid, "VID_22", "Reports"));

                Assert.Contains("'initialTab': \"Reports\"", TestPages.Bag(Page(apid, "VID_22"), "tab_Main"));
                // A new view opened with showTabs "false" shows only the remembered tab's content.
                // The Reports text is there, but the Records tab's Record Search item and the tab
                // set are not.
                string single = Page(Open("VID_23", "Main", "false"), "VID_23");
                Assert.Contains("Reports are listed on each record page", single);
                Assert.DoesNotContain("Record Search", single);
                Assert.DoesNotContain("ipsTabset", single);
            }
            finally
            {
                // Puts the remembered tab back to Records, which the first test expects to be
                // shown first, even when an assertion above fails.
                SwapTab(apid, "VID_22", "Records");
            }
        }

        [Fact]
        public void An_unknown_choice_page_or_tab_is_reported()
        {
            string page = Page(Open("VID_24", "Nowhere"), "VID_24");
            Assert.Contains("openErrorMsg('Error Result','Unable to locate the choice page menu named \\'Nowhere\\''", page);
            Assert.Contains("This view will close.", page);

            string apid = Open("VID_25", "Main");
            // An unknown tab fails in the rule's answer rather than at page load, and the message
            // names the SUBMENU that was not found.
            Assert.Contains("openErrorMsg('Error Result','SUBMENU node with name \\\"Nowhere\\\" not found.'", SwapTab(apid, "VID_25", "Nowhere"));
            SwapTab(apid, "VID_25", "Records");
        }
    }
}
