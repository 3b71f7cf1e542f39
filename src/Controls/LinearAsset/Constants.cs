/*
 * Enumerations for linear asset row kinds, intersection kinds and node sides; NodeSide values are
 * bit flags that can be combined.
 */
using System;

namespace Welririx.UI.Web.Controls.LinearAsset
{
    public enum FeatureRowType
    {
        Asset,
        Attribute,
        Element,
        Lane,
        Marking,
        DistanceMarker,
        WorkOrder,
        Inspection,
        ServiceRequest,
        RoadwayInfo,
        CDRBuilding,
        CDRLicense,
        CDRCase,
        CDRPlan,
        CDRProject,
        CDRUse,
        Employees,
        FleetEquipment,
        PlantEquipment,
        Vehicle,
        None
    }

    /// <summary>
    /// Must stay in step with Welririx.GIS.IntersectionType.
    /// </summary>
    public enum IntersectionType
    {
        /// <summary>
        /// Intersection is pinned at 0 and the rest follow in order, so Miscellaneous ends at 11.
        /// </summary>
        Intersection = 0, SignalizedIntersection,
        Underpass, Overpass, Interchange, Roundabout, RailroadCrossing, Waterway,
        Boundary, Exit, Facility, Miscellaneous
    }

    public enum NodeSide
    {
        None = 0,
        /// <summary>
        /// Left is 0x1000 and Right is 0x0010, which are distinct bits, so Both is 0x1010 and
        /// either side can be tested by masking.
        /// </summary>
        Left = 0x1000,
        Right = 0x0010,
        Both = Left | Right
    }
}
