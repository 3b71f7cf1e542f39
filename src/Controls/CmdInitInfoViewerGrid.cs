/*
 * Two view commands: one tells the page's view which grid, key and zoom column its info viewer
 * uses, and the other ends the edit process on its view's navigation bar and disables the current
 * view.
 */
using System.Web.UI;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for CmdInitInfoViewerGrid.
	/// </summary>
	/// <filepath>Applets\Core\InfoViewer\CmdInitInfoViewerGrid.cs</filepath>
	public class CmdInitInfoViewerGrid : Command
	{
		private string m_GridId;
		private object m_Key;
		private string m_ZoomColumn;
		public CmdInitInfoViewerGrid(string gridId, object key, string zoomColumn)
		{
			m_GridId = gridId;
			m_Key = key;
			m_ZoomColumn = zoomColumn; 
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Nothing is written unless grid id, key and zoom column are all set; the key is
			// turned into text with ToString before escaping.
			if ( (m_GridId != null) && (m_Key != null) && (m_ZoomColumn != null) )
			{
				// Addresses the view by the page's ViewId rather than through cview, so it
				// requires an IWelririxPage.
				writer.WriteLine("GetView('{0}').setInfoViewerGrid('"
					+ JSUtils.EscapeString(m_GridId) + "' , '" + JSUtils.EscapeString(m_Key.ToString()) + "','" + JSUtils.EscapeString(m_ZoomColumn) + "');", JSUtils.EscapeString(((IWelririxPage)Page).ViewId));
			}
		}
	}

	/// <filepath>Applets\Core\InfoViewer\CmdUpdateRecordSuccess</filepath>
	public class CmdUpdateRecordSuccess : Command
	{
		protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteLine("GetNaviBar('" + ViewId + "').disableEditProcess();");
			// cview is the variable declared by the per-view function that CommandContainer writes
			// around grouped commands.
			writer.WriteLine("cview.switchEnabledState(false);");
		}
	}
}
