/*
 * Design-time drop-down editor that lists the IDs of the GroupBox children of the Splitter being
 * edited and returns the ID the user picks. EditValue opens the list through the editor service
 * and waits until it closes. The ValueChanged handler closes the list on the first selection,
 * using the service stored in edSvc. If there is no selection, no Splitter instance or no service,
 * the incoming value is returned unchanged.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel;

namespace Welririx.UI.Web.Controls
{
	public class SplitterSelector : UITypeEditor
	{
	    /// <summary>
	    /// Set on each EditValue call so the selection handler can close the same drop-down.
	    /// </summary>
	    private IWindowsFormsEditorService edSvc;

		public override object EditValue(ITypeDescriptorContext context, 
			IServiceProvider provider, object value)
		{
            if((context != null) && (context.Instance != null)
                && (provider != null))
                {
                edSvc = (IWindowsFormsEditorService) provider.GetService(typeof(IWindowsFormsEditorService));
                if(edSvc != null)
                {
					System.Windows.Forms.ListBox selector = new System.Windows.Forms.ListBox();
					selector.SelectionMode = SelectionMode.One;
					Splitter theSplitter = context.Instance as Splitter;
					if(theSplitter != null)
					{
						foreach(System.Web.UI.Control c in theSplitter.Controls)
						{
							if(c is GroupBox)
							{
								ListBoxItem theListBoxItem = new ListBoxItem(c.ID);
								selector.Items.Add(theListBoxItem);
							}
						}
					}

					selector.SelectedIndexChanged += 
						new EventHandler(ValueChanged);

					edSvc.DropDownControl(selector);
					if(theSplitter != null && selector.SelectedItem != null)
					{
						foreach(System.Web.UI.Control c in theSplitter.Controls)
						{
							if(c.ID == ((ListBoxItem)selector.SelectedItem).ID)
							{
								value = c.ID;
								break;
							}
						}
					}
                }
            }
		    return value;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
            if((context != null) && (context.Instance != null))
            {
            return UITypeEditorEditStyle.DropDown;
            }
            return base.GetEditStyle (context);
		}

        private void ValueChanged(object sender, EventArgs e)
        {
            if(edSvc != null)
            {
            edSvc.CloseDropDown();
            }
        }

    	private class ListBoxItem 
		{
			public string ID;
			public ListBoxItem(string id)
			{
				ID = id;
			}
			/// <summary>
			/// The list box shows each item through ToString, so each entry displays the bare ID.
			/// </summary>
			public override string ToString()
			{
				return string.Format("{0}", ID);
			}
		}

	}
}
