/*
 * Serves Pages/Layout.aspx for the record test applet and checks its container markup and the
 * option bags queued for each control, read through TestPages.Bag. Every test reads the page
 * through Layout, which removes whitespace between tags so the expected markup matches whatever
 * the indentation. The last test first saves tab preferences for the signed-in user. It clears all
 * preferences afterwards because the site is shared with the other tests.
 */
using System.Linq;
using System.Text.RegularExpressions;
using ServerControls.Tests.Agency;
using Welririx.Core.Prefs;
using Xunit;

namespace ServerControls.Tests.Controls
{
    /// <summary>
    /// The layout containers of a page (Pages/Layout.aspx) as the site serves it for the record test applet: group areas
    /// laid out as tables from their children's LEFT/TOP, group boxes and a splitter under rights, tab panes (and the tab
    /// preferences of the user), a user control container loading Note.ascx with its own applet, a search layout and
    /// tile panels.
    /// </summary>
    public class LayoutContainersTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public LayoutContainersTests(AgencySite site)
        {
            m_Site = site;
        }

        private string Layout()
        {
            // Collapses only the whitespace between a closing > and the next <. Text inside
            // elements keeps its spacing.
            return Regex.Replace(TestPages.Open(m_Site, "Layout.aspx"), @">\s+<", "><");
        }

        [Fact]
        public void Containers_write_their_frames_around_their_children_and_queue_their_bags()
        {
            string html = Layout();

            Assert.Contains("<div id=\"AREA\"><span class=\"dorverenLightFieldSet\"><div width=\"100%\" class=\"dorverenFieldSetLabel\">", html);
            // The group area writes a two-column table. A1 and A2 share the first row, and A3
            // starts the second with an &nbsp; filler in the empty cell. The first column is 1px
            // wide and the last is 100%.
            Assert.Contains("<table cellPadding=\"0px\" id=\"AREA_ControlTable\" style=\"height:1px;\"><tr><td width=\"1px\" valign=\"top\"><div class=\"ChildItemIndention\"></div><div id=\"A1\"></div></td>" +
                "<td width=\"100%\" valign=\"top\"><div class=\"ChildItemIndention\"></div><div id=\"A2\"></div></td></tr>" +
                "<tr><td width=\"1px\" valign=\"top\"><div class=\"ChildItemIndention\"></div><div id=\"A3\"></div></td><td width=\"100%\" valign=\"top\"><div class=\"ChildItemIndention\"></div>&nbsp;</td></tr></table>", html);
            // The area itself stays absolutely placed at 0, 0, while its table children, such as
            // A1, are written as relative.
            Assert.Contains("'id': \"AREA\",'position': \"absolute\",'left': \"0px\",'top': \"0px\",", TestPages.Bag(html, "AREA"));
            Assert.Contains("'min-width': \"400px\",'headerTitle': \"Area\"", TestPages.Bag(html, "AREA"));
            Assert.Contains("'id': \"A1\",'position': \"relative\",'left': \"0px\",'top': \"0px\",", TestPages.Bag(html, "A1"));
            Assert.Contains("<div id=\"COLORAREA\"><div class=\"inforFieldSetLabel\" width=\"100%\" style=\"white-space:normal;\">", html);
            Assert.Contains("{ type: 'ipsColorGroupArea', options: {", TestPages.Bag(html, "COLORAREA"));
            // The group box is a fieldset with a header span, a collapse button and a content div
            // holding its children.
            Assert.Contains("<fieldset id=\"READONLY\"><legend><span id=\"READONLY_header\"></span></legend><button id=\"READONLY_collapse\" type=\"button\" tabIndex=\"0\"></button><div id=\"READONLY_content\"><div id=\"R1\"></div></div></fieldset>", html);
            Assert.Contains("'isGroupBox': true,'hasHeader': true,'headerTitle': \"Read only\"", TestPages.Bag(html, "READONLY"));
            // The splitter's left side is the group box further left, whatever their order.
            Assert.Contains("<div id=\"SPLIT\"><div><fieldset id=\"LEFTSIDE\">", html);
            Assert.Contains("'gbLeft': \"LEFTSIDE\",'gbRight': \"RIGHTSIDE\"", TestPages.Bag(html, "SPLIT"));
            // Only the first tab, General, is shown. Notes carries ui-tabs-hide and an empty
            // containerUrl. General loads Tab.ascx, and its child ids take the deco prefix ctl00.
            Assert.Contains("<div id=\"TABS\"><div tbt=\"General\" deco=\"ctl00\" isTabPage=\"true\" id=\"Generaltab1\" containerUrl=\"Tab.ascx\"><span id=\"ctl00_TABLABEL\"></span></div>" +
                "<div tbt=\"Notes\" isTabPage=\"true\" id=\"Notestab2\" class=\"ui-tabs-hide\" containerUrl></div></div>", html);
            Assert.Contains("'initialTab': \"General\"", TestPages.Bag(html, "TABS"));
            Assert.Contains("'childControls': {'General': \"[{ type: \\u0027ipsLabel\\u0027, options: {", TestPages.Bag(html, "TABS"));
            Assert.Contains("'labelText': \"In the tab\"", TestPages.Bag(html, "ctl00_TABLABEL"));
            // The user control container loads Note.ascx under its own applet, NoteApplet, with
            // its own apid. The note text control inside it is bound to Note.NOTE and filled with
            // the note's value.
            Assert.Contains("<div id=\"NOTE\" id=\"NOTE\" apid=\"ServerControls.Tests.Controls.NoteApplet:", html);
            Assert.Contains("monk=\"ServerControls.Tests.Controls.NoteApplet\" style=\"POSITION:relative;\"><div id=\"NOTE_Content_NOTETEXT\"></div></div>", html);
            Assert.Contains("'url': \"Note.ascx\",'bind': \"Record.RECORDKEY\",'id': \"NOTE\"", TestPages.Bag(html, "NOTE"));
            Assert.Contains("'controls': [{ type: 'ipsTextbox', options: {'vid': ", TestPages.Bag(html, "NOTE"));
            Assert.Contains("'bind': \"Note.NOTE\"", TestPages.Bag(html, "NOTE_Content_NOTETEXT"));
            Assert.Contains("'textValueNoFire': \"Application received.\"", TestPages.Bag(html, "NOTE_Content_NOTETEXT"));
            Assert.Contains("</div><div id=\"Q1\"></div><div class=\"dorverenTilePanel\" id=\"TILES\">", html);
            Assert.Contains("<div class=\"inforPanelItem\" id=\"TILE1\"><div class=\"inforPanelHeader\" width=\"100%\"><span class=\"inforPanelHeaderText\">Tile</span></div><div class=\"inforPanelBody\">", html);
        }

