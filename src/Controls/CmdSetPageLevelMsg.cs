using System.Web;
using System.Web.UI;
using Welririx.Core.Logging;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Summary description for CmdSetPageLevelMsg.
    /// </summary>
    public class CmdSetPageLevelMsg : Command
    {
        private string m_Title;
        private string m_Message;
        private bool m_AutoDismiss;

        /// <summary>
        /// Initialize instance of CmdSetPageLevelMsg class.
        /// </summary>
        public CmdSetPageLevelMsg(string title, string msg, bool autoDismiss)
        {
            m_Title = title;
            m_Message = msg;
            m_AutoDismiss = autoDismiss;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The flag is written as the JavaScript literal true or false, while title and message
            // are quoted.
            writer.WriteLine("cview.SetPageLevelMessage({0},{1},{2});", JSUtils.Quote(m_Title), JSUtils.Quote(m_Message), m_AutoDismiss ? "true" : "false");
        }

    }

    /// <summary>
    /// Sets the focus to the first control of the page.
    /// </summary>
    public class CmdSetFocusFirst : Command
    {
        protected override void Render(HtmlTextWriter writer)
        {
            // The focus call is wrapped in try/catch so an element that cannot take focus stops
            // nothing, and the wrapper runs at once.
            writer.WriteLine("(function() { var cont = findFirstControl();try {cont.focus(); } catch (ex) { } })();");
        }
    }
}
