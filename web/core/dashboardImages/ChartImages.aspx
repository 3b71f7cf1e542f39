<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.ImageGenerator" %>
<%@ Import Namespace="System.Drawing" %>
<%@ Import Namespace="System.Xml" %>
<%@ Import Namespace="Welririx.Core" %>
<%@ Import Namespace="Welririx.Core.ConfigurationNew.Derived.Dashboard" %>
<%@ Import Namespace="Welririx.UI.Web" %>
<%@ Import Namespace="Welririx.UI.Web.Controls" %>
<%@ Import Namespace="Welririx.UI.Web.Controls.Charts" %>
<script runat="server">
    // The chart image (or, with "map", its client image map) of w x h pixels: with "chartId", the chart that
    // ChartControl or CmdChartUpdate stored in the database session store; with "dashboard" and "panel", the chart
    // of that panel of Config/Dashboard.config, filled by the panel's QUERY elements.
    protected override void Generate(out ClientImageMap map, out System.Drawing.Image im)
    {
        int w = int.Parse(Request.QueryString["w"]), h = int.Parse(Request.QueryString["h"]);
        map = new ClientImageMap();
        im = new Bitmap(w, h);
        using (Graphics g = Graphics.FromImage(im))
        {
            string chartId = Request.QueryString["chartId"];
            if (chartId != null)
            {
                Chart chart = SessionUtils.GetDatabaseSessionValue(Session, CurrentUser, chartId) as Chart;
                if (chart == null)
                    throw new InvalidOperationException("The chart " + chartId + " is not in the session.");
                if (ChartClientId != null)
                    chart.ChartClientId = ChartClientId;
                chart.Draw(g, map, new RectangleF(0, 0, w, h));
                return;
            }

            string dashboard = Request.QueryString["dashboard"], panelName = Request.QueryString["panel"];
            DashboardConfig config = (DashboardConfig)ServerApplication.ConfigContext.GetConfig("Dashboard");
            DashboardConfigElement dashConfig = config.Config.GetDashboard(dashboard);
            PanelConfigElement panel = dashConfig == null ? null : dashConfig.GetPanel(panelName);
            if (panel == null)
                throw new InvalidOperationException("No panel " + panelName + " in the dashboard " + dashboard + ".");
            if (panel.AccessID != 0 && (CurrentUser == null || !CurrentUser.HasAccess(panel.AccessID)))
                throw new UnauthorizedAccessException("The panel " + panelName + " needs right " + panel.AccessID + ".");

            DashboardAdapter adapter = new DashboardAdapter(panel.Control.Name, ChartClientId ?? panelName);
            XmlDocument doc = new XmlDocument();
            doc.Load(config.FileName);
            foreach (XmlElement dashElement in doc.DocumentElement.GetElementsByTagName("DASHBOARD"))
                if (dashElement.GetAttribute("name") == dashboard)
                    foreach (XmlElement panelElement in dashElement.GetElementsByTagName("PANEL"))
                        if (panelElement.GetAttribute("name") == panelName)
                            foreach (XmlElement query in panelElement.GetElementsByTagName("QUERY"))
                                adapter.AddQuery(query.GetAttribute("name"), query.InnerText);
            adapter.SetCustomTemplateParameters(panel);
            Result result = adapter.LoadData(CurrentUser);
            if (result.HasFailed)
                throw new ResultException(result);
            adapter.CreateImage(g, map, 0, 0, w, h);
        }
    }
</script>
<html><body><form runat="server"></form></body></html>
