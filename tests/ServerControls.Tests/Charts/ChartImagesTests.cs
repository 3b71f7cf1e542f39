/*
 * Tests of the chart image pages, run against one in-process AgencySite that xUnit builds once for
 * the class and shares among its tests. Most tests fetch a page, pull a chart id or command out of
 * its script with a regular expression, and then request ChartImages.aspx twice. With map=1 the
 * page returns the HTML image map, whose decoded script calls and keys are checked. Without map=1
 * it returns the PNG, whose size must match the requested w and h. One test instead runs the chart
 * classes directly in the site's domain, and another follows a cached image path that a page
 * returns as text.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using ServerControls.Tests.Agency;
using Welririx.UI.Web.Controls.Charts;
using Xunit;

namespace ServerControls.Tests.Charts
{
    /// <summary>
    /// The chart pages of the start (needs the database: db/start): ChartImages.aspx draws what ChartControl stored
    /// and what a dashboard panel's query finds on the seeded rows; CachedImageRequest.aspx sends a cached image.
    /// </summary>
    public class ChartImagesTests : IClassFixture<AgencySite>
    {
        /// <summary>
        /// Because the site is shared, its session cookie and session state carry over from one
        /// test to the next.
        /// </summary>
        private readonly AgencySite m_Site;

        public ChartImagesTests(AgencySite site)
        {
            m_Site = site;
        }

        /// <summary>
        /// Get throws on any status other than 200, so a failing page shows its status and body.
        /// The content type is checked before the bytes are decoded as a bitmap.
        /// </summary>
        private Bitmap GetImage(string url)
        {
            string type;
            byte[] body = m_Site.Get(url, out type);
            Assert.StartsWith("image/png", type);
            return new Bitmap(new MemoryStream(body));
        }

        [Theory]
        [InlineData("pie")]
        [InlineData("bar")]
        [InlineData("line")]
        [InlineData("lineargauge")]
        [InlineData("angulargauge")]
        public void Chart_stored_by_ChartControl_is_drawn_with_its_image_map(string type)
        {
            string page = m_Site.GetText("/test/ChartPage.aspx?type=" + type);
            // Singleline lets the lazy .*? cross line breaks, so the first 32 hex digits after
            // chartId following ipsChart are taken.
            Match bag = Regex.Match(page, @"ipsChart.*?chartId\W+([0-9a-f]{32})", RegexOptions.Singleline);
            Assert.True(bag.Success, page);
            string url = "/core/dashboardImages/ChartImages.aspx?chartId=" + bag.Groups[1].Value + "&w=400&h=300&id=CHART&mapname=m" + type;

            string map = m_Site.GetText(url + "&map=1");
            Assert.StartsWith("<map name=\"m" + type + "\">", map);
            // The map's attributes are HTML-encoded, so &#39; and &quot; are turned back into
            // quotes before the script call is matched.
            Assert.Contains("getControl('CHART', 'ipsDashboard').requestReport(null,null,\"k1\")", map.Replace("&#39;", "'").Replace("&quot;", "\""));
            Assert.Contains("\"k2\"", map.Replace("&quot;", "\""));
            using (Bitmap image = GetImage(url))
            {
                Assert.Equal(400, image.Width);
                Assert.Equal(300, image.Height);
            }
        }

        [Fact]
        public void Chart_sent_by_CmdChartUpdate_is_drawn()
        {
            string page = m_Site.GetText("/test/ChartPage.aspx?type=pie&update=1");
            // The chart id here comes from the setChartId call that CmdChartUpdate renders, not
            // from the control's bag.
            Match command = Regex.Match(page, @"getControl\(""CHART"", 'ipsChart'\)\.setChartId \( ""([0-9a-f]{32})"" \)");
            Assert.True(command.Success, page);
            string url = "/core/dashboardImages/ChartImages.aspx?chartId=" + command.Groups[1].Value + "&w=300&h=200&mapname=u";

            using (Bitmap image = GetImage(url))
                Assert.Equal(300, image.Width);
            Assert.Contains("&quot;k2&quot;", m_Site.GetText(url + "&map=1"));
        }

        [Theory]
        [InlineData("RecordsByStatus", "Open", "Open (2)")]
        [InlineData("RecordsByMonth", "2024-05", "May 2024 (1)")]
        [InlineData("Fees", "Fees", "Fees")]
        [InlineData("OpenByType", "1", "Permit")]
        [InlineData("OpenFees", "Open fees", null)]
        public void Dashboard_panel_is_drawn_from_its_query_on_seeded_rows(string panel, string key, string title)
        {
            string url = "/core/dashboardImages/ChartImages.aspx?dashboard=Main&panel=" + panel + "&w=400&h=300&id=DASH&mapname=d" + panel;
            using (Bitmap image = GetImage(url))
                Assert.Equal(400, image.Width);

            string map = m_Site.GetText(url + "&map=1").Replace("&quot;", "\"");
            Assert.Contains(".requestReport(\"" + panel + "\",", map);
            // For RecordsByStatus this looks for ,"Open");" title="Open (2)" in the decoded map.
            // With a null title it only checks that the key closes the call.
            Assert.Contains(",\"" + key + "\");\"" + (title == null ? "" : " title=\"" + title + "\""), map);
        }

        [Fact]
        public void Query_rows_keep_a_gauge_values_fraction_and_an_empty_line_chart_value_is_a_warning()
        {
            // Run executes the lambda in the site's domain inside a request. An exception comes
            // back as text starting "Exception: ", which then fails the equality below instead of
            // throwing.
            string seen = m_Site.Run(() =>
            {
                var gaugeRows = new DataSet();
                gaugeRows.Tables.Add().Columns.Add("VALUE", typeof(decimal));
                gaugeRows.Tables[0].Columns.Add("KEY");
                gaugeRows.Tables[0].Rows.Add(2.5m, "k1");
                var gauge = new LinearGaugeChart();
                gauge.DashboardInitFromDataSet(new[] { gaugeRows }).Assert();

                var lineRows = new DataSet();
                lineRows.Tables.Add().Columns.Add("X", typeof(int));
                lineRows.Tables[0].Columns.Add("Y", typeof(decimal));
                lineRows.Tables[0].Rows.Add(1, DBNull.Value);
                var line = new LineChart();
                line.DashboardInitFromDataSet(new[] { lineRows }).Assert();
                return gauge.Items[0].Value.ToString(CultureInfo.InvariantCulture) + " " + line.Items[0].Points.Count;
            });

            // 2.5 shows the gauge kept the decimal's fraction. 0 shows the row with a DBNull Y
            // gave the line's first item no points.
            Assert.Equal("2.5 0", seen);
        }

        [Fact]
        public void Panel_of_a_right_the_user_lacks_is_an_error_image_without_areas()
        {
            string url = "/core/dashboardImages/ChartImages.aspx?dashboard=Main&panel=UsersByRole&w=200&h=100&mapname=dUsers";
            string map = m_Site.GetText(url + "&map=1");
            Assert.StartsWith("<map name=\"dUsers\">", map);
            // Even for a panel the clerk has no right to, the page answers 200 with a map and an
            // image, but the map holds no areas.
            Assert.DoesNotContain("<area", map);
            using (Bitmap image = GetImage(url))
                Assert.Equal(200, image.Width);
        }

        [Fact]
        public void Cached_image_is_sent_by_CachedImageRequest()
        {
            string url = m_Site.GetText("/test/CachePage.aspx");
            // CachePage.aspx answers with the cached image's path as plain text, with a number in
            // n.
            Assert.Matches("^/CachedImageRequest.aspx\\?n=[0-9]+$", url);
            string type;
            using (Bitmap image = new Bitmap(new MemoryStream(m_Site.Get(url, out type))))
            {
                Assert.StartsWith("image/jpeg", type);
                Assert.Equal(120, image.Width);
                Assert.True(image.GetPixel(60, 40).R > 200);
            }
        }

        [Fact]
        public void Dashboard_control_sends_its_user_configuration()
        {
            string page = m_Site.GetText("/test/DashboardPage.aspx");
            // The lazy match stops at the first "} }", which takes the options object of the
            // dashboard's bag.
            Match bag = Regex.Match(page, @"type: 'ipsDashboard', options: (\{.*?\}) \}");
            Assert.True(bag.Success, page);
            Assert.Contains("'title': \"My dashboard\"", bag.Groups[1].Value);
            Assert.Contains("'configName': \"MyMain\"", bag.Groups[1].Value);
            Assert.Contains("'refresh': 300000", bag.Groups[1].Value);
            Assert.Contains("'imagePath': \"/core/dashboardImages/\"", bag.Groups[1].Value);
        }
    }
}
