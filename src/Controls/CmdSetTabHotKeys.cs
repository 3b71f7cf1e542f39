namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Implements a external javascript to push to the browser
	/// </summary>
	public class CmdSetTabHotKeys : Command
	{
		private string m_TabId;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tabPaneId">id of the Tabpane control</param>
		public CmdSetTabHotKeys( string tabPaneId )
		{
			m_TabId = tabPaneId;
		}

		/// <summary>
		/// Send javascript to activate tab.
		/// </summary>
		/// <param name="writer">Tab control rendering stream.</param>
		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
			//Clientside tree tabset control
			writer.WriteLine( "var tab = cview.getControl('{0}', 'ipsTabset');", System.Web.HttpUtility.JavaScriptStringEncode(m_TabId) );
			
			// Uses the "tab" variable declared by the previous line, so the two lines must stay
			// together and in this order.
			writer.WriteLine( "cview.registerKeyCodes(tab);" );
		}
	}
}
