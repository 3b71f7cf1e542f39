/*
 * Opens test pages served by the shared AgencySite for a new record test applet and asserts on the
 * markup and on each control's bag, picked out of the page script by TestPages.Bag. Most tests
 * load Inputs.aspx and check placeholders, options bound from the seeded record, hiding and
 * disabling by rights, popup search settings, markup stripping and text templates. The last test
 * parses the SetNavi call of Navigation.aspx. The assertions match exact option order and quoting,
 * so any change in how bags serialise breaks them.
 */
using System.Linq;
using System.Text.RegularExpressions;
using ServerControls.Tests.Agency;
using Xunit;

namespace ServerControls.Tests.Controls
{
    /// <summary>
    /// The input and display controls of a page (Pages/Inputs.aspx, Pages/Navigation.aspx) as the site serves it for the
    /// record test applet: each writes its placeholder and queues its bag, filled from the record by its Bind.
    /// </summary>
    public class InputControlsTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public InputControlsTests(AgencySite site)
        {
            m_Site = site;
        }

        [Fact]
        public void Each_control_is_a_placeholder_and_a_bag_filled_from_the_record_it_is_bound_to()
        {
            // One opened page drives every check; Bag fails the test with the whole html if an id
            // has no bag.
            string html = TestPages.Open(m_Site, "Inputs.aspx");

            Assert.Contains("<div id=\"NAME\">", html);
            Assert.Contains("'bind': \"Record.NAME\",'hasPopup': false,'labelOffset': 0,'hideLabel': false,'labelText': \"Name\"", TestPages.Bag(html, "NAME"));
            // The value and the original value both come from the record's NAME field.
            Assert.Contains("'textValueNoFire': \"Fence at 12 Oak Street\",'originalValue': \"Fence at 12 Oak Street\"", TestPages.Bag(html, "NAME"));
            Assert.Contains("'maxLength': 100,", TestPages.Bag(html, "NAME"));
            Assert.Contains("'formatType': \"Date\"", TestPages.Bag(html, "OPENDATE"));
            Assert.Contains("'textValueNoFire': \"03/01/2024 12:00 AM\"", TestPages.Bag(html, "OPENDATE"));
            // The phone box is required with at least ten digits, and its bag carries minLength 10
            // with maxLength 0.
            Assert.Contains("'required': true,'infoViewer': \"\",'minPhoneDigits': 10,'areaFormat': \"(999)\",'prefixFormat': \"999\",'suffixFormat': \"9999\",'extFormat': \"99999\"", TestPages.Bag(html, "PHONE"));
            Assert.Contains("'minLength': 10,'maxLength': 0,", TestPages.Bag(html, "PHONE"));
            // The drop-down sends the text of the selected item, with its value as the original
            // value.
            Assert.Contains("'TextNoFire': \"Permit\",'OriginalValue': \"1\",", TestPages.Bag(html, "RECORDTYPE"));
            Assert.Contains("'listItems': [{'text': \"Permit\",'value': \"1\"},{'text': \"Complaint\",'value': \"2\"}]", TestPages.Bag(html, "RECORDTYPE"));
            Assert.Contains("'listItems': [{'text': \"Number\",'value': \"0\"},{'text': \"Money\",'value': \"1\"},{'text': \"Short date\",'value': \"2\"}", TestPages.Bag(html, "AXIS"));
            Assert.Contains("{ type: 'ipsCheckBox', options: {'isCheckBox': true,", TestPages.Bag(html, "LOADED"));
            Assert.Contains("'Text': \"Loaded\",'hideLabel': false,'value': true,'OriginalValue': true", TestPages.Bag(html, "LOADED"));
            Assert.Contains("{ type: 'ipsRadioButton', options: {'isCheckBox': false,'isRadioButton': true,", TestPages.Bag(html, "PICK"));
            Assert.Contains("'groupName': \"g\"", TestPages.Bag(html, "PICK"));
            Assert.Contains("'rbaValue': \"Open\"", TestPages.Bag(html, "STATUS"));
            Assert.Contains("'cols': \"2\",'rbOriginalSelectedID': null,'rbList': [{'rbText': \"Open\",'rbValue': \"Open\",'rbChoiceId': null,'rbCheckedVal': true,'rbEnabledVal': true},{'rbText': \"Closed\",'rbValue': \"Closed\",'rbChoiceId': null,'rbCheckedVal': false,", TestPages.Bag(html, "STATUS"));
            Assert.Contains("<span id=\"DESCRIPTION\"></span>", html);
            Assert.Contains("'labelText': \"A fence higher than six feet.\",'visible': true", TestPages.Bag(html, "DESCRIPTION"));
            Assert.Contains("<span id=\"T1\"></span>&ensp;is&ensp;", html);
            Assert.Contains("{ type: 'ipsTextTemplate', options: {", TestPages.Bag(html, "TEMPLATE"));
            Assert.Contains("'labelText': \"Open\"", TestPages.Bag(html, "T1"));
            Assert.Contains("<a id=\"LINK\"></a>", html);
            Assert.Contains("'text': \"Link\",'clickRule': \"OnLink\"", TestPages.Bag(html, "LINK"));
            // Header and coding area render as h: elements with attributes, plus document.all
            // assignments for the header, rather than as bags.
            Assert.Contains("<h:Header id=\"HEAD\" src=\"\" class=\"header\" ImagePath=\"//Client/Header/\" isHeader=\"true\" style=\"POSITION:absolute;LEFT:0px;TOP:0px;\">", html);
            Assert.Contains("document.all.HEAD.Label=\"Heading\";\ndocument.all.HEAD.HeaderSize=\"Medium\";", html.Replace("\r", ""));
            // COMMENTS is bound to DESCRIPTION, so it starts with the same text as the DESCRIPTION
            // label.
            Assert.Contains("'bind': \"Record.DESCRIPTION\",'initVal': \"A fence higher than six feet.\"", TestPages.Bag(html, "COMMENTS"));
            Assert.Contains("<h:CodingArea id=\"CODE\" name=\"CODE\" ImagePath=\"//Client/CodingArea/\"", html);
            Assert.Contains("isCodingArea=\"true\" bind=\"Record.NAME\" vid=\"VID_", html);
            Assert.Contains("<input id=\"COLOR\" />", html);
            Assert.Contains("'value': \"Red\",'enabled': true,'id': \"COLOR\"", TestPages.Bag(html, "COLOR"));
            Assert.Contains("<span id=SUB_headerTextTitle>Sub process</span>", html);
            Assert.Contains("id=\"SUB\" hasInnerValue=\"true\"", html);
            Assert.Contains("<b>inner</b>", html);
            Assert.Contains("'ruleId': \"OnEdit\",'containerId': \"SUB\",'text': \"Edit\"", TestPages.Bag(html, "btn_Edit"));
            Assert.Contains("SetNavi('VID_", html);
            Assert.Contains("'predefinedType': \"Save\",'hotkey': {'keys': \"ctrl+s\",'category': \"Record\",'description': \"Save the record\"},'tooltip': \"Save\"", html);
            Assert.Contains("'ruleId': \"OnAct\",'serverParameter': \"p1\",'text': \"Act\",'ImagePath': \"//Client/Button/\",'id': \"ActButton\"," +
                "'commands': [{'disp': \"Open\",'js': \"\",'rule': \"OnOpen\",'monk': \"\",'item': \"\",'visible': true,'cmdId': \"\",'validates': false}]", html);
        }

