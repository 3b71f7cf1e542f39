/*
 * Two commands drive a client-side device control through the instance object: one loads it for an
 * application id and moniker with a callback name, and the other sends a packaged command to a
 * named device. Each passes every argument through JSUtils.EscapeString and writes it as a
 * single-quoted string literal.
 */
using System.Web.UI;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for CmdLoadDeviceClient.
	/// </summary>
	/// <filepath>Display\ClientControls\Utilities\Controls\CmdLoadDeviceClient.cs</filepath>
	public class CmdLoadDeviceClient : Command, IQuickStringCommand, IPageDependantCommand
	{
		protected Page m_Page;

		public Page DependentPage
		{
			get{ return m_Page; }
			set{ m_Page = value; }
		}

		// here for debug window.
		private string m_Script;

		/// <summary>
		/// Render does not read this value; it builds its line from the constructor arguments.
		/// </summary>
		public string Script
		{
			get{ return m_Script; }
			set{ m_Script = value; }
		}
		private string _apid, _mon, _delegate;
		public CmdLoadDeviceClient(string appid, string moniker,
			string callbackmethod)
		{
			_apid = appid;
			_mon = moniker;
			_delegate = callbackmethod;
		}

		/// <summary>
		/// Arguments appear in constructor order: app id, moniker, then the callback method name as
		/// a string rather than a function reference.
		/// </summary>
		protected override void Render( HtmlTextWriter writer )
		{
			writer.WriteLine( "instance.loadDeviceControl('" + JSUtils.EscapeString(_apid) + "','" + JSUtils.EscapeString(_mon) + "','" + JSUtils.EscapeString(_delegate) + "');" );
		}
	}
	/// <summary>
	/// Summary description for CmdSendDeviceClientCommand.
	/// </summary>
	/// <filepath>Display\ClientControls\Utilities\Controls\CmdSendDeviceClientCommand.cs</filepath>
	public class CmdSendDeviceClientCommand : Command, IQuickStringCommand, IPageDependantCommand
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
		private string _apid, _mon, _delegate, _devicename, _command;
		public CmdSendDeviceClientCommand(string appid, string moniker, 
			string callbackmethod, string deviceName, string packagedCommand)
		{
			_apid = appid;
			_mon = moniker;
			_delegate = callbackmethod;
			_devicename = deviceName;
			_command = packagedCommand;
		}

		protected override void Render( HtmlTextWriter writer )
		{
			// Five string arguments in constructor order; the packaged command is passed through
			// as text after escaping.
			writer.WriteLine( "instance.sendDeviceCommand('" + JSUtils.EscapeString(_apid) + "','"
				+ JSUtils.EscapeString(_mon) + "','" + JSUtils.EscapeString(_delegate) + "','" + JSUtils.EscapeString(_devicename) + "','" + JSUtils.EscapeString(_command) + "');" );
		}
	}

}
