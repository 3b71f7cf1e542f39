/*
 * Serves a record page through the site and checks the attachments bag that the page renders. The
 * applet loads record 3 into its component list as "Record", and the page binds AttachmentsCtl to
 * that record's attachments. Access ids give the clerk view and add rights but not delete.
 */
using System.IO;
using ServerControls.Tests.Agency;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Xunit;

namespace ServerControls.Tests.Attachments
{
    /// <summary>A record page's applet: the seeded record 3 under the id "Record".</summary>
    public class AttachmentsTestApplet : VisualApplet
    {
        protected override Result InitialLoad()
        {
            // The loaded record is added only on success; a failed load is returned instead of the
            // base load.
            IComponent record = ServerApplication.NewComponent("Welririx.Start.Record", CurrentUser);
            record.PrimaryKey = 3;
            Result result = record.LoadByKey();
            if (result.IsSuccess) CompList.Add(record, "Record");
            return result.HasFailed ? result : base.InitialLoad();
        }
    }

    /// <summary>A record page with an attachments control bound to the record's attachments (deleting needs a right the clerk lacks).</summary>
    public class AttachmentsPageTests : IClassFixture<AgencySite>
    {
        /// <summary>
        /// DeleteAccessId 1099 is a right the clerk lacks, which is why the bag shows canDelete
        /// false.
        /// </summary>
        private const string Page =
            "<%@ Page Language=\"C#\" Inherits=\"Welririx.UI.Web.Controls.Page\" %>\n" +
            "<%@ Register TagPrefix=\"hwc\" Namespace=\"Welririx.UI.Web.Controls\" Assembly=\"ServerControls\" %>\n" +
            "<html><body><form id=\"Form1\" runat=\"server\">\n" +
            "<hwc:AttachmentsCtl id=\"ATTACH\" runat=\"server\" Bind=\"Record.Attachments\" ViewAccessId=\"1010\" AddAccessId=\"1010\" DeleteAccessId=\"1099\" " +
            "style=\"position:absolute;left:10px;top:40px\" />\n" +
            "</form></body></html>\n";
        private readonly AgencySite m_Site;

        public AttachmentsPageTests(AgencySite site)
        {
            m_Site = site;
            // Every test class instance rewrites the page into the shared site folder, so the file
            // always matches this markup.
            File.WriteAllText(Path.Combine(site.Folder, "Record.aspx"), Page);
        }

        [Fact]
        public void The_record_page_shows_the_attachments_the_clerk_may_view()
        {
            const string monk = "monk=ServerControls.Tests.Attachments.AttachmentsTestApplet";
            // Open.aspx is requested first with the applet's moniker. Its response is passed as
            // apid when the record page is requested.
            string html = m_Site.Get("Record.aspx", monk + "&apid=" + m_Site.Get("Open.aspx", monk));

            Assert.Contains("ipsAttachment", html);
            Assert.Contains("'parentKey': \"3\",'parent': \"Welririx.Start.RecordAttachments\",'keyType': \"System.Int32\"", html);
            Assert.Contains("'canAdd': true,'canView': true,'canDelete': false,'inquireToolTip': \"Search for documents in Plans\"", html);
            Assert.Contains("'filename': \"application.txt\"", html);
            // The thumbnail URL combines the attachment key and the file name under the catalog's
            // Thumbnails folder.
            Assert.Contains("'filename': \"garage.png\",'thumbnailUrl': \"/welririx/Attachments/Photos/Thumbnails/2_garage.png.thumb.png\"", html);
            // The restricted attachment is not viewable by the clerk, so it must not appear
            // anywhere on the page.
            Assert.DoesNotContain("objection.txt", html);
        }
    }
}
