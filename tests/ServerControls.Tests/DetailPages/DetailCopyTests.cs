using System.Collections;
using System.IO;
using ServerControls.Tests.Agency;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Security;
using Welririx.UI.Web;
using Welririx.UI.Web.DetailPages;
using Xunit;

namespace ServerControls.Tests.DetailPages
{
    /// <summary>
    /// The enhanced components of a detail, found through the page extension of its class (the agency's own columns of a
    /// record, Agency.Start.RecordExtra): what the detail copy copies.
    /// </summary>
    public class DetailCopyTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public DetailCopyTests(AgencySite site)
        {
            m_Site = site;
            File.WriteAllText(Path.Combine(site.Folder, "Config", "AgencyPersonalization.config"),
                "<AGENCYPERSONALIZATION><EXTCLASSES><NAMESPACE name='Agency.StartApplet'><EXTCLASS name='RecordExtras' parmonk='Welririx.Start.Record' " +
                "childmonk='Agency.Start.RecordExtra' plinkprop='RecordKey' clinkprop='RecordKey' parentcomplistid='Record' /></NAMESPACE></EXTCLASSES><PAGELINKS /></AGENCYPERSONALIZATION>");
        }

        private static IComponent Record(int key)
        {
            IComponent record = ServerApplication.NewComponent("Welririx.Start.Record", UserSecurityService.CurrentUser);
            record.PrimaryKey = key;
            record.LoadByKey().Assert();
            return record;
        }

        [Fact]
        public void A_details_enhanced_component_is_found_through_the_page_extension_of_its_class()
        {
            string found = SignedIn(() =>
            {
                Clerk();
                ArrayList comps;
                Result result = new CopyEnhancedCompDetails(null).GetEnhancedCompFromDetail(out comps, Record(1), "Agency.StartApplet.RecordExtras");
                return result + "|" + comps.Count + "|" + (comps.Count > 0 ? ((IComponent)comps[0]).GetProperty("INSPECTOR") : null);
            });
            Assert.Equal(Result.Success + "|1|Pat Inspector", found);
        }

        private string SignedIn(System.Func<string> work)
        {
            return ServerControls.Tests.AssetManagement.SignedIn.In(m_Site, work);
        }

        /// <summary>In the site's request: the clerk signed in.</summary>
        private static void Clerk()
        {
            AgencySite.SignIn();
            UserSecurityService.EnterUserSecurityContext(AgencySite.Clerk());
        }
    }
}
