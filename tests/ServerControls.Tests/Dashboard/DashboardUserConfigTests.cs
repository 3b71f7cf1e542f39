/*
 * Checks that a user dashboard built from an XML element exposes its attributes, panels and
 * gauges, joins them to the global dashboard configuration, and writes back exactly the XML it was
 * read from. It also checks that a clone holds its own panels, and how other user items behave
 * with and without a matching global item. The static constructor initializes ServerApplication on
 * the web folder before any test builds a config, so the global configuration the user configs
 * join to can be found.
 */
using System;
using System.IO;
using System.Xml;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ServerControls.Tests.Dashboard
{
    public class DashboardUserConfigTests
    {
        static DashboardUserConfigTests()
        {
            // The web folder is reached by going up five directories from the test binaries' base
            // directory.
            ServerApplication.Initialize(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "web")));
        }

        /// <summary>
        /// Only the first panel has show="True", which gives ShowingCount 1 out of 2 panels.
        /// Attribute order and the self-closing CTRLPARAM matter because the round-trip test
        /// compares strings exactly.
        /// </summary>
        const string UserXml =
            "<DASHBOARD name=\"Main\" id=\"mine\" title=\"My dashboard\" refresh=\"5\">" +
            "<PANEL name=\"RecordsByStatus\" maxrec=\"7\" show=\"True\" accId=\"0\"><CTRL name=\"piechart\"><CTRLPARAM name=\"maxitems\" value=\"4\" /></CTRL></PANEL>" +
            "<PANEL name=\"Fees\" maxrec=\"12\" show=\"False\" accId=\"1002\"><CTRL name=\"linechart\" /></PANEL>" +
            "</DASHBOARD>";

        static XmlElement Element(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        /// <summary>
        /// The config writes itself under a throwaway &lt;MY/&gt; root, and only InnerXml is
        /// returned, so the result is the config's own element and can be compared with UserXml's
        /// OuterXml.
        /// </summary>
        static string ToXml(MyWelririxItemUserConfig config)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<MY/>");
            config.ToXml(doc, doc.DocumentElement);
            return doc.DocumentElement.InnerXml;
        }

        [Fact]
        public void User_dashboard_is_read_from_xml_joined_to_the_global_one_and_written_back()
        {
            var config = new DashboardUserConfig(Element(UserXml));

            Assert.Equal("mine", config.UserConfigId);
            Assert.Equal("My dashboard", config.Title);
            Assert.Equal(5, config.RefreshRate);
            Assert.Equal(2, config.Panels.Count);
            Assert.Equal(1, config.Panels.ShowingCount);
            Assert.Equal(4, config.Panels["RecordsByStatus"].UserGaugeConfigs[0].MaxItems);
            // The gauge finds its chart settings in Dashboard.config through its panel and dashboard.
            Assert.Equal("Records by status", config.Panels["RecordsByStatus"].UserGaugeConfigs[0].DashboardGaugeGlobalConfig.Title);
            Assert.Equal("Main", config.DashboardGlobalConfig.Name);
            // A fresh parse of UserXml normalises it the same way XmlDocument writes it, so the
            // two strings match only if nothing was lost or reordered.
            Assert.Equal(Element(UserXml).OuterXml, ToXml(config));
        }

        [Fact]
        public void A_clone_has_its_own_panels()
        {
            var config = new DashboardUserConfig(Element(UserXml));
            var clone = (DashboardUserConfig)config.Clone();

            clone.Panels["RecordsByStatus"].UserGaugeConfigs[0].MaxItems = 9;
            clone.Panels["Fees"].Show = true;

            // The original keeps 4 and Show false after the clone changed both, so the clone's
            // panels and gauges are copies and not shared references.
            Assert.Equal(4, config.Panels["RecordsByStatus"].UserGaugeConfigs[0].MaxItems);
            Assert.False(config.Panels["Fees"].Show);
            // Each copied panel points back to the clone rather than to the dashboard it was
            // copied from.
            Assert.Same(clone, clone.Panels["Fees"].DashboardUserConfig);
        }

        [Fact]
        public void A_missing_global_item_gives_no_global_config()
        {
            var box = new CustomBoxUserConfig(Element("<CUSTOMGROUPBOX name=\"Gone\" id=\"g\" title=\"Old box\" />"));
            var list = new ToDoListUserConfig(Element("<TODOLIST name=\"Tasks\" title=\"Mine\"><PARAM name=\"days\" value=\"3\" /></TODOLIST>"));

            // "Gone" has no global item, so the box's global config is null instead of a thrown
            // exception.
            Assert.Null(box.CustomBoxGlobalConfig);
            // "Tasks" does have a global item, and its title "My tasks" stays separate from the
            // user's own title "Mine".
            Assert.Equal("My tasks", list.ToDoListGlobalConfig.Title);
            Assert.Equal("Mine", list.Title);
            Assert.Equal("Tasks", list.UserConfigId);
            Assert.Contains("<PARAM name=\"days\" value=\"3\"", ToXml(list.Clone()));
        }
    }
}
