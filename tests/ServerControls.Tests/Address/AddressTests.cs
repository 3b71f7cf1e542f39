/*
 * Tests the address control and the data miner tabs against an AgencySite fixture. The constructor
 * writes DataMinerTab.config into the site's Config folder. MinerTestApplet is invoked through
 * AppletStateTests.Rule. It puts record 1 into its component list, counts and creates the tabs for
 * a type and location, and queues a counted(n) script so the test can read the count from the
 * returned script. Address builds an address control on a signed-in page, runs its load step and
 * renders it, and the first test checks that HTML for each control type.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using ServerControls.Tests.Agency;
using ServerControls.Tests.Applets;
using ServerControls.Tests.AssetManagement;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ServerControls.Tests.Address
{
    /// <summary>A view with data miner tabs: the record it shows feeds the tabs' parameters.</summary>
    public class MinerTestApplet : VisualApplet
    {
        /// <summary>
        /// The record is loaded and added only when no "Record" is in the component list yet, so a
        /// repeated call neither reloads it nor adds it twice; the tabs' parameters such as
        /// Record.NAME are taken from it.
        /// </summary>
        public Result Mine(string type, string location)
        {
            IComponent record = NewComponent("Welririx.Start.Record");
            record.PrimaryKey = 1;
            // With "Record" already present, result starts as Success and LoadByKey is skipped.
            Result result = CompList.GetByID("Record") == null ? record.LoadByKey() : Result.Success;
            if (result.IsSuccess && CompList.GetByID("Record") == null) AddComponent(record, "Record");
            int count = 0;
            // count is filled by reference. If counting fails, the tabs are not created.
            if (result.IsSuccess) result = new DataMinerTab().CountDataMinerTab(type, location, this, ref count);
            if (result.IsSuccess) result = new DataMinerTab().CreateDataMinerTab("MinerTabs", type, location, Page, this);
            // Queued whether or not the steps succeeded, so the script always carries the count.
            // For Address/Main the test expects 2 of the three configured tabs, without
            // Administration.
            Page.AddCommand(new CmdRenderScript("counted(" + count + ");"));
            return result;
        }
    }

    /// <summary>The address control (the address applet of its type, search prefixes) and the data miner tabs.</summary>
    public class AddressTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public AddressTests(AgencySite site)
        {
            m_Site = site;
            // Written anew for each test, since xUnit constructs the class per test. Address/Main
            // has three tabs: an Admin.aspx url tab with accessid 1099, an applet tab given by
            // moniker and method, and a url tab whose PARAMS come from Record columns.
            // Address/Side holds only the 1099 tab.
            File.WriteAllText(Path.Combine(site.Folder, "Config", "DataMinerTab.config"),
                "<DATAMINERTABS><!-- tabs by type and location --><DATAMINER type='Address' location='Main'><!-- the main tabs -->" +
                "<MINERTAB name='Administration' url='Admin.aspx' accessid='1099' />" +
                "<MINERTAB name='Records' moniker='Welririx.Start.RecordApplet' method='InitView' accessid='1001' />" +
                "<MINERTAB name='Street view' url='Help/index.html' accessid='0'><PARAMS><PARAM name='address' value='Record.NAME' /><PARAM name='amount' value='Record.AMOUNT' /></PARAMS></MINERTAB>" +
                "</DATAMINER><DATAMINER type='Address' location='Side'><MINERTAB name='Administration' url='Admin.aspx' accessid='1099' /></DATAMINER></DATAMINERTABS>");
        }

        /// <summary>The address control on a page, loaded and rendered.</summary>
        internal static string Address(AddressControlBase.ControlType type, bool enforcePrefix, bool withField)
        {
            // The optional EditBox bound to Address.Street is the child whose id the Search and
            // Compact cases check.
            var address = new AddressControlBase { ID = "Address", Type = type, EnforceSearchPrefix = enforcePrefix };
            if (withField) address.Controls.Add(new EditBox { ID = "Street", Bind = "Address.Street" });
            var page = SignedIn.Page();
            page.Controls.Add(address);
            // OnLoad is protected on System.Web.UI.Control, so it is invoked by reflection to let
            // the control build its content outside a page life cycle.
            typeof(System.Web.UI.Control).GetMethod("OnLoad", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(address, new object[] { EventArgs.Empty });
            return SignedIn.Render(address);
        }

        [Fact]
        public void An_address_control_runs_the_address_applet_of_its_type_and_gives_its_fields_the_search_prefix()
        {
            // StreetOnlyReadOnly renders the read-only applet with 'lazy': true, which the Search
            // case below must not have.
            string html = SignedIn.In(m_Site, () => Address(AddressControlBase.ControlType.StreetOnlyReadOnly, false, false));
            Assert.Contains("monk=\"Welririx.Property.AddressPrimaryReadOnlyApplet\"", html);
            Assert.Contains("'lazy': true", html);
            Assert.Contains("monk=\"Welririx.Property.AddressDataMinerOnlyApplet\"", SignedIn.In(m_Site, () => Address(AddressControlBase.ControlType.DataMinerOnly, false, false)));
            Assert.Contains("monk=\"Welririx.Property.AddressFullApplet\"", SignedIn.In(m_Site, () => Address(AddressControlBase.ControlType.StreetOnly, false, false)));

            // Search with EnforceSearchPrefix turns the field's id into SearchEdit_Street and
            // emits the Address moniker.
            html = SignedIn.In(m_Site, () => Address(AddressControlBase.ControlType.Search, true, true));
            Assert.Contains("monk=\"Welririx.Property.AddressSearchApplet\"", html);
            Assert.Contains("id=\"SearchEdit_Street\"", html);
            Assert.Contains("'moniker': \"Welririx.Property.Address\"", html);
            Assert.DoesNotContain("'lazy'", html);

            // Compact without the prefix keeps the field's plain id, rendered as a div.
            html = SignedIn.In(m_Site, () => Address(AddressControlBase.ControlType.Compact, false, true));
            Assert.Contains("<div id=\"Street\">", html);
        }

        [Fact]
        public void Data_miner_tabs_of_a_type_and_location_are_added_with_their_applet_or_url_and_the_first_the_user_may_see_is_current()
        {
            const string Monk = "ServerControls.Tests.Address.MinerTestApplet";
            // The two string PARAMs become Mine's type and location.
            string script = AppletStateTests.Rule(m_Site, Monk, null, "Mine", "VID_1", null, "<PARAM val='Address' type='System.String'/><PARAM val='Main' type='System.String'/>");

            Assert.Contains("counted(2);", script);
            Assert.DoesNotContain("Administration", script);
            // The Records tab's id is the applet moniker plus a suffix that the pattern matches as
            // any hex digits.
            Match records = Regex.Match(script, @"tab\.TabAdd\('Records','(Welririx\.Start\.RecordApplet:[0-9a-f]+)','Welririx\.Start\.RecordApplet','InitView','','tp_Records',''\);");
            Assert.True(records.Success, script);
            // The url tab's query is built from its PARAMS in order, each followed by &: address
            // from record 1's NAME, URL-encoded with + for spaces, and amount empty.
            Assert.Contains("tab.TabAddUrl(tab,'Street view','','Help/index.html?address=Fence+at+12+Oak+Street&amount=&','tp_Streetview');", script);
            // Records is the first tab the user may see, so it alone is set current, and only
            // once.
            Assert.Contains("cview.getControl('MinerTabs', 'ipsTabset').TabSetCurrent(null, 'Records');", script);
            Assert.Single(Regex.Matches(script, "TabSetCurrent"));

            // No tab of the location that the user may see.
            script = AppletStateTests.Rule(m_Site, Monk, null, "Mine", "VID_1", null, "<PARAM val='Address' type='System.String'/><PARAM val='Side' type='System.String'/>");
            // Side's only tab is Administration, which the user may not see, so creating the tabs
            // reports that no pages were found.
            Assert.Contains("No tab pages found for Side of type Address", script);
        }
    }
}
