/*
 * Fixed set of dashboard gauge kinds, each pairing a gauge image type name with a preferences form
 * path and an icon path. The constructor is private, so only the static instances exist.
 */
using System;

namespace Welririx.UI.Web.Controls
{
  /// <summary>
  /// Summary description for DashboardGaugeType.
  /// </summary>
  public class DashboardGaugeType
  {
    public static DashboardGaugeType FromStringName(string name)
    {
      // Matching is case-insensitive through ToLower; a null name throws NullReferenceException
      // and an unknown name returns null, so callers must check the result.
      switch (name.ToLower())
      {
        case "piechart": return PieChart;
        case "linechart": return LineChart;
        case "barchart": return BarChart;
        case "lineargauge": return LinearGauge;
        case "angulargauge": return AngularGauge;
        // odometer shares the angular gauge's type, form and icon.
        case "odometer": return AngularGauge; //Hey, we're saving a resource
        default: return null;
      }
    }

    /// <summary>
    /// Full type name as a string, for example Welririx.UI.Web.Controls.PieChartGauge for PieChart.
    /// </summary>
    private readonly string m_GaugeImageTypeName;
    private readonly string m_IconUrl;
    private readonly string m_PreferencesFormUrl;

    private DashboardGaugeType(string gaugeImageTypeName, string preferencesFormUrl,
                               string iconUrl)
    {
      m_GaugeImageTypeName = gaugeImageTypeName;
      m_PreferencesFormUrl = preferencesFormUrl;
      m_IconUrl = iconUrl;
    }

    /// <summary>
    /// All three values are set once in the constructor and are read-only afterwards.
    /// </summary>
    public string GaugeImageTypeName { get { return m_GaugeImageTypeName; } }
    public string PreferencesFormUrl { get { return m_PreferencesFormUrl; } }
    public string IconUrl { get { return m_IconUrl; } }

    public static readonly DashboardGaugeType PieChart =
        new DashboardGaugeType("Welririx.UI.Web.Controls.PieChartGauge",
                               "/EditPieChartPrefs.ascx",
                               "MyWelririxApplet/Dashboard_PieChart.gif");
    public static readonly DashboardGaugeType LineChart =
        new DashboardGaugeType("Welririx.UI.Web.Controls.LineChartGauge",
                               "/EditLineChartPrefs.ascx",
                               "MyWelririxApplet/Dashboard_LineChart.gif");
    /// <summary>
    /// Not returned by FromStringName; it differs from LineChart only in its type name, sharing the
    /// same form and icon.
    /// </summary>
    public static readonly DashboardGaugeType LineChartNew =
        new DashboardGaugeType("Welririx.UI.Web.Controls.LineChartGaugeNew",
                               "/EditLineChartPrefs.ascx",
                               "MyWelririxApplet/Dashboard_LineChart.gif");
    public static readonly DashboardGaugeType BarChart =
        new DashboardGaugeType("Welririx.UI.Web.Controls.BarChartGauge",
                               "/EditBarChartPrefs.ascx",
                               "MyWelririxApplet/Dashboard_BarChart.gif");
      public static readonly DashboardGaugeType LinearGauge =
          new DashboardGaugeType("Welririx.UI.Web.Controls.LinearGauge",
                                 "/EditLinearGaugePrefs.ascx",
                                 "MyWelririxApplet/Dashboard_LinearGauge.gif");
      public static readonly DashboardGaugeType AngularGauge = 
          new DashboardGaugeType("Welririx.UI.Web.Controls.AngularGauge",
                                 "/EditAngularGaugePrefs.ascx",
                                 "MyWelririxApplet/Dashboard_AngularGauge.gif");
  }
}
