/*
 * Checks the content layout from two sides. The first test asks whether a served page offers the
 * Content Manager button for a moniker. The second asks whether validating an applet and a page
 * writes them into the layout file so that PageFinder reads them back. Both tests do their work
 * inside m_Site.Run and compare one joined string, so every part shows in a single failure
 * message.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using ServerControls.Tests.Agency;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.ContentManager;
using Welririx.UI.Web.Controls;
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
            // Serves the page in-process into the captured writer and keeps only the first
            // LaunchContentManager(...) call. A page without one gives the empty Match value.
            var output = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "monk=" + moniker, output));
            return Regex.Match(output.ToString(), @"LaunchContentManager\([^)]*\)").Value;
        }

        [Fact]
        public void A_page_offers_the_content_manager_only_when_the_content_layout_lists_it_for_its_applet()
        {
            string seen = m_Site.Run(() =>
            {
                // Unlisted.aspx is Record.aspx under a name the layout does not list, so only the
                // page name differs between the first two requests.
                File.Copy(Path.Combine(ServerApplication.Path, "Record.aspx"), Path.Combine(ServerApplication.Path, "Unlisted.aspx"), true);
                IAccessUser clerk = AgencySite.Clerk();
                // The clerk needs this preference set for the button to be offered. It is reset to
                // null in the finally block so the other tests on the shared site see the default.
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

        [Fact]
        public void An_applet_and_its_page_are_written_into_the_content_layout_once_and_read_back_as_the_applets_pages()
        {
            string seen = m_Site.Run(() =>
            {
                IAccessUser clerk = AgencySite.Clerk();
                VisualApplet applet;
                VisualApplet.GetAppletInstance(out applet, new VisualContext(null, null, null, null, "Welririx.UI.Web.ChoicePageApplet"), clerk, false).Assert();
                var list = new ComponentList(clerk);
                list.Add("Welririx.Start.Record", "Record");
                var form = new System.Web.UI.HtmlControls.HtmlForm();
                form.Controls.Add(new EditBox { Bind = "Record.NAME" });
                // Validates the same applet and page twice, the second time under the title
                // "Choices 1". The expected result, one page titled "Choices 0", shows that the
                // second pass adds nothing and leaves the first entry as written.
                for (int i = 0; i < 2; i++)
                {
                    LayoutAutomation.ValidateApplet(applet).Assert();
                    LayoutAutomation.ValidatePage("Choices.aspx", "Choices " + i, "/Start", form, applet, list).Assert();
                }
                BusObjPageCollection pages;
                string root;
                PageFinder.ReturnPagesForMoniker(new Page(), "Welririx.UI.Web.ChoicePageApplet", out root, out pages).Assert();
                BusObjPageItem page = (BusObjPageItem)pages[0];
                // Joins the root, the page count, the page name, the title and the root path
                // ("/Start" reads back as "/Start/"). It adds the class bound to the Record alias
                // and the number of PRODFAMILY elements in the layout file.
                return root + " " + pages.Count + " " + page.PageName + " " + page.PageTitle + " " + page.RootPath + " " + page.BusinessObjects["Record"] + " " +
                       System.Xml.Linq.XDocument.Load(LayoutAutomation.ContentFilePath).Descendants("PRODFAMILY").Count();
            });

            Assert.Equal("/ 1 Choices.aspx Choices 0 /Start/ Welririx.Start.Record 2", seen);
        }
    }
}
