<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Import Namespace="Welririx.UI.Web.Controls" %>
<%@ Import Namespace="Welririx.UI.Web.Controls.Charts" %>
<script runat="server">
    // A ChartControl showing a chart of the type that the query names, with items keyed k1, k2; with "update",
    // the same chart sent again by CmdChartUpdate.
    protected void Page_Load(object sender, EventArgs e)
    {
        switch (Request.QueryString["type"])
        {
            case "pie":
                PieChart pie = new PieChart();
                pie.Items.Add(new PieChart.PieChartItem("k1", "One", 3));
                pie.Items.Add(new PieChart.PieChartItem("k2", "Two", 5));
                CHART.Chart = pie;
                break;
            case "bar":
                BarChart bar = new BarChart();
                bar.Items.Add(new BarChart.BarChartItem("One", 1, 4) { Key = "k1" });
                bar.Items.Add(new BarChart.BarChartItem("Two", 2, 3) { Key = "k2" });
                bar.SetCustomXLabels("2023", "2024");
                CHART.Chart = bar;
                break;
            case "line":
                LineChart line = new LineChart();
                line.Items.Add(new LineChart.LineChartItem("One", new double[,] { { 1, 2 }, { 2, 5 } }) { Key = "k1" });
                line.Items.Add(new LineChart.LineChartItem("Two", new double[,] { { 1, 4 }, { 2, 1 } }) { Key = "k2" });
                CHART.Chart = line;
                break;
            case "lineargauge":
                LinearGaugeChart linear = new LinearGaugeChart();
                linear.Items.Add(new LinearGaugeChart.LinearGaugeChartItem("k1", "One", 4));
                linear.Items.Add(new LinearGaugeChart.LinearGaugeChartItem("k2", "Two", 9));
                CHART.Chart = linear;
                break;
            case "angulargauge":
                AngularGaugeChart angular = new AngularGaugeChart();
                angular.Items.Add(new AngularGaugeChart.AngularGaugeChartItem("One", 40) { Key = "k1" });
                angular.Items.Add(new AngularGaugeChart.AngularGaugeChartItem("Two", 70) { Key = "k2" });
                angular.MaxValue = 100;
                CHART.Chart = angular;
                break;
        }
        CHART.Chart.Title = Request.QueryString["type"];
        if (Request.QueryString["update"] != null)
            AddCommand(new CmdChartUpdate("CHART", CHART.Chart));
    }
</script>
<html><body><form runat="server"><ips:ChartControl id="CHART" runat="server" Width="400px" Height="300px" /></form></body></html>
