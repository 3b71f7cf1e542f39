/*
 * Intersection kinds numbered 0 to 11, in the same order as LinearAsset.IntersectionType.
 */
namespace Welririx.GIS
{
    public enum IntersectionType {Intersection = 0, SignalizedIntersection,
    Underpass, Overpass, Interchange, Roundabout, RailroadCrossing, Waterway,
    Boundary, Exit, Facility, Miscellaneous}
} // namespace Welririx.GIS
