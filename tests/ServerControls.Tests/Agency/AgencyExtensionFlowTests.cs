/*
 * Tests agency extensions of the record page through the fixture site. RecordTestApplet is
 * Record.aspx's applet: it loads record 1 as "Record" and, by query flags, adds detail pages or
 * swaps the page's first extension into NAME's place. AgencyExtensionFlowTests generates the
 * RecordExtras extension with Generate inside the site's domain, fetches the page through
 * RecordPage and deletes the link. DetailPageTests reuses Generate but shows the extension only
 * through a START.RECORDDETAILPAGE row, and ContextPublishingTests switches context publishing on
 * and checks the posted message. Each class gets its own site copy but all use one database, so
 * added rows and links are deleted again.
 */
using System;
using System.IO;
using System.Web;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Agency;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.DetailPages;
using Xunit;

namespace ServerControls.Tests.Agency
{
    /// <summary>
    /// The record page's applet: the seeded record 1 under the id "Record"; its detail pages when asked (details=1), and
    /// its page's first extension swapped into the name's place when asked (swap=1).
    /// </summary>
    public class RecordTestApplet : VisualApplet
    {
        /// <summary>
        /// Each step runs only while result is a success; a failure is returned in place of the
        /// base load.
        /// </summary>
        protected override Result InitialLoad()
        {
            IComponent record = ServerApplication.NewComponent("Welririx.Start.Record", CurrentUser);
            record.PrimaryKey = 1;
            Result result = record.LoadByKey();
            if (result.IsSuccess) CompList.Add(record, "Record");
            // With details=1, record 1's detail pages are read through RecordDetailPages and added
            // to the page's form.
            if (result.IsSuccess && HttpContext.Current.Request.QueryString["details"] == "1")
                result = new RecordDetails(this).Add<RecordDetailPages>(record, "Record.aspx", ((System.Web.UI.Page)Page).Form, false);
            AgencyPageExtensionColl extensions;
            // The assignment inside the condition keeps a failed lookup's Result in result, so it
            // is returned from InitialLoad.
            if (result.IsSuccess && HttpContext.Current.Request.QueryString["swap"] == "1" &&
                (result = ServerApplication.GetPageExtensionCollection("Tests.Agency", "RecordTestApplet", "Record.aspx", out extensions)).IsSuccess)
                result = ServerControlUtils.SwapPageExtension((AgencyPageExtension)extensions.List[0], VContext, "NAME");
            return result.HasFailed ? result : base.InitialLoad();
        }
    }

    public class RecordDetails : DetailPageLoadBase
    {
        public RecordDetails(VisualApplet applet) : base(applet) { }
    }

    /// <summary>The rows of START.RECORDDETAILPAGE.</summary>
    public class RecordDetailPages : ComponentCollection
    {
        /// <summary>
        /// Ignores the moniker passed in and initializes with the record detail page collection's
        /// moniker.
        /// </summary>
        public override Result Initialize(string moniker, IAccessUser user, CDBProvider provider)
        {
            return base.Initialize("Welririx.Start.RecordDetailPageCollection", user, provider);
        }
    }

    /// <summary>
    /// The agency extension of a seeded record (Agency.Start.RecordExtra) through the generators, the compiler, the
    /// record's page and the deletion; detail pages; context publishing to ControlCommandListener.
    /// </summary>
    public class AgencyExtensionFlowTests : IClassFixture<AgencySite>
    {
        /// <summary>
        /// One bound EditBox whose id NAME is the control the swap=1 case replaces.
        /// </summary>
        internal const string Page =
            "<%@ Page Language=\"C#\" Inherits=\"Welririx.UI.Web.Controls.Page\" %>\n" +
            "<%@ Register TagPrefix=\"hwc\" Namespace=\"Welririx.UI.Web.Controls\" Assembly=\"ServerControls\" %>\n" +
            "<html><body><form id=\"Form1\" runat=\"server\">\n" +
            "<hwc:EditBox id=\"NAME\" runat=\"server\" Bind=\"Record.Name\" LabelText=\"Name\" style=\"position:absolute;left:10px;top:10px\" />\n" +
            "</form></body></html>\n";
        /// <summary>
        /// Query part naming the applet, sent to Open.aspx and again to Record.aspx.
        /// </summary>
        internal const string Monk = "monk=ServerControls.Tests.Agency.RecordTestApplet";
        private readonly AgencySite m_Site;

