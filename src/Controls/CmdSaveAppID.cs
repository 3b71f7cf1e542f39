/*
 * Writes setAppId with the control id first and the application id second, the reverse of the
 * constructor's order, and escapes both.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for CmdSaveAppID.
	/// </summary>
	/// <filepath>Display\ClientControls\code\Utilities\Controls\CmdSaveAppID.cs</filepath>
	public class CmdSaveAppID : Command
	{	
		private string m_AppID;
		private string m_CtrlID;
		public CmdSaveAppID(string app, string ctrl)
		{
			m_AppID = app;
			m_CtrlID = ctrl;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteLine("setAppId('{0}','{1}');", JSUtils.EscapeString(m_CtrlID), JSUtils.EscapeString(m_AppID));
		}
	}
}
