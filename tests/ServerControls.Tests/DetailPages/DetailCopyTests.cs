/*
 * Copies the details of saved application 1, with their extra columns, into the details of a new
 * application of type 1 through CopyEnhancedCompDetails. It then saves the application and its
 * details and checks the detail rows joined with their extra rows. All of it runs signed in as the
 * clerk in the shared AgencySite fixture. Applications above key 1 are deleted after the rows are
 * read, so the next run again starts from application 1 alone.
 */
using System;
using System.Data;
using System.Linq;
using ServerControls.Tests.Agency;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Security;
using Welririx.UI.Web;
using Welririx.UI.Web.DetailPages;
using Xunit;

namespace ServerControls.Tests.DetailPages
{
    /// <summary>
    /// The start details of a new planning application, copied from an application's details with their extended data:
    /// the enhanced components of a detail, found through the page extension of its class (the agency's own columns of
    /// a detail, Agency.Planning.ApplicationDetailExtra, as web/Config/AgencyPersonalization.config names it).
    /// </summary>
    public class DetailCopyTests : IClassFixture<AgencySite>
    {
        /// <summary>
        /// The fixture is kept so that SignedIn can run each test's work inside this site.
        /// </summary>
        private readonly AgencySite m_Site;

        public DetailCopyTests(AgencySite site)
        {
            m_Site = site;
        }

        [Fact]
        public void A_new_application_starts_with_its_types_start_details_holding_a_copy_of_the_extended_data_of_the_source_details_and_they_are_saved()
        {
            // The work returns one string that carries the save outcome and the stored rows out of
            // the signed-in scope, and a single Assert.Equal compares it.
            string saved = SignedIn(() =>
            {
                Clerk();
                IAccessUser user = UserSecurityService.CurrentUser;
                IComponent source = ServerApplication.NewComponent("Welririx.CDR.Planning.Application", user);
                source.PrimaryKey = 1;
                source.LoadByKey().Assert();
                IComponent application = ServerApplication.NewComponent("Welririx.CDR.Planning.Application", user);
                // The application type is set before the detail collection is read and filled; the
                // expected rows show the new application getting detail types 1 and 2.
                application.SetProperty("ApplicationType", 1).Assert();
                var details = (IComponentCollection)application.GetProperty("ApplicationDetailCollection");
                MethodSet applet = null;
                // The copy helper takes a VisualApplet, so an InfoViewerApplet is created by its
                // type name through MethodSet.
                MethodSet.CreateInstance(new Context(null, typeof(InfoViewerApplet).FullName, user), ref applet).Assert();

                Result result = new CopyEnhancedCompDetails((VisualApplet)applet).CopyStartDetails<ApplicationDetailTypes>(details,
                    (IComponentCollection)source.GetProperty("ApplicationDetailCollection"), true);
                // Saved as a new application is: the application, then its details.
                if (result.IsSuccess) result = application.Add();
                // Each save runs only if the step before it succeeded, so result holds the first
                // failure and the rows are still read and cleaned up.
                if (result.IsSuccess) result = details.Add();

                DataSet rows;
                // The LEFT JOIN keeps details that have no extra row, and a null column prints as
                // empty text: type 2's missing HEIGHTLIMIT shows as "1:2::Surveyed…".
                DataServices.ExecSQL(user.GetProvider(), "SELECT d.APPLICATIONKEY, d.APPLICATIONDETAILTYPE, e.HEIGHTLIMIT, e.NOTE FROM PLANNING.APPLICATIONDETAIL d " +
                    "LEFT JOIN PLANNING.APPLICATIONDETAILEXTRA e ON e.APPLICATIONDETAILKEY = d.APPLICATIONDETAILKEY ORDER BY d.APPLICATIONDETAILKEY", null, out rows).Assert();
                DataServices.ExecSQLNonSelect(user.GetProvider(), "DELETE FROM PLANNING.APPLICATION WHERE APPLICATIONKEY > 1", null).Assert();
                // Keys above 1 print as "new", so the check does not depend on the key the new
                // application got; a row (7, 1, 6, "Rear fence only") prints as "new:1:6:Rear
                // fence only".
                return (result.IsSuccess ? "saved" : result.ToString()) + "|" + string.Join(";", rows.Tables[0].Rows.Cast<DataRow>().Select(r => (Convert.ToInt32(r[0]) > 1 ? "new" : "1") + ":" + r[1] + ":" + r[2] + ":" + r[3]));
            });
            // The source's two details come back unchanged, followed by the two copies with the
            // same detail types and extra values.
            Assert.Equal("saved|1:1:6:Rear fence only;1:2::Surveyed by the owner;new:1:6:Rear fence only;new:2::Surveyed by the owner", saved);
        }

        private string SignedIn(System.Func<string> work)
        {
            return ServerControls.Tests.AssetManagement.SignedIn.In(m_Site, work);
        }

        /// <summary>In the site's request: the clerk signed in.</summary>
        private static void Clerk()
        {
            // The site's request is signed in first, and only then is the clerk entered as the
            // security context.
            AgencySite.SignIn();
            UserSecurityService.EnterUserSecurityContext(AgencySite.Clerk());
        }
    }

    /// <summary>The detail types of planning applications.</summary>
    public class ApplicationDetailTypes : ComponentCollection
    {
        public override Result Initialize(string moniker, IAccessUser user, CDBProvider provider)
        {
            // The moniker it is given is ignored, and the collection always initializes as the
            // planning detail type collection, whatever moniker the generic copy passes.
            return base.Initialize("Welririx.CDR.Planning.ApplicationDetailTypeCollection", user, provider);
        }
    }
}
