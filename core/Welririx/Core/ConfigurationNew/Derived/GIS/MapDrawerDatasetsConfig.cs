using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Welririx.Core.Configuration;
using Welririx.Core.Security;

namespace Welririx.Core.ConfigurationNew.Derived.GIS
{
    public enum MapPrefType { main, group, custom, assignedrole }
    public enum MapEngineType { esri, bing, google, openlayers }

    /// <summary>
    /// The map's data (Config/MapDrawerDatasets.config): the engine and its keys, the extents and limits, the datasets
    /// (layers) with the fields that link them to records, the layer groups, the levels of detail, and the layer
    /// preferences (MAP entries: main, per group, custom and per assigned role).
    /// </summary>
    public class MapDrawerDatasetsConfig : ConfigSection<MapDrawerDatasetsConfigElement>
    {
        public MapDrawerDatasetsConfig(string fileName, string customFileName) : base(fileName, customFileName, e => new MapDrawerDatasetsConfigElement(e)) { }

        /// <summary>The dataset of that alias (case ignored), or null.</summary>
        public MapDrawerDatasetElement GetDatasetByAlias(string alias)
        {
            return Config.DatasetsElement.Datasets.FirstOrDefault(d => string.Equals(d.Alias, alias, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The layer groups the current user may pick (those with no access id or one the user holds).</summary>
        public IEnumerable<MapDrawerGroupElement> GetGroupsForUser()
        {
            return Config.Groups.Where(g => Allowed(g.AccessId)).ToList();
        }

        /// <summary>
        /// The datasets the current user may see: those of the user's layer group when that group lists any, else all;
        /// each with no access id or one the user holds.
        /// </summary>
        public IEnumerable<MapDrawerDatasetElement> GetDatasetsForUser(GISPreferences preferences)
        {
            var group = GetGroupsForUser().FirstOrDefault(g => preferences.LayerGroup != null && g.ID == preferences.LayerGroup);
            return Config.DatasetsElement.Datasets
                .Where(d => (group == null || group.Datasets.Count == 0 || group.Datasets.Contains(d.Alias)) && Allowed(d.AccessId)).ToList();
        }

        private static bool Allowed(int accessId)
        {
            return accessId == 0 || (UserSecurityService.IsCurrentUserAvailable && UserSecurityService.CurrentUser.HasAccess(accessId));
        }

        /// <summary>The names of the datasets that the legend shows.</summary>
        public IEnumerable<string> GetLegendDatasets()
        {
            return Config.DatasetsElement.Datasets.Where(d => d.Legend).Select(d => d.Name).ToList();
        }
    }

    public class MapDrawerDatasetsConfigElement : ConfigElement
    {
        public MapDrawerDatasetsConfigElement(XmlElement element) : base(element)
        {
            DatasetsElement = Child("DATASETS", e => new MapDrawerDatasetsElement(e));
            PreferencesElement = Child("PREFERENCES", e => new MapDrawerPreferencesElement(e));
            DatasetLevelsElement = Child("LEVELS", e => new MapDrawerDatasetsLevelsElement(e));
            Groups = Children("GROUP", e => new MapDrawerGroupElement(e));
        }

        public MapEngineType EngineType { get { return Enum("engine", MapEngineType.esri); } }
        public string TileCacheUrl { get { return Attr("tilecacheurl"); } }
        public string GeometryServiceUrl { get { return Attr("geometryserviceurl"); } }
        public string BingMapsKey { get { return Attr("bingmapskey"); } }
        public string GoogleMapsKey { get { return Attr("googlemapskey"); } }
        /// <summary>Script the client runs while it builds, loads and readies the map.</summary>
        public string JsMixin { get { return ChildText("JSMIXIN"); } }
        public string JsLoad { get { return ChildText("JSLOAD"); } }
        public string JsLoaded { get { return ChildText("JSLOADED"); } }
        public string JsReady { get { return ChildText("JSREADY"); } }
        public MapDrawerDatasetsElement DatasetsElement { get; private set; }
        public MapDrawerPreferencesElement PreferencesElement { get; private set; }
        public MapDrawerDatasetsLevelsElement DatasetLevelsElement { get; private set; }
        public IEnumerable<MapDrawerGroupElement> Groups { get; private set; }
    }

    public class MapDrawerDatasetsElement : ConfigElement
    {
        public MapDrawerDatasetsElement(XmlElement element) : base(element)
        {
            Datasets = Children("DATASET", e => new MapDrawerDatasetElement(e));
        }

        public int MaxFeatureCount { get { return Int("maxfeaturecount", 500); } }
        public int MaxQueryCount { get { return Int("maxquerycount", 100); } }
        public int MaxZoom { get { return Int("maxzoom", 19); } }
        /// <summary>The unit of the map's coordinates (attribute "meters" or "feet"; feet when absent).</summary>
        public LinearUnit LinearUnit { get { return LinearUnit.FromName(Attr("linearunit")) ?? LinearUnit.Feet; } }
        public double OverlapDelta { get { return Double("overlapdelta"); } }
        public string SpatialReference { get { return Attr("spatialreference"); } }
        public string TileExtension { get { return Attr("tileextension") ?? "png"; } }
        public double RadiusAroundMarker { get { return Double("radiusaroundmarker"); } }
        public double MarkerEdgeDistance { get { return Double("markeredgedistance"); } }
        public double InitMinX { get { return Double("initminx"); } }
        public double InitMinY { get { return Double("initminy"); } }
        public double InitMaxX { get { return Double("initmaxx"); } }
        public double InitMaxY { get { return Double("initmaxy"); } }
        public double FullMinX { get { return Double("fullminx"); } }
        public double FullMinY { get { return Double("fullminy"); } }
        public double FullMaxX { get { return Double("fullmaxx"); } }
        public double FullMaxY { get { return Double("fullmaxy"); } }
        public IEnumerable<MapDrawerDatasetElement> Datasets { get; private set; }
    }

    /// <summary>A dataset (layer) of the map service, and the fields that tie its features to records of a moniker.</summary>
    public class MapDrawerDatasetElement : ConfigElement
    {
        public MapDrawerDatasetElement(XmlElement element) : base(element) { }

        public string Alias { get { return Attr("alias"); } }
        public string Name { get { return Attr("name"); } }
        public string Moniker { get { return Attr("moniker"); } }
        /// <summary>The kind of feature (point, line, area, image, none).</summary>
        public string FeatureType { get { return Attr("featuretype") ?? "none"; } }
        public string DataLinkField { get { return Attr("datalinkfield"); } }
        public string DataFilterField { get { return Attr("datafilterfield"); } }
        public string DataFilterValue { get { return Attr("datafiltervalue"); } }
        public string FeatureIDField { get { return Attr("featureidfield"); } }
        public string GeometryField { get { return Attr("geometryfield"); } }
        public string CacheURL { get { return Attr("cacheurl"); } }
        public string CacheUrlType { get { return Attr("cacheurltype"); } }
        public int RefreshInterval { get { return Int("refreshinterval"); } }
        public int MinZoom { get { return Int("minzoom"); } }
        public int MaxZoom { get { return Int("maxzoom", 19); } }
        public double Opacity { get { return Double("opacity", 1); } }
        public string LayerType { get { return Attr("layertype"); } }
        public bool Legend { get { return Bool("legend"); } }
        internal int AccessId { get { return Int("accessid"); } }
    }

    /// <summary>A layer group a user may pick; its DATASET children (by alias) are the layers it shows.</summary>
    public class MapDrawerGroupElement : ConfigElement
    {
        public MapDrawerGroupElement(XmlElement element) : base(element)
        {
            Datasets = Children("DATASET", e => e.GetAttribute("alias"));
        }

        public string ID { get { return Attr("id"); } }
        public string Display { get { return Attr("display") ?? ID; } }
        internal int AccessId { get { return Int("accessid"); } }
        internal List<string> Datasets { get; private set; }
    }

    public class MapDrawerPreferencesElement : ConfigElement
    {
        public MapDrawerPreferencesElement(XmlElement element) : base(element)
        {
            Maps = Children("MAP", e => new MapDrawerMapElement(e));
        }

        public IEnumerable<MapDrawerMapElement> Maps { get; private set; }
    }

    /// <summary>A set of layer states: the main one, one per group, a custom one named by a drawer item, or one per role.</summary>
    public class MapDrawerMapElement : ConfigElement
    {
        public MapDrawerMapElement(XmlElement element) : base(element)
        {
            Prefs = Children("PREF", e => new MapDrawerPrefElement(e));
        }

        public string Name { get { return Attr("name"); } }
        public MapPrefType PrefType { get { return Enum("type", MapPrefType.main); } }
        public IEnumerable<MapDrawerPrefElement> Prefs { get; private set; }
    }

    public class MapDrawerPrefElement : ConfigElement
    {
        public MapDrawerPrefElement(XmlElement element) : base(element) { }

        /// <summary>The dataset alias (or pattern) the state applies to.</summary>
        public string Dataset { get { return Attr("dataset"); } }
        /// <summary>on, off or deny.</summary>
        public string State { get { return Attr("state") ?? "off"; } }
    }

    public class MapDrawerDatasetsLevelsElement : ConfigElement
    {
        public MapDrawerDatasetsLevelsElement(XmlElement element) : base(element)
        {
            LODS = Children("LOD", e => new MapDrawerLevelElement(e));
        }

        public IEnumerable<MapDrawerLevelElement> LODS { get; private set; }
    }

    public class MapDrawerLevelElement : ConfigElement
    {
        public MapDrawerLevelElement(XmlElement element) : base(element) { }

        public int Level { get { return Int("level"); } }
        public double Resolution { get { return Double("resolution"); } }
        public double Scale { get { return Double("scale"); } }
    }
}
