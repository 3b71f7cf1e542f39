using System;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Windows.Forms;

namespace Welririx.UI.Web.Controls {
	/// <summary>
	/// Provides a UITypeEditor to get the MenuCommandCollection.
	/// </summary>
	public class MenuCommandEditor : System.Drawing.Design.UITypeEditor
	{
		/// <summary>
		/// The base editor gives the value back as it is.
		/// </summary>
		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value ) {
			return base.EditValue( context, provider, value );
		}

		/// <summary>
		/// Asks the designer to show the editor as a drop-down instead of a modal dialog.
		/// </summary>
		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context ) {
			return UITypeEditorEditStyle.DropDown;
		}

	}

}
