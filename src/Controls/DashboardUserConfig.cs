/*
 * Per-user dashboard item that owns the panel tree from DashboardPanelUserConfig. It parses that
 * tree from DASHBOARD XML, writes it back, and deep-copies it in its clone hook.
 */
using System;
using System.Xml;
using Welririx.Core.ConfigurationNew.Derived.Dashboard;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// A user's dashboard: its title, refresh rate (minutes) and panels. XML: DASHBOARD(name,id,title,refresh)/PANEL.
    /// </summary>
    [Serializable()]
    public class DashboardUserConfig : MyWelririxItemUserConfig
    {
        private int m_RefreshRate;
        private DashboardPanelUserConfigCollection m_Panels = new DashboardPanelUserConfigCollection();

        public DashboardUserConfig(DashboardConfigElement dashConfig)
        {
            // Built from global configuration, the dashboard starts with no panels and a refresh
            // rate of 0.
            InitializeFromGlobal(dashConfig);
        }

        public DashboardUserConfig(XmlElement element)
        {
            InitializeFromXml(element);
            // TryParse leaves m_RefreshRate at 0 when the attribute is missing or not a number,
            // unlike the panel's maxrec, which throws.
            int.TryParse(element.GetAttribute("refresh"), out m_RefreshRate);
            foreach (XmlElement panel in element.GetElementsByTagName("PANEL"))
                m_Panels.Add(new DashboardPanelUserConfig(panel, this));
        }

        public DashboardConfigElement DashboardGlobalConfig
        {
            get { return GlobalConfig as DashboardConfigElement; }
        }

        public int RefreshRate
        {
            get { return m_RefreshRate; }
            set { m_RefreshRate = value; }
        }

        public DashboardPanelUserConfigCollection Panels
        {
            get { return m_Panels; }
        }

        protected override void CopyCloneProps(MyWelririxItemUserConfig clone)
        {
            // The direct cast throws InvalidCastException if the clone is another type. The panel
            // list is rebuilt with each panel cloned under the new dashboard, so the copy shares
            // no panels with the original.
            DashboardUserConfig config = (DashboardUserConfig)clone;
            config.m_Panels = new DashboardPanelUserConfigCollection();
            foreach (DashboardPanelUserConfig panel in m_Panels)
                config.m_Panels.Add(panel.Clone(config));
        }

        public override void ToXml(XmlDocument doc, XmlElement parent)
        {
            XmlElement display = doc.CreateElement("DASHBOARD");
            parent.AppendChild(display);
            AddAttributesToXml(display);
            // refresh is written after the base attributes, and panels follow as PANEL children in
            // list order.
            display.SetAttribute("refresh", m_RefreshRate.ToString());
            foreach (DashboardPanelUserConfig panel in m_Panels)
                panel.ToXml(doc, display);
        }
    }
}
