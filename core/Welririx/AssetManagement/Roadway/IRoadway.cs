using Welririx.Core.Business;

namespace Welririx.AssetManagement.Roadway
{
    /// <summary>A roadway asset: its length, which positions along it are measured in.</summary>
    public interface IRoadway : IBaseAsset
    {
        int AssetKey { get; set; }
        double RoadwayLengthInFeet { get; }
    }

    /// <summary>An attribute of a stretch of roadway (from and to feet from the roadway's start).</summary>
    public interface IRWAttribute : IComponent
    {
        int RoadwayAttributeKey { get; }
        string SchematicIcon { get; }
        double FeetFromEntity { get; }
        double FeetToEntity { get; }
    }

    public interface IRWAttributeCollection : IComponentCollection
    {
    }

    /// <summary>A distance marker (a milepost series) of a type.</summary>
    public interface IDistanceMarker : IComponent
    {
        int DistanceMarkerKey { get; set; }
        IDistMarkType DistMarkTypeKey { get; }
    }

    public interface IDistMarkType : IComponent
    {
        int DistMarkTypeKey { get; }
    }

    /// <summary>A range of a distance marker laid on a roadway: marker values from/to against feet from/to.</summary>
    public interface IAttachedDistanceMarker : IComponent
    {
        double DistanceMarkerFrom { get; }
        double DistanceMarkerTo { get; }
        double FeetFromEntity { get; }
        double FeetToEntity { get; }
        IDistanceMarker DistanceMarker { get; }
    }

    /// <summary>The ranges of distance markers on a roadway, narrowed to a marker or a marker type.</summary>
    public interface IAttachedDistanceMarkerCollection : IComponentCollection
    {
        int Roadway { set; }
        int DistanceMarker { set; }
        int DistanceMarkerType { set; }
    }
}
