using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

namespace Welririx.Core.ConfigurationNew.Derived.Reports
{
    public enum ReportType { ReportManagement, RV_PDF, RV_Html, RV_Excel, RV_Powerpoint, RV_RTF, RV_TIFF, RV_Word, Odyssey, Hummingbird }

    /// <summary>
    /// The reports and documents of pages (Config/Reports.config): PAGE(moniker, name) entries of REPORT entries, and
    /// the dashboard's reports (DASHBOARDREPORTS).
    /// </summary>
    public class ReportsConfig : ConfigSection<ReportsConfigElement>
    {
        public ReportsConfig(string fileName) : base(fileName, null, e => new ReportsConfigElement(e)) { }
    }

    public class ReportsConfigElement : ConfigElement
    {
        private readonly List<PageConfigElement> m_Pages;
        private readonly PageConfigElement m_Dashboard;

        public ReportsConfigElement(XmlElement element) : base(element)
        {
            m_Pages = Children("PAGE", e => new PageConfigElement(e));
            m_Dashboard = Child("DASHBOARDREPORTS", e => new PageConfigElement(e)) ?? new PageConfigElement(null);
        }

        /// <summary>Whether report menus are sorted by their text.</summary>
        public bool ArrangeInAlphaOrder { get { return Bool("alphaorder"); } }

        /// <summary>The reports of the applet's page (case ignored), or null.</summary>
        public PageConfigElement GetPage(string moniker, string pageName)
        {
            return m_Pages.FirstOrDefault(p => p.Moniker == moniker && string.Equals(p.Name, pageName, StringComparison.OrdinalIgnoreCase));
        }

        public PageConfigElement GetDashboardReports()
        {
            return m_Dashboard;
        }
    }

    public class PageConfigElement : ConfigElement
    {
        private readonly List<ReportConfigElement> m_Reports;

        public PageConfigElement(XmlElement element) : base(element)
        {
            m_Reports = Children("REPORT", e => new ReportConfigElement(e));
        }

        internal string Moniker { get { return Attr("moniker"); } }
        internal string Name { get { return Attr("name"); } }
        public IEnumerable<ReportConfigElement> Reports { get { return m_Reports; } }

        /// <summary>The report of that id, or null.</summary>
        public ReportConfigElement GetReport(string reportId)
        {
            return m_Reports.FirstOrDefault(r => r.ReportId == reportId);
        }

        /// <summary>The reports to offer for the record and user (see <see cref="ReportConfigElement.Include"/>), sorted by text when asked.</summary>
        public IList<ReportConfigElement> FilteredReports(ComponentList list, IComponent component, IAccessUser user, bool alphaOrder)
        {
            var reports = m_Reports.Where(r => r.Include(list, component, user));
            if (alphaOrder) reports = reports.OrderBy(r => r.DisplayText, StringComparer.CurrentCultureIgnoreCase);
            return reports.ToList();
        }
    }

    public class ReportConfigElement : ConfigElement
    {
        public ReportConfigElement(XmlElement element) : base(element) { }

        public string ReportId { get { return Attr("id"); } }
        public string DisplayText { get { return Attr("text"); } }
        public string CommandId { get { return Attr("commandid"); } }
        public ReportType ReportType { get { return Enum("type", ReportType.ReportManagement); } }
        /// <summary>A document (the Documents button) rather than a report (the Reports button).</summary>
        public bool IsDocument { get { return Bool("document"); } }
        public bool Show { get { return Bool("show", true); } }
        /// <summary>The report that printing the page prints.</summary>
        public bool IsDefaultPrint { get { return Bool("defaultprint"); } }
        internal int AccessId { get { return Int("accessid"); } }
        internal string License { get { return Attr("license"); } }

        /// <summary>
        /// Whether the report is offered: it is shown, the user holds its right and licence, and, when it names a
        /// property of the record, the record <paramref name="component"/> has the value it names.
        /// </summary>
        public bool Include(ComponentList list, IComponent component, IAccessUser user)
        {
            if (!Show || (AccessId != 0 && (user == null || !user.HasAccess(AccessId)))) return false;
            if (!string.IsNullOrEmpty(License) && (user == null || !user.HasLicense(License))) return false;
            string property = Attr("property");
            if (string.IsNullOrEmpty(property)) return true;
            if (component == null) return false;
            object value = component.GetProperty(property);
            return string.Equals(value == null ? "" : Convert.ToString(value), Attr("value") ?? "", StringComparison.OrdinalIgnoreCase);
        }
    }
}
