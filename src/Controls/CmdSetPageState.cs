/*
 * Command that renders SetCleanFlag with the clean state as a lowercase JavaScript boolean and the
 * URL-encoded ViewId.
 */
using System;
using System.Web;

using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls {
	public class CmdSetPageState : Command {
		#region "Member Variables"
		#endregion

		#region "Properties"
		public bool IsClean {
			get {
				return m_IsClean;
			}
			set {
				m_IsClean = value;
			}
		}
		/// <summary>
		/// The constructor always overwrites this default; IsClean can still change it before
		/// rendering.
		/// </summary>
		private bool m_IsClean = true;
		private string m_vId;
		#endregion

		#region "Constructors"
		public CmdSetPageState(bool isClean) {
			m_IsClean = isClean;
		}
		#endregion

		#region Control Overrides 

		protected override void Render(System.Web.UI.HtmlTextWriter writer) {
			// For example, false renders SetCleanFlag(false, '...') with the encoded view id.
			writer.WriteLine("SetCleanFlag({0}, '{1}');", m_IsClean.ToString().ToLower(), HttpUtility.UrlEncode(ViewId));
		}
		#endregion
	}
}
