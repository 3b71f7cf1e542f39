/*
 * Per-user settings for a custom group box dashboard item, built either from a global
 * CustomGroupBoxElement or from saved XML, and written back as a CUSTOMGROUPBOX element whose
 * attributes come from the base class.
 */
using System;
using System.Xml;
using Welririx.Core.ConfigurationNew;

namespace Welririx.UI.Web.Controls
{
    [Serializable()]
    public class CustomBoxUserConfig : MyWelririxItemUserConfig
    {
        public CustomBoxUserConfig(Welririx.Core.ConfigurationNew.Derived.Dashboard.CustomGroupBoxElement customBoxConfig)
        {
            InitializeFromGlobal(customBoxConfig);
        }

		protected override void CopyCloneProps(MyWelririxItemUserConfig clone)
		{
			// The cast gives the argument the static type CustomBoxUserConfig, so the private
			// overload is chosen instead of this method calling itself; that overload copies
			// nothing because the class adds no fields.
			CopyCloneProps(clone as CustomBoxUserConfig);
		}

		private void CopyCloneProps(CustomBoxUserConfig clone)
		{
		}

        public CustomBoxUserConfig(XmlElement element)
        {
            InitializeFromXml(element);
        }

		public Welririx.Core.ConfigurationNew.Derived.Dashboard.CustomGroupBoxElement CustomBoxGlobalConfig
        {
            get { return this.GlobalConfig as Welririx.Core.ConfigurationNew.Derived.Dashboard.CustomGroupBoxElement; }
        }

        public override void ToXml(XmlDocument doc, XmlElement parent)
        {
            XmlElement display = doc.CreateElement("CUSTOMGROUPBOX");
            parent.AppendChild(display);
            AddAttributesToXml(display);
        }
	}
}
