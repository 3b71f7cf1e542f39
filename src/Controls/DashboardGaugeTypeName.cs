/*
 * Names the chart and gauge kinds a dashboard gauge can take, numbered from zero.
 */
namespace Welririx.UI.Web.Controls
{
    public enum DashboardGaugeTypeName
    { 
        PieChart,
        LineChart,
        BarChart,
        LinearGauge,
        AngularGauge
    }
}
