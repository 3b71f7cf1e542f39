/*
 * Reads the menu page's HTML with whitespace runs collapsed and checks which entries and
 * attributes appear. The constructor splices a Licensed submenu and a Twice choice page into the
 * site's Menu.config ahead of the CHOICEPAGEMENU elements that start indented lines. It skips the
 * write once the file already holds Licensed. The tests match long literal fragments, so a change
 * to an id, to spacing inside a tag or to attribute order breaks them.
 */
using System.IO;
using System.Text.RegularExpressions;
using ServerControls.Tests.Agency;
using ServerControls.Tests.Controls;
using Xunit;

namespace ServerControls.Tests.Menu
{
    /// <summary>
    /// The application menu (Pages/Menu.aspx) as the site serves it with showmenu=true: navigation HTML from
    /// Config/Menu.config, less what the clerk (rights 1001, 1002, 17469) may not see. The site's copy of the menu
    /// configuration has a submenu of licensed items and a choice page of two sections besides.
    /// </summary>
    public class MenuTests : IClassFixture<AgencySite>
    {
        /// <summary>
        /// Parks only needs the Parks licence and excludes Streets, and Not for streets only
        /// excludes Streets. Section B of the Twice choice page holds an item with no moniker.
        /// </summary>
        private const string Licensed =
            "  <SUBMENU text=\"Licensed\">\n    <SECTION text=\"Licensed\">\n" +
            "      <ITEM text=\"Parks only\" moniker=\"Welririx.Parks.ParkApplet\" license=\"Parks\" excludedlicense=\"Streets\" />\n" +
            "      <ITEM text=\"Not for streets\" moniker=\"Welririx.Start.RecordSearchApplet\" excludedlicense=\"Streets\" />\n" +
            "    </SECTION>\n    <SECTION text=\"Choices\">\n      <ITEM text=\"Both choices\" choicepagemenu=\"Twice\" />\n" +
            "    </SECTION>\n  </SUBMENU>\n" +
            "  <CHOICEPAGEMENU name=\"Twice\" displayinmenu=\"true\">\n    <SUBMENU name=\"Both\">\n" +
            "      <SECTION title=\"A\"><ROW><ITEM name=\"First\" moniker=\"Welririx.Start.RecordApplet\" param=\"1\" /></ROW></SECTION>\n" +
            "      <SECTION title=\"B\"><ROW><ITEM name=\"Second\" /></ROW></SECTION>\n    </SUBMENU>\n  </CHOICEPAGEMENU>\n";
        private readonly AgencySite m_Site;

        public MenuTests(AgencySite site)
        {
            m_Site = site;
            string config = Path.Combine(site.Folder, "Config", "Menu.config");
            string menu = File.ReadAllText(config);
            if (!menu.Contains("Licensed"))
                File.WriteAllText(config, menu.Replace("\n  <CHOICEPAGEMENU ", "\n" + Licensed + "\n  <CHOICEPAGEMENU "));
        }

        private string Menu(string query)
        {
            // Collapsing every whitespace run to one space lets the fragments match across the
            // page's line breaks and indentation.
            return Regex.Replace(TestPages.Open(m_Site, "Menu.aspx", query), @"\s+", " ");
        }

        [Fact]
        public void The_menu_lists_the_entries_the_user_has_rights_to_when_the_page_is_asked_for_it()
        {
            string html = Menu("&showmenu=true");

            // The Choices item opens the choice page applet with appletParams Main. The fragment
            // stops at the search item's ruleId, whose remaining attributes the next test checks.
            Assert.Contains("<div id=\"inforApplicationNav1\" class=\"inforApplicationNav\" htcid = MENU > <ul> <li id=\"Rcrds\"><a href=\"#\">Records</a> <ul> <li><a href=\"#\">Records</a> <ul> " +
                "<li formcode='CHOICES' id=\"RcrdsRcrdsChcs\" onclick=\"processClick(this)\" ruleId=\"menuclick\" appletParams=\"Main\" value=\"Welririx.UI.Web.ChoicePageApplet\" moniker=\"Welririx.UI.Web.ChoicePageApplet\" valueTitle=\"Records\"><a href=\"#\">Choices</a></li> " +
                "<li formcode='SEARCH' id=\"RcrdsRcrdsRcrdSrch\" onclick=\"processClick(this)\" ruleId=\"menuclick\" ", html);
            // A section of one item is written without its own heading.
            Assert.Contains("<li id=\"Hlp\"><a href=\"#\">Help</a> <ul> <li formcode='' id=\"HlpHlpHlpIndx\" onclick=\"processClick(this)\" navigateUrl = \"Help/index.html\" navigateWindow = \"true\" windowHeight = \"600\" windowWidth = \"800\" valueTitle=\"Help\"><a href=\"#\">Help Index</a></li> </ul> </li>", html);
            // The administration section needs right 1099.
            Assert.DoesNotContain("Users", html);
            // Without showmenu=true, the page writes no navigation block at all.
            Assert.DoesNotContain("inforApplicationNav", Menu(""));
        }

