/*
 * Drives AttachmentService, AttachmentsCtl and the attachment commands directly, outside a site,
 * against the seeded records. The constructor initialises the application, builds a request
 * context with a session, signs in user 1 and copies the document provider into the web bin
 * folder. Each test then renders the page's commands to script text and checks it. Tests that
 * insert an attachment leave its key in m_Attachment, so Dispose deletes the attachment and its
 * link, and clears the request context.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Security;
using Record = Welririx.Start.Record;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ServerControls.Tests.Attachments
{
    /// <summary>The attachments of the start's records (db/seed.sql): record 3 has application.txt (Documents), garage.png
    /// (Photos, no delete right) and objection.txt (Restricted, not viewable); its EDMS documents lie in web/EDMS.</summary>
    public class AttachmentsTests : IDisposable
    {
        /// <summary>
        /// Found once per test run by walking up from the test output folder.
        /// </summary>
        private static readonly string s_Web = FindWeb();
        private readonly IAccessUser m_User;
        private readonly CDBProvider m_Provider;
        private readonly Welririx.UI.Web.Controls.Page m_Page;
        /// <summary>
        /// Zero means no attachment was inserted, so Dispose has nothing to delete.
        /// </summary>
        private int m_Attachment;

        public AttachmentsTests()
        {
            ServerApplication.Initialize(s_Web);
            ServerApplication.GetProvider("Welririx", out m_Provider).Assert();
            // Made outside a request: under one, the page reads the settings of the (absent) web application.
            m_Page = new Welririx.UI.Web.Controls.Page();
            // A request context of its own gives the service a session and Items to use. It is set
            // as current only after the page exists, as the comment above explains.
            var context = new HttpContext(new HttpRequest("Default.aspx", "http://127.0.0.1:8080/Default.aspx", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s1", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            // User 1 is the clerk; entering its security context makes the access checks run as
            // that user.
            ServerApplication.NewUserComponent(m_Provider, out m_User).Assert();
            m_User.UserKey = 1;
            m_User.LoadByKey().Assert();
            UserSecurityService.EnterUserSecurityContext(m_User);
            // The configured provider assembly is bin/EdmsProvider.dll of the application.
            Directory.CreateDirectory(Path.Combine(s_Web, "bin"));
            // The copy overwrites on every run, so a stale provider assembly is replaced.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EdmsProvider.dll"), Path.Combine(s_Web, "bin", "EdmsProvider.dll"), true);
        }

        public void Dispose()
        {
            // The link row is deleted before the attachment row it refers to.
            if (m_Attachment != 0)
                DataServices.ExecSQLNonSelect(m_Provider, "DELETE FROM START.RECORDATTACHMENT WHERE ATTACHMENTKEY = @a; DELETE FROM CORE.ATTACHMENT WHERE ATTACHMENTKEY = @a",
                    new DBParameterCollection { new DBParameter("@a", m_Attachment) });
            HttpContext.Current = null;
        }

        private static string FindWeb()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "web", "Config", "SysConfig.config"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "web");
        }

        private Record LoadRecord(int key)
        {
            var record = (Record)ServerApplication.NewComponent("Welririx.Start.Record", m_User);
            record.PrimaryKey = key;
            record.LoadByKey().Assert();
            return record;
        }

        /// <summary>A new attachment of the Documents catalog linked to record 2.</summary>
        private int LinkNewAttachment()
        {
            object key;
            // The insert returns the new key, which is stored at once so that Dispose can clean up
            // even if the link insert fails.
            DataServices.ExecSQLScalar(m_Provider, "INSERT INTO CORE.ATTACHMENT (ATTACHMENTSCATALOGKEY, ATTACHMENTID) VALUES (1, 'complaint.txt') RETURNING ATTACHMENTKEY",
                new DBParameterCollection(), out key).Assert();
            m_Attachment = Convert.ToInt32(key);
            DataServices.ExecSQLNonSelect(m_Provider, "INSERT INTO START.RECORDATTACHMENT (RECORDKEY, ATTACHMENTKEY) VALUES (2, @a)",
                new DBParameterCollection { new DBParameter("@a", m_Attachment) }).Assert();
            return m_Attachment;
        }

        /// <summary>The ITEM that the attachments control posts with a rule.</summary>
        private static string Posted(string key)
        {
            // The val attribute carries the parent record's key; passing "" simulates a parent
            // with no saved key.
            return "<DATA><ITEM name=\"ATTACH\" isAttachments=\"true\" monk=\"Welririx.Start.RecordAttachments\" keytype=\"System.Int32\" val=\"" + key +
                   "\" appid=\"A1\" imagetype=\"Png\" bind=\"Record.Attachments\" /></DATA>";
        }

        /// <summary>
        /// Without the component list the id is read as a property of the record; with it the id is
        /// looked up by name, such as "Record".
        /// </summary>
        private static Func<string, bool, IComponent> Components(Record record)
        {
            var list = new ComponentList(record.UserInfo);
            list.Add(record, "Record");
            // As VisualApplet passes them: a component property, or a component of the applet's list.
            return (id, useCompList) => !useCompList ? (IComponent)record.GetProperty(id) : list.GetByID(id);
        }

        private static string Script(IWelririxPage page)
        {
            var text = new StringWriter();
            // Only the attachment and script commands are rendered, so other queued commands stay
            // out of the text.
            foreach (Command command in page.Commands.Items.Where(c => c is CmdAddAttachments || c is CmdRenderScript))
                command.RenderControl(new HtmlTextWriter(text));
            return text.ToString();
        }

        [Fact]
        public void DisplayAttachments_sends_the_attachments_the_user_may_view()
        {
            Record record = LoadRecord(3);
            var page = m_Page;

            // The record's attachment links are passed as both of the service's collection
            // arguments.
            new AttachmentService().DisplayAttachments("A1", "ATTACH", "Png", record.Attachments, record.Attachments, page).Assert();

            string script = Script(page);
            Assert.Contains("temp.addAttachment(\"1\",\"1\",\"application.txt\",\"/welririx/Attachments/Documents/Thumbnails/1_application.txt.thumb.png\",\"The application form\",\"0\",\"Welririx.Core.Attachments.AttachmentsCatalog\",\"1\");", script);
            Assert.Contains("temp.addAttachment(\"2\",\"2\",\"garage.png\",\"/welririx/Attachments/Photos/Thumbnails/2_garage.png.thumb.png\",\"The garage from the street\",\"1\",\"Welririx.Core.Attachments.AttachmentsCatalog\",\"0\");", script);
            // Record 3 also has objection.txt, but its catalog is not viewable, so it is never
            // sent.
            Assert.DoesNotContain("objection.txt", script);
            Assert.Contains("temp.parentkey = \"3\";", script);
            // Without the inquiry flag no documents are fetched from the document provider.
            Assert.DoesNotContain("addEDMSDocument", script);
        }

        [Fact]
        public void An_attachment_without_a_thumbnail_gets_one_when_shown()
        {
            int key = LinkNewAttachment();
            // The expected name is the attachment key, an underscore, the file name and
            // ".thumb.png", as in the seeded thumbnails.
            string thumbnail = Path.Combine(s_Web, "Attachments", "Documents", "Thumbnails", key + "_complaint.txt.thumb.png");
            try
            {
                Record record = LoadRecord(2);
                new AttachmentService().DisplayAttachments("A1", "ATTACH", "Png", record.Attachments, record.Attachments, m_Page).Assert();

                Assert.True(File.Exists(thumbnail));
                object saved;
                DataServices.ExecSQLScalar(m_Provider, "SELECT THUMBFILE FROM CORE.ATTACHMENT WHERE ATTACHMENTKEY = @a",
                    new DBParameterCollection { new DBParameter("@a", key) }, out saved).Assert();
                // The generated file name is also saved on the attachment row, so later displays
                // find it.
                Assert.Equal(key + "_complaint.txt.thumb.png", saved);
            }
            finally
            {
                // Removed even when an assertion fails, so later runs start with no thumbnail.
                File.Delete(thumbnail);
            }
        }

        [Fact]
        public void After_an_inquiry_the_documents_of_the_record_come_from_the_document_provider()
        {
            Record record = LoadRecord(3);
            var page = m_Page;
            // This item in the current request turns on the document provider inquiry for the
            // display call.
            HttpContext.Current.Items["TriggerAttachmentEDMSInquire"] = true;

            new AttachmentService().DisplayAttachments("A1", "ATTACH", "Png", record.Attachments, record.Attachments, page).Assert();

            string script = Script(page);
            // The groups are the document id, the file name and a 0-or-1 flag; the regex also
            // fixes the applet id "A1" and the trailing "1".
            var documents = Regex.Matches(script, "temp.addEDMSDocument\\(\"A1\",\"([^\"]*)\",\"([^\"]*)\",\"([^\"]*)\",\"([01])\",\"1\"\\)").Cast<Match>().ToList();
            Assert.Equal(new[] { "site-plan.png", "survey.txt" }, documents.Select(m => m.Groups[3].Value));
            Assert.Equal(new[] { "1", "0" }, documents.Select(m => m.Groups[4].Value));
            // The id-to-URI map for applet "A1" resolves the second document's id to its provider
            // URI and MIME type.
            var survey = new CmdAttachmentsIdToUriMap("A1").Get(new Guid(documents[1].Groups[2].Value));
            Assert.Equal("/EDMS/Welririx.Start.Record/3/survey.txt", survey.Uri);
            Assert.Equal("text/plain", survey.MimeType);
            Assert.Contains("temp.parentkey = \"3\";", script);
        }

        [Fact]
        public void DeleteAttachment_deletes_the_link_and_drops_it_from_the_bound_links()
        {
            int key = LinkNewAttachment();
            Record record = LoadRecord(2);
            // Record 2 has one seeded attachment plus the one linked above, which makes two.
            Assert.Equal(2, record.Attachments.Count);
            var page = m_Page;

            // The posted parent key "2" and the key type System.Int32 make the service delete the
            // saved link.
            new AttachmentService().DeleteAttachment("ATTACH", Posted("2"), page, Components(record), key.ToString(), "System.Int32").Assert();

            Assert.Single(record.Attachments);
            // The remaining link is the seeded attachment 4, so the new link is the one that was
            // removed.
            Assert.Equal(4, ((Welririx.Core.Attachments.IAttachmentLink)record.Attachments[0]).Attachment.AttachmentKey);
            Assert.Single(LoadRecord(2).Attachments);
            object found;
            // The attachment row itself still exists: only the link was deleted.
            Assert.True(DataServices.ExecSQLScalar(m_Provider, "SELECT 1 FROM CORE.ATTACHMENT WHERE ATTACHMENTKEY = @a",
                new DBParameterCollection { new DBParameter("@a", key) }, out found).IsSuccess && found != null);
        }

        [Fact]
        public void DeleteAttachment_without_a_saved_key_only_removes_it_from_the_page()
        {
            int key = LinkNewAttachment();
            Record record = LoadRecord(2);
            var page = m_Page;

            // The empty posted key means the parent is not treated as saved, so the service only
            // queues a removal on the page.
            new AttachmentService().DeleteAttachment("ATTACH", Posted(""), page, Components(record), key.ToString(), "System.String").Assert();

            Assert.Contains("temp.removeAttachment(\"" + key + "\");", Script(page));
            Assert.Single(record.Attachments);
            // A fresh load still finds both links, which proves nothing was deleted from the
            // database.
            Assert.Equal(2, LoadRecord(2).Attachments.Count);
        }

        [Fact]
        public void The_inquire_button_names_the_one_document_catalog()
        {
            var control = new AttachmentsCtl();

            // Record 3's attachment links are assigned directly, in place of a bind, so the
            // inquire properties are worked out from them.
            control.src = LoadRecord(3).Attachments;

            Assert.True(control.InquireButtonVisible);
            Assert.True(control.InquireButtonEnabled);
            Assert.Equal("Search for documents in Plans", control.InquireToolTip);
        }

        [Fact]
        public void A_download_leaves_the_file_in_the_session_for_the_download_page()
        {
            byte[] data = { 1, 2, 3 };
            var download = new CmdDownloadAttachment { FileName = "site plan.png", ContentType = "image/png", Data = data, ShowOpenSaveDialog = true };

            // The script escapes slashes as "\/", and they are unescaped here so the URL regex can
            // match.
            string script = download.Script.Replace("\\/", "/");

            // The second group captures the session key under which the command stored the file's
            // bytes.
            Match url = Regex.Match(script, "instance.frames.downloadFrame.location.href = '(/Core/DownloadAttachment/Download.aspx\\?contentType=image%2Fpng&sessionKey=([^&]+)&showOpenDialog=True&fileName=site%20plan.png)';");
            Assert.True(url.Success, script);
            // The very same array instance is in the session, so the download page reads exactly
            // what was given.
            Assert.Same(data, HttpContext.Current.Session[url.Groups[2].Value]);
        }

        [Fact]
        public void Collapsing_toggles_the_attachments_control()
        {
            var text = new StringWriter();

            new CmdCollapseExpandAttachments("ATTACH").RenderControl(new HtmlTextWriter(text));

            // The command renders a single call that finds the control by id and type and toggles
            // it.
            Assert.Equal("cview.getControl(\"ATTACH\", \"ipsAttachment\").toggleExpandCollapse();", text.ToString());
        }
    }
}
