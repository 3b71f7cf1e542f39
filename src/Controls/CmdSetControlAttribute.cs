/*
 * Command that renders a setControlAttribute call for one attribute of a control in the command's
 * view.
 */
using System;
using System.Web.UI;

using Welririx.Core;

namespace Welririx.UI.Web.Controls {
	public class CmdSetControlAttribute : Command {
		#region "Member Variables"
		private string m_Control;
		private string m_Attribute;
		private string m_Value;
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public CmdSetControlAttribute(string id, string att, object val) {
			m_Control = id;
			m_Attribute = att;
			// The value is kept as its string form; null becomes an empty string, which
			// JSUtils.Quote then quotes when rendered.
			if (val != null)
				m_Value = val.ToString();
			else
				m_Value = String.Empty;
		}

		#region Command Overrides 
		protected override void Render(HtmlTextWriter writer) {
			writer.WriteLine("setControlAttribute('{0}','{1}',{2}, '{3}');", m_Control, m_Attribute, JSUtils.Quote(m_Value), ViewId);
		}
		#endregion
	}
}
