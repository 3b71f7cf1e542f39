using System.Drawing;
using System.Xml;
using Welririx.Core;
using Welririx.Core.ConfigurationNew.Derived.Dashboard;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ServerControls.Tests.Charts
{
    /// <summary>The users' dashboard, gauge, custom-box and to-do-list configurations, read from and written to XML.</summary>
    public class DashboardUserConfigTests
    {
        public DashboardUserConfigTests()
        {
            ServerApplication.Initialize(WebHost.WebFolder);
        }

        private static XmlElement Read(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        private static string Write(MyWelririxItemUserConfig config)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<MY />");
            config.ToXml(doc, doc.DocumentElement);
            return doc.DocumentElement.InnerXml;
        }

        [Fact]
        public void Dashboard_user_config_round_trips_through_xml_with_its_gauge_settings()
        {
            string xml = "<DASHBOARD name=\"Main\" id=\"MyMain\" title=\"Mine\" refresh=\"5\">" +
                         "<PANEL name=\"OpenFees\" maxrec=\"1\" show=\"True\" accId=\"0\"><CTRL name=\"angulargauge\">" +
                         "<CTRLPARAM name=\"MaxValue\" value=\"800\" /><CTRLPARAM name=\"Range2Start\" value=\"0.5\" />" +
                         "<CTRLPARAM name=\"NormalColor\" value=\"Green\" /></CTRL></PANEL></DASHBOARD>";
            DashboardUserConfig config = new DashboardUserConfig(Read(xml));
            config.Panels[0].UserGaugeConfigs[0].Range3StartValue = 700;
            string written = Write(config);

            Assert.StartsWith("<DASHBOARD name=\"Main\" id=\"MyMain\" title=\"Mine\" refresh=\"5\"><PANEL name=\"OpenFees\" maxrec=\"1\" show=\"True\" accId=\"0\"><CTRL name=\"angulargauge\">", written);
            DashboardUserConfig read = new DashboardUserConfig(Read(written));
            Assert.Equal(5, read.RefreshRate);
            DashboardGaugeUserConfig gauge = read.Panels["OpenFees"].UserGaugeConfigs["angulargauge"];
            Assert.Equal(800d, gauge.MaxValue);
            Assert.Equal(400d, gauge.Range2StartValue);
            Assert.Equal(700d, gauge.Range3StartValue);
            Assert.Equal(Color.Green.ToArgb(), gauge.Range1Color.ToArgb());
            Assert.Equal("Open fees", gauge.DashboardGaugeGlobalConfig.Title);
        }

        [Fact]
        public void Clone_of_a_dashboard_keeps_its_own_gauge_settings()
        {
            DashboardUserConfig config = new DashboardUserConfig(Read(
                "<DASHBOARD name=\"Main\"><PANEL name=\"Fees\" maxrec=\"12\" show=\"False\"><CTRL name=\"linechart\" /></PANEL></DASHBOARD>"));
            DashboardUserConfig clone = (DashboardUserConfig)config.Clone();
            clone.Panels[0].UserGaugeConfigs[0].MaxValue = 50;

            Assert.Equal(1d, config.Panels[0].UserGaugeConfigs[0].MaxValue);
            Assert.Same(clone, clone.Panels[0].DashboardUserConfig);
            Assert.Equal("Fees", clone.Panels[0].UserGaugeConfigs[0].DashboardGaugeGlobalConfig.Title);
        }

        [Fact]
        public void Custom_box_and_to_do_list_configs_are_written_and_read_back()
        {
            DashboardsConfigElement items = ((DashboardConfig)ServerApplication.ConfigContext.GetConfig("Dashboard")).Config;
            CustomBoxUserConfig box = new CustomBoxUserConfig(Read(Write(new CustomBoxUserConfig(items.GetCustomGroupBox("Links")))));
            Assert.Equal("My links", box.Title);
            Assert.Same(items.GetCustomGroupBox("Links"), box.CustomBoxGlobalConfig);

            string xml = "<TODOLIST name=\"Tasks\" id=\"T1\" title=\"Today\"><PARAM name=\"status\" value=\"Open\" /></TODOLIST>";
            ToDoListUserConfig list = new ToDoListUserConfig(Read(xml));
            Assert.Equal(xml, Write((MyWelririxItemUserConfig)list.Clone()));
            Assert.Same(items.GetTodoList("Tasks"), list.ToDoListGlobalConfig);
        }
    }
}
