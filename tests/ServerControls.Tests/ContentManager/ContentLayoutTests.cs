using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using ServerControls.Tests.Agency;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Xunit;

namespace ServerControls.Tests.ContentManager
{
    /// <summary>The content layout (Config/ContentLayout.config of a site over a copy of web/) as the pages and applets read it.</summary>
    public class ContentLayoutTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public ContentLayoutTests(AgencySite site)
        {
            m_Site = site;
        }

        /// <summary>The Content Manager button's rule on the page served for the applet, or "" when the page has none.</summary>
        private static string Offered(string page, string moniker)
        {
            var output = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "monk=" + moniker, output));
            return Regex.Match(output.ToString(), @"LaunchContentManager\([^)]*\)").Value;
        }

        [Fact]
        public void A_page_offers_the_content_manager_only_when_the_content_layout_lists_it_for_its_applet()
        {
            string seen = m_Site.Run(() =>
            {
                File.Copy(Path.Combine(ServerApplication.Path, "Record.aspx"), Path.Combine(ServerApplication.Path, "Unlisted.aspx"), true);
                IAccessUser clerk = AgencySite.Clerk();
                clerk.Preferences["Welririx8", "General", "ShowContentManagerButton"] = true;
                clerk.Preferences.Save().Assert();
                try
                {
                    return Offered("Record.aspx", "Welririx.Start.RecordApplet") + " [" + Offered("Unlisted.aspx", "Welririx.Start.RecordApplet") +
                           "] [" + Offered("Record.aspx", "Welririx.Start.OtherApplet") + "]";
                }
                finally
                {
                    clerk.Preferences["Welririx8", "General", "ShowContentManagerButton"] = null;
                    clerk.Preferences.Save().Assert();
                }
            });

            Assert.Equal("LaunchContentManager(Welririx.Start.RecordApplet,,Record.aspx) [] []", seen);
        }
    }
}
