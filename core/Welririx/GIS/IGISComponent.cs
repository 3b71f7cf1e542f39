namespace Welririx.GIS
{
    /// <summary>
    /// A component the map can place: by its own coordinates, or through the component that a
    /// property names ("__this__" for itself).
    /// </summary>
    public interface IGISComponent
    {
        double GPSXCoordinate { get; }
        double GPSYCoordinate { get; }
        double GPSZCoordinate { get; }
        /// <summary>The property holding the component that locates this one.</summary>
        string LocateProperty { get; }
        /// <summary>Properties tried in turn when LocateProperty gives no location.</summary>
        string[] LocatingProperties { get; }
    }
}
