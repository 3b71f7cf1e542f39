using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Sets the Validation Message field of a control. 
	/// 
	/// You can also choose if it should also set the field level message.
	/// </summary>
	public class CmdSetValidationMsg : Command
	{
		/// <summary>
		/// Client timeout in milliseconds. It is fixed at 3000 because no member changes it.
		/// </summary>
		private int m_Timeout = 3000;

		private string m_ControlId;
		/// <summary>
		/// Control to set the error on
		/// </summary>
		public string ControlId
		{
			get { return m_ControlId; }
			set { m_ControlId = value; }
		}

		private string m_Message;
		/// <summary>
		/// Message to show to the user in the validation control
		/// </summary>
		public string Message
		{
			get { return m_Message; }
			set { m_Message = value; }
		}

		private bool m_FieldLevel;
		/// <summary>
		/// True to show the message near the validation control
		/// </summary>
		public bool FieldLevel
		{
			get { return m_FieldLevel; }
			set { m_FieldLevel = value; }
		}

		/// <summary>
		/// New instance
		/// </summary>
		/// <param name="ctrlId">Conatrol to set validation on</param>
		/// <param name="msg">Message to supply for validation</param>
		public CmdSetValidationMsg(string ctrlId, string msg)
		{
			m_ControlId = ctrlId;
			m_Message = msg;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// FieldLevel goes as a lowercase script boolean. The call is made through the "cblock"
			// frame, with ViewId last.
			writer.WriteLine("instance.frames[\"cblock\"].setValidationMsg({0},{1},{2},{3},'{4}');",
				JSUtils.Quote(m_ControlId), JSUtils.Quote(m_Message), m_FieldLevel.ToString().ToLower(), m_Timeout, ViewId); 
		}
	}
}
