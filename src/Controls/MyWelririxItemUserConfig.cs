using System;
using System.Xml;
using Welririx.Core;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.ConfigurationNew.Derived.Dashboard;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// One item of a user's "my" page (dashboard, custom group box, to-do list): the global item it comes from,
    /// found again by its name in the Dashboard configuration, and the user's own id and title for it.
    /// Its XML element has the global item's tag (DASHBOARD, CUSTOMGROUPBOX, TODOLIST) with name, id and title.
    /// </summary>
    [Serializable()]
    public abstract class MyWelririxItemUserConfig
    {
        private string m_Tag;
        private string m_Name;
        private string m_UserConfigId;
        private string m_Title;
        [NonSerialized]
        private ConfigElement m_GlobalConfig;

        protected void InitializeFromGlobal(ConfigElement globalConfig)
        {
            m_GlobalConfig = globalConfig;
            if (globalConfig is DashboardConfigElement)
            {
                m_Tag = "DASHBOARD";
                m_Name = ((DashboardConfigElement)globalConfig).Name;
            }
            else if (globalConfig is CustomGroupBoxElement)
            {
                m_Tag = "CUSTOMGROUPBOX";
                m_Name = ((CustomGroupBoxElement)globalConfig).Name;
                m_Title = ((CustomGroupBoxElement)globalConfig).Title;
            }
            else if (globalConfig is TodoListConfigElement)
            {
                m_Tag = "TODOLIST";
                m_Name = ((TodoListConfigElement)globalConfig).Name;
                m_Title = ((TodoListConfigElement)globalConfig).Title;
            }
            m_UserConfigId = m_Name;
            if (string.IsNullOrEmpty(m_Title))
                m_Title = m_Name;
        }

        protected void InitializeFromXml(XmlElement element)
        {
            m_Tag = element.Name;
            m_Name = element.GetAttribute("name");
            m_UserConfigId = element.HasAttribute("id") ? element.GetAttribute("id") : m_Name;
            m_Title = element.HasAttribute("title") ? element.GetAttribute("title") : m_Name;
        }

        /// <summary>The global item, or null when the configuration no longer has it.</summary>
        public ConfigElement GlobalConfig
        {
            get
            {
                if (m_GlobalConfig == null)
                {
                    DashboardConfig config = ServerApplication.ConfigContext.GetConfig("Dashboard") as DashboardConfig;
                    DashboardsConfigElement items = config == null ? null : config.Config;
                    if (items != null)
                    {
                        if (m_Tag == "DASHBOARD")
                            m_GlobalConfig = items.GetDashboard(m_Name);
                        else if (m_Tag == "CUSTOMGROUPBOX")
                            m_GlobalConfig = items.GetCustomGroupBox(m_Name);
                        else if (m_Tag == "TODOLIST")
                            m_GlobalConfig = items.GetTodoList(m_Name);
                    }
                }
                return m_GlobalConfig;
            }
        }

        public string Name { get { return m_Name; } }

        public string UserConfigId
        {
            get { return m_UserConfigId; }
            set { m_UserConfigId = value; }
        }

        public string Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        /// <summary>A copy the user can change without changing this one.</summary>
        public MyWelririxItemUserConfig Clone()
        {
            MyWelririxItemUserConfig clone = (MyWelririxItemUserConfig)MemberwiseClone();
            CopyCloneProps(clone);
            return clone;
        }

        /// <summary>Gives the clone its own copies of what the derived item holds.</summary>
        protected virtual void CopyCloneProps(MyWelririxItemUserConfig clone)
        {
        }

        public abstract void ToXml(XmlDocument doc, XmlElement parent);

        protected void AddAttributesToXml(XmlElement element)
        {
            element.SetAttribute("name", m_Name);
            element.SetAttribute("id", m_UserConfigId);
            element.SetAttribute("title", m_Title);
        }
    }
}