        [Fact]
        public void Each_item_carries_only_its_own_applet_and_parameters()
        {
            string html = Menu("&showmenu=true");

            // The search item's tag goes straight from ruleId to value, so it carries no
            // appletParams from the item written before it.
            Assert.Contains("<li formcode='SEARCH' id=\"RcrdsRcrdsRcrdSrch\" onclick=\"processClick(this)\" ruleId=\"menuclick\" value=\"Welririx.Start.RecordSearchApplet\" moniker=\"Welririx.Start.RecordSearchApplet\" valueTitle=\"Records\"><a href=\"#\">Record Search</a></li>", html);
        }

        [Fact]
        public void An_item_needing_a_licence_stays_hidden_when_it_names_an_excluded_licence_too()
        {
            string html = Menu("&showmenu=true");

            // No licence is held: the item that excludes one is shown, the one that needs one is not.
            Assert.Contains("<li id=\"Lcnsd\"><a href=\"#\">Licensed</a> <ul> <li formcode='' id=\"LcnsdLcnsdNtfrstrts\"", html);
            // Parks appears nowhere, so neither the licensed item's text nor its moniker is
            // written.
            Assert.DoesNotContain("Parks", html);
        }

        [Fact]
        public void A_choice_pages_items_in_the_menu_are_those_the_user_may_open_each_once_with_its_own_applet_and_parameters()
        {
            string html = Menu("&showmenu=true");
            // Each substring runs from its heading to the end of the page, so checks on main also
            // see later entries. A missing heading makes IndexOf return -1, and Substring then
            // throws.
            string main = html.Substring(html.IndexOf(">Main Choices<"));
            string twice = html.Substring(html.IndexOf(">Both choices<"));

            // A choice page names no licence, so none is asked for.
            Assert.Contains("<li><a href=\"#\">Main Choices</a> <ul> <li formcode='' id=\"RcrdsMnChcsRcrdSrch\" onclick=\"processClick(this)\" ruleId=\"menuclick\" value=\"Welririx.Start.RecordSearchApplet\" moniker=\"Welririx.Start.RecordSearchApplet\" valueTitle=\"Records\"><a href=\"#\">Record Search</a></li>", html);
            Assert.Contains("ruleId=\"menuclick\" appletParams=\"new\" value=\"Welririx.Start.RecordApplet\" moniker=\"Welririx.Start.RecordApplet\" valueTitle=\"Records\"><a href=\"#\">New Record</a>", main);
            // Administration needs right 1099; the reports note needs none and opens no applet.
            Assert.DoesNotContain("Record Administration", main);
            Assert.Contains("onclick=\"processClick(this)\" ruleId=\"menuclick\" valueTitle=\"Reports\"><a href=\"#\">Reports are listed on each record page</a>", main);
            // One First and one Second after Both choices show that each choice-page item is
            // written only once.
            Assert.Single(Regex.Matches(twice, ">First<"));
            Assert.Single(Regex.Matches(twice, ">Second<"));
            // Second has no moniker, so its item holds no value or moniker attribute, only the
            // rule and its submenu's name as its title.
            Assert.Contains("ruleId=\"menuclick\" valueTitle=\"Both\"><a href=\"#\">Second</a>", twice);
        }
    }
}