        public AgencyExtensionFlowTests(AgencySite site)
        {
            m_Site = site;
            File.WriteAllText(Path.Combine(site.Folder, "Record.aspx"), Page);
        }

        /// <summary>The record page of a new applet instance, as the site serves it.</summary>
        internal static string RecordPage(AgencySite site, string query)
        {
            // Two requests in one cookie session: Open.aspx's answer becomes the apid, then
            // Record.aspx is fetched for that instance with the extra query appended.
            return site.Get("Record.aspx", Monk + "&apid=" + site.Get("Open.aspx", Monk) + query);
        }

        /// <summary>
        /// Reads a start.recordextra column's key from the metadata by its lower-case name, for the
        /// generator's column document.
        /// </summary>
        private static object ColumnKey(string name)
        {
            object key;
            DataServices.ExecSQLScalar(AgencySite.Clerk().UsersDefaultProvider, "SELECT COLUMNKEY FROM METADATA.DBCOLUMN WHERE TABLENAME = 'start.recordextra' AND NAME = @name",
                new DBParameterCollection { new DBParameter("@name", name) }, out key).Assert();
            return key;
        }

        /// <summary>Generates the extension RecordExtras of the record page: its applet, then its control of the record extra's columns.</summary>
        internal static Result Generate()
        {
            // The clerk is put into the request's session before any generation; the page object
            // is a fresh one.
            AgencySite.SignIn();
            IWelririxPage page = new Welririx.UI.Web.Controls.Page();
            var generator = new ComponentLinkGenerator("Welririx.Start.Record", "Agency.Start.RecordExtra", "RecordKey", "RecordKey");
            // The applet is generated first and its failure ends Generate. The column document
            // below is set only after that, and saving the control uses it.
            Result result = generator.CreateEnhAgencyApplet("RecordExtras", "Inspection", typeof(RecordTestApplet).FullName, "Record", new BusObjPageItem("Record.aspx"), page);
            if (result.HasFailed) return result;
            generator.ControlGenerator.UserContDoc =
                "<FAMILIES><FAMILY name='Start'><TABLES><TABLE name='RecordExtra'><COLUMNS>" +
                "<COLUMN name='Inspector' key='" + ColumnKey("inspector") + "' type='Edit Box' />" +
                "<COLUMN name='Priority' key='" + ColumnKey("priority") + "' type='Edit Box' />" +
                "</COLUMNS></TABLE></TABLES></FAMILY></FAMILIES>";
            return generator.SaveUserContExtension(page);
        }

        [Fact]
        public void An_extension_of_a_record_is_generated_compiled_shown_on_its_page_and_deleted()
        {
            // On failure the Result text comes back and serves as the assertion message when the
            // files are missing.
            string generated = m_Site.Run(() =>
            {
                Result result = Generate();
                Type applet;
                AgencyPageExtensionColl coll;
                if (result.IsSuccess) result = ServerApplication.GetPageExtensionCollection("Tests.Agency", "RecordTestApplet", "Record.aspx", out coll);
                // Resolving the generated applet's type checks that it was compiled and can be
                // loaded.
                if (result.IsSuccess) result = ServerApplication.GetType("Agency.StartApplet.RecordExtras", out applet);
                return result.ToString();
            });
            Assert.True(File.Exists(Path.Combine(m_Site.Folder, "Agency", "bin", "Agency_StartApplet_RecordExtras1.dll")), generated);
            Assert.True(File.Exists(Path.Combine(m_Site.Folder, "Agency", "Agency_StartApplet_RecordExtrasControl.ascx")), generated);

            // The page is expected to show the extension's control with the seeded inspector's
            // name.
            string html = RecordPage(m_Site, "");
            Assert.Contains("AgencyUCC_RecordExtras_1", html);
            Assert.Contains("EBRecordExtra_Inspector", html);
            Assert.Contains("Pat Inspector", html);
            // With swap=1 the extension's ids carry the swapped-content prefix, nested in NAME's
            // place.
            html = RecordPage(m_Site, "&swap=1");
            Assert.Contains("SwappedContent_Agency_StartApplet_RecordExtras", html);
            Assert.Contains("SwappedContent_Agency_StartApplet_RecordExtras_Content_EBRecordExtra_Inspector", html);

            // After the link is deleted, the assembly and the generated source are gone and the
            // page no longer shows the extension.
            string deleted = m_Site.Run(() =>
                AgencyCompLinkManager.DeleteComponentLink("Agency.StartApplet.RecordExtras", "Tests.Agency", "RecordTestApplet", "Record.aspx").ToString());
            Assert.False(File.Exists(Path.Combine(m_Site.Folder, "Agency", "bin", "Agency_StartApplet_RecordExtras1.dll")), deleted);
            Assert.False(File.Exists(Path.Combine(m_Site.Folder, "Agency", "Agency_StartApplet_RecordExtras.cs")), deleted);
            Assert.DoesNotContain("AgencyUCC_RecordExtras", RecordPage(m_Site, ""));
        }
    }

