using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Sets up a dialog box to be displayed
	/// </summary>
	public class RuleEditor:UITypeEditor
	{
		private IWindowsFormsEditorService edSvc;

		/// <summary>
		/// Shows the rule dialog and returns the edited value
		/// </summary>
		/// <param name="context"></param>
		/// <param name="provider"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object val)
		{
			if(context != null && context.Instance != null && provider != null)
			{
				edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

				if(edSvc != null) 
				{
					// The dialog is told the property name, so one editor serves every rule
					// property.
					RuleDialog ruleDialog = new RuleDialog(context.Instance, context.PropertyDescriptor.Name, (string)val);

					// On cancel the original value is returned unchanged.
					if(edSvc.ShowDialog(ruleDialog) == System.Windows.Forms.DialogResult.OK)
					{
						val = ruleDialog.Result;
					}
				}
			}

			return val;
		}

		/// <summary>
		/// method to get the editor type
		/// </summary>
		/// <param name="context">context as ITypeDescriptorContext</param>
		/// <returns>UITypeEditorEditStyle</returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if(context != null && context.Instance != null)
			{
				return UITypeEditorEditStyle.Modal;
			}
            return base.GetEditStyle(context);
		}
	}
}
