/*
 * Stores the chart in database-backed session storage, which yields a key, then writes script that
 * passes the quoted chart name and that key to the client chart control's setChartId.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Implements a external javascript to push to the browser
	/// </summary>
	public class CmdChartUpdate : Command
	{
		protected readonly string m_sName;
		protected readonly Charts.Chart _ChartImage;
		public CmdChartUpdate( string sName,  Charts.Chart oChart )
		{
			m_sName = sName;
			_ChartImage = oChart;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			string sSessionKey;
			// This call must run first, because sSessionKey is only assigned by it.
			SessionUtils.SetDatabaseSessionValue(Page.Session, ((IWelririxPage)Page).CurrentUser,
																							 out sSessionKey, _ChartImage);

			writer.Write("cview.getControl({0}, 'ipsChart').setChartId ( {1} );",
										JSUtils.Quote(m_sName), JSUtils.Quote(sSessionKey), ViewId);
		}
	}
}
