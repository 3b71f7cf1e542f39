/*
 * Draws a placeholder in the area below the title: a red rectangle crossed by both diagonals, with
 * the placeholder text written in the settings' error font and brush. That area is registered as
 * one click region. Data initialization reads nothing and reports success, and parameter handling
 * defers to the base chart.
 */
using System.Data;
using System.Drawing;
using Welririx.Core;

namespace Welririx.UI.Web.Controls.Charts
{
    [System.Serializable()]
    public class PlaceHolderChart : Chart
    {
        Chart.ChartVisualSettings _Settings;
        /// <summary>
        /// One shared instance built with default visual settings and an empty id; a
        /// PlaceholderText set on it is seen by every user of Instance.
        /// </summary>
        public static PlaceHolderChart Instance = new PlaceHolderChart();

        private string _PlaceholderText = "Chart graphic goes here";

        public string PlaceholderText
        {
            get { return _PlaceholderText; }
            set { _PlaceholderText = value; }
        }

        public PlaceHolderChart() : this(new ChartVisualSettings(), "")
        {
        }

        private PlaceHolderChart(Chart.ChartVisualSettings settings, string id) : base(settings, id)
        {
            // Kept so drawing can reach ErrorFont and ErrorBrush from the same settings object
            // given to the base chart.
            _Settings = settings;
            Title = "THIS IS A PLACEHOLDER";
        }

        public override Result DashboardInitFromDataSet(DataSet[] data)
        {
            return Result.Success;
        }

        protected override void DrawChartBelowTitle(Graphics g, RectangleF area)
        {
            g.DrawLine(Pens.Red, area.Left, area.Top, area.Right, area.Top);
            g.DrawLine(Pens.Red, area.Left, area.Bottom, area.Right, area.Bottom);
            g.DrawLine(Pens.Red, area.Left, area.Top, area.Left, area.Bottom);
            g.DrawLine(Pens.Red, area.Right, area.Top, area.Right, area.Bottom);
            // The last two lines are the diagonals, forming an X over the outlined area.
            g.DrawLine(Pens.Red, area.Left, area.Top, area.Right, area.Bottom);
            g.DrawLine(Pens.Red, area.Right, area.Top, area.Left, area.Bottom);
            g.DrawString(_PlaceholderText, _Settings.ErrorFont, _Settings.ErrorBrush, area);
            AddClickArea(ClientArea.CreateRectangle(area, null, _PlaceholderText, ChartClientId));
        }

        public override void DashboardApplyParameters(System.Collections.Generic.IDictionary<string, string> parameters,
                                                      DashboardGaugeUserConfig config,
                                                      System.Collections.Generic.IList<string> queryNames)
        {
            base.DashboardApplyParameters(parameters, config, queryNames);
        }
    }
}
