using System;
using System.Web;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Executes code to update Thumbnail for current page
	/// </summary>
	public class CmdUpdateThumbNail : Command
	{
		private string m_PageName;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="PageName">Page name, without any extensions</param>
		public CmdUpdateThumbNail(string PageName)
		{
			this.m_PageName = PageName;
		}
		/// <summary>
		/// Send javascript to update the Thumbnail of current page.
		/// </summary>
		/// <param name="writer">Render stream</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Only the last extension is removed, e.g. "Report.v2.aspx" gives "Report.v2".
			if (m_PageName.IndexOf(".") > -1)
			{
				// lose the suffix from the file name
				m_PageName = m_PageName.Substring(0, m_PageName.LastIndexOf("."));
			}

			// The client image id is "img_" plus the page name.
			writer.Write("GetView('{0}').refreshThumbNail( 'img_{1}');", ViewId, HttpUtility.JavaScriptStringEncode(m_PageName));
		}
	}
}
