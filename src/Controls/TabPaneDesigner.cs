/*
 * Builds the design-time preview of a TabPane as an HTML table, sized and positioned from the
 * control's Width, Height and inline style. Each page gets one centered row with its HTML-escaped
 * title, or a non-breaking space when the title is empty, and a full-height filler row follows; a
 * pane with no pages shows a fixed placeholder cell instead.
 */
namespace Welririx.UI.Web.Controls
{
    using System.Web.UI.Design;
    using System.Text;

    using Welririx.Core;

    public class TabPaneDesigner:ControlDesigner {
        private const int MIN_COL_WIDTH = 60;

        public override string GetDesignTimeHtml() {
            TabPane tabPanel = (Component as TabPane);
            StringBuilder tableBuilder = new StringBuilder();
            tableBuilder.AppendFormat("<TABLE cellspacing='1' cellpadding='2' border='1' align='center' width='{0}' height='{1}' " , tabPanel.Width , tabPanel.Height);
            tableBuilder.AppendFormat("style='POSITION:{0};LEFT:{1};TOP:{2};'>" , tabPanel.Style["POSITION"] , tabPanel.Style["LEFT"] , tabPanel.Style["TOP"]);

            if(tabPanel.Pages.Count>0) {
                foreach (TabPage tabPage in tabPanel.Pages) {
                    if(tabPage.Title!=null && tabPage.Title.Length>0)
                        tableBuilder.AppendFormat("<TR><TD align='center'>{0}</TD></TR>" , HtmlUtils.EscapeText(tabPage.Title));
                    else
                        tableBuilder.AppendFormat("<TR><TD align='center'>&nbsp;</TD></TR>");
                }
                tableBuilder.AppendFormat("<TR style='height:100%;'><TD colspan='{0}'>&nbsp;</TD></TR></TABLE>", tabPanel.Pages.Count);
            }
            else
                tableBuilder.Append("<TD align='center'>Tab Pane</TD></TR><TR style='height:100%;'><TD>&nbsp;</TD></TR></TABLE>");

            return tableBuilder.ToString();
        }
    }
}
