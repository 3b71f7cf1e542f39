/*
 * Command that renders SetCheckCleanFlag to turn the client's clean-state check on or off for a
 * view.
 */
using System;

using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls {
	public class CmdSetValidatePageState : Command {
		#region "Member Variables"
		#endregion

		#region "Properties"
		public bool IsCheckClean {
			get {
				return m_ChkIsClean;
			}
			set {
				m_ChkIsClean = value;
			}
		}
		private bool m_ChkIsClean = true;
		private string m_vId;
		#endregion

		#region "Constructors"
		public CmdSetValidatePageState(bool checkState) {
			m_ChkIsClean = checkState;
		}
		/// <summary>
		/// The explicit view id replaces the command's ViewId when rendering.
		/// </summary>
		public CmdSetValidatePageState(bool checkState, string vid) {
			m_ChkIsClean = checkState;
			m_vId = vid;
		}
		#endregion

		#region Control Overrides 

		protected override void Render(System.Web.UI.HtmlTextWriter writer) {
			// Uses m_vId when given, else ViewId, without URL-encoding; checkState false and vid
			// "v1" render SetCheckCleanFlag(false, 'v1');.
			writer.WriteLine("SetCheckCleanFlag({0}, '{1}');", m_ChkIsClean.ToString().ToLower(), m_vId ?? ViewId);
		}
		#endregion
	}
}
