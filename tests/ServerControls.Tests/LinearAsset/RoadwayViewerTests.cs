/*
 * Renders RoadwayViewer controls under a signed-in page and checks the HTML. The first test loads
 * roadway 1 and feeds the viewer its type-1 attached distance markers, its effective attributes
 * and one intersection. The second test gives the viewer a single marker section that lies wholly
 * outside its range.
 */
using System.Linq;
using System.Web.UI.WebControls;
using ServerControls.Tests.Agency;
using ServerControls.Tests.AssetManagement;
using Welririx.AssetManagement.Roadway;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Configuration;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Controls.LinearAsset;
using Xunit;

namespace ServerControls.Tests.LinearAsset
{
    public class RoadwayViewerTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public RoadwayViewerTests(AgencySite site)
        {
            m_Site = site;
        }

        [Fact]
        public void Renders_the_roadways_attributes_as_rows_with_feet_and_distance_marker_rulers()
        {
            string output = SignedIn.In(m_Site, () =>
            {
                var page = SignedIn.Page();
                var roadway = ServerApplication.NewComponent<IRoadway>(page.CurrentUser);
                roadway.AssetKey = 1;
                roadway.LoadByKey().Assert();

                // The view spans the whole roadway, using the loaded record's length in feet.
                var viewer = new RoadwayViewer { ID = "rv", Width = Unit.Pixel(600), BeginLineage = 0, EndLineage = roadway.RoadwayLengthInFeet };
                page.Controls.Add(viewer);
                viewer.TopLineageRulerUnit = LinearUnit.Feet;
                viewer.ShowBottomDistanceMarkers = true;
                // The collection is created from its moniker string. Roadway and
                // DistanceMarkerType are set before Load, so it reads type-1 markers on roadway 1.
                var markers = (IAttachedDistanceMarkerCollection)ServerApplication.NewComponent("Welririx.AssetManagement.Roadway.AttachedDistanceMarkerCollection", page.CurrentUser);
                markers.Roadway = 1;
                markers.DistanceMarkerType = 1;
                markers.Load().Assert();
                // Each attached marker adds a section with its name, its feet range on the roadway
                // and its marker values; the assertions expect MM 10 and MM 11.
                foreach (IAttachedDistanceMarker m in markers)
                    viewer.AddDistanceMarkingSection(m.DistanceMarker.GetProperty<string>("Name"), m.FeetFromEntity, m.FeetToEntity, m.DistanceMarkerFrom, m.DistanceMarkerTo);

                viewer.AddAssetType("Attributes", "Roadway attributes", FeatureRowType.Attribute, 1);
                // Attributes whose IsEffective is false are skipped; the assertions expect Speed
                // limit and School zone but not Old speed limit.
                foreach (IRWAttribute a in ((IComponentCollection)roadway.GetProperty("RWAttributeCollection")).Cast<IRWAttribute>().Where(a => a.IsEffective))
                    viewer.AddFeature("Attributes", a.RoadwayAttributeKey.ToString(), a.FeetFromEntity, a.FeetToEntity, a.GetProperty<string>("Name"));
                // A signalized intersection at 3000 feet, expected in the output as
                // imgSignalizedIntersection.
                viewer.AddIntersection(3000, IntersectionType.SignalizedIntersection, NodeSide.Left, "Oak Street");
                return SignedIn.Render(viewer);
            });

            Assert.Contains("Roadway attributes", output);
            Assert.Contains("Speed limit", output);
            Assert.Contains("School zone", output);
            Assert.DoesNotContain("Old speed limit", output);
            Assert.Contains("MM 10", output);
            Assert.Contains("MM 11", output);
            Assert.Contains("imgSignalizedIntersection", output);
            Assert.Contains("'labelText': \"Feet\"", output);
            Assert.Contains("'labelText': \"Distance Markers\"", output);
            Assert.Contains("type: 'ipsLinearAssetViewer'", output);
        }

        [Fact]
        public void A_stretch_that_no_distance_marker_covers_renders_an_empty_marker_ruler()
        {
            string output = SignedIn.In(m_Site, () =>
            {
                var viewer = new RoadwayViewer { ID = "rv", Width = Unit.Pixel(600), BeginLineage = 6000, EndLineage = 10560 };
                viewer.ShowTopDistanceMarkers = true;
                // The section covers 0 to 5280 feet, wholly before the view's 6000 to 10560, so
                // its name should not render while the ruler label still does.
                viewer.AddDistanceMarkingSection("MM 10", 0, 5280, 10, 11);
                return SignedIn.Render(viewer);
            });

            Assert.DoesNotContain("MM 10", output);
            Assert.Contains("'labelText': \"Distance Markers\"", output);
        }
    }
}
