using System.Web.UI;

using Welririx.Core;

namespace Welririx.UI.Web.Controls {
	/// <summary>
	/// Issue a command to the browser to either clear or reset the page values contained with the control tree on the browser
	/// </summary>
	public class CmdResetPageValues : Command {
		private readonly bool _Clear = true;
		/// <summary>
		/// Command that clears the page values
		/// </summary>
		public static readonly CmdResetPageValues Clear = new CmdResetPageValues(true);
		/// <summary>
		/// Command that resets the page values
		/// </summary>
		public static readonly CmdResetPageValues Reset = new CmdResetPageValues(false);

		private CmdResetPageValues(bool clear) {
			_Clear = clear;
		}

		#region Command Overrides 
		protected override void Render(HtmlTextWriter writer) {
			// true clears the values and false resets them.
			writer.WriteLine("cview.resetPageValues({0});", _Clear ? "true" : "false");
		}
		#endregion
	}
}
