using Welririx.Core.Business;

namespace Welririx.AssetManagement.Roadway
{
    /// <summary>A distance marker (a series of posted markings) of a type.</summary>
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
