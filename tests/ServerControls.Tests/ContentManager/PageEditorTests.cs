/*
 * Edits an .aspx file in place through a PageEditor built over a locator that returns a fixed
 * path. One test checks that position, size and label offset changes reach only the named control.
 * The other checks that an unknown control throws and leaves the file untouched.
 */
using System.IO;
using Welririx.UI.Web.ContentManager;
using Xunit;

namespace ServerControls.Tests.ContentManager
{
    public class PageEditorTests
    {
        class FileLocator : ILocator
        {
            public string Path;
            public string GetLocation() { return Path; }
        }

        static PageEditor EditorFor(string path)
        {
            // Each call builds a new container and editor over the file, so the second edit in a
            // test reads what the first one wrote.
            var container = new PageContainer(new FileLocator { Path = path });
            return new PageEditor(container, new ControlIdDescovery(), new ControlModifier(container));
        }

        [Fact]
        public void ModifyPosition_rewrites_only_the_named_control()
        {
            var path = System.IO.Path.GetTempFileName();
            File.WriteAllText(path,
                "<ips:EditBox id=\"NAME\" runat=\"server\" style=\"left: 10px; top: 20px\" width=\"100px\" height=\"18px\" LabelOffset=\"40px\" />\n" +
                "<ips:EditBox id=\"CODE\" runat=\"server\" style=\"left: 10px; top: 50px\" width=\"100px\" height=\"18px\" />\n");

            // The control is passed as cview_NAME, yet the NAME tag is the one changed. Its width
            // becomes 200px while its height keeps 18px.
            EditorFor(path).ModifyPosition("", "cview_NAME", "30", "60", "200", "false");
            EditorFor(path).ModifyLabelOffset("", "NAME", 55);

            var lines = File.ReadAllLines(path);
            Assert.Contains("left: 30px", lines[0]);
            Assert.Contains("top: 60px", lines[0]);
            Assert.Contains("width=\"200px\"", lines[0]);
            Assert.Contains("height=\"18px\"", lines[0]);
            Assert.Contains("LabelOffset=\"55px\"", lines[0]);
            Assert.Equal("<ips:EditBox id=\"CODE\" runat=\"server\" style=\"left: 10px; top: 50px\" width=\"100px\" height=\"18px\" />", lines[1]);
        }

        [Fact]
        public void ModifyPosition_of_an_unknown_control_fails_and_leaves_the_file()
        {
            var path = System.IO.Path.GetTempFileName();
            File.WriteAllText(path, "<ips:Label id=\"TITLE\" runat=\"server\" style=\"left: 1px; top: 2px\" />");
            // For an id missing from the file the editor throws ArgumentNullException, and the
            // comparison below shows nothing was written.
            Assert.Throws<System.ArgumentNullException>(() => EditorFor(path).ModifyPosition("", "MISSING", "5", "5", "false", "false"));
            Assert.Equal("<ips:Label id=\"TITLE\" runat=\"server\" style=\"left: 1px; top: 2px\" />", File.ReadAllText(path));
        }
    }
}
