/*
 * Property editor that shows a drop-down list of the ClientIDs of the GroupBox's EditBox children
 * and returns the ClientID the user picks. EditValue fills a ListBox, preselects the entry equal
 * to the current value, and opens it through the editor service; ValueChanged closes the drop-down
 * when the selection changes. The service is kept in a field so the event handler can reach it.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.Controls
{
    public class GroupBoxTitleSelectionEditor : UITypeEditor
    {
        /// <summary>
        /// Set on each EditValue call and read by ValueChanged; it stays null until an editor
        /// service is found.
        /// </summary>
        private IWindowsFormsEditorService edSvc = null;
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a context, instance or provider, the incoming value is returned unchanged.
            if (context != null && context.Instance != null && provider != null)
            {
                edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (edSvc != null)
                {
                    ListBox listBox = new ListBox();


                    // If the edited instance is not a GroupBox, the list opens empty.
                    GroupBox groupBox = context.Instance as GroupBox;
                    ListBoxItem selItem = null;
                    if (groupBox != null)
                    {
                        foreach (System.Web.UI.Control ctrl in groupBox.Controls)
                        {
                            if (ctrl is EditBox)
                            {
                                EditBox eb = ctrl as EditBox;
                                ListBoxItem item = new ListBoxItem(eb.ClientID);
                                listBox.Items.Add(item);
                                if (value != null)
                                {
                                    // The cast requires value to be a string; the item whose ID
                                    // equals it becomes the preselected entry.
                                    if (item.ID == (string)value)
                                    {
                                        selItem = item;
                                    }
                                }
                            }
                        }
                    }
                    listBox.SelectedIndexChanged += new EventHandler(ValueChanged);
                    if (selItem != null)
                    {
                        listBox.SelectedItem = selItem;
                    }
                    // DropDownControl does not return until the drop-down is closed, so
                    // SelectedItem below reflects the user's choice.
                    edSvc.DropDownControl(listBox);
                    // If nothing is selected, the original value is returned.
                    if (groupBox != null && listBox.SelectedItem != null)
                    {
                        foreach (System.Web.UI.Control ctrl in groupBox.Controls)
                        {
                            if (ctrl is EditBox)
                            {
                                EditBox eb = ctrl as EditBox;
                                // The listed ID is a ClientID and is compared with eb.ClientID here; if
                                // no child matches, the original value is returned.
                                if ((eb.ClientID) == ((ListBoxItem)listBox.SelectedItem).ID)
                                {
                                    value = eb.ClientID;
                                    break;
                                }
                            }
                        }
                    }

                }
            }

            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null && context.Instance != null)
            {
                // Returning DropDown tells the property grid to show a drop-down arrow; without an
                // instance the base style is used.
                return UITypeEditorEditStyle.DropDown;
            }
            return base.GetEditStyle(context);
        }

        /// <summary>
        /// Event handler for the list box's SelectedIndexChanged event. This event
        /// is called when the selected item changes via user selection
        /// </summary>
        /// <param name="sender">The list box that fired the event</param>
        /// <param name="e">Event fired</param>
        private void ValueChanged(object sender, EventArgs e)
        {
            if (edSvc != null)
            {
                edSvc.CloseDropDown();
            }
        }
        /// <summary>
        /// The ListBox displays each item through ToString, so the ClientID is what the user sees.
        /// </summary>
        private class ListBoxItem
        {
            public string ID;
            public ListBoxItem(string id)
            {
                this.ID = id;
            }
            public override string ToString()
            {
                return String.Format("{0}", ID);
            }
        }
    }
}
