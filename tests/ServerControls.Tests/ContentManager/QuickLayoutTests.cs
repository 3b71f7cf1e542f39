/*
 * Saves a quick layout change through ChoicePageApplet.SavePageChanges on Quick.aspx, a fresh copy
 * of Record.aspx. It then reads back the line of the NAME edit box.
 */
using System.IO;
using System.Text.RegularExpressions;
using ServerControls.Tests.Agency;
using Welririx.Core;
using Welririx.UI.Web;
using Xunit;

namespace ServerControls.Tests.ContentManager
{
    /// <summary>The quick layout save of a page of the start (a copy of Record.aspx in a site over a copy of web/).</summary>
    public class QuickLayoutTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public QuickLayoutTests(AgencySite site)
        {
            m_Site = site;
        }

        [Fact]
        public void SavePageChanges_moves_and_sizes_the_control_and_its_label_in_the_page_file()
        {
            string seen = m_Site.Run(() =>
            {
                string file = Path.Combine(ServerApplication.Path, "Quick.aspx");
                File.Copy(Path.Combine(ServerApplication.Path, "Record.aspx"), file, true);
                // The control is given as cview_NAME, and NAME moves to 30, 45. It becomes 220px
                // wide with a 70px label offset and keeps its 20px height.
                new ChoicePageApplet().SavePageChanges("/Quick.aspx", "cview_NAME", "30", "45", "220", "false", "70");
                // Matches the first EditBox line for NAME or STATUS up to the end of that line.
                // NAME comes first in the file.
                return Regex.Match(File.ReadAllText(file), "<hwc:EditBox id=\"(NAME|STATUS)\".*").Value;
            });

            Assert.Equal("<hwc:EditBox id=\"NAME\" runat=\"server\" Bind=\"Record.NAME\" LabelText=\"Name\" LabelOffset=\"70px\" " +
                         "style=\"position: absolute; left: 30px; top: 45px\" width=\"220px\" height=\"20px\" />", seen);
        }
    }
}
