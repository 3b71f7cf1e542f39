using System.ComponentModel;

using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls {
	[ToolboxItem(false)]
	public class CmdSwapControlContent : CmdSwapContentBase {		
			#region "Constructor"
		public CmdSwapControlContent(string dest, string contents) :
			base() {
			m_Dest = dest;
			m_Contents = contents;
		}
		#endregion

		#region Control Overrides 
		/// <summary>
		/// Left empty so the base class does not throw for a missing URL.
		/// </summary>
		protected override void CreateChildControls() {
			// The contents are supplied directly, so no child controls are loaded.
		}
		#endregion
	}
}
