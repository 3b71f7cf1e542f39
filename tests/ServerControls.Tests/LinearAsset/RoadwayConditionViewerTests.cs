/*
 * Renders a RoadwayConditionViewer filled by hand under a signed-in page. The test checks the HTML
 * for its condition index label, inspection rows, both chart grids, the metre ruler label and the
 * client control type.
 */
using System;
using System.Web.UI.WebControls;
using ServerControls.Tests.Agency;
using ServerControls.Tests.AssetManagement;
using Welririx.Core.Configuration;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Controls.LinearAsset;
using Xunit;

namespace ServerControls.Tests.LinearAsset
{
    public class RoadwayConditionViewerTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public RoadwayConditionViewerTests(AgencySite site)
        {
            m_Site = site;
        }

        [Fact]
        public void Renders_condition_lines_inspection_rows_and_a_ruler_in_meters()
        {
            string output = SignedIn.In(m_Site, () =>
            {
                // A 600-pixel view of 0 to 10560 feet; setting the ruler unit to meters makes the
                // top ruler's label read Meters.
                var viewer = new RoadwayConditionViewer { ID = "rcv", Width = Unit.Pixel(600), BeginLineage = 0, EndLineage = 10560 };
                viewer.TopLineageRulerUnit = LinearUnit.Meters;
                viewer.AddConditionIndex("PCI", "Pavement condition", 0, 100);
                viewer.AddConditionIndexData("PCI", 0, 5280, 80, new DateTime(2023, 5, 1));
                // This PCI reading overlaps the first one from 4000 to 5280 feet and is a year
                // newer.
                viewer.AddConditionIndexData("PCI", 4000, 10560, 55, new DateTime(2024, 5, 1));
                viewer.AddInspectionType("Visual", "Visual inspections", FeatureRowType.Inspection);
                viewer.AddInspection("Visual", "I1", new DateTime(2024, 5, 1, 9, 15, 0), 0, 10560, "Cracking");
                // I2 lies inside I1's range on the same day; the assertions expect both
                // descriptions in the output.
                viewer.AddInspection("Visual", "I2", new DateTime(2024, 5, 1, 16, 40, 0), 2000, 3000, "Pothole");
                return SignedIn.Render(viewer);
            });

            Assert.Contains("Pavement condition", output);
            Assert.Contains("Visual inspections", output);
            Assert.Contains("Cracking", output);
            Assert.Contains("Pothole", output);
            Assert.Contains("ConditionChartGrid", output);
            Assert.Contains("VerticalConditionChartGrid", output);
            Assert.Contains("'labelText': \"Meters\"", output);
            Assert.Contains("type: 'ipsLinearAssetViewer'", output);
        }
    }
}
