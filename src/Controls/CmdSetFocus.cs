/*
 * Command that moves browser focus to one control in the command's view, marked as sequence
 * dependent.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls {
	public class CmdSetFocus : Command, ISequenceDependentCommand {
		#region Member Variables
		private string m_ControlId;
		#endregion

		#region Constructor 
		public CmdSetFocus(string controlId) {
			m_ControlId = controlId;
		}
		#endregion

		#region Command Overrides 
		protected override void Render(HtmlTextWriter writer) {
			writer.WriteLine("var currentView = GetView( '{0}' );", ViewId);
			// Sets skipFirstControlFocus on the view if found, then focuses the window and the
			// control only when the control exists.
			writer.WriteLine("if (currentView) currentView.skipFirstControlFocus = true");
			writer.WriteLine("var temp = GetControl(\"{0}\",document, '{1}');", m_ControlId, ViewId);
			writer.WriteLine("if (temp){ window.focus(); temp.focus(); }");
		}
		#endregion
	}
}
