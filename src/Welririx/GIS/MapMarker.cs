/*
 * Data carriers for map markers. A MapMarker ties a record shown on the map to the record that
 * places it, and holds its points, center, icon and display flags. MapImage describes the icon
 * file with its size and label. The classes do no work of their own, and MapState.AddMarkers sets
 * MarkerID when it stores them.
 */
using System.Collections.Generic;
using Welririx.GISLib;

namespace Welririx.GIS
{
    /// <summary>
    /// A map marker as other modules see it.
    /// </summary>
    public interface IGISMapMarker
    {
    }

    /// <summary>
    /// A record shown on the map (WelririxType/WelririxKey) and the record that places it
    /// (LocateType/LocateKey), with the geometry and feature it was located by.
    /// </summary>
    public class MapMarker : IGISMapMarker
    {
        /// <summary>
        /// Set by MapState.AddMarkers: a marker that replaces a held one keeps that one's number,
        /// otherwise it gets one above the highest held, so 1 for the first.
        /// </summary>
        public int MarkerID { get; set; }
        public string WelririxType { get; set; }
        public string WelririxKey { get; set; }
        public string LocateType { get; set; }
        public string LocateKey { get; set; }
        public string Tag { get; set; }
        public string Layer { get; set; }
        /// <summary>
        /// Part of the identity AddMarkers matches on, together with WelririxType, WelririxKey and
        /// Layer.
        /// </summary>
        public string FeatureID { get; set; } = "";
        public MapFeatureType FeatureType { get; set; }
        public List<MapPoint> Points { get; set; } = new List<MapPoint>();
        public List<MapPoint> GlowPoints { get; set; } = new List<MapPoint>();
        public MapPoint Center { get; set; }
        public MapImage Icon { get; set; }
        public bool Selected { get; set; }
        public bool ShowInGrid { get; set; }
        public bool HideWithLayer { get; set; }
        /// <summary>
        /// True on a new marker made by either constructor.
        /// </summary>
        public bool NeedToLocate { get; set; } = true;

        public MapMarker()
        {
        }

        /// <summary>
        /// Leaves MarkerID at 0 until AddMarkers numbers the marker.
        /// </summary>
        public MapMarker(string p_sWelririxType, string p_sWelririxKey, string p_sLocateType, string p_sLocateKey, bool p_bSelected)
        {
            WelririxType = p_sWelririxType;
            WelririxKey = p_sWelririxKey;
            LocateType = p_sLocateType;
            LocateKey = p_sLocateKey;
            Selected = p_bSelected;
        }
    }

    public enum MapImageType
    {
        Icon
    }

    public class MapImage
    {
        public MapImageType ImageType { get; set; }
        public string File { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Label { get; set; }

        public MapImage(MapImageType p_eImageType)
        {
            ImageType = p_eImageType;
        }
    }
}