        [Fact]
        public void A_numeric_edit_box_is_limited_by_the_range_of_its_length_in_digits()
        {
            // Uses only the AMOUNT bag of a freshly opened page.
            string amount = TestPages.Bag(TestPages.Open(m_Site, "Inputs.aspx"), "AMOUNT");

            // The range is twelve nines on each side, checked together with maxLength 16.
            Assert.Contains("'rangeMin': \"-999999999999\",'rangeMax': \"999999999999\",'minLength': 0,'maxLength': 16,", amount);
            // The stored amount is expected shown with two decimals.
            Assert.Contains("'textValueNoFire': \"150.00\"", amount);
        }

        [Fact]
        public void What_the_user_may_not_see_is_sent_empty_or_not_at_all_and_what_he_may_not_edit_is_disabled()
        {
            // A hidden control either keeps its placeholder and gets no bag (SECRET, HIDDENCHECK),
            // or keeps a bag without its text (HIDDENLABEL, with visible false). HIDDENTYPE leaves
            // no trace at all.
            string html = TestPages.Open(m_Site, "Inputs.aspx");

            Assert.Contains("<div id=\"SECRET\">", html);
            Assert.DoesNotContain("'id': \"SECRET\"", html);
            Assert.DoesNotContain("HIDDENTYPE", html);
            Assert.Contains("<div id=\"HIDDENCHECK\" vid=\"VID_", html);
            Assert.DoesNotContain("'id': \"HIDDENCHECK\"", html);
            Assert.DoesNotContain("'labelText'", TestPages.Bag(html, "HIDDENLABEL"));
            Assert.Contains("'visible': false,'id': \"HIDDENLABEL\"", TestPages.Bag(html, "HIDDENLABEL"));
            Assert.DoesNotContain("Secret", html);
            // A control the user may not edit keeps its bag but arrives disabled, with
            // disabledCanEdit false.
            Assert.Contains("'enabled': false,'disabledCanEdit': false,", TestPages.Bag(html, "LOCKED"));
            Assert.DoesNotContain("Admin", html);
            Assert.DoesNotContain("Administer", html);
        }

