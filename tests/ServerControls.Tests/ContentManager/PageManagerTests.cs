/*
 * Exercises PageManager on copies of Record.aspx. Each test loads a copy with LoadAS_X, merges a
 * change set and saves. It then checks the page file, the files kept beside it (.backup, .changes,
 * .temp, .temp.changes) and the markup sent to the editor. Results are joined into one string
 * inside m_Site.Run and compared with a single expected value.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Web.UI;
using ServerControls.Tests.Agency;
using Welririx.Core;
using Welririx.Core.ContentManager;
using Welririx.UI.Web.ContentManager;
using Xunit;
using WelririxPage = Welririx.UI.Web.Controls.Page;

namespace ServerControls.Tests.ContentManager
{
    /// <summary>The content manager's engine on copies of the start's Record.aspx, in a site over a copy of web/.</summary>
    public class PageManagerTests : IClassFixture<AgencySite>
    {
        /// <summary>The editor's change set: NAME, inside RecordGroup, moved down and relabelled.</summary>
        private const string Move = "<CHANGES><CHANGE><PROPERTIES oldId='RecordGroup'>" +
            "<PROPERTIES oldId='NAME' newId='NAME' Top='45px' LabelText='Full name' /></PROPERTIES></CHANGE></CHANGES>";

        private readonly AgencySite m_Site;

        public PageManagerTests(AgencySite site)
        {
            m_Site = site;
        }

        /// <summary>A fresh copy of the start's Record.aspx in the site's folder, under the name given.</summary>
        private static string Copy(string name)
        {
            string file = Path.Combine(ServerApplication.Path, name);
            // Removes every file named after the copy plus a further extension, such as
            // RoundTrip.aspx.backup or RoundTrip.aspx.changes, that an earlier run left on the
            // shared site. Without this, the checks on saved state would see stale companion
            // files.
            foreach (string old in Directory.GetFiles(ServerApplication.Path, name + ".*")) File.Delete(old);
            File.Copy(Path.Combine(ServerApplication.Path, "Record.aspx"), file, true);
            return file;
        }

        /// <summary>The page as the editor is sent it (the navigation bar aside), less the ids made up for elements that have none.</summary>
        private static string Editor(string file, string changes)
        {
            var page = new WelririxPage();
            var manager = new PageManager(page, false);
            manager.LoadAS_X(page, file).Assert();
            if (changes != null) manager.MergeChanges(changes).Assert();
            var text = new StringWriter();
            var writer = new HtmlTextWriter(text);
            foreach (Control control in page.Controls) control.RenderControl(writer);
            // Ids made up for elements without one differ on each load. Stripping them lets two
            // renders of the same markup compare equal as strings.
            return Regex.Replace(text.ToString(), "REMOVETHIS__[0-9a-f-]+", "");
        }

        private static string Tag(string markup, string id)
        {
            // Returns the first opening tag that carries this id attribute, ignoring case, or an
            // empty string when no tag has it.
            return Regex.Match(markup, "<[^<>]*id=\"" + id + "\"[^<>]*>", RegexOptions.IgnoreCase).Value;
        }

        [Fact]
        public void A_saved_page_holds_the_merged_change_and_all_it_had()
        {
            string seen = m_Site.Run(() =>
            {
                string file = Copy("RoundTrip.aspx"), original = File.ReadAllText(file);
                var page = new WelririxPage();
                var manager = new PageManager(page, false);
                manager.LoadAS_X(page, file).Assert();
                manager.MergeChanges(Move).Assert();
                // Save writes the merged page over the file. As the checks below show, it also
                // keeps the earlier text in file.backup and the change in file.changes.
                manager.Save().Assert();

                string saved = File.ReadAllText(file), editor = Editor(file, null);
                var output = new StringWriter();
                System.Web.HttpRuntime.ProcessRequest(new System.Web.Hosting.SimpleWorkerRequest("RoundTrip.aspx", "", output));
                // The eight checks, in order: 1) the served page's NAME bag carries the new top
                // and label; 2) the saved file renders in the editor like the backup with Move
                // merged; 3) the change is visible against the bare backup; 4) the backup equals
                // the original; 5) the saved NAME tag holds the new label; 6) the editor's NAME
                // tag holds Top; 7) the CloseButton keeps its PredefinedType; 8) the log holds one
                // timed CHANGE for NAME.
                return Regex.IsMatch(output.ToString(), "'id': \"NAME\"[^}]*'top': \"45px\"[^}]*'labelText': \"Full name\"") + " " +
                       (editor == Editor(file + ".backup", Move)) + " " + (editor != Editor(file + ".backup", null)) + " " +
                       (File.ReadAllText(file + ".backup") == original) + " " + Tag(saved, "NAME").Contains("LabelText=\"Full name\"") + " " +
                       Tag(editor, "NAME").Contains("Top=\"45px\"") + " " + Tag(saved, "CloseButton").Contains("PredefinedType=\"Close\"") + " " +
                       ManagedChanges(file + ".changes");
            });

            Assert.Equal("True True True True True True True 1 NAME", seen);
        }

        /// <summary>The count of CHANGE entries with a time, and the id changed by the first.</summary>
        private static string ManagedChanges(string file)
        {
            // Counts the CHANGE elements under the CHANGES root that carry a time attribute. It
            // then reads oldId from the first PROPERTIES element anywhere that sets LabelText. A
            // log with no such element makes the cast null, and GetAttribute then throws.
            var log = new System.Xml.XmlDocument();
            log.Load(file);
            return log.SelectNodes("/CHANGES/CHANGE[@time]").Count + " " +
                   ((System.Xml.XmlElement)log.SelectSingleNode("//PROPERTIES[@LabelText]")).GetAttribute("oldId");
        }

        [Fact]
        public void Temporary_changes_stay_beside_the_page_until_merged_discarded_or_rolled_back()
        {
            string seen = m_Site.Run(() =>
            {
                string file = Copy("Temporary.aspx"), original = File.ReadAllText(file), seen1 = "";
                for (int i = 0; i < 2; i++)
                {
                    var page = new WelririxPage();
                    // Passing true keeps the page file as it was and puts the change in
                    // file.temp.changes, as the first two checks of each pass show.
                    var manager = new PageManager(page, true);
                    manager.LoadAS_X(page, file).Assert();
                    manager.MergeChanges(Move).Assert();
                    manager.Save().Assert();
                    seen1 += (File.ReadAllText(file) == original) + " " + File.Exists(file + ".temp.changes") + " ";
                    // The first pass discards the temporary change and the second merges it. In
                    // both cases the .temp file is gone afterwards. Only the merge brings Full
                    // name into the page and creates file.changes.
                    if (i == 0) PageManager.DiscardTemporaryChanges("/Temporary.aspx").Assert();
                    else PageManager.MergeTemporaryChanges("/Temporary.aspx").Assert();
                    seen1 += File.Exists(file + ".temp") + " ";
                }
                seen1 += Tag(File.ReadAllText(file), "NAME").Contains("Full name") + " " + File.Exists(file + ".changes") + " ";
                // Rollback restores the original text and removes both file.changes and
                // file.backup.
                PageManager.RollbackToOriginalFile("/Temporary.aspx").Assert();
                return seen1 + (File.ReadAllText(file) == original) + " " + File.Exists(file + ".changes") + " " + File.Exists(file + ".backup");
            });

            Assert.Equal("True True False True True False True True True False False", seen);
        }

        /// <summary>Keeps what the merge tells, by severity and id.</summary>
        private class Heard : IMergeNotificationHandler
        {
            public string Text = "";
            // Notices about the page itself (an element without a proxy is kept as found); the change set's come below.
            public void Notify(MergeNotificationSeverity severity, string message) { }
            public void Notify(MergeNotificationSeverity severity, string message, string filePath, string changeXml,
                               string problemPropertyXml, string problemOldId, string problemId)
            {
                // Records the severity and the old id of the element each problem concerns, each
                // entry followed by a space. A change naming an element that is not on the page
                // comes out as Warning:GONE.
                Text += severity + ":" + problemOldId + " ";
            }
        }

        [Fact]
        public void A_change_set_adds_deletes_and_skips_what_is_gone_with_a_warning()
        {
            string seen = m_Site.Run(() =>
            {
                string file = Copy("Changes.aspx");
                var page = new WelririxPage();
                var heard = new Heard();
                var manager = new PageManager(heard, page, false);
                manager.LoadAS_X(page, file).Assert();
                // One change inside RecordGroup adds a label NOTE and a map MAP1, deletes STATUS,
                // and moves GONE, which the page does not contain.
                manager.MergeChanges("<CHANGES><CHANGE><PROPERTIES oldId='RecordGroup'>" +
                    "<PROPERTIES newId='NOTE' isLabel='true' Text='A note' Top='100px' Left='10px' />" +
                    "<PROPERTIES newId='MAP1' isMap='true' Top='200px' Left='10px' />" +
                    "<PROPERTIES oldId='STATUS' deleted='true' /><PROPERTIES oldId='GONE' Top='1px' />" +
                    "</PROPERTIES></CHANGE></CHANGES>").Assert();
                manager.Save().Assert();
                string saved = File.ReadAllText(file);
                // The Singleline regex runs from RecordGroup's id to NOTE's id without crossing a
                // closing hwc:GROUPBOX. It matches only when NOTE is saved inside that group box.
                return heard.Text + Regex.IsMatch(Tag(saved, "NOTE"), "^<hwc:LABEL", RegexOptions.IgnoreCase) + " " +
                       Regex.IsMatch(saved, "id=\"RecordGroup\"((?!</hwc:GROUPBOX>).)*id=\"NOTE\"", RegexOptions.Singleline) + " " + (Tag(saved, "STATUS") == "") + " " +
                       Regex.IsMatch(Tag(saved, "MAP1"), "^<hwc:MAP", RegexOptions.IgnoreCase);
            });

            Assert.Equal("Warning:GONE True True True True", seen);
        }

        [Fact]
        public void The_agency_extensions_of_a_page_come_into_the_editor_and_stay_out_of_the_file()
        {
            string seen = m_Site.Run(() =>
            {
                // Writes an agency configuration with one extension class, Probe in
                // Agency.StartApplet. It is linked as an EXTAUTO to Extended.aspx of the Start
                // family's RecordApplet.
                File.WriteAllText(Welririx.Core.AgencyUtils.AgencyConfig.PhysicalConfigPath + Welririx.Core.AgencyUtils.AgencyConfig.AgencyConfigFile,
                    "<AGENCYPERSONALIZATION><EXTCLASSES><NAMESPACE name='Agency.StartApplet'><EXTCLASS name='Probe' cont='True' /></NAMESPACE>" +
                    "</EXTCLASSES><PAGELINKS><FAMILY name='Start'><APPLET name='RecordApplet'><PAGE name='Extended.aspx'>" +
                    "<EXTAUTO class='Probe' namespace='Agency.StartApplet' title='Inspection' /></PAGE></APPLET></FAMILY></PAGELINKS></AGENCYPERSONALIZATION>");
                string file = Copy("Extended.aspx");
                var page = new WelririxPage();
                var manager = new PageManager(page, false);
                manager.LoadAS_X(page, file).Assert();
                manager.AddPageExtensionsToForm("Welririx.Start.RecordApplet", "Extended.aspx").Assert();
                var text = new StringWriter();
                // The page is rendered before Save, so the editor text includes the extensions
                // that AddPageExtensionsToForm placed on the form.
                foreach (Control control in page.Controls) control.RenderControl(new HtmlTextWriter(text));
                manager.Save().Assert();
                string editor = text.ToString(), container = Tag(editor, "AgencyUCC_1");
                // The container is a proxy whose monk is the namespace and class joined by a dot.
                // Its item's loc is read from the rendered tag and here comes out as
                // ~/Agency/Agency_StartApplet_ProbeControl.ascx.
                return container.Contains("isUccProxy=\"true\"") + " " + container.Contains("monk=\"Agency.StartApplet.Probe\"") + " " +
                       Regex.Match(Tag(editor, "AgencyUCC_1_UCCITEM0"), "loc=\"([^\"]*)\"").Groups[1].Value + " " + File.ReadAllText(file).Contains("AgencyUCC") +
                       " " + File.ReadAllText(file).Contains("[Record.");
            });

            // The bound controls show their binds in the editor, but the file keeps them as they were.
            Assert.Equal("True True ~/Agency/Agency_StartApplet_ProbeControl.ascx False False", seen);
        }
    }
}
