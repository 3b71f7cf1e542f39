/*
 * Clears a client container by swapping its content for an empty string.
 */
using System.Drawing.Design;
using System.Web.UI;

using Welririx.Core;

namespace Welririx.UI.Web.Controls {
	public class CmdClearContainerControl : CmdSwapControlContent {
		#region "Constructors"
		public CmdClearContainerControl(string controlId) : base(controlId, "") {
		}
		#endregion
	}
}