        [Fact]
        public void A_popup_edit_box_searches_the_code_table_of_its_bind_with_the_users_rights_and_one_without_a_moniker_reports_it()
        {
            string html = TestPages.Open(m_Site, "Inputs.aspx");

            // start.recordtype is a code table whose codes need right 1099, which the clerk does not hold.
            Assert.Contains("'hasPopup': true,", TestPages.Bag(html, "TYPEPOPUP"));
            // The popup's bag still carries its search settings, naming the code table
            // start.recordtype.
            Assert.Contains("'searchProv': \"Welririx\",'searchCodeAcc': \"\",'searchProdFam': \"Start\",'searchTable': \"start.recordtype\",'cache': true", TestPages.Bag(html, "TYPEPOPUP"));
            Assert.DoesNotContain("'searchTable'", TestPages.Bag(html, "BADPOPUP"));
            // BADPOPUP gets no search table, and the page carries an error box naming it instead.
            Assert.Contains("openErrorMsg('Error Result','Missing moniker or bind on editbox BADPOPUP'", html);
        }

        [Fact]
        public void Markup_set_into_a_label_or_comments_loses_scripts_and_html_comments()
        {
            string html = TestPages.Open(m_Site, "Inputs.aspx");

            Assert.Contains("'setAsHtml': true,'labelText': \"\\u003cb\\u003ebold\\u003c/b\\u003e\",", TestPages.Bag(html, "MARKUP"));
            Assert.Contains("'initVal': \"ab\"", TestPages.Bag(html, "NOTES"));
        }

        [Fact]
        public void A_text_template_escapes_braces_shows_images_and_appends_the_labels_it_does_not_place()
        {
            string html = TestPages.Open(m_Site, "Inputs.aspx");

            // {0} and {5} stay literally in the template markup and the image is inlined. T0,
            // which the template does not place, is appended at the end of the markup.
            Assert.Contains("<div id=\"TEMPLATE\">\r\n\t{0}&ensp;<img src=\"//Client/images/dot.gif\" />&ensp;<span id=\"T1\"></span>&ensp;is&ensp;{5}<span id=\"T0\"></span>\n</div>", html);
            // Only the appended label is marked as a placeholder; T1, placed by the template, is
            // not.
            Assert.Contains("{ type: 'ipsLabel', options: {'placeholder': true,'bind': \"Record.NAME\"", TestPages.Bag(html, "T0"));
            Assert.DoesNotContain("'placeholder'", TestPages.Bag(html, "T1"));
        }

        [Fact]
        public void The_navigation_bar_sends_its_buttons_in_groups_divided_by_spacers_and_a_next_button_on_an_info_viewer_steps_records()
        {
            string html = TestPages.Open(m_Site, "Navigation.aspx");
            // Group 1 is the options argument that follows the view id in the SetNavi call.
            string navi = Regex.Match(html, @"SetNavi\('VID_\d+', (.*)\);").Groups[1].Value;

            // Close; page navigation; record; edit (one Save: the second is refused); critical; info; named groups by
            // name (Tools and tools are one); the others. Spacers from the markup are dropped; the Admin group the
            // clerk may not see leaves no spacer.
            Assert.Equal(new[] { "Close", "btn_Spacer", "Next", "Previous", "Search", "Save", "btn_Spacer", "Cancel", "btn_Spacer", "Info",
                                 "btn_Spacer", "Tools2", "Tools1", "btn_Spacer", "Free" },
                Regex.Matches(navi, @"'id': ""([^""]*)""").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
            Assert.Contains("'script': \"GetView().infoViewerNext( \\u0027InfoNextButtonClicked\\u0027 , this.options.externalId );\",'predefinedType': \"Next\",'tooltip': \"Next\"", navi);
            Assert.Contains("'script': \"GetView().infoViewerPrevious( \\u0027InfoPreviousButtonClicked\\u0027 , this.options.externalId );\"", navi);
            // The refused second Save must leave no trace in the bar.
            Assert.DoesNotContain("Second save", navi);
        }
    }
}
