using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms.Design;

using Welririx.Core;
using Welririx.Core.Business;

using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// The type editor that lets the user select the data element a property is bound to.
    /// </summary>
    public class BindingEditor:UITypeEditor
    {
        private IWindowsFormsEditorService edSvc;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object val)
        {
            if(context != null && context.Instance != null && provider != null)
            {
                edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (edSvc != null)
                {
                    BindDialog.BindType bindType = BindDialog.BindType.Primitive; //RULE: a default bind setting
                    Type dataType = null;

                    //RULE: if property is preceeded by ComponentBindAttribute or CollectionBindAttribute, component of user selected "element" is of collection type. Used this way on Table.DataSource.
                    Attribute attr = context.PropertyDescriptor.Attributes[typeof(CollectionBindAttribute)];
                    if (attr != null)
                        bindType = BindDialog.BindType.Collection;

                    // While trying to create an instance of Binddialog it creates the bindable control listbox items that acts as component for primitive and collection binding/control properties.

                    if (context.Instance.GetType() == typeof(GridColumn))
                    {
                        dataType = GetRootType((GridColumn)context.Instance);
                    }

                    BindDialog bindDialog = new BindDialog(context.Instance, bindType, dataType, (string)val);

                    // Displays the user selection and assigns the selected value as the property to the current context.
                    if (edSvc.ShowDialog(bindDialog) == System.Windows.Forms.DialogResult.OK)
                    {
                        val = bindDialog.Result;
                    }
                }
            }

            return val;
        }

        private Type GetRootType(GridColumn gc)
        {
            Grid g = null;
            
            g = (Welririx.UI.Web.Controls.Grid) gc.ParentGrid;

            Type t = null;
            Type rootType;

            // This table is empty here, so ContainsKey is always false, t stays null and the
            // method returns null.
            System.Collections.Hashtable derivedMonikers = new Hashtable();
            int monikerEndIndex = g.Bind.IndexOf('.');
            string moniker = g.Bind;

            if(monikerEndIndex > -1)
            {
                moniker = g.Bind.Substring(0, monikerEndIndex);
            }

            if (moniker.Length > 0 && derivedMonikers.ContainsKey(moniker))
            {
                Result result = ServerApplication.GetType((string)derivedMonikers[moniker], out rootType);
                if(result.IsSuccess)
                {
                    int propStartIndex = monikerEndIndex + 1;
                    Type dataType = rootType;
                    monikerEndIndex = g.Bind.IndexOf('.', propStartIndex);
                    while(monikerEndIndex > -1)
                    {
                        // Substring takes the segment length here, measured from propStartIndex
                        // to the next dot.
                        string inner = g.Bind.Substring(propStartIndex, monikerEndIndex - propStartIndex);

                        PropertyInfo info = dataType.GetProperty(inner);
                        if(info == null && dataType.IsInterface)
                        {
                            Type[] types = dataType.GetInterfaces();
                            foreach(Type type in types)
                            {
                                info = type.GetProperty(inner);
                                if(info != null)
                                    break;
                            }
                        }

                        if(info != null)
                        {
                            dataType = info.PropertyType;
                            propStartIndex = monikerEndIndex + 1;
                            monikerEndIndex = g.Bind.IndexOf('.', propStartIndex);
                        }
                        else
                            break;
                    }

                    PropertyInfo lastInfo = dataType.GetProperty(g.Bind.Substring(propStartIndex));
                    if(lastInfo != null)
                        t = lastInfo.PropertyType;
                }
            }

            if (t == null)
            {
                return null;
            }

            // The item type name is the collection type name without the trailing "Collection"
            string itemTypeName = t.FullName.Substring(0, t.FullName.Length - 10);
            Type itemType = t.Assembly.GetType(itemTypeName, false, true);
            if (itemType == null)
            {
                // Falls back to an exact full-name match in the same assembly.
                foreach (Type type in t.Assembly.GetTypes())
                {
                    if (type.FullName == itemTypeName)
                    {
                        itemType = type;
                        break;
                    }
                }
            }
            return itemType;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if(context != null && context.Instance != null)
            {
                // Modal style makes the designer show the button that opens the dialog.
                return UITypeEditorEditStyle.Modal;
            }
            return base.GetEditStyle (context);
        }
    }
}
