using System.Drawing.Drawing2D;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for CmdSetStatus.
	/// </summary>
	/// <filepath>Applets\Utilities\Controls\CmdSetStatus.cs</filepath>
	public class CmdSetStatus : Command
	{
		private string m_Message;

		//
		// The message is not encoded at this point since it will actually
		// be displayed on the user status bar of the client.
		public CmdSetStatus(string message)
		{
			// Stored raw. Escaping happens only when the status line is written.
			m_Message = message;
		}

			protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteLine("defaultStatus='{0}';",JSUtils.EscapeString(m_Message)); 
		}
	}
}
