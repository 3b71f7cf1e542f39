using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Welririx.Core.ConfigurationNew.Derived.Dashboard
{
    /// <summary>
    /// The global dashboards and "my" items (Config/Dashboard.config): DASHBOARD entries of panels that each hold one
    /// control (gauge or chart), CUSTOMGROUPBOX and TODOLIST entries.
    /// </summary>
    public class DashboardConfig : ConfigSection<DashboardsConfigElement>
    {
        public DashboardConfig(string fileName, string customFileName) : base(fileName, customFileName, e => new DashboardsConfigElement(e)) { }
    }

    public class DashboardsConfigElement : ConfigElement
    {
        private readonly List<DashboardConfigElement> m_Dashboards;
        private readonly List<CustomGroupBoxElement> m_CustomGroupBoxes;
        private readonly List<TodoListConfigElement> m_TodoLists;

        public DashboardsConfigElement(XmlElement element) : base(element)
        {
            // Only direct children of the root are collected, in document order, so any
            // customization entries come after the main file's entries.
            m_Dashboards = Children("DASHBOARD", e => new DashboardConfigElement(e));
            m_CustomGroupBoxes = Children("CUSTOMGROUPBOX", e => new CustomGroupBoxElement(e));
            m_TodoLists = Children("TODOLIST", e => new TodoListConfigElement(e));
        }

        /// <summary>
        /// Names match exactly, with case counting. When names repeat, the first entry wins, so a
        /// customization entry with a main-file entry's name is never returned. A null name matches
        /// the first entry that has no name attribute.
        /// </summary>
        public DashboardConfigElement GetDashboard(string name) { return m_Dashboards.FirstOrDefault(d => d.Name == name); }
        public CustomGroupBoxElement GetCustomGroupBox(string name) { return m_CustomGroupBoxes.FirstOrDefault(d => d.Name == name); }
        public TodoListConfigElement GetTodoList(string name) { return m_TodoLists.FirstOrDefault(d => d.Name == name); }
    }

    public class DashboardConfigElement : ConfigElement
    {
        private readonly List<PanelConfigElement> m_Panels;

        public DashboardConfigElement(XmlElement element) : base(element)
        {
            // Each panel gets this dashboard, so a caller holding only the panel can reach it
            // through ParentDashboard.
            m_Panels = Children("PANEL", e => new PanelConfigElement(e, this));
        }

        public string Name { get { return Attr("name"); } }

        /// <summary>The panel of that name, or null.</summary>
        public PanelConfigElement GetPanel(string name)
        {
            return m_Panels.FirstOrDefault(p => p.Name == name);
        }
    }

    public class PanelConfigElement : ConfigElement
    {
        public PanelConfigElement(XmlElement element, DashboardConfigElement dashboard) : base(element)
        {
            ParentDashboard = dashboard;
            // Takes only the first CONTROL child; a panel without one has a null Control, which
            // callers must check.
            Control = Child("CONTROL", e => new ControlConfigElement(e));
        }

        public string Name { get { return Attr("name"); } }
        /// <summary>
        /// A missing or unparsable maxrec, such as "abc", gives 10. Leading signs are accepted, so
        /// "-5" gives -5.
        /// </summary>
        public int MaximumRecords { get { return Int("maxrec", 10); } }
        /// <summary>The right needed to see the panel; 0 for none.</summary>
        public int AccessID { get { return Int("accessid"); } }
        public ControlConfigElement Control { get; private set; }
        public DashboardConfigElement ParentDashboard { get; private set; }
    }

    /// <summary>The chart or gauge of a panel: its titles and how its axes are labelled.</summary>
    public class ControlConfigElement : ConfigElement
    {
        public enum AxisFormats { Number, Money, ShortDate, LongDate, Month, DateMonthly, Custom }

        public ControlConfigElement(XmlElement element) : base(element) { }

        public string Name { get { return Attr("name"); } }
        public string Title { get { return Attr("title"); } }
        public string Explanation { get { return Attr("explanation"); } }
        public string XAxisName { get { return Attr("xaxisname"); } }
        public string YAxisName { get { return Attr("yaxisname"); } }
        /// <summary>
        /// Parsing ignores case, so xaxisformat="shortdate" gives ShortDate. A missing or unknown
        /// name gives Number.
        /// </summary>
        public AxisFormats XAxisFormat { get { return Enum("xaxisformat", AxisFormats.Number); } }
        public AxisFormats YAxisFormat { get { return Enum("yaxisformat", AxisFormats.Number); } }
    }

    /// <summary>A custom group box a user may place on the "my" page.</summary>
    public class CustomGroupBoxElement : ConfigElement
    {
        public CustomGroupBoxElement(XmlElement element) : base(element) { }

        public string Name { get { return Attr("name"); } }
        public string Title { get { return Attr("title"); } }
    }

    /// <summary>A to-do list a user may place on the "my" page.</summary>
    public class TodoListConfigElement : ConfigElement
    {
        public TodoListConfigElement(XmlElement element) : base(element) { }

        public string Name { get { return Attr("name"); } }
        public string Title { get { return Attr("title"); } }
    }
}
