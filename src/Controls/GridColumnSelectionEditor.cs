/*
 * Design-time drop-down editor for a property that holds a grid column ID. It lists the columns of
 * the Grid being edited, or of the grid a column being edited belongs to, and returns the ID the
 * user picks. EditValue opens the list through the Windows Forms editor service. ValueChanged,
 * wired to the list's selection event, closes it through the same service kept in a field.
 */
using System;

using System.Drawing.Design;
using System.Web.UI;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Windows.Forms;
using Welririx.UI.Web;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    public class GridColumnSelectionEditor:UITypeEditor 
    {
        /// <summary>
        /// Set on each EditValue call so that ValueChanged can close the drop-down that call
        /// opened.
        /// </summary>
        IWindowsFormsEditorService edSvc;
        
        private class ListBoxItem
        {
            public string ID;
            public string Title;

            public ListBoxItem(string title, string id)
            {
                ID = id;
                Title = title;
            }

            public override string ToString()
            {
                // Shown text is the ID followed by the display name in brackets, e.g. "Price (Unit
                // price)"; only ID is compared when matching a value.
                return String.Format("{0} ({1})", ID, Title);
            }
        }
    
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (context != null && context.Instance != null && provider != null)
            {
                edSvc =  (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                
                if (edSvc != null)
                {
                    ListBox lbox = new ListBox();
                    // The edited object may be the grid itself or a column. For a column its
                    // ParentGrid supplies the list, and with neither the list stays empty.
                    Grid  grid = context.Instance as Grid;

                    if (grid == null)
                    {
                        GridColumn  column = context.Instance as GridColumn;
                        if (column != null)
                            grid = column.ParentGrid;
                     }

                     ListBoxItem defaultItem = null;
                     if (grid != null)
                     {
                         foreach (GridColumn column in grid.Columns)
                         {
                             ListBoxItem item = new ListBoxItem(column.DisplayName, column.ID);
                             lbox.Items.Add(item);
                             // The current value, compared as a string ID, decides which item
                             // starts selected.
                             if (value != null && item.ID == (string) value)
                                 defaultItem = item;
                         }
                     }
                     lbox.SelectedIndexChanged += new System.EventHandler(this.ValueChanged);
                     if (defaultItem != null)
                         lbox.SelectedItem = defaultItem;

                     // Blocks until the drop-down closes, either through ValueChanged on a
                     // selection or by the user dismissing it.
                     edSvc.DropDownControl(lbox);
                     
                     // With nothing selected the incoming value is returned unchanged; otherwise
                     // the selected ID replaces it only if it still names a column of the grid.
                     if (grid != null && lbox.SelectedItem != null)	// user didn't ESC !!
                     {
                         foreach (GridColumn column in grid.Columns)
                         {
                             if (column.ID == ((ListBoxItem)lbox.SelectedItem).ID)
                             {
                                 value = column.ID;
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
            // Offers the drop-down style only when there is an instance to read columns from;
            // otherwise the base style applies.
            if (context != null && context.Instance != null)
                return UITypeEditorEditStyle.DropDown;

            return base.GetEditStyle(context);
        }
  
        private void ValueChanged(object sender, System.EventArgs e)
        {
            if (edSvc != null)
                edSvc.CloseDropDown();
        }
    }
}
