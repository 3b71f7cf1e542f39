/*
 * Checks LinearAssetUtils' conversions between distance-marker values and feet on roadway 1,
 * signed in as the clerk. Each call takes the roadway, a suggested marker key, the value and the
 * user. It returns a Result and hands back feet, or a marker key and point, through out
 * parameters.
 */
using Welririx.Core;
using Welririx.UI.Web;
using ServerControls.Tests.AssetManagement;
using Xunit;

namespace ServerControls.Tests.LinearAsset
{
    /// <summary>Main Street (roadway 1, db/seed.sql): mile markers 10-11 and 11-12 over 0-5280-10560 feet, a kilometre post 16.09-19.31 over it all.</summary>
    public class LinearAssetUtilsTests
    {
        [Fact]
        public void A_mile_marker_value_converts_to_feet_and_back()
        {
            var user = SignedIn.Clerk();
            double feet;
            Assert.True(LinearAssetUtils.GetFeetFromDistanceMarker(1, 2, 11.5, user, out feet).IsSuccess);
            // Marker 2 spans 11 to 12 over 5280 to 10560 feet, so 11.5 is halfway: 5280 + 0.5 ×
            // 5280 = 7920.
            Assert.Equal(7920, feet, 6);

            // Suggesting the first mile marker finds the second one, which covers the spot.
            int key;
            double point;
            Assert.True(LinearAssetUtils.GetDistanceMarkerPointFromFeet(1, 1, 7920, user, out key, out point).IsSuccess);
            Assert.Equal(2, key);
            Assert.Equal(11.5, point, 6);
        }

        [Fact]
        public void Feet_convert_to_a_marker_of_the_suggested_markers_type_only()
        {
            var user = SignedIn.Clerk();
            int key;
            double point;
            Assert.True(LinearAssetUtils.GetDistanceMarkerPointFromFeet(1, 3, 5280, user, out key, out point).IsSuccess);
            Assert.Equal(3, key);
            // The kilometre post spans 16.09 to 19.31 over 0 to 10560 feet, and 5280 is halfway,
            // so 16.09 + 0.5 × 3.22 = 17.70.
            Assert.Equal(17.70, point, 6);
        }

        [Fact]
        public void A_value_outside_every_range_warns_and_gives_no_feet()
        {
            var user = SignedIn.Clerk();
            double feet;
            Result r = LinearAssetUtils.GetFeetFromDistanceMarker(1, 1, 12.5, user, out feet);
            Assert.Equal(ResultSeverity.Warning, r.Severity);
            // 12.5 lies past both mile markers' 10 to 12, so the call gives a warning and feet
            // stays 0.
            Assert.Equal(0, feet);
        }
    }
}
