/*
 * Produces a SetCurrentTabTitle call carrying a tab title and a view id, both fixed at
 * construction; Render writes that call as one line.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	public class CmdSetViewTabTitle : Command, IQuickStringCommand
	{
        string m_Title;
        /// <summary>
        /// Holds the view id given to the constructor; Script uses it in place of the ViewId
        /// inherited from Command.
        /// </summary>
        string m_ViewId;

        public CmdSetViewTabTitle(string title, string vid)
        {
            m_Title = title;
            m_ViewId = vid;
        }

        #region IScriptCommand Members

        public string Script
        {
            get
            {
                // Title is escaped for script; view id is inserted as it is, inside single quotes.
                return string.Format("SetCurrentTabTitle('{0}','{1}');", HttpUtility.JavaScriptStringEncode(m_Title), m_ViewId);
            }
        }

        #endregion

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(this.Script);
        }
    }
}
