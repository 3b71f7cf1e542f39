using System.IO;
using System.Web;
using ServerControls.Tests.Agency;
using ServerControls.Tests.Controls;
using Xunit;

namespace ServerControls.Tests.Help
{
    /// <summary>A page of the tests' family (Tests.Help) and name (HelpedPage), for its help.</summary>
    public class HelpedPage : Welririx.UI.Web.Controls.Page
    {
    }

    /// <summary>
    /// Page.HelpUrl from HelpLookup.config: the help button a page's navigation bar gets. The site's copy of the lookup
    /// has a family of the tests' pages besides: HelpedPage in any folder, and HelpedPage in the root folder.
    /// </summary>
    public class HelpTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public HelpTests(AgencySite site)
        {
            m_Site = site;
            string config = Path.Combine(site.Folder, "HelpLookup.config");
            string lookup = File.ReadAllText(config);
            if (!lookup.Contains("Tests.Help"))
                File.WriteAllText(config, lookup.Replace("</FAMILIES>", "  <FAMILY name=\"Tests.Help\">\n    <PAGE name=\"HelpedPage\" url=\"Helped.html\" />\n" +
                    "    <PAGE path=\"/\" name=\"HelpedPage\" url=\"Root/Helped.html\" />\n  </FAMILY>\n</FAMILIES>"));
        }

        private static string HelpButton(string url)
        {
            return "'ruleId': \"C:window.open(\\u0027" + url + "\\u0027,\\u0027_blank\\u0027,\\u0027resizable=yes,menubar=no,location=no,directories=no,status=yes\\u0027);\"," +
                "'predefinedType': \"Help\",'tooltip': \"Help\",'ImagePath': \"//Client/Button/\",'id': \"system_button_help\"";
        }

        [Fact]
        public void The_choice_page_offers_the_help_page_of_its_applet()
        {
            const string applet = "Welririx.UI.Web.ChoicePageApplet";
            string apid = TestPages.LoadedApplet(TestPages.Rule(m_Site, applet, null, "InitView", "VID_31", null, null, "<PARAM val='Main' type='System.String'/>"));
            string html = m_Site.Get("ChoicePage.aspx", "monk=" + applet + "&apid=" + HttpUtility.UrlEncode(apid) + "&vid=VID_31");

            // The site runs at the root, so the application path "/" comes before "/Help/".
            Assert.Contains(HelpButton("//Help/ChoicePage.html"), html);
        }

        [Fact]
        public void A_pages_help_is_looked_up_by_its_folder_and_name_before_its_name_alone_and_a_page_without_help_has_no_help_button()
        {
            Assert.Contains(HelpButton("//Help/Root/Helped.html"), m_Site.Get("Helped.aspx", ""));
            string page = m_Site.Get("Navigation.aspx", "");
            Assert.Contains("SetNavi(", page);
            Assert.DoesNotContain("system_button_help", page);
        }
    }
}
