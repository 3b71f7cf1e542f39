namespace Welririx.GIS
{
    public enum MapLayerType
    {
        /// <summary>A dataset of the map service.</summary>
        data,
        /// <summary>Records found by a query command around the map's extent.</summary>
        action
    }

    public enum MapObjectState
    {
        on,
        off,
        deny
    }

    public class MapLayer
    {
        public string Name { get; set; }
        public MapLayerType Type { get; set; }
        public string Dataset { get; set; }
        public string CommandID { get; set; }
        public MapObjectState State { get; set; }
        public bool Active { get; set; }
        public int MinZoom { get; set; }
        public int MaxZoom { get; set; }
        public double Opacity { get; set; }
        public string LayerType { get; set; }

        /// <summary>Layers of type "overview" show in the overview map only.</summary>
        public bool IsOverviewOnly
        {
            get { return string.Equals(LayerType, "overview", System.StringComparison.OrdinalIgnoreCase); }
        }
    }

    public class LevelOfDetail
    {
        public int Level { get; set; }
        public double Resolution { get; set; }
        public double Scale { get; set; }
    }
}
