/*
 * Opens Pages/AutoComplete.aspx through the site and checks the autocomplete options in the bound
 * edit boxes' bags. The constructor patches the site's copy of Config/AutoComplete.config once: it
 * names LicensedRecord in place of Welririx.Start.Record and adds a Description index after the
 * Name index. The second test inserts a record with no description, opens the page on its key and
 * deletes the record in a finally block.
 */
using System.IO;
using ServerControls.Tests.Agency;
using ServerControls.Tests.Controls;
using Xunit;

namespace ServerControls.Tests.AutoComplete
{
    /// <summary>
    /// AutoCompleteSetupService as the applet runs it when a page opens (Pages/AutoComplete.aspx): the bound edit boxes
    /// get the autocomplete of Config/AutoComplete.config. The site's copy of that configuration names the licensed
    /// record type in place of Welririx.Start.Record, and the record's description as an index besides.
    /// </summary>
    public class AutoCompleteTests : IClassFixture<AgencySite>
    {
        private const string Applet = "ServerControls.Tests.AutoComplete.AutoCompleteTestApplet";
        private readonly AgencySite m_Site;

        public AutoCompleteTests(AgencySite site)
        {
            m_Site = site;
            string config = Path.Combine(site.Folder, "Config", "AutoComplete.config");
            // The site folder is shared, so the file is rewritten only while it lacks the licensed
            // type's name; otherwise the index would be added twice.
            if (!File.ReadAllText(config).Contains(typeof(LicensedRecord).FullName))
                File.WriteAllText(config, File.ReadAllText(config).Replace("moniker=\"Welririx.Start.Record\"", "moniker=\"" + typeof(LicensedRecord).FullName + "\"")
                .Replace("<INDEX property=\"Name\" />", "<INDEX property=\"Name\" />\n        <INDEX property=\"Description\" />"));
        }

        [Fact]
        public void A_bound_edit_box_gets_the_autocomplete_of_its_component_property_with_the_values_of_its_indexes()
        {
            string html = TestPages.Open(m_Site, "AutoComplete.aspx", "", Applet);

            // The inputs hold the record's values for the configured indexes, so Description
            // appears here only because of the added index.
            Assert.Contains("'autoComplete': {id:'NAME',options:{moniker:'ServerControls.Tests.AutoComplete.LicensedRecord', property:'Name', display:'Name', IsCodeDefinition: false , " +
                "inputs: {'Description': 'A fence higher than six feet.','Status':'','UserKey': '1'} ,minChars:2 } }", TestPages.Bag(html, "NAME"));
            // Only the configured property is completed; dates never are.
            Assert.DoesNotContain("'autoComplete'", TestPages.Bag(html, "STATUS"));
            Assert.DoesNotContain("'autoComplete'", TestPages.Bag(html, "TYPE"));
            Assert.DoesNotContain("'autoComplete'", TestPages.Bag(html, "OPENED"));
        }

        [Fact]
        public void A_record_whose_index_value_is_empty_opens_with_an_empty_index()
        {
            // The insert runs inside the site through Run, with the clerk's default provider, and
            // returns the new key as text.
            string key = m_Site.Run(() =>
            {
                object inserted;
                Welririx.Core.Data.DataServices.ExecSQLScalar(AgencySite.Clerk().UsersDefaultProvider,
                    "INSERT INTO START.RECORD (NAME) VALUES ('Shed without a description') RETURNING RECORDKEY", null, out inserted).Assert();
                return inserted.ToString();
            });
            try
            {
                // The description column was not set by the insert, so its index input is rendered
                // as an empty string.
                Assert.Contains("inputs: {'Description': '','Status':'','UserKey': '1'}", TestPages.Bag(TestPages.Open(m_Site, "AutoComplete.aspx", "&key=" + key, Applet), "NAME"));
            }
            finally
            {
                // Runs even when the assertion fails, so the inserted record never remains for
                // later tests.
                m_Site.Run(new Delete { Key = int.Parse(key) }.Run);
            }
        }

        [System.Serializable]
        private class Delete
        {
            public int Key;

            public string Run()
            {
                // Returns the delete's result as text, the value that Run gives back.
                return Welririx.Core.Data.DataServices.ExecSQLNonSelect(AgencySite.Clerk().UsersDefaultProvider, "DELETE FROM START.RECORD WHERE RECORDKEY = @key",
                    new Welririx.Core.Data.DBParameterCollection { new Welririx.Core.Data.DBParameter("@key", Key) }).ToString();
            }
        }
    }
}
