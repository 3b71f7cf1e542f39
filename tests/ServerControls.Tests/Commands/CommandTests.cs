/*
 * Checks the JavaScript that queued page commands render to. Each test signs in, queues commands
 * on a fresh page (or fires a rule on CommandTestApplet through the site), and asserts on
 * fragments of the rendered script. Script is the shared path: it creates the page, lets the test
 * queue commands on it, then renders the page's command container into a string, so the order of
 * queueing shows up as order in the output. Lines joins expected statements with the platform
 * newline, so a run of consecutive statements can be matched as one block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using ServerControls.Tests.Agency;
using ServerControls.Tests.AssetManagement;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;
using WelririxPage = Welririx.UI.Web.Controls.Page;

namespace ServerControls.Tests.Commands
{
    /// <summary>
    /// Rule methods called by name through the site. Each queues commands on its Page, and what
    /// those commands render is the rule's answer.
    /// </summary>
    public class CommandTestApplet : VisualApplet
    {
        /// <summary>
        /// The third tab carries access id 1099, the right the tests treat as one the clerk lacks,
        /// so the test expects it to be left out. The first two tabs are expected to get the ids
        /// tp_Notes and tp_Mapview.
        /// </summary>
        public void Tabs()
        {
            Page.AddCommand(new CmdAddTab("Tabs", "Notes", "note.png", 1002, "P:1", "Welririx.Start.RecordApplet", "InitView"));
            Page.AddCommand(new CmdAddTab("Tabs", "Map view", "map.png", 0, "Map.aspx?id=1"));
            Page.AddCommand(new CmdAddTab("Tabs", "Administration", "admin.png", 1099, "Admin.aspx"));
            // Removes by the tab id tp_Notes, while the next two commands address the same tab by
            // its title.
            Page.AddCommand(new CmdRemoveTab("Tabs", "tp_Notes"));
            Page.AddCommand(new CmdSetCurrentTab("Tabs", "Notes"));
            Page.AddCommand(new CmdShowTab("Tabs", "Notes", false));
            Page.AddCommand(new CmdSetTabHotKeys("Tabs"));
            // Holder gets markup to swap in. Holder2 is cleared, which the test sees as a swap
            // with empty html.
            Page.AddCommand(new CmdSwapControlContent("Holder", "<b>Swapped</b>"));
            Page.AddCommand(new CmdClearContainerControl("Holder2"));
        }

        /// <summary>
        /// Puts a map-marker clear that has a MapID but no Tags between two status commands. The
        /// test expects the first status, an error box about map and tags, and the rule still
        /// finished.
        /// </summary>
        public Result Broken()
        {
            Page.AddCommand(new CmdSetStatus("Before"));
            Page.AddCommand(new CmdClearMapMarkersByTagName { MapID = "Map1" });
            // The rule's Result is whatever AddCommand returns for the last command.
            return Page.AddCommand(new CmdSetStatus("After"));
        }
    }

    /// <summary>
    /// One AgencySite is shared by all tests of the class through the xUnit class fixture.
    /// </summary>
    public class CommandTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public CommandTests(AgencySite site)
        {
            m_Site = site;
        }

        /// <summary>The script of the commands that the page queues, as its command container renders it.</summary>
        internal static string Script(Action<WelririxPage> queue)
        {
            // A new page for the signed-in user; every test calls Script inside SignedIn.In.
            WelririxPage page = SignedIn.Page();
            queue(page);
            var writer = new StringWriter();
            // Renders only the command container's content, not the whole page, so the string
            // starts at the command script; the drop-down test relies on this with StartsWith.
            page.Commands.RenderContent(new HtmlTextWriter(writer));
            return writer.ToString();
        }

        /// <summary>
        /// Queues fifteen navigation, window, delegate and view commands and matches their fifteen
        /// statements as one newline-joined block. Any reordering, missing statement or extra line
        /// between them fails the test.
        /// </summary>
        [Fact]
        public void Navigation_window_and_event_relay_commands_call_the_browser_in_the_order_queued()
        {
            string script = SignedIn.In(m_Site, () => Script(page =>
            {
                page.AddCommand(new CmdNavigateView("Record.aspx", Monk, Apid, "VID_2"));
                page.AddCommand(new CmdNavigatePage("ChoicePage.aspx?menu=Main"));
                page.AddCommand(new CmdChangeTabView("Record.aspx", Monk, Apid, "VID_2"));
                page.AddCommand(new CmdResetView("Record.aspx", Monk, Apid));
                page.AddCommand(new CmdOpenWindow("Record.aspx?x=1&y=2", Monk, Apid, 400, 300));
                // The apostrophe in the title is expected escaped with a backslash inside the
                // script string.
                page.AddCommand(new CmdOpenModalWindow("Record.aspx", Monk, Apid, 400, 300, "It's a record"));
                // Here the query is kept as given, but each slash of the first argument is
                // expected escaped as \/.
                page.AddCommand(new CmdOpenChildBrowser("http://127.0.0.1/help?a=1&b=2", 640, 480, true));
                page.AddCommand(new CmdOpenNonWelririxWindow("http://127.0.0.1/map", 640, 480, true));
                page.AddCommand(new CmdOpenIFrameBrowser("http://127.0.0.1/frame", 320, 200));
                // The trailing 5 and "x" are expected as PARAM elements, each carrying its value
                // and its .NET type name (System.Int32, System.String).
                page.AddCommand(new CmdCallEventDelegate("Picked", new VisualDelegate("P:1", "Parent.Applet", "Picked"), "C:2", 5, "x"));
                page.AddCommand(new CmdCallBaseDelegate("P:1", "Parent.Applet", "Refresh", 5));
                // The key 3 is expected with its type name, System.Int32, between the key and the
                // field name.
                page.AddCommand(new CmdZoom("Welririx.Start.Record", 3, "NAME"));
                page.AddCommand(new CmdSetViewTabTitle("Record 3", "VID_2"));
                page.AddCommand(new CmdCloseModalView("Closed", new VisualDelegate("P:1", "Parent.Applet", "Closed"), 1));
                page.AddCommand(new CmdCloseTaskView());
            }));

            Assert.Contains(Lines(
                "instance.frames['cblock'].loadView(\"Record.aspx\",\"" + Monk + "\",\"" + Apid + "\",\"VID_2\", null, null);//*LSURL:Record.aspx",
                "LoadPage(\"ChoicePage.aspx?menu=Main\");",
                "changeView('Record.aspx','" + Monk + "','" + Apid + "','VID_2');//*LSURL:Record.aspx",
                "instance.frames['cblock'].resetView('Record.aspx','" + Monk + "','" + Apid + "', '');//*LSURL:Record.aspx",
                "openChild(\"Record.aspx%3fx%3d1%26y%3d2\",\"" + Monk + "\",\"" + Apid + "\",'400','300',\"\", {}, true, undefined, '');//*LSURL:Record.aspx%3fx%3d1%26y%3d2",
                "openModalChild(\"Record.aspx\",\"" + Monk + "\",\"" + Apid + "\",\"\",'400','300',\"It\\'s a record\", null, '');//*LSURL:Record.aspx",
                "openChildBrowser(\"http:\\/\\/127.0.0.1\\/help?a=1&b=2\",'640','480', '', undefined, true);//*LSURL:http://127.0.0.1/help?a=1&b=2",
                "openNonWelririxWindow('http://127.0.0.1/map','640','480',null,true, true);//*LSURL:http://127.0.0.1/map",
                "openChildBrowserInIFrame('http://127.0.0.1/frame','320','200');//*LSURL:http://127.0.0.1/frame",
                "instance.frames['cblock'].callParentEvent(\"Parent.Applet\",\"P:1\",\"Picked\",\"<PARAM val=\\'5\\' type=\\'System.Int32\\'\\/><PARAM val=\\'x\\' type=\\'System.String\\'\\/>\",\"C:2\");",
                "callBaseEvent(\"P:1\",\"Parent.Applet\",\"Refresh\",\"<PARAM val=\\'5\\' type=\\'System.Int32\\'\\/>\");",
                "zoom('Welririx.Start.Record','3','System.Int32','NAME');",
                "SetCurrentTabTitle('Record 3','VID_2');",
                "closeModalWindowEvent(\"P:1\",\"Parent.Applet\",\"Closed\",\"<PARAM val=\\'1\\' type=\\'System.Int32\\'\\/>\", \"\");",
                "closeTaskView('');"), script);
        }

        /// <summary>
        /// Goes through a rule rather than Script, so the commands render as the answer to
        /// CommandTestApplet.Tabs with an empty view id.
        /// </summary>
        [Fact]
        public void Tab_commands_add_only_the_tabs_the_user_may_see_and_swap_commands_fill_placeholders()
        {
            // Through a rule, as the page's command container is in its form there.
            string script = ServerControls.Tests.Applets.AppletStateTests.Rule(m_Site, typeof(CommandTestApplet).FullName, null, "Tabs", "", null, null);

            // A tab id is tp_ plus the title with spaces dropped: "Map view" gives tp_Mapview.
            Assert.Contains("tab.TabAdd('Notes','P:1','" + Monk + "','InitView','note.png','tp_Notes','');", script);
            Assert.Contains("tab.TabAddUrl(tab,'Map view','map.png','Map.aspx?id=1','tp_Mapview');", script);
            // The tab queued with access id 1099 must be absent, title and all.
            Assert.DoesNotContain("Administration", script);
            Assert.Contains("cview.getControl('Tabs', 'ipsTabset').TabRemove('tp_Notes');", script);
            Assert.Contains("cview.getControl('Tabs', 'ipsTabset').TabSetCurrent(null, 'Notes');", script);
            Assert.Contains("cview.getControl('Tabs', 'ipsTabset').TabShowPage('Notes', false);", script);
            Assert.Contains("cview.registerKeyCodes(tab);", script);
            // Carriage returns are stripped so the match holds whatever line ending the renderer
            // writes; the swapped html keeps its markup but escapes the slash as <\/b>.
            Assert.Contains("var placeholder = cview.getControl('Holder', 'ipsPlaceholder'); if(placeholder){ var swapOptions = {};swapOptions.url='';\nswapOptions.html=\"<b>Swapped<\\/b>\";", script.Replace("\r", ""));
            // A cleared container renders the same swap with empty html, followed directly by the
            // swap call.
            Assert.Contains("var placeholder = cview.getControl('Holder2', 'ipsPlaceholder'); if(placeholder){ var swapOptions = {};swapOptions.url='';\nswapOptions.html='';placeholder.swap(swapOptions);", script.Replace("\r", ""));
        }

        /// <summary>
        /// Queues control-value, page-state, message, group, button and action-button commands on
        /// one page. The three Actions commands are checked inside the section the renderer heads
        /// with a comment naming that control.
        /// </summary>
        [Fact]
        public void Control_and_page_state_commands_are_grouped_per_control_and_menu_items_filtered_by_the_users_rights()
        {
            string script = SignedIn.In(m_Site, () => Script(page =>
            {
                page.AddCommand(new CmdSetFocus("NAME"));
                // A value holding both quote kinds, expected with each quote escaped by a
                // backslash.
                page.AddCommand(new CmdSetControlValue("NAME", "O'Brien \"Jr\""));
                // The boolean true is expected as the string "True".
                page.AddCommand(new CmdSetControlAttribute("NAME", "readOnly", true));
                page.AddCommand(new CmdInvokeMethod("NAME", "refresh"));
                page.AddCommand(new CmdSetPageState(false));
                page.AddCommand(new CmdSetValidatePageState(true));
                page.AddCommand(new CmdSetAllControlsEnabled(false));
                page.AddCommand(new CmdSetStatus("Saved"));
                page.AddCommand(new CmdSetPageLevelMsg("Note", "Record saved", true));
                page.AddCommand(new CmdSetValidationMsg("NAME", "Required"));
                page.AddCommand(new CmdSetGroupTitle("RecordGroup", "Record 3"));
                page.AddCommand(new CmdCollapseGroupBox("RecordGroup", true));
                page.AddCommand(new CmdSaveAppID("P:1", "Holder"));
                page.AddCommand(new CmdCacheImage("/img/a.png", "Photo"));
                page.AddCommand(new CmdSetInternalButtonDisabled("NextButton", true));
                page.AddCommand(new CmdSetInternalButtonVisible("NavBar", "PreviousButton", false));
                page.AddCommand(new CmdSetActionButtonAttribute("Actions", false, "print", "disabled"));
                page.AddCommand(new CmdSetActionButtonCommandsVisibility("Actions", false, "print", false));
                // Of the two menu items, only Edit (access id 1002) should reach the script;
                // Purge, with 1099, is expected to be filtered out by the user's rights.
                var menu = new CmdSetActionButtonMenuItems("Actions", false, true);
                menu.AddMenuItem(new MenuCommand("Edit", "OnEdit") { ViewAccessId = 1002 });
                menu.AddMenuItem(new MenuCommand("Purge", "OnPurge") { ViewAccessId = 1099 });
                page.AddCommand(menu);
            }));

            Assert.Contains("var temp = GetControl(\"NAME\",document, '');", script);
            Assert.Contains(".setControlValue(\"O\\'Brien \\\"Jr\\\"\"); }", script);
            Assert.Contains("setControlAttribute('NAME','readOnly',\"True\", '');", script);
            Assert.Contains("cview.document.getElementById(\"NAME\").refresh();", script);
            Assert.Contains(Lines("SetCleanFlag(false, '');", "SetCheckCleanFlag(true, '');", "cview.switchEnabledState(false);", "defaultStatus='Saved';",
                "cview.SetPageLevelMessage(\"Note\",\"Record saved\",true);", "instance.frames[\"cblock\"].setValidationMsg(\"NAME\",\"Required\",false,3000,'');"), script);
            // Title and collapse for the same group are expected back to back in queue order.
            Assert.Contains("cview.getControl(\"RecordGroup\", \"ipsFieldSet\").setTitle(\"Record 3\");cview.getControl(\"RecordGroup\", \"ipsFieldSet\").collapse();", script);
            Assert.Contains(Lines("setAppId('Holder','P:1');", "addImgCache('/img/a.png','Photo');",
                "var navi=GetNaviBar( '');if(navi){navi.disableButton(\"NextButton\",\"True\");}",
                "var navi=GetNaviBar( '');if(navi){navi.makeButtonVisible(\"PreviousButton\",\"False\");}"), script);

            // The three commands for the action button share one look-up of the control.
            string actions = script.Substring(script.IndexOf("/////// Commands for Actions", StringComparison.Ordinal));
            // The three statements must follow one another directly within the Actions section, in
            // the order they were queued.
            Assert.Contains("cview.getControl(\"Actions\", \"ipsButton\").setPrint(\"disabled\");" +
                            "cview.getControl(\"Actions\", \"ipsButton\").setActionButtonCommandsVisibility(\"print\",\"false\");" +
                            "cview.getControl(\"Actions\", \"ipsButton\").setNewCommands(", actions);
            Assert.Contains("OnEdit", actions);
            Assert.DoesNotContain("OnPurge", actions);
            Assert.Contains(",\"true\");}", actions);
        }

        /// <summary>
        /// Mixes commands queued on the page with four added to the container for view VID_9
        /// through the four-argument Add, plus one view-independent script queued last.
        /// </summary>
        [Fact]
        public void Drop_down_dashboard_map_and_device_commands_render_per_view_and_view_independent_script_first()
        {
            string script = SignedIn.In(m_Site, () => Script(page =>
            {
                page.AddCommand(new CmdAddDropDownSelection("RECORDTYPE", "Licence", "3"));
                page.AddCommand(new CmdRemoveDropDownSelection("RECORDTYPE", "Permit"));
                page.AddCommand(new CmdSetDropDownBoxSelectedValue("RECORDTYPE", "2"));
                page.AddCommand(new CmdClearDropDownBox("STATUS"));
                page.AddCommand(new CmdReloadDashboard("Open", "Open records", 60, true));
                // A second dashboard reload whose last argument is false; its title must not
                // appear anywhere.
                page.AddCommand(new CmdReloadDashboard("Hidden", "Not for you", 60, false));
                page.AddCommand(new CmdRemoveDashboard("Open"));
                page.AddCommand(new CmdRemoveToDoList("Todo"));
                page.AddCommand(new CmdRemoveCustomBox("Box"));
                // The tags mix a string and an int, expected as the JavaScript array ["Record",3].
                page.Commands.Add(new CmdClearMapMarkersByTagName { MapID = "Map1", Tags = new List<object> { "Record", 3 } }, "VID_9", "", true);
                page.Commands.Add(new CmdLoadDeviceClient("P:1", "Parent.Applet", "DeviceReady"), "VID_9", "", true);
                page.Commands.Add(new CmdSendDeviceClientCommand("P:1", "Parent.Applet", "DeviceAnswered", "Scanner", "scan"), "VID_9", "", true);
                page.Commands.Add(new CmdUnloadDeviceClient(), "VID_9", "", true);
                page.AddCommand(new CmdRenderViewIndependentScript("ready();"));
            }));

            // The view-independent script comes first, inside the guard that opens the script,
            // although it was queued last.
            Assert.StartsWith("<SCRIPT>if (!this.backButtonUsed && instance.windowUnloading == undefined){ready();", script);
            Assert.Contains("if (_temp", script);
            // The three RECORDTYPE commands render one after another, closed by one brace, while
            // STATUS gets its own block.
            Assert.Contains("cview.getControl(\"RECORDTYPE\", \"ipsDropDownbox\").addSelectionOption(\"Licence\",\"3\");" +
                            "cview.getControl(\"RECORDTYPE\", \"ipsDropDownbox\").removeSelectionOption(\"Permit\");" +
                            "cview.getControl(\"RECORDTYPE\", \"ipsDropDownbox\").setSelectedValue(\"2\");}", script);
            Assert.Contains("cview.getControl(\"STATUS\", \"ipsDropDownbox\").removeAll();}", script);
            // A dashboard's control id is db plus its name, and its removal disposes both dbOpen
            // and welririxItemOpen; a to-do list uses grid plus its name instead.
            Assert.Contains("GetView('').getControl(\"dbOpen\", 'ipsDashboard').reload(\"Open records\",\"60\");", script);
            Assert.DoesNotContain("Not for you", script);
            Assert.Contains("cview.disposeControls([cview.getControl(\"dbOpen\", 'ipsDashboard'), cview.getControl(\"welririxItemOpen\")]);", script);
            Assert.Contains("cview.disposeControls([cview.getControl(\"gridTodo\", 'ipsDataGrid'), cview.getControl(\"welririxItemTodo\")]);", script);
            Assert.Contains("GetView('').$('#welririxItemBox').remove();GetView('').$('#welririxItemBox_main').remove();", script);

            // Cuts the script at the VID_9 function. The four commands added for that view are
            // wrapped in it, and the function is then passed to whenViewReady with the view id.
            string vid9 = script.Substring(script.IndexOf("var controlDependentCmd_VID_9 = function () {var cview=GetView('VID_9');", StringComparison.Ordinal));
            Assert.Contains(Lines("var Map1=GetControl(\"Map1\",cview.document, \"\", \"\");", "Map1.ClearMarkersByTag( [\"Record\",3] ); ",
                "instance.loadDeviceControl('P:1','Parent.Applet','DeviceReady');",
                "instance.sendDeviceCommand('P:1','Parent.Applet','DeviceAnswered','Scanner','scan');",
                "instance.unloadDeviceControl();", "};", "whenViewReady([controlDependentCmd_VID_9 ], 'VID_9');"), vid9);
        }

        /// <summary>
        /// Makes two renders: one with quotes in a tab title and a zoom key, and one where a
        /// command queued after a first RenderContent must appear in the second.
        /// </summary>
        [Fact]
        public void Quotes_in_a_title_or_key_stay_inside_their_script_strings_and_a_control_update_queued_after_a_render_is_rendered()
        {
            string quoted = SignedIn.In(m_Site, () => Script(page =>
            {
                page.AddCommand(new CmdSetViewTabTitle("O'Brien", "VID_2"));
                page.AddCommand(new CmdZoom("Welririx.Start.Record", "it's", "NAME"));
            }));
            string second = SignedIn.In(m_Site, () =>
            {
                WelririxPage page = SignedIn.Page();
                page.AddCommand(new CmdSetActionButtonAttribute("Actions", false, "print", "disabled"));
                // This first render's output is thrown away; it only takes the container past a
                // render before the mail command is queued.
                page.Commands.RenderContent(new HtmlTextWriter(new StringWriter()));
                page.AddCommand(new CmdSetActionButtonAttribute("Actions", false, "mail", "disabled"));
                var writer = new StringWriter();
                page.Commands.RenderContent(new HtmlTextWriter(writer));
                return writer.ToString();
            });

            // Only checks that the apostrophe does not close the string unescaped; the exact
            // escaping is left open.
            Assert.Contains("SetCurrentTabTitle('O", quoted);
            Assert.DoesNotContain("'O'Brien'", quoted);
            Assert.DoesNotContain("'it's'", quoted);
            Assert.Contains("cview.getControl(\"Actions\", \"ipsButton\").setMail(\"disabled\");", second);
        }

        [Fact]
        public void A_grid_selection_says_whether_the_earlier_one_is_cleared_and_a_component_value_is_sent_as_its_key()
        {
            string script = SignedIn.In(m_Site, () =>
            {
                // A new component with key 7, added to a JSONObject after the command script, is
                // expected to serialise as its key, '7'.
                Welririx.Core.Business.IComponent record = ServerApplication.NewComponent("Welririx.Start.Record", SignedIn.Clerk());
                record.PrimaryKey = 7;
                return Script(page => page.AddCommand(new CmdSelectMultipleGridRows("NotesGrid", new System.Collections.ArrayList { "7" }, true, false))) +
                    new JSONObject().Add("record", record);
            });

            // The command's true is expected as each row's select flag, and its false as the
            // second argument of selectRows, which the test name ties to clearing the earlier
            // selection.
            Assert.Contains("grid.selectRows([{'key': \"7\",'select': true}], false);", script);
            Assert.Contains("{'record': '7'}", script);
        }

        [Fact]
        public void A_command_that_fails_to_render_shows_an_error_box_and_finishes_the_rule()
        {
            // Fires Broken for view VID_1, so the finishing call is expected to name that view.
            string script = ServerControls.Tests.Applets.AppletStateTests.Rule(m_Site, typeof(CommandTestApplet).FullName, null, "Broken", "VID_1", null, null);

            Assert.Contains("defaultStatus='Before';", script);
            Assert.Contains("finishPostBack('VID_1');", script);
            Assert.Contains("openErrorMsg('System Fault','Map and associated tags must be provided'", script);
        }

        /// <summary>
        /// Applet name passed as the monk argument of the view and window commands; Apid appends
        /// ":1" to it.
        /// </summary>
        private const string Monk = "Welririx.Start.RecordApplet";
        private const string Apid = Monk + ":1";

        /// <summary>
        /// Joins with Environment.NewLine, so a block matches only where the renderer writes the
        /// same line ending between statements.
        /// </summary>
        private static string Lines(params string[] lines)
        {
            return string.Join(Environment.NewLine, lines);
        }
    }
}
