/*
 * Emits a call to finishPostBack with the command's view id, which CommandContainer sets,
 * URL-encoded, when the command is added.
 */
using System.Web.UI;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for CmdFinish.
	/// </summary>
	/// <filepath>Applets\Utilities\Controls\CmdFinish.cs</filepath>
	public class CmdFinish : Command, IQuickStringCommand
	{
		public string Script
		{
			get
			{
				return string.Format("finishPostBack('{0}');", ViewId);
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteLine(Script);
		}

		public CmdFinish()
		{
		}
	}
}
