/*
 * Command that renders cview.switchEnabledState to enable or disable every control on the client,
 * following the constructor's flag.
 */
using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls {
	public class CmdSetAllControlsEnabled : Command {
		bool m_Enabled = true;

		#region "Constructors"
		public CmdSetAllControlsEnabled(bool enabled) {
			m_Enabled = enabled;
		}
		#endregion

		#region Command Overrides 
		protected override void Render(System.Web.UI.HtmlTextWriter writer) {
			if (m_Enabled)
				writer.WriteLine("cview.switchEnabledState(true);");
			else
				writer.WriteLine("cview.switchEnabledState(false);");
		}
		#endregion
	}
}
