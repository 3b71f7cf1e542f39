/*
 * Emits one script call that looks up a named control type inside a grid's client element and
 * toggles whether it is expanded or collapsed.
 */
using System.Web;
using System.Web.UI;
using Welririx.Core.Logging;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for CollapseExpandCommand.
	/// </summary>
	public class CmdCollapseExpand : Command
	{
        private string m_gClientID;
        
        private string _control;

		/// <summary>
		/// Initialize instance of CmdCollapseExpand class.
		/// </summary>
		public CmdCollapseExpand(string gridClientID, string control)
		{
            m_gClientID = gridClientID;
            _control = control;
		}

        protected override void Render(HtmlTextWriter writer)
        {
            // Nothing is written when the grid id is null or the control name is empty.
            if (m_gClientID != null && _control.Length > 0)
            {
                writer.Write("cview.getControl(" + JSUtils.Quote(m_gClientID) + ", " + JSUtils.Quote(_control) + ").toggleExpandCollapse();");
            }
        }

    }
}