        [Fact]
        public void A_table_group_area_takes_the_cells_of_its_children_within_25_pixels_and_lines_up_the_edit_boxes_of_a_row()
        {
            string html = Layout();

            // A4 (30, 35) falls within 25px of A1's column and row: it stays out of the table, after it.
            Assert.Contains("</table><div id=\"A4\"></div></div>", html);
            // Left out of the table, A4 keeps absolute positioning at its own 30px, 35px.
            Assert.Contains("'id': \"A4\",'position': \"absolute\",'left': \"30px\",'top': \"35px\",", TestPages.Bag(html, "A4"));
            // A1 (label 50 of 150) and A2 (80 of 150) share a row: both take the widest label and the widest rest.
            Assert.Contains("'width': 180,'height': 24,'isEditBox': true,'moniker': \"\",'bind': \"\",'hasPopup': false,'labelOffset': 80,", TestPages.Bag(html, "A1"));
            Assert.Contains("'width': 180,'height': 24,'isEditBox': true,'moniker': \"\",'bind': \"\",'hasPopup': false,'labelOffset': 80,", TestPages.Bag(html, "A2"));
            // A3 has no other edit box in its row, so nothing is lined up against it.
            Assert.Contains("'width': 200,'height': 24,'isEditBox': true,'moniker': \"\",'bind': \"\",'hasPopup': false,'labelOffset': 60,", TestPages.Bag(html, "A3"));
        }

        [Fact]
        public void Without_the_read_right_a_group_box_is_not_written_and_without_the_write_right_its_or_a_splitters_controls_are_disabled()
        {
            string html = Layout();

            // HIDDEN, the group box without the read right, is absent together with its child H1.
            Assert.DoesNotContain("HIDDEN", html);
            Assert.DoesNotContain("'id': \"H1\"", html);
            // The read-only box still shows R1's value; only editing is turned off.
            Assert.Contains("'textValueNoFire': \"Fence at 12 Oak Street\"", TestPages.Bag(html, "R1"));
            Assert.Contains("'enabled': false,", TestPages.Bag(html, "R1"));
            Assert.Contains("'enabled': false,", TestPages.Bag(html, "S1"));
            Assert.Contains("'enabled': false,", TestPages.Bag(html, "S2"));
            // A tab the user has no right to is neither listed nor written.
            Assert.DoesNotContain("Admin", html);
        }

        [Fact]
        public void A_tab_pane_shows_its_tabs_in_the_order_and_with_the_titles_the_user_saved()
        {
            // As the browser saves them: the pane's tabs, the user's order and titles, on the page of the applet.
            string saved = m_Site.Run(() =>
            {
                AgencySite.SignIn();
                // The tabPrefs string lists each tab as |id!title|. Here that is Third titled
                // "Last first", then First and Second under their own titles, for the pane ORDERED
                // on page /Layout.aspx.
                new ControlPreferenceService(TestPages.RecordApplet).ProcessPreferences(
                    "<PREF page='/Layout.aspx' type='tabs' id='ORDERED' tabPrefs='|Third!Last first||First!First||Second!Second|' />");
                return "saved";
            });
            Assert.Equal("saved", saved);
            try
            {
                // Takes the tabs array up to its first closing bracket, which is enough for the
                // ServerSideId and title checks.
                string tabs = Regex.Match(TestPages.Bag(Layout(), "ORDERED"), @"'tabs': \[.*?\]").Value;

                Assert.Equal(new[] { "Third", "First", "Second" },
                    Regex.Matches(tabs, @"'ServerSideId': ""(\w+)""").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
                // The saved title does not replace the tab's title; it comes out separately as
                // VisibleTitle.
                Assert.Contains("'title': \"Third\",", tabs);
                Assert.Contains("'VisibleTitle': \"Last first\"", tabs);
            }
            finally
            {
                // Clears every preference of the signed-in user, so the other tests on the shared
                // site see the tabs in their default order.
                m_Site.Run(() => { AgencySite.SignIn(); return new ControlPreferenceService(TestPages.RecordApplet).ClearAllPreference().ToString(); });
            }
        }
    }
}
