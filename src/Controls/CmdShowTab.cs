using System;
using System.Web;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Implements a external javascript to push to the browser
	/// </summary>
	public class CmdShowTab : Command
	{
		private string m_CtrlId;
		private string m_TabId;
		private bool m_Show;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="id">id of the Tabpane.</param>
		/// <param name="title">Display text.</param>
		/// <param name="show">Show or hide the tab.</param>
		public CmdShowTab(string id, string title, bool show)
		{
			m_CtrlId = id;
			m_TabId = title;
			m_Show = show;
		}

		/// <summary>
		/// Send javascript to show/hide tab.
		/// </summary>
		/// <param name="writer">Tab control rendering stream.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Tab-change script is written to the same stream before the show call. The title
			// argument serves as the tab identifier, and the flag goes as a lowercase boolean.
			TabPane.StartTabChanges(writer, m_CtrlId);
			writer.WriteLine("cview.getControl('{0}', 'ipsTabset').TabShowPage('{1}', {2});",
				HttpUtility.JavaScriptStringEncode(m_CtrlId), HttpUtility.JavaScriptStringEncode(m_TabId), m_Show.ToString().ToLower());
		}
	}
}
