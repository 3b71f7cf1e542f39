using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Welririx.Core.ConfigurationNew.Derived.GIS
{
    public enum MapDrawerItemSourceType { CompList, Applet, Grid }
    public enum MapDrawerDisplayRows { All, Selected }
    public enum MapFilterType { field, freeform }
    public enum MapParamSource { Literal, WelririxKeyAttribute, AppletAttribute }

    /// <summary>
    /// The map drawers (Config/MapDrawer.config): MAPDRAWER entries, each with the items a user may open (ITEM, with the
    /// sources of the components to show) and the commands offered on the map (COMMAND).
    /// </summary>
    public class MapDrawerConfig : ConfigSection<MapDrawerConfigRoot>
    {
        public MapDrawerConfig(string fileName, string customFileName) : base(fileName, customFileName, e => new MapDrawerConfigRoot(e)) { }

        public MapDrawersConfigElement MapDrawers { get { return Config.MapDrawers; } }
    }

    public class MapDrawerConfigRoot : ConfigElement
    {
        public MapDrawerConfigRoot(XmlElement element) : base(element)
        {
            MapDrawers = new MapDrawersConfigElement(Children("MAPDRAWER", e => new MapDrawerConfigElement(e)));
        }

        public MapDrawersConfigElement MapDrawers { get; private set; }
    }

    public class MapDrawersConfigElement
    {
        private readonly List<MapDrawerConfigElement> m_Drawers;

        internal MapDrawersConfigElement(List<MapDrawerConfigElement> drawers) { m_Drawers = drawers; }

        /// <summary>The drawer of that id (case ignored), or null.</summary>
        public MapDrawerConfigElement GetMapDrawer(string id)
        {
            return m_Drawers.FirstOrDefault(d => string.Equals(d.ID, id, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class MapDrawerConfigElement : ConfigElement
    {
        public MapDrawerConfigElement(XmlElement element) : base(element)
        {
            Items = new MapDrawerItemsConfigElement(Children("ITEM", e => new MapDrawerItemConfigElement(e)));
            var commands = Children("COMMAND", e => new MapDrawerCommandConfigElement(e));
            Commands = commands.Count == 0 ? null : new MapDrawerCommandsConfigElement(commands);
        }

        public string ID { get { return Attr("id"); } }
        public MapDrawerItemsConfigElement Items { get; private set; }
        /// <summary>The drawer's commands, or null when it has none.</summary>
        public MapDrawerCommandsConfigElement Commands { get; private set; }
    }

    public class MapDrawerItemsConfigElement
    {
        internal MapDrawerItemsConfigElement(List<MapDrawerItemConfigElement> items) { Items = items; }

        public IEnumerable<MapDrawerItemConfigElement> Items { get; private set; }

        public MapDrawerItemConfigElement GetItem(string id)
        {
            return Items.FirstOrDefault(i => i.ID == id);
        }
    }

    public class MapDrawerItemConfigElement : ConfigElement
    {
        public MapDrawerItemConfigElement(XmlElement element) : base(element)
        {
            InitSources = new MapInitSourcesConfigElement(Children("INITSOURCE", e => new MapInitSourceConfigElement(e)));
        }

        public string ID { get { return Attr("id"); } }
        public string Text { get { return Attr("text"); } }
        public string Title { get { return Attr("title") ?? Text; } }
        public int? AccessId { get { return NullableInt("accessid"); } }
        public string License { get { return Attr("license"); } }
        /// <summary>The question asked before opening the map when the sources gave no component.</summary>
        public string ValidationMessage { get { return Attr("validationmessage"); } }
        /// <summary>The custom layer preference (a MAP of type custom in the datasets file) the item applies.</summary>
        public string CustomPreferece { get { return Attr("custompreference"); } }
        public MapInitSourcesConfigElement InitSources { get; private set; }
    }

    public class MapInitSourcesConfigElement
    {
        internal MapInitSourcesConfigElement(List<MapInitSourceConfigElement> sources) { InitSources = sources; }

        public IEnumerable<MapInitSourceConfigElement> InitSources { get; private set; }
    }

    /// <summary>Where the components a map item shows come from: a component of the applet, a child applet or a grid.</summary>
    public class MapInitSourceConfigElement : ConfigElement
    {
        public MapInitSourceConfigElement(XmlElement element) : base(element) { }

        public MapDrawerItemSourceType SourceType { get { return Enum("type", MapDrawerItemSourceType.CompList); } }
        public string SourceName { get { return Attr("name"); } }
        public string Moniker { get { return Attr("moniker"); } }
        public MapDrawerDisplayRows DisplayRows { get { return Enum("rows", MapDrawerDisplayRows.All); } }
        /// <summary>The property whose component stands in for each source component, or null.</summary>
        public string UseProperty { get { return Attr("useproperty"); } }
    }

    public class MapDrawerCommandsConfigElement
    {
        internal MapDrawerCommandsConfigElement(List<MapDrawerCommandConfigElement> commands) { Commands = commands; }

        public IEnumerable<MapDrawerCommandConfigElement> Commands { get; private set; }
    }

    /// <summary>A command offered on the map for the drawer items it lists.</summary>
    public class MapDrawerCommandConfigElement : ConfigElement
    {
        public MapDrawerCommandConfigElement(XmlElement element) : base(element)
        {
            var filters = Children("FILTER", e => new MapCommandFilterConfigElement(e));
            Filters = filters.Count == 0 ? null : new MapCommandFiltersConfigElement(filters);
        }

        public string ID { get { return Attr("id"); } }
        /// <summary>The kind of command, as the map's command types name it (for example "query").</summary>
        public string Type { get { return Attr("type"); } }
        public string Text { get { return Attr("text"); } }
        /// <summary>The drawer item ids the command is offered for (a ';' list).</summary>
        public string Items { get { return Attr("items"); } }
        public string Rule { get { return Attr("rule"); } }
        public string MarkMoniker { get { return Attr("markmoniker"); } }
        public string AppletMoniker { get { return Attr("appletmoniker"); } }
        /// <summary>The state of the command's layer (on, off, deny).</summary>
        public string State { get { return Attr("state") ?? "off"; } }
        public string QueryMoniker { get { return Attr("querymoniker"); } }
        public string PopupMessage { get { return Attr("popupmessage"); } }
        public bool CloseMap { get { return Bool("closemap"); } }
        public int MinimumFeatureCount { get { return Int("minimumfeaturecount"); } }
        public int? AccessId { get { return NullableInt("accessid"); } }
        public string License { get { return Attr("license"); } }
        /// <summary>The command's filters, or null when it has none.</summary>
        public MapCommandFiltersConfigElement Filters { get; private set; }
    }

    public class MapCommandFiltersConfigElement
    {
        internal MapCommandFiltersConfigElement(List<MapCommandFilterConfigElement> filters) { Filters = filters; }

        public IEnumerable<MapCommandFilterConfigElement> Filters { get; private set; }
    }

    /// <summary>A filter of a query command; [name] in its value is replaced by the parameter of that name.</summary>
    public class MapCommandFilterConfigElement : ConfigElement
    {
        public MapCommandFilterConfigElement(XmlElement element) : base(element)
        {
            Params = new MapFilterParamCollectionElement(Children("PARAM", e => new MapFilterParamConfigElement(e)));
        }

        public MapFilterType FilterType { get { return Enum("type", MapFilterType.field); } }
        public string Key { get { return Attr("key"); } }
        public string Value { get { return Attr("value"); } }
        public MapFilterParamCollectionElement Params { get; private set; }
    }

    public class MapFilterParamCollectionElement
    {
        private readonly List<MapFilterParamConfigElement> m_Params;

        internal MapFilterParamCollectionElement(List<MapFilterParamConfigElement> parameters) { m_Params = parameters; }

        public MapFilterParamConfigElement GetParam(string name)
        {
            return m_Params.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class MapFilterParamConfigElement : ConfigElement
    {
        public MapFilterParamConfigElement(XmlElement element) : base(element) { }

        public string Name { get { return Attr("name"); } }
        public MapParamSource ParamSource { get { return Enum("source", MapParamSource.Literal); } }
        /// <summary>The literal, or the property (Literal / WelririxKeyAttribute) or "control.property" (AppletAttribute) read.</summary>
        public string Value { get { return Attr("value"); } }
        /// <summary>The value used when the source gives nothing (or "0").</summary>
        public string DefaultValue { get { return Attr("default") ?? ""; } }
    }

    /// <summary>The map providers (Config/MapDrawerProviders.config): the map services, one of them the default.</summary>
    public class MapDrawerProvidersConfig : ConfigSection<MapDrawerProvidersConfigElement>
    {
        public MapDrawerProvidersConfig(string fileName, string customFileName) : base(fileName, customFileName, e => new MapDrawerProvidersConfigElement(e)) { }

        public MapDrawerProvidersConfigElement Providers { get { return Config; } }
    }

    public class MapDrawerProvidersConfigElement : ConfigElement
    {
        public MapDrawerProvidersConfigElement(XmlElement element) : base(element)
        {
            Providers = Children("PROVIDER", e => new ProviderConfigElement(e));
        }

        public IEnumerable<ProviderConfigElement> Providers { get; private set; }
    }

    public class ProviderConfigElement : ConfigElement
    {
        public ProviderConfigElement(XmlElement element) : base(element) { }

        public string Name { get { return Attr("name"); } }
        public bool Default { get { return Bool("default"); } }
        /// <summary>The URL of the map service.</summary>
        public string Service { get { return Attr("service"); } }
    }

    /// <summary>The map symbols (Config/MapDrawerSymbology.config): per moniker, the icons (with field filters) and labels of its markers.</summary>
    public class MapDrawerSymbologyConfig : ConfigSection<MapDrawerSymbologyConfigElement>
    {
        public MapDrawerSymbologyConfig(string fileName, string customFileName) : base(fileName, customFileName, e => new MapDrawerSymbologyConfigElement(e)) { }
    }

    public class MapDrawerSymbologyConfigElement : ConfigElement
    {
        public MapDrawerSymbologyConfigElement(XmlElement element) : base(element)
        {
            Monikers = Children("MONIKER", e => new MonikerConfigElement(e));
        }

        public int IconWidth { get { return Int("iconwidth", 16); } }
        public IEnumerable<MonikerConfigElement> Monikers { get; private set; }
    }

    public class MonikerConfigElement : ConfigElement
    {
        public MonikerConfigElement(XmlElement element) : base(element)
        {
            Icons = Children("ICON", e => new IconConfigElement(e));
        }

        public string Name { get { return Attr("name"); } }
        public string Label { get { return Attr("label") ?? ""; } }
        public IEnumerable<IconConfigElement> Icons { get; private set; }
    }

    public class IconConfigElement : ConfigElement
    {
        public IconConfigElement(XmlElement element) : base(element)
        {
            var filters = Children("FILTER", e => new MapIconFilterConfigElement(e));
            Filters = filters.Count == 0 ? null : new MapIconFiltersConfigElement(filters);
        }

        public string File { get { return Attr("file"); } }
        public int Width { get { return Int("width"); } }
        public int Height { get { return Int("height"); } }
        public string Label { get { return Attr("label"); } }
        public MapIconFiltersConfigElement Filters { get; private set; }
    }

    public class MapIconFiltersConfigElement
    {
        internal MapIconFiltersConfigElement(List<MapIconFilterConfigElement> filters) { Filters = filters; }

        public IEnumerable<MapIconFilterConfigElement> Filters { get; private set; }
    }

    public class MapIconFilterConfigElement : ConfigElement
    {
        public MapIconFilterConfigElement(XmlElement element) : base(element) { }

        public MapFilterType FilterType { get { return Enum("type", MapFilterType.field); } }
        public string Key { get { return Attr("key"); } }
        public string Value { get { return Attr("value"); } }
    }
}
