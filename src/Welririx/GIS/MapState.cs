using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Welririx.Core.Configuration;
using Welririx.GISLib;

namespace Welririx.GIS
{
    /// <summary>
    /// What the client map shows and posts back with each map event: layers, markers, overlays,
    /// commands and the engine settings. It travels as a JSON string (MapStateConverter); JsonObject keeps the
    /// serializer from handing it back to that converter.
    /// </summary>
    [TypeConverter(typeof(MapStateConverter))]
    [JsonObject]
    public class MapState
    {
        public string MapID { get; set; }
        public string MapDrawerID { get; set; }
        public string MapDrawerItemID { get; set; }
        public string Title { get; set; }
        public LinearUnit LinearUnit { get; set; }
        public double OverlapDelta { get; set; }

        public MapExtent CurrentExtent { get; set; } = new MapExtent();
        public MapExtent FullExtent { get; set; } = new MapExtent();
        public string MapImage { get; set; }
        public string TileCacheURL { get; set; }
        public List<LevelOfDetail> LevelsOfDetail { get; set; } = new List<LevelOfDetail>();

        public string MapEngine { get; set; }
        public string GeometryService { get; set; }
        public string SpatialReference { get; set; }
        public int MaxZoom { get; set; }
        public string BingMapsKey { get; set; }
        public string GoogleMapsKey { get; set; }
        public string JsMixin { get; set; }
        public string JsLoad { get; set; }
        public string JsLoaded { get; set; }
        public string JsReady { get; set; }

        public List<MapLayer> Layers { get; set; } = new List<MapLayer>();
        public Dictionary<string, string> LayerGroups { get; set; } = new Dictionary<string, string>();
        public string SelectedGroup { get; set; }
        public List<MapDataset> Datasets { get; set; } = new List<MapDataset>();
        public List<MapCommand> Commands { get; set; } = new List<MapCommand>();
        public List<MapMarker> Markers { get; set; } = new List<MapMarker>();
        public List<MapOverlay> Overlays { get; set; } = new List<MapOverlay>();

        public MapEvent Event { get; set; } = new MapEvent();

        /// <summary>
        /// Adds the markers, numbering them. A marker already held for the same record, feature and
        /// layer is replaced and keeps its number, so repeated refreshes do not pile up copies.
        /// </summary>
        public void AddMarkers(IEnumerable<MapMarker> p_oMarkers)
        {
            foreach (MapMarker oMarker in p_oMarkers)
            {
                int iIndex = Markers.FindIndex(m => m.WelririxType == oMarker.WelririxType && m.WelririxKey == oMarker.WelririxKey &&
                                                    m.FeatureID == oMarker.FeatureID && m.Layer == oMarker.Layer);
                if (iIndex >= 0)
                {
                    oMarker.MarkerID = Markers[iIndex].MarkerID;
                    Markers[iIndex] = oMarker;
                }
                else
                {
                    oMarker.MarkerID = (Markers.Count == 0) ? 1 : Markers.Max(m => m.MarkerID) + 1;
                    Markers.Add(oMarker);
                }
            }
        }

        /// <summary>
        /// The data layer showing the dataset of that alias, or else of that name. Action layers are
        /// not returned: they have no dataset.
        /// </summary>
        public MapLayer GetLayer(string p_sLayer)
        {
            return Layers.FirstOrDefault(l => l.Type == MapLayerType.data && string.Equals(l.Dataset, p_sLayer, StringComparison.OrdinalIgnoreCase)) ??
                   Layers.FirstOrDefault(l => l.Type == MapLayerType.data && string.Equals(l.Name, p_sLayer, StringComparison.OrdinalIgnoreCase));
        }

        public MapCommand GetCommand(string p_sCommandID)
        {
            return Commands.FirstOrDefault(c => c.ID == p_sCommandID);
        }

        /// <summary>
        /// Makes the layer the only active one; null leaves none active.
        /// </summary>
        public void SetActiveLayer(MapLayer p_oLayer)
        {
            foreach (MapLayer oLayer in Layers)
            {
                oLayer.Active = (oLayer == p_oLayer);
            }
        }

        public string GetNewLayerName()
        {
            int iNumber = Layers.Count + 1;
            while (Layers.Any(l => l.Name == "Layer" + iNumber))
            {
                iNumber++;
            }
            return "Layer" + iNumber;
        }

        /// <summary>
        /// Drops the markers, so a state sent to a map already on the client leaves its markers alone.
        /// </summary>
        public void ClearClientMarkers()
        {
            Markers.Clear();
        }
    }

    public class MapEvent
    {
        public string Name { get; set; } = "";
        public MapEventRequest Request { get; set; } = new MapEventRequest();
        public MapEventResponse Response { get; set; } = new MapEventResponse();
    }

    public class MapEventRequest
    {
        public MapExtent Extent { get; set; } = new MapExtent();
        public MapPoint Point { get; set; } = new MapPoint();
        public string BufferTarget { get; set; }
        public double BufferDistance { get; set; }
        /// <summary>Event data: "width:height" of the image for a refresh, tile file names for tile generation.</summary>
        public object CustomData { get; set; }
    }

    public class MapEventResponse
    {
        public object ObjValue { get; set; }
    }

    /// <summary>
    /// MapState to and from its JSON text; text that is not a map state converts to null.
    /// </summary>
    public class MapStateConverter : TypeConverter
    {
        private static readonly JsonSerializerSettings s_oSettings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter(), new LinearUnitConverter() },
            NullValueHandling = NullValueHandling.Ignore
        };

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        /// <summary>A linear unit is written as its name.</summary>
        private class LinearUnitConverter : JsonConverter<LinearUnit>
        {
            public override void WriteJson(JsonWriter writer, LinearUnit value, JsonSerializer serializer)
            {
                writer.WriteValue(value.UnitName);
            }

            public override LinearUnit ReadJson(JsonReader reader, Type objectType, LinearUnit existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                string sName = reader.Value as string;
                return new[] { LinearUnit.Feet, LinearUnit.Meters }.FirstOrDefault(u => string.Equals(u.UnitName, sName, StringComparison.OrdinalIgnoreCase));
            }
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string))
            {
                return base.ConvertFrom(context, culture, value);
            }
            try
            {
                return JsonConvert.DeserializeObject<MapState>((string)value, s_oSettings);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is MapState)
            {
                return JsonConvert.SerializeObject(value, s_oSettings);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