    public class DetailPageTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public DetailPageTests(AgencySite site)
        {
            m_Site = site;
            File.WriteAllText(Path.Combine(site.Folder, "Record.aspx"), AgencyExtensionFlowTests.Page);
        }

        [Fact]
        public void A_detail_page_adds_the_extension_of_its_class()
        {
            string generated = m_Site.Run(() =>
            {
                Result result = AgencyExtensionFlowTests.Generate();
                IAccessUser user = AgencySite.Clerk();
                if (result.IsSuccess)
                    result = AgencyCompLinkManager.DeleteComponentLink("Agency.StartApplet.RecordExtras", "Tests.Agency", "RecordTestApplet", "Record.aspx", false);
                // A detail page row naming the generated class makes the extension appear only
                // when details=1.
                DataServices.ExecSQLNonSelect(user.UsersDefaultProvider,
                    "INSERT INTO START.RECORDDETAILPAGE (CLASSNAME, TITLE, DISPLAYORDER) VALUES ('Agency.StartApplet.RecordExtras', 'Inspection details', 1)", null).Assert();
                return result.ToString();
            });
            try
            {
                Assert.DoesNotContain("AgencyUCC_RecordExtras", AgencyExtensionFlowTests.RecordPage(m_Site, ""));
                string html = AgencyExtensionFlowTests.RecordPage(m_Site, "&details=1");
                Assert.Contains("AgencyUCC_RecordExtras_1", html);
                Assert.Contains("Pat Inspector", html);
            }
            finally
            {
                // Empties START.RECORDDETAILPAGE and deletes the class's files even when an
                // assertion fails.
                m_Site.Run(() =>
                {
                    DataServices.ExecSQLNonSelect(AgencySite.Clerk().UsersDefaultProvider, "DELETE FROM START.RECORDDETAILPAGE", null).Assert();
                    return AgencyCompLinkManager.DeleteAgencyClassAndFiles("Agency.StartApplet", "RecordExtras").ToString();
                });
            }
        }
    }

    public class ContextPublishingTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public ContextPublishingTests(AgencySite site)
        {
            m_Site = site;
        }

        [Fact]
        public void A_published_context_message_queues_its_script_on_the_page()
        {
            File.WriteAllText(Path.Combine(m_Site.Folder, "Record.aspx"), AgencyExtensionFlowTests.Page);
            string sysConfig = Path.Combine(m_Site.Folder, "Config", "SysConfig.config");
            // Switched on by text replacement, so the flag must be written exactly as
            // contextpublishing="false" or nothing changes.
            File.WriteAllText(sysConfig, File.ReadAllText(sysConfig).Replace("contextpublishing=\"false\"", "contextpublishing=\"true\""));
            // One message: on RecordTestApplet's InitialLoad, the component list's Record is
            // published.
            File.WriteAllText(Path.Combine(m_Site.Folder, "Config", "ContextPublishing.config"),
                "<CONTEXTPUBLISHING><MESSAGE event='InitialLoad' complist='Record'><APPLET moniker='ServerControls.Tests.Agency.RecordTestApplet' /></MESSAGE></CONTEXTPUBLISHING>");

            string html = AgencyExtensionFlowTests.RecordPage(m_Site, "");

            // The noun is the record's moniker and bodId its key, 1.
            Assert.Contains("window.parent.postMessage({\"trigger\":\"ContextPublish\",\"verb\":\"Publish\",\"noun\":\"Welririx.Start.Record\"", html);
            Assert.Contains("\"bodId\":\"1\"", html);
        }
    }
}
