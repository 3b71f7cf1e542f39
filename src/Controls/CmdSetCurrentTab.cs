using System.Web;
using System.Web.UI;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Implements a external javascript to push to the browser
	/// </summary>
	public class CmdSetCurrentTab : Command
	{
		private string m_CtrlId;
		private string m_TabId;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="id">id of the Tabpane.</param>
		/// <param name="title">Display text.</param>
		public CmdSetCurrentTab(string id, string title )
		{
			m_CtrlId = id;
			// The title argument is stored as the tab identifier. It is the second argument to
			// TabSetCurrent, with null as the first, so it must match the client's tab id.
			m_TabId = title;
		}

		/// <summary>
		/// Send javascript to activate tab.
		/// </summary>
		/// <param name="writer">Tab control rendering stream.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteLine("cview.getControl('{0}', 'ipsTabset').TabSetCurrent(null, '{1}');",
				HttpUtility.JavaScriptStringEncode(m_CtrlId), HttpUtility.JavaScriptStringEncode(m_TabId) );
		}
	}
}
