/*
 * Writes a fixed call that unloads the client device control; it takes no arguments, and Render
 * uses neither Script nor DependentPage.
 */
using System.Web.UI;


namespace Welririx.UI.Web.Controls
{
  	/// <summary>
	/// Summary description for CmdUnloadDeviceClient.
	/// </summary>
	/// <filepath>Display\ClientControls\Utilities\Controls\CmdUnloadDeviceClient.cs</filepath>
	public class CmdUnloadDeviceClient : Command, IQuickStringCommand, IPageDependantCommand
	{
		protected Page m_Page;

		public Page DependentPage
		{
			get{ return m_Page; }
			set{ m_Page = value; }
		}

		// here for debug window.
		private string m_Script;

		public string Script
		{
			get{ return m_Script; }
			set{ m_Script = value; }
		}

		public CmdUnloadDeviceClient()
		{
		}

		protected override void Render( HtmlTextWriter writer )
		{
			writer.WriteLine( "instance.unloadDeviceControl();" );
		}
	}
}
