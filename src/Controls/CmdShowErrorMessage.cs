/*
 * Builds an openErrorMsg call for a modal client error dialog from a title, message, detail and
 * log location. The short constructor names a log file from the current time and saves the error
 * through VisualApplet first, replacing the message if saving fails. Render can wrap callback
 * commands into a function that is passed as the last argument.
 */
using Welririx;
using Welririx.Core;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.UI;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for CmdShowErrorMessage.
	/// </summary>
	/// <filepath>Applets\Utilities\Controls\CmdShowErrorMessage.cs</filepath>
	public class CmdShowErrorMessage : Command, IQuickStringCommand, IUserMessageCommand
	{
		private string m_Title;
		private string m_Message;
		private string m_Detail;
		private string m_ErrorAddress;
		private string m_File;
		private string m_Root;
		private string m_Path;
		private string m_Announce = "An error has occurred in the Welririx8 system.  Contact technical support.";
		private string m_CallbackScript = "undefined";
		IWelririxPage m_Page;

		public CmdShowErrorMessage(string root, string path, string file, string title, string msg, string detail, IWelririxPage page)
		{
			m_Title = title;
			// Message and detail are escaped once here, while the title and other values are
			// escaped in Script, so PrependMessage joins messages that are already escaped.
			m_Message = JSUtils.EscapeString(msg);
			m_Detail = detail != null ? JSUtils.EscapeString(detail) : null;
			m_Page = page;
			m_ErrorAddress = ServerApplication.SysConfig.ErrorAddress;
			m_Root = root;
			m_Path = path;
			m_File = file;
		}

		public CmdShowErrorMessage(string title, string msg, string detail, IWelririxPage page)
		{
			m_Title = title;
			m_Message = JSUtils.EscapeString(msg);
			m_Detail = detail != null ? JSUtils.EscapeString(detail) : null;
			m_Page = page;
			m_ErrorAddress = ServerApplication.SysConfig.ErrorAddress;
			DateTime dt = DateTime.Now;
			var req = ((Page)page).Request;
			// The parts are not padded, so the date parts run together before the dash; hour 9,
			// minute 5, second 7 and millisecond 30 give 95730 before err.XML.
			m_File = String.Format("{0}{1}{2}-{3}{4}{5}{6}err.XML", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
			m_Path = "/Log/";
			m_Root = "http://";
			if (req.Url.Host.ToLower() != "localhost")
				m_Root += req.Url.Host + req.ApplicationPath;
			else
				m_Root += Environment.MachineName + req.ApplicationPath;

			Result res = VisualApplet.SaveErrorMessage(string.Empty, string.Empty, detail, title, msg, m_File, m_Root + m_Path, page);
			// On failure the escaped message names the result code and description; the detail is
			// replaced only when the result carries an exception.
			if (res.HasFailed)
			{
				m_Message = JSUtils.EscapeString(String.Format("Error saving message ({0}):{1}::{2}", res.Code, res.Description, msg));
				if(res.Exception != null)
					m_Detail = JSUtils.EscapeString(String.Format("&lt;SEM&gt;{0}&lt;/SEM&gt;<BR>Error:{1}",res.Exception.ToString(),detail));
			}
		}

		public string Script
		{
			get
			{
				string url = null;
				// Each two-character backslash-n in the escaped detail becomes <BR>; a null or
				// empty detail leaves url null, which string.Format writes as an empty string.
				if(m_Detail != null && m_Detail.Length > 0)
					url = m_Detail.Replace("\\n","<BR>");

				// The development flag and the callback are written unquoted, as a true or false
				// literal and as either undefined or a function expression.
				return string.Format("openErrorMsg('{0}','{1}','{2}','{3}','{4}','{5}','{6}',{7},'{8}', '{9}', {10});",
					JSUtils.EscapeString(m_Title ?? string.Empty), m_Message, url, JSUtils.EscapeString(m_ErrorAddress ?? string.Empty)/*EddyEmailAddress*/,
					JSUtils.EscapeString(m_File ?? string.Empty), JSUtils.EscapeString(m_Root ?? string.Empty), JSUtils.EscapeString(m_Path ?? string.Empty),
					(m_Page.RunMode == Welririx8Config.RuntimeModes.Development).ToString().ToLower(),
					JSUtils.EscapeString(m_Announce ?? string.Empty), ViewId, m_CallbackScript);
			}
		}

		public string Announcement
		{
			get { return m_Announce; }
			set { m_Announce = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			m_CallbackScript = "undefined";
			if(m_CallbackCommands != null)
			{
				StringBuilder sb = new StringBuilder();
				HtmlTextWriter htw = new HtmlTextWriter(new StringWriter(sb,CultureInfo.InvariantCulture));
				m_CallbackCommands.ForEach(x=>x.RenderControl(htw));
				m_CallbackScript = "function() { " + sb.ToString() + "}";
			}
			writer.WriteLine(this.Script);
		}

		public bool ImposeModal
		{
			get { return true; }
		}

		public string Message
		{
			get { return m_Message; }
		}

		private List<Command> m_CallbackCommands;
		public void SetCallbackCommands(List<Command> cmds)
		{
			m_CallbackCommands = cmds;
		}

		public void PrependMessage(IUserMessageCommand msg)
		{
			m_Message = msg.Message + "<br>" + m_Message;
		}
	}
}
