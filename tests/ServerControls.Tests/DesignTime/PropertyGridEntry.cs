using System;
using System.ComponentModel;
using System.Linq;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ServerControls.Tests.DesignTime
{
    /// <summary>
    /// One property of a control in Visual Studio's property grid, as its type editor sees it: the context (the control
    /// and the property), the services, and the editor service, which shows a dialog modally and a control in a
    /// drop-down until it is closed. What the user does there is played in once the dialog or drop-down is shown.
    /// Windows Forms needs an X display (the tests run under xvfb-run).
    /// </summary>
    internal sealed class PropertyGridEntry : ITypeDescriptorContext, IWindowsFormsEditorService
    {
        private readonly Action<Control> m_User;
        private Form m_DropDown;

        public PropertyGridEntry(object instance, string property, Action<Control> user)
        {
            Instance = instance;
            PropertyDescriptor = property == null ? null : TypeDescriptor.GetProperties(instance)[property];
            m_User = user;
        }

        public object Instance { get; }
        public PropertyDescriptor PropertyDescriptor { get; }
        public IContainer Container => null;

        /// <summary>
        /// The editor that the property's (else the instance's type's) [Editor] names. Most attributes name both the editor
        /// and its base type as text without an assembly, which plain reflection (PropertyDescriptor.GetEditor) cannot
        /// resolve; the names are resolved as the designer host resolves them, among the loaded assemblies.
        /// </summary>
        public UITypeEditor Editor
        {
            get
            {
                AttributeCollection attributes = PropertyDescriptor != null ? PropertyDescriptor.Attributes : TypeDescriptor.GetAttributes(Instance);
                EditorAttribute editor = attributes.OfType<EditorAttribute>().First(a => a.EditorBaseTypeName.StartsWith(typeof(UITypeEditor).FullName));
                string name = editor.EditorTypeName.Split(',')[0];
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);
                // An editor made for a type (a collection editor) is given the property's type.
                return (UITypeEditor)(type.GetConstructor(new[] { typeof(Type) }) != null ? Activator.CreateInstance(type, PropertyDescriptor.PropertyType)
                                                                                           : Activator.CreateInstance(type));
            }
        }

        /// <summary>The grid's edit button: the property's editor edits its value.</summary>
        public object Edit(object value) => Editor.EditValue(this, this, value);

        public object GetService(Type serviceType) => serviceType == typeof(IWindowsFormsEditorService) ? this : null;
        public bool OnComponentChanging() => true;
        public void OnComponentChanged() { }

        public DialogResult ShowDialog(Form dialog)
        {
            dialog.Shown += (s, e) => m_User(dialog);
            // What stays open (a message box over the dialog) is closed after a while: the test fails rather than waits.
            using (var timeout = new Timer { Interval = 20000 })
            {
                timeout.Tick += (s, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToList()) form.Close(); };
                timeout.Start();
                return dialog.ShowDialog();
            }
        }

        public void DropDownControl(Control control)
        {
            using (m_DropDown = new Form { FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false })
            {
                m_DropDown.Controls.Add(control);
                m_DropDown.Shown += (s, e) => m_User(control);
                m_DropDown.ShowDialog();
                m_DropDown.Controls.Remove(control);
            }
            m_DropDown = null;
        }

        public void CloseDropDown() => m_DropDown?.Close();
    }
}
