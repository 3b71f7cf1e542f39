/*
 * Command that sets a client control's value through cview, either rendered or as a raw script
 * string through IQuickStringCommand.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Welririx.Core;

namespace Welririx.UI.Web.Controls {
	public class CmdSetControlValue : Command, IQuickStringCommand {
		private string m_Control;
		private string m_Value;

		public CmdSetControlValue(string id, string val) {
			m_Control = id;
			m_Value = val;
		}


		#region IQuickStringCommand Members

		public string Script {
			get {
				// A random suffix from 1000 to 99999 names the temporary variable, e.g. ctrl_4821,
				// making clashes between several such scripts unlikely.
				string ctrlVar = "ctrl_" + new Random().Next(1000, 100000);
				string setCtrlScript = string.Format("{2} = cview.getControl({0}); if ({2}) {2}.setControlValue({1});", JSUtils.Quote(m_Control), JSUtils.Quote(m_Value), ctrlVar);
				// Nothing runs when cview is falsy on the page.
				return "if (cview) { " + setCtrlScript + " }";
			}
		}
		#endregion

		#region Command Overrides 
		protected override void Render(HtmlTextWriter writer) {
			writer.WriteLine(Script);
		}
		#endregion
	}
}
