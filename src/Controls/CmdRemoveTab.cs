using System.Web;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Implements a external javascript to push to the browser
	/// </summary>
	public class CmdRemoveTab : Command
	{
		private string m_TabId;
		private string m_PageId;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="tabPaneId">id of the Tabpane.</param>
		/// <param name="tabPageId">id of the Tabpage.</param>
		public CmdRemoveTab(string tabPaneId, string tabPageId)
		{
			m_TabId = tabPaneId;
			m_PageId = tabPageId;
		}

		/// <summary>
		/// Send javascript to remove the tab.
		/// </summary>
		/// <param name="writer">Tab control rendering stream.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// tabPageId must be the page id the tab was added with, such as the "tp_" id CmdAddTab
			// derives from the title, not the display text.
			writer.WriteLine( "cview.getControl('{0}', 'ipsTabset').TabRemove('{1}');",
				HttpUtility.JavaScriptStringEncode(m_TabId), HttpUtility.JavaScriptStringEncode(m_PageId) );
		}
	}
}
