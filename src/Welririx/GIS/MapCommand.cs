using System.Collections.Generic;

namespace Welririx.GIS
{
    public enum MapCommandType
    {
        /// <summary>Shows the records of QueryMoniker around the map as an action layer.</summary>
        query,
        /// <summary>Runs on the selected markers.</summary>
        action,
        /// <summary>Runs on the marker clicked.</summary>
        context,
        /// <summary>Runs on the point clicked.</summary>
        point
    }

    public enum MapFilterType
    {
        field,
        freeform
    }

    /// <summary>
    /// A record filter of a query command: a field and its value, or a free-form condition.
    /// </summary>
    public class MapCommandFilter
    {
        public MapFilterType FilterType { get; set; }
        public string Key { get; set; }
        public string Value;
    }

    /// <summary>
    /// A command of the map drawer, offered on the map for the drawer items it lists.
    /// </summary>
    public class MapCommand
    {
        public string ID { get; set; }
        public MapCommandType Type { get; set; }
        public string Text { get; set; }
        public string MapItems { get; set; }
        public string Rule { get; set; }
        public string MarkMoniker { get; set; }
        public string AppletMoniker { get; set; }
        public MapObjectState State { get; set; }
        public string QueryMoniker { get; set; }
        public string PopupMessage { get; set; }
        public bool CloseMap { get; set; }
        public int MinimumFeatureCount { get; set; }
        public List<MapCommandFilter> Filters { get; set; } = new List<MapCommandFilter>();
    }
}
