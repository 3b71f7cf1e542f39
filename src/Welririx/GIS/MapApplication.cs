/*
 * Builds a GIS map session in a shared MapState. InitMapState checks license and configuration,
 * loads commands, layers and preferences, turns component requests into markers and fits an
 * extent, while HandleMapEvent acts on the named event of a posted state. A marker is found by
 * walking each component to the component that carries its location. That component's features are
 * then queried from the map service with an XML MapQuery or, when no dataset fits the type, read
 * from database coordinate columns. State must be set by one of those two calls before any method
 * that reads it. ProcessGISDataMine locates a bound component, runs identify queries and copies
 * the returned field values into target properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using System.Reflection;
using System.Web;

using Welririx.AssetManagement;
using Welririx.AssetManagement.Roadway;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived.GIS;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.Security;
using Welririx.GIS.MapServices;
using Welririx.WorkManagement;
using Welririx.GISLib;
using Welririx.UI.Web;


namespace Welririx.GIS
{
    public partial class MapApplication : IGISMapApplication
    {
        /// <summary>
        /// The map state that every instance method works on: markers, layers, commands, datasets,
        /// extents and the current event. InitMapState replaces it with a new MapState and
        /// HandleMapEvent adopts the caller's object. Methods dereference it without null checks,
        /// so one of those two calls has to come first.
        /// </summary>
        public MapState State;
        /// <summary>
        /// The user passed to the constructor. License checks, command access, role keys,
        /// preferences, the schema provider and components made through CreateComponent all come
        /// from it. GatherStandardLayers is the exception and reads the current security user
        /// instead.
        /// </summary>
        public IAccessUser User;

        /// <summary>
        /// The owning applet, read only by ReplaceFilterParamsWithValues to resolve AppletAttribute
        /// filter parameters. When it is null, those parameters fall back to their configured
        /// default value.
        /// </summary>
        private VisualApplet m_oParentApplet;
        public VisualApplet ParentApplet
        {
            get => m_oParentApplet;
            set => m_oParentApplet = value;
        }

        /// <summary>
        /// Backing field for IgnoreGIS. When true, CallGetFeatures skips the map service and leaves
        /// the query as built. The moniker-based BatchGetFeatures then goes straight to the
        /// database path in GetSelfLocatingComps, even when a dataset exists for the moniker.
        /// </summary>
        public bool m_bIgnoreGIS;
        public bool IgnoreGIS
        {
            get => m_bIgnoreGIS;
            set => m_bIgnoreGIS = value;
        }

        private const string AssetMoniker = "Welririx.AssetManagement.Asset";
        private const string AssetInspectionMoniker = "Welririx.AssetManagement.AssetInspection";

        /// <summary>
        /// Reads the MapDrawerProviders configuration on every access and returns the first
        /// provider marked Default; any later default is ignored. With no default provider it
        /// throws. That exception surfaces from MapService and from SetMapEngineParameters when no
        /// tile cache URL is configured.
        /// </summary>
        public ProviderConfigElement MapProvider
        {                        
            get
            {
                MapDrawerProvidersConfig config = ServerApplication.ConfigContext.GetConfig("MapDrawerProviders") as MapDrawerProvidersConfig; 
                foreach (var element in config.Providers.Providers)
                {
                  if (element.Default)
                  {
                    return element;
                  }
                }
                throw new Exception("Valid MapDrawer preference is not set Or Providers are not configured");
            }
        }
        
        public MapService MapService
        {
            // A new service client is built on each access, so each call such as
            // MapService.GetFeatures also re-reads the provider configuration. The timeout of
            // 300000 milliseconds is five minutes, and the process's default credentials are sent.
            get => new MapService
            {
                Url = MapProvider.Service,
                Credentials = CredentialCache.DefaultCredentials,
                Timeout = 300000
            };
        }

        /// <summary>
        /// Upper bound on the markers kept by LocateComponents, GetMarkersFromFeatures and
        /// ProcessWelririxLayers. It is read from the dataset configuration on each access.
        /// </summary>
        public int MaxFeatureCount
        {
            get => DatasetsConfig.Config.DatasetsElement.MaxFeatureCount;
        }
        
        /// <summary>
        /// Upper bound passed to every MapQuery built by GetMapQuery, to database selects, and to
        /// the number of link keys placed in one IN filter. BatchGetFeatures also stops adding
        /// datasets once this many features have been gathered.
        /// </summary>
        public int MaxQueryCount
        {
            get => DatasetsConfig.Config.DatasetsElement.MaxQueryCount;
        }

        /// <summary>
        /// Prefix for log messages naming the drawer and item of the current state. It is empty
        /// when State has not been set yet.
        /// </summary>
        public string InfoMapID
        {
            get
            {
                string sLogInfo = "";
                if (State != null)
                {
                    sLogInfo = $"MapDrawerID: {State.MapDrawerID} MapDrawerItemID: {State.MapDrawerItemID} ";
                }
                return sLogInfo;
            }
        }
        
        private MapDrawerDatasetsConfig m_DatasetsConfig;
        /// <summary>
        /// Cached on the first successful read. If the configuration lookup yields null, nothing is
        /// cached and the lookup repeats on the next access. Several other methods read the same
        /// configuration again directly instead of using this cache.
        /// </summary>
        public MapDrawerDatasetsConfig DatasetsConfig
        {
            get
            {
                if (m_DatasetsConfig == null)
                {
                    m_DatasetsConfig = ServerApplication.ConfigContext.GetConfig("MapDrawerDatasets") as MapDrawerDatasetsConfig;
                }

                return m_DatasetsConfig;
            }
        }

        /// <summary>
        /// When false, InitMapState loads the engine parameters, item title, commands and layers
        /// into the new state. When true, that whole step is skipped.
        /// </summary>
        public bool IsInitialized { get; set; }

        /// <summary>
        /// Only stores the user; configuration is read lazily by the members that need it.
        /// </summary>
        public MapApplication(IAccessUser p_oUser)
        {
            User = p_oUser;
        }

        /// <summary>
        /// Initialises the state from the components with an extent fitted to their markers and
        /// optionally re-centres it. It then switches every action (query) layer on and all other
        /// layers off before running the query layers over the extent. Each step's Result is added
        /// to the running one, and an exception becomes an error Result instead of propagating.
        /// </summary>
        public Result ExecuteMapQuery(string p_sMapDrawerID, string p_sMapDrawerItemID, IList<IComponent> p_oComps, int p_iRadius)
        {
            Result oResult = Result.Success;

            try
            {
                // InitMapState already runs ProcessWelririxLayers when it finds an extent, using
                // the layer states from configuration. The call further down runs the query layers
                // again after those states have been forced.
                oResult += InitMapState(p_sMapDrawerID, p_sMapDrawerItemID, p_oComps, true);

                // A positive radius rebuilds the extent from its own centre and the radius through
                // MapExtent.Initialize. Zero, which the shorter overload passes, keeps the extent
                // found from the markers.
                if (p_iRadius > 0)
                {
                    State.CurrentExtent.Initialize(State.CurrentExtent.GetCenter(), p_iRadius);
                }

                // Action layers are the query-command layers built by GatherActionLayers. Forcing
                // them on makes ProcessWelririxLayers run every query command, whatever its
                // configured state.
                foreach (MapLayer oLayer in State.Layers)
                {
                    oLayer.State = (oLayer.Type == MapLayerType.action) ?
                                   MapObjectState.on :
                                   MapObjectState.off;
                }

                oResult += ProcessWelririxLayers(State.CurrentExtent);
            }
            catch (Exception ex)
            {
                MapApplicationUtils.SetException(ref oResult, ex, "ExecuteMapQuery");
            }
            return oResult;
        }

        /// <summary>
        /// Same as the four-argument form with a radius of 0, so the extent fitted to the markers
        /// is kept unchanged.
        /// </summary>
        public Result ExecuteMapQuery(string p_sMapDrawerID, string p_sMapDrawerItemID, IList<IComponent> p_oComps)
        {
            return ExecuteMapQuery(p_sMapDrawerID, p_sMapDrawerItemID, p_oComps, 0);
        }

        /// <summary>
        /// Casts the current state's markers to the interface list; State must already be set.
        /// </summary>
        public List<IGISMapMarker> GetMapMarkers()
        {
            return State.Markers.ConvertAll(MapMarker => (IGISMapMarker) MapMarker);
        }

        /// <summary>
        /// Wraps each component in a MarkerRequest with no tag or icon path. A null or empty list
        /// becomes a null request list, which CheckComponents, GetMarkersFromRequest and
        /// ReplaceFilterParamsWithValues all treat as no markers.
        /// </summary>
        public Result InitMapState(string p_sMapDrawerID, string p_sMapDrawerItemID, IList<IComponent> p_oComps, bool setExtent = true)
        {
            List<MarkerRequest> requests = new List<MarkerRequest>();
            if (p_oComps != null && p_oComps.Count > 0)
            {
                var list = p_oComps.ToList();
                list.ForEach(x => requests.Add(new MarkerRequest { Component = x }));
            }
            else
                requests = null;
            return InitMapState(p_sMapDrawerID, p_sMapDrawerItemID, requests, setExtent);
        }

        /// <summary>
        /// A fresh state is created, then the license and dataset configuration are validated and
        /// drawer ids and units are set. Configuration settings load next; the layer states depend
        /// on the drawer ids set just before. Finally the requests are located and turned into
        /// markers, their layers are switched on, the extent is fitted and the query layers run. A
        /// failed validation or configuration load skips all of the marker work.
        /// </summary>
        public Result InitMapState(string p_sMapDrawerID, string p_sMapDrawerItemID, IList<MarkerRequest> MarkerRequests, bool setExtent = true)
        {
            Result oResult = Result.Success;
            try
            {
                // Replacing the state discards the markers, overlays and extents left by any
                // earlier call on this instance; every later step writes into this new object.
                State = new MapState();

                oResult += ValidateRequest(MarkerRequests);
                if (oResult.IsSuccess)
                {
                    SetDefaultMapStateConfig(p_sMapDrawerID, p_sMapDrawerItemID);
                }

                if (oResult.IsSuccess && IsInitialized == false)
                {
                    oResult = InitializeConfigurationSettings(MarkerRequests);
                    
                }

                if (oResult.IsSuccess)
                {
                    // CheckComponent may hand back a different component through its ref
                    // parameter. Writing it back into the request means grouping, locating and
                    // icon selection below all use the checked component.
                    oResult += CheckComponents(MarkerRequests);

                    List<MapMarker> markers = new List<MapMarker>();

                    // The out parameter replaces the empty list created just above; the markers
                    // come back gathered group by group, one group per component moniker.
                    oResult += GetMarkersFromRequest(MarkerRequests, out markers);

                    // Markers from the request are marked selected and shown in the grid. Any
                    // layer a marker names is switched on and made active; markers without a layer
                    // name leave the layers untouched.
                    oResult += ProcessInitMarks(markers);

                    State.AddMarkers(markers);

                    // When setExtent is false, the extent the new MapState starts with is kept,
                    // and the configuration fallback below is skipped as well.
                    if (setExtent)
                    {
                        State.CurrentExtent = GetExtentFromMarkers();
                    }

                    // Query layers run only once there is an extent to search in.
                    if (State.CurrentExtent.IsSet)
                    {
                        oResult += ProcessWelririxLayers(State.CurrentExtent);
                    }

                    // No locations found.
                    // Default extent from configuration or full extent.
                    if (setExtent && !State.CurrentExtent.IsSet)
                    {
                        // Used when no marker supplied a point. The configured initial extent is
                        // taken if its bounds are set, otherwise the full extent loaded by
                        // SetMapEngineParameters.
                        MapDrawerDatasetsElement oDatasets = DatasetsConfig.Config.DatasetsElement;
                        MapExtent oInitialExtent = new MapExtent(oDatasets.InitMinX, oDatasets.InitMinY, oDatasets.InitMaxX, oDatasets.InitMaxY);

                        State.CurrentExtent = 
                            (oInitialExtent.IsSet) ? 
                            oInitialExtent : 
                            State.FullExtent;
                    }
                }
            }
            catch (Exception ex)
            {
                MapApplicationUtils.SetException(ref oResult, ex, "InitMapState");
            }
            return oResult;
        }

        /// <summary>
        /// Passing empty strings selects the defaults in the two-argument overload. The drawer
        /// becomes GIS.DummyMapDrawer with item "0", whatever ids the current state held.
        /// </summary>
        private void SetDefaultMapStateConfig()
        {
            this.SetDefaultMapStateConfig(string.Empty, string.Empty);
        }
        /// <summary>
        /// Missing ids fall back to GIS.DummyMapDrawer and item "0". These ids later select the
        /// drawer's commands, the item title and the item's custom layer preference. Linear unit
        /// and overlap delta are copied from the dataset configuration on every call.
        /// </summary>
        private void SetDefaultMapStateConfig(string p_sMapDrawerID, string p_sMapDrawerItemID)
        {
            State.MapDrawerID =
                (MapUtils.HasValue(p_sMapDrawerID)) ?
                p_sMapDrawerID : "GIS.DummyMapDrawer";

            State.MapDrawerItemID =
                (MapUtils.HasValue(p_sMapDrawerItemID)) ?
                p_sMapDrawerItemID : "0";
            
            State.LinearUnit = DatasetsConfig.Config.DatasetsElement.LinearUnit;
            State.OverlapDelta = DatasetsConfig.Config.DatasetsElement.OverlapDelta;
        }

        /// <summary>
        /// Commands must be gathered before layers, because GatherActionLayers builds one layer per
        /// query command already in State.Commands. Results are summed, so a failure in one step
        /// does not stop the next.
        /// </summary>
        private Result InitializeConfigurationSettings(IList<MarkerRequest> MarkerRequests)
        {
            Result oResult = Result.Success;
            oResult += SetMapEngineParameters();

            oResult += ProcessMapItemConfig();

            oResult += GetMapCommands(MarkerRequests);

            oResult += GatherLayersAndGroups();
            
            return oResult;
        }

        /// <summary>
        /// Adopts the posted state and dispatches on State.Event.Name. Names not listed fall
        /// through and return Success, with the state changed only by the defaults set below. The
        /// ref parameter is never reassigned, so the caller sees changes through the shared
        /// MapState object. Exceptions, including the deliberate one for generateoverview, become
        /// an error Result.
        /// </summary>
        public Result HandleMapEvent(ref MapState p_oState)
        {
            Result oResult = Result.Success;
            try
            {                
                State = p_oState;

                // Resets the drawer id, item id, linear unit and overlap delta of the posted state
                // to the defaults. Later handling, such as the rebuild in GroupProfileChange,
                // therefore runs against GIS.DummyMapDrawer and item "0" rather than the ids sent
                // with the state.
                this.SetDefaultMapStateConfig();

                // refresh re-runs the query layers over the requested extent and adds their
                // markers. It then asks the service to render an image.
                if (State.Event.Name == "refresh")
                {
                    oResult += ProcessWelririxLayers(State.Event.Request.Extent);
                    oResult += GenerateMapImage();
                }
                else if (State.Event.Name == "activate")
                {
                    // activate uses only the first layer flagged Active. The loop breaks after
                    // that layer whether or not its query succeeded.
                    MapLayer oActivateLayer = null;
                    foreach (MapLayer oLayer in State.Layers)
                    {
                        if (oLayer.Active)
                        {
                            oActivateLayer = oLayer;
                            string sDataset = oActivateLayer.Dataset;
                            MapDrawerDatasetElement oDatasetEle = DatasetsConfig.GetDatasetByAlias(sDataset);
                            MapExtent oExtent = State.Event.Request.Extent;
                            
                            
                            // A request extent may arrive with its corners reversed. For example,
                            // Min.X 10 and Max.X 4 are swapped to 4 and 10 so the spatial query
                            // gets a proper box; Y is handled the same way below.
                            if (oExtent.Max.X < oExtent.Min.X)
                            {
                                double dMaxX = oExtent.Min.X;
                                oExtent.Min.X = oExtent.Max.X;
                                oExtent.Max.X = dMaxX;
                            }
                            
                            if (oExtent.Max.Y < oExtent.Min.Y)
                            {
                                double dMaxY = oExtent.Min.Y;
                                oExtent.Min.Y = oExtent.Max.Y;
                                oExtent.Max.Y = dMaxY;
                            }

                            // If extent is default, go ahead with a small buffer so scale is not huge.
                            if (0.0 == oExtent.GetMaxOfWidthHeight())
                            {
                                // A zero-size extent, such as a single clicked point, is widened
                                // on every edge by 1% of the full extent's larger side. With a
                                // full extent of 50000 by 30000 units that is 500, giving a 1000
                                // by 1000 box around the point.
                                double dBuffer = 0.01 * State.FullExtent.GetMaxOfWidthHeight();
                                oExtent.Min.X -= dBuffer;
                                oExtent.Min.Y -= dBuffer;
                                oExtent.Max.X += dBuffer;
                                oExtent.Max.Y += dBuffer;
                            }

                            List<MapFeature> oFeatures = new List<MapFeature>();
                            // Spatial query against the active layer's dataset. Keys are null
                            // because the spatial branch uses only the extent.
                            oResult += BatchGetFeatures(MapQueryType.spatial, oDatasetEle, oExtent, null, out oFeatures);

                            if (!oResult.IsSuccess)
                            {
                                break;
                            }
                            else                            
                            {
                                List<MapMarker> oMapMarkers;
                                // Markers found this way are selected, shown in the grid, and
                                // hidden when their layer is hidden.
                                oResult += GetMarkersFromFeatures(oFeatures, oActivateLayer, true, true, true, out oMapMarkers);
                                State.AddMarkers(oMapMarkers);
                                
                                break;
                            }                            
                        }
                    }
                }
                else if (State.Event.Name == "showgisinfo")
                {
                    // showgisinfo breaks on both branches below, so only the first marker in the
                    // state is looked up. Its full attribute record becomes the response value;
                    // with no markers nothing is done.
                    foreach (MapMarker oMarker in State.Markers)
                    {
                        MapLayer oLayer = State.GetLayer(oMarker.Layer);
                        MapDataset oDataset = null;
                        // Layer names built by GatherActionLayers have the form name:moniker. When
                        // no layer has the marker's name and the name contains a colon, the second
                        // colon-separated part is used as a moniker, and the first dataset
                        // configured for it is taken.
                        if (oLayer == null && oMarker.Layer.Contains(":"))
                        {
                            oDataset = GetDataset(GetDatasets(oMarker.Layer.Split(':')[1]).FirstOrDefault());
                        }
                        else
                        {
                            oDataset = GetDataset(oLayer.Dataset);
                        }
                        
                        if (oDataset == null)
                        {
                            throw new InvalidOperationException(
                                "Unable to locate the marker layer for buffering. " + oMarker.Layer);
                        }

                        // Attribute query for the marker's feature by its feature id, returning
                        // every field and at most one feature.
                        MapQuery oQuery = GetMapQuery();
                        oQuery.QueryType = MapQueryType.attribute;
                        oQuery.GetFields.Add(MapConstants.AllFields);
                        oQuery.FeatureDataset = oDataset;
                        oQuery.FeatureFilters.Add(new MapField(
                            oDataset.FeatureIDField, oMarker.FeatureID, MapFieldType.id));
                        oQuery.MaxFeatureCount = 1;

                        oResult += CallGetFeatures(ref oQuery);

                        if (!oResult.IsSuccess)
                        {
                            break;
                        }
                        else
                        {
                            State.Event.Response.ObjValue = oQuery.ResultFeatures;
                            break;
                        }
                    }
                }
                else if (State.Event.Name == "identifyall")
                {
                    // identifyall runs only for a valid request point, but it still searches the
                    // request extent rather than the point itself.
                    if (State.Event.Request.Point.IsValid)
                    {
                        Dictionary<string,IList<MapFeature>> ListFeatures =
                            new Dictionary<string,IList<MapFeature>>();
    
                        foreach (MapLayer oLayer in State.Layers)
                        {
                            // Only data layers that are switched on are identified, and datasets
                            // whose feature type is none or line are skipped.
                            if (oLayer.Type == MapLayerType.data &&
                                oLayer.State == MapObjectState.on)
                            {
                                MapDataset oDataset = GetDataset(oLayer.Dataset);
                                if (oDataset.FeatureType != MapFeatureType.none &&
                                    oDataset.FeatureType != MapFeatureType.line)
                                {
                                    MapQuery oQuery = GetMapQuery();
                                    oQuery.QueryType = MapQueryType.spatial;
                                    oQuery.GetFields.Add(MapConstants.AllFields);
                                    // The geometry field is excluded, so identify results carry
                                    // attributes only.
                                    oQuery.ExcludeFields.Add(oDataset.GeometryField);
                                    oQuery.FeatureDataset = oDataset;
                                    oQuery.Extent = State.Event.Request.Extent;

                                    oResult += CallGetFeatures(ref oQuery);

                                    if (oResult.IsSuccess)
                                    {
                                        // Results are keyed by layer name. Dictionary.Add throws
                                        // on a repeated name, and the outer catch turns that into
                                        // an error Result. A layer is added only while the
                                        // accumulated Result is a success.
                                        ListFeatures.Add(oLayer.Name,oQuery.ResultFeatures);
                                    }
                                }
                            }
                        }
                    
                        State.Event.Response.ObjValue = ListFeatures;
                    }
                }
                else if (State.Event.Name == "buffer")
                {
                    // buffer groups the markers by locate type, so one buffer query runs per type
                    // of located component. A marker with an empty type is keyed as __this__.
                    IEnumerable<MapMarker> searchMarkers = State.Markers;

                    Dictionary<string, List<MapMarker>> bufferDict =
                        new Dictionary<string, List<MapMarker>>();

                    foreach (MapMarker oMarker in searchMarkers)
                    {
                        string sLocateType = oMarker.LocateType;
                        if (string.IsNullOrEmpty(sLocateType))
                        {
                            sLocateType = "__this__";
                        }

                        if (!bufferDict.ContainsKey(sLocateType))
                        {
                            bufferDict.Add(sLocateType, new List<MapMarker>());
                        }

                        bufferDict[sLocateType].Add(oMarker);
                    }

                    foreach (KeyValuePair<string, List<MapMarker>> bufferPair in bufferDict)
                    {
                        string sLocateType = bufferPair.Key;
                        List<MapMarker> oMarkers = bufferPair.Value;

                        // Starts as an empty dataset and is replaced by the first configured
                        // dataset whose moniker matches the locate type.
                        MapDataset oBufferSource = new MapDataset();

                        // GetDatasets is lazy; the enumerator below reads only the first match.
                        var datasetList = GetDatasets(sLocateType);

                        using (var oEnumerator = datasetList.GetEnumerator())
                        {
                            if (oEnumerator.MoveNext())
                            {
                                oBufferSource = GetDataset(oEnumerator.Current.Alias);
                            }
                        }

                        MapQuery oQuery = GetMapQuery();
                        oQuery.QueryType = MapQueryType.buffer;

                        // The target layer named in the request supplies the dataset being
                        // searched. It is looked up by name in the current state.
                        MapLayer bufferTargetLayer = this.State.GetLayer(State.Event.Request.BufferTarget);

                        oQuery.BufferSource = oBufferSource;
                        oQuery.FeatureDataset = this.GetDataset(bufferTargetLayer.Dataset);
                        oQuery.BufferDistance = State.Event.Request.BufferDistance;
                        // Link, id and geometry fields are requested because
                        // GetMarkersFromFeatures rejects any feature lacking one of them.
                        oQuery.GetFields.Add(oQuery.FeatureDataset.DataLinkField);
                        oQuery.GetFields.Add(oQuery.FeatureDataset.FeatureIDField);
                        oQuery.GetFields.Add(oQuery.FeatureDataset.GeometryField);

                        foreach (MapMarker oMarker in oMarkers)
                        {
                            // Each marker adds filters that identify its own feature in the source
                            // dataset. It filters by feature id when the source has an id field,
                            // and by its locate key on the link field when the source has a link
                            // field.
                            if (oBufferSource.Name != "")
                            {
                                if (!string.IsNullOrEmpty(oBufferSource.FeatureIDField))
                                {
                                    oQuery.FeatureFilters.Add(new MapField(
                                        oBufferSource.FeatureIDField, oMarker.FeatureID, MapFieldType.id));
                                }
                                if (!string.IsNullOrEmpty(oBufferSource.DataLinkField))
                                {
                                    oQuery.FeatureFilters.Add(new MapField(
                                        oBufferSource.DataLinkField, oMarker.LocateKey, MapFieldType.link));

                                }
                            }

                            // A marker with no geometry but a centre is given the centre as its
                            // only point, so point-only markers still produce a buffer overlay.
                            // This changes the marker held in the state.
                            if (oMarker.Points.Count == 0 && oMarker.Center != null)
                            {
                                oMarker.Points.Add(oMarker.Center);
                            }

                            if (oMarker.Points.Count > 0)
                            {
                                // One overlay per marker, named by the marker id, carries the
                                // geometry the service buffers.
                                oQuery.Overlays.Add(new MapOverlay(
                                    oMarker.MarkerID.ToString(), oMarker.FeatureType, oMarker.Points));
                            }
                        }

                        oResult += CallGetFeatures(ref oQuery);

                        if (oResult.IsSuccess)
                        {
                            List<MapMarker> oMapMarkers;
                            oResult += GetMarkersFromFeatures(
                                oQuery.ResultFeatures, bufferTargetLayer, true, true, true, out oMapMarkers);

                            State.AddMarkers(oMapMarkers);

                            // The query's overlays are added to the state as areas named from the
                            // running overlay count. For example, with two overlays already
                            // present, the next ones become Buffer2, then Buffer3.
                            foreach (MapOverlay oOverlay in oQuery.Overlays)
                            {
                                oOverlay.Name = "Buffer" + State.Overlays.Count;
                                oOverlay.FeatureType = MapFeatureType.Area;
                                State.Overlays.Add(oOverlay);
                            }
                        }

                        // The target layer is switched on only while the accumulated Result is
                        // still a success.
                        if (oResult.IsSuccess)
                        {
                            bufferTargetLayer.State = MapObjectState.on;
                        }
                    }
                }
                else if (State.Event.Name == "tilegeneration")
                {
                    // tilegeneration reads CustomData as a '|'-separated list of tile references.
                    // Each one is XML-unescaped, URL-decoded and cut to the part after
                    // /TileCache/, which must read alias/level/.../row-col.extension.
                    string sCustomData = State.Event.Request.CustomData.ToString();
                    string[] sTileFileInfos = sCustomData.Split('|');
                    Hashtable htDatasetXmls = new Hashtable();

                    for (int i = 0; i < sTileFileInfos.Length; i++)
                    {
                        string sFileName = sTileFileInfos[i];
                        sFileName = XmlUtils.XmlUnEscapeString(sFileName);
                        sFileName = HttpUtility.UrlDecode(sFileName);
                        // For example, ".../TileCache/roads/5/12-34.png" becomes
                        // "roads/5/12-34.png", giving alias roads, level 5, row 12 and column 34.
                        // The file name keeps this relative form when it is added to the dataset.
                        sFileName = sFileName.Substring(sFileName.IndexOf("/TileCache/") + 
                                                        "/TileCache/".Length);
                        string[] sFileSections = sFileName.Split('/');                        
                        string sDatasetAlias = sFileSections[0];
                        int iImageLOD = int.Parse(sFileSections[1]);
                        string sStartPos = sFileSections[sFileSections.Length - 1];
                        int iDashIndex = sStartPos.IndexOf('-');
                        int iDotIndex = sStartPos.IndexOf('.');
                        int iStartRow = int.Parse(sStartPos.Substring(0,iDashIndex));
                        int iStartCol = int.Parse(sStartPos.Substring(iDashIndex + 1, iDotIndex - iDashIndex - 1));
                        MapExtent oImageExtent;

                        // Tile bounds are computed from the full extent when it is valid,
                        // otherwise from the extent sent with the request.
                        if (State.FullExtent.IsValid)
                        {
                            oImageExtent = State.FullExtent.GetTileImageExtent(
                                                iImageLOD, iStartRow, iStartCol);
                        }
                        else
                        {
                            oImageExtent = State.Event.Request.Extent.GetTileImageExtent(
                                                iImageLOD, iStartRow, iStartCol);
                        }

                        // Tiles are grouped by dataset alias, so each dataset appears once in the
                        // batch request with all its images.
                        if (htDatasetXmls.ContainsKey(sDatasetAlias))
                        {
                            MapTileDataset oDataset = (MapTileDataset)htDatasetXmls[sDatasetAlias];
                            oDataset.AddImage(sFileName, oImageExtent);
                        }
                        else
                        {
                            MapTileDataset oDataset = new MapTileDataset();
                            oDataset.Name = sDatasetAlias;
                            oDataset.AddImage(sFileName, oImageExtent);
                            htDatasetXmls[sDatasetAlias] = oDataset;
                        }
                    }
                    if (htDatasetXmls.Count > 0)
                    {
                        List<MapTileDataset> oDatasets = new List<MapTileDataset>();
                        foreach (DictionaryEntry eDataset in htDatasetXmls)
                        {
                            oDatasets.Add((MapTileDataset)eDataset.Value);
                        }

                        // All tiles go to the service in one batch call, and its XML reply becomes
                        // the Result.
                        string sTilesXml = MapTileDataset.ListToXML(oDatasets);
                        string sResultXml = MapService.BatchGenerateTiles(sTilesXml);
                        oResult += GetResultFromMapResult(sResultXml);
                    }
                }
                else if (State.Event.Name == "generatelegend")
                {
                    // Builds a legend image for the datasets that the configuration marks for the
                    // legend.
                    oResult += GenerateLegendImage();
                }
                else if (State.Event.Name.StartsWith("groupchange"))
                {
                    // Any event name starting with groupchange triggers the preference save and a
                    // full rebuild of layers, commands and datasets.
                    oResult += GroupProfileChange();
                }
                else if (State.Event.Name == "generateoverview")
                {
                    // generateoverview always throws; the catch below turns that into an error
                    // Result.
                    throw new Exception("Generate overview image has been deprecated");
                }
            }
            catch (Exception oException)
            {
                MapApplicationUtils.SetException(ref oResult, oException, "HandleMapEvent");
            }
            
            return oResult;
        }
        
        /// <summary>
        /// Each request's component is passed by reference to CheckComponent and the returned
        /// component is stored back, so later steps see any replacement. A null list yields
        /// Success.
        /// </summary>
        public Result CheckComponents(IList<MarkerRequest> markerRequests)
        {
            Result oResult = Result.Success;
            if (markerRequests != null)
            {
                for (int i = 0; i < markerRequests.Count; i++)
                {
                    var oComp = markerRequests[i].Component;
                    oResult += CheckComponent(ref oComp);
                    markerRequests[i].Component = oComp;
                }
            }
            return oResult;
        }
        
        
        /// <summary>
        /// Never returns null: an alias with no configured dataset yields an empty MapDataset.
        /// </summary>
        private MapDataset GetDataset(string datasetAlias)
        {
            return GetDataset(DatasetsConfig.GetDatasetByAlias(datasetAlias));
        }

        /// <summary>
        /// Copies a dataset configuration element into a MapDataset; a null element yields an empty
        /// one. The feature type is matched by name, ignoring case, between the configuration enum
        /// and MapFeatureType. Enum.Parse throws when the name has no counterpart.
        /// </summary>
        public static MapDataset GetDataset(MapDrawerDatasetElement p_oDatasetEle)
        {
            MapDataset oDataset = new MapDataset();

            if (p_oDatasetEle != null)
            {
                oDataset.Alias = p_oDatasetEle.Alias;
                oDataset.Name = p_oDatasetEle.Name;
                oDataset.DataLinkField = p_oDatasetEle.DataLinkField;
                oDataset.DataFilterField = p_oDatasetEle.DataFilterField;
                oDataset.DataFilterValue = p_oDatasetEle.DataFilterValue;
                oDataset.FeatureType = (MapFeatureType)Enum.Parse(typeof(MapFeatureType), p_oDatasetEle.FeatureType.ToString(), true);
                oDataset.FeatureIDField = p_oDatasetEle.FeatureIDField;
                oDataset.GeometryField = p_oDatasetEle.GeometryField;
                oDataset.CacheURL = p_oDatasetEle.CacheURL;
                oDataset.CacheUrlType = p_oDatasetEle.CacheUrlType;
                oDataset.RefreshInterval = p_oDatasetEle.RefreshInterval;
                oDataset.Moniker = p_oDatasetEle.Moniker;
            }
            
            return oDataset;
        }
        
        /// <summary>
        /// Lazily yields every configured dataset whose moniker matches, re-reading the
        /// configuration each time it is enumerated. An empty moniker yields nothing. The plain
        /// asset moniker is first widened to Welririx.AssetManagement.* before matching.
        /// </summary>
        public static IEnumerable<MapDrawerDatasetElement> GetDatasets(string p_sMoniker)
        {
            if (MapUtils.HasValue(p_sMoniker))
            {
                MapApplication.CheckAssetMoniker(ref p_sMoniker);
                
                MapDrawerDatasetsConfig oDatasetsConfig = ServerApplication.ConfigContext.GetConfig("MapDrawerDatasets") as MapDrawerDatasetsConfig;

                foreach (MapDrawerDatasetElement oDatasetEle in oDatasetsConfig.Config.DatasetsElement.Datasets)
                {
                    if (MapUtils.KeyValueMatch(p_sMoniker, oDatasetEle.Moniker))
                    {
                        yield return oDatasetEle;
                    }
                }
            }
        }

        #region private methods

        /// <summary>
        /// Renders a map image for the data layers. The output name is a random file name in braces
        /// plus the configured tile extension, and CustomData carries the size as width:height, for
        /// example "800:600". Nothing is requested when there are no data layers, but
        /// State.MapImage is still set.
        /// </summary>
        private Result GenerateMapImage()
        {
            Result oResult = Result.Success;

            MapDrawerDatasetsConfig oDatasetsConfig = ServerApplication.ConfigContext.GetConfig("MapDrawerDatasets") as MapDrawerDatasetsConfig;

            State.MapImage = "{" + Path.GetRandomFileName() + "}." + oDatasetsConfig.Config.DatasetsElement.TileExtension;

            IEnumerable<MapLayer> oDataLayers = from l in State.Layers
                                                where l.Type == MapLayerType.data
                                                select l;
            string[] sDatasets = (from d in oDataLayers
                                  select d.Name).ToArray();
            if (0 < sDatasets.Length)
            {
                string[] sSize = State.Event.Request.CustomData.ToString().Split(Convert.ToChar(":"));
                string sResult = MapService.GenerateImage(sDatasets, State.Event.Request.Extent.ToXML(), Converter.CastToInt(sSize[0]), Converter.CastToInt(sSize[1]), State.MapImage);
                oResult += GetResultFromMapResult(sResult);
            }

            return oResult;
        }

        private Result GroupProfileChange()
        {
            // The selected group is stored in the user's preferences before the rebuild, because
            // layer gathering reads the layer group back from preference objects.
            GISPreferences oPref = new GISPreferences(User.Preferences);
            oPref.LayerGroup = State.SelectedGroup;
            oPref.SavePreferences(User.Preferences, User);
            // Layers, commands and datasets are rebuilt afresh, with no marker requests, after the
            // group preference is saved.
            State.Layers.Clear();
            State.Commands.Clear();
            State.Datasets.Clear();
            // An empty request list, not null, is passed, so key-attribute filter parameters take
            // their configured defaults.
            return InitializeConfigurationSettings(new List<MarkerRequest>());
        }

        private Result GenerateLegendImage()
        {
            Result oResult = Result.Success;

            MapDrawerDatasetsConfig oDatasetsConfig = 
                ServerApplication.ConfigContext.GetConfig("MapDrawerDatasets") as MapDrawerDatasetsConfig;

            string sResult = MapService.GenerateLegendImage(oDatasetsConfig.GetLegendDatasets().ToArray());
            oResult += GetResultFromMapResult(sResult);
            return oResult;
        }

        /// <summary>
        /// Fails fatally with code 400 when the user lacks the GIS Map Drawer license. Only a
        /// licensed user has the dataset configuration checked for at least one dataset and a
        /// preferences map list. Either failure stops InitMapState before any configuration is
        /// loaded.
        /// </summary>
        private Result ValidateRequest(IList<MarkerRequest> markerRequests)
        {
            Result oResult = Result.Success;
            if (!User.HasLicense("GIS Map Drawer"))
            {
                oResult += new Result(400, ResultSeverity.Fatal, "GIS Map Drawer is not licensed for " + User.UserName);
            }
            if (oResult.IsSuccess)
            {
                // MoveNext on a fresh enumerator is true only when at least one dataset is
                // configured.
                if (DatasetsConfig == null || DatasetsConfig.Config == null || 
                    DatasetsConfig.Config.DatasetsElement == null || DatasetsConfig.Config.DatasetsElement.Datasets == null ||
                    !(DatasetsConfig.Config.DatasetsElement.Datasets.GetEnumerator().MoveNext()) ||
                    DatasetsConfig.Config.PreferencesElement == null || DatasetsConfig.Config.PreferencesElement.Maps == null)
                {
                    oResult += new Result(400, ResultSeverity.Fatal, "MapDrawerDatasets is not configured. Make sure it has Datasets and Preferences (main,overview) set.");
                }
            }
            return oResult;
        }

        /// <summary>
        /// Copies the engine settings from configuration into the state. These are the full extent,
        /// tile cache URL, levels of detail, client script hooks, engine type, geometry service,
        /// spatial reference, map keys, zoom limit and linear unit. Always returns Success.
        /// </summary>
        private Result SetMapEngineParameters()
        {
            Result oResult = Result.Success;

            MapDrawerDatasetsConfig oMapDrawerDatasetsConfig = (MapDrawerDatasetsConfig)ServerApplication.ConfigContext.GetConfig("MapDrawerDatasets");

            State.FullExtent = GetFullExtent();

            State.TileCacheURL = oMapDrawerDatasetsConfig.Config.TileCacheUrl;

            // Without a configured tile cache URL, one is derived from the default provider's
            // service URL by keeping everything up to its last slash and appending TileCache/. For
            // example, a service at root/gis/svc gives root/gis/TileCache/.
            if (string.IsNullOrEmpty(State.TileCacheURL))
            {
                string sMapServiceUrl = MapProvider.Service;
                string sMapServiceRootPath = sMapServiceUrl.Substring(0, sMapServiceUrl.LastIndexOf("/") + 1);
                State.TileCacheURL = sMapServiceRootPath + "TileCache/";
            }

            // Levels of detail are replaced only when at least one is configured; otherwise the
            // state keeps its existing list.
            SetLevelsOfDetail(oMapDrawerDatasetsConfig);

            State.JsMixin = oMapDrawerDatasetsConfig.Config.JsMixin;
            State.JsLoad = oMapDrawerDatasetsConfig.Config.JsLoad;
            State.JsLoaded = oMapDrawerDatasetsConfig.Config.JsLoaded;
            State.JsReady = oMapDrawerDatasetsConfig.Config.JsReady;
            State.MapEngine = oMapDrawerDatasetsConfig.Config.EngineType.ToString();
            State.GeometryService = oMapDrawerDatasetsConfig.Config.GeometryServiceUrl;
            State.SpatialReference = oMapDrawerDatasetsConfig.Config.DatasetsElement.SpatialReference;
            State.BingMapsKey = oMapDrawerDatasetsConfig.Config.BingMapsKey;
            State.GoogleMapsKey = oMapDrawerDatasetsConfig.Config.GoogleMapsKey;
            State.MaxZoom = oMapDrawerDatasetsConfig.Config.DatasetsElement.MaxZoom;
            State.LinearUnit = oMapDrawerDatasetsConfig.Config.DatasetsElement.LinearUnit;            

            return oResult;
        }
        
        private void SetLevelsOfDetail(MapDrawerDatasetsConfig oMapDrawerDatasetsConfig)
        {
            MapDrawerDatasetsLevelsElement oLevels = oMapDrawerDatasetsConfig.Config.DatasetLevelsElement;
            if (oLevels != null && oLevels.LODS.Count() > 0)
            {
                State.LevelsOfDetail = oLevels.LODS.Select(x => new LevelOfDetail { Level = x.Level, Resolution = x.Resolution, Scale = x.Scale }).ToList();
            }
        }

        /// <summary>
        /// The full extent comes straight from the configured FullMin and FullMax bounds. It is the
        /// last fallback extent in InitMapState and the base for the buffer in activate.
        /// </summary>
        private MapExtent GetFullExtent()
        {
            MapDrawerDatasetsConfig oMapDrawerDatasetsConfig = ServerApplication.ConfigContext.GetConfig("MapDrawerDatasets") as MapDrawerDatasetsConfig;
            double dMinX = oMapDrawerDatasetsConfig.Config.DatasetsElement.FullMinX;
            double dMinY = oMapDrawerDatasetsConfig.Config.DatasetsElement.FullMinY;
            double dMaxX = oMapDrawerDatasetsConfig.Config.DatasetsElement.FullMaxX;
            double dMaxY = oMapDrawerDatasetsConfig.Config.DatasetsElement.FullMaxY;

            MapExtent oFullExtent = new MapExtent(dMinX, dMinY, dMaxX, dMaxY);

            return oFullExtent;
        }

        /// <summary>
        /// Builds the data and action layers, then adds each group returned for the user, ignoring
        /// repeated ids. The preferred group is selected only if it is among those groups;
        /// otherwise SelectedGroup keeps its previous value.
        /// </summary>
        private Result GatherLayersAndGroups()
        {
            Result oResult = Result.Success;
            MapDrawerDatasetsConfig oDatasetsConfig = ServerApplication.ConfigContext.GetConfig("MapDrawerDatasets") as MapDrawerDatasetsConfig;

            oResult += GatherLayers(oDatasetsConfig);

            // Add in the group names.
            foreach (MapDrawerGroupElement oGroup in oDatasetsConfig.GetGroupsForUser())
            {
                if (!State.LayerGroups.ContainsKey(oGroup.ID))
                {
                    State.LayerGroups.Add(oGroup.ID, oGroup.Display);
                }
            }

            // Set the selected/current group to the preference.
            GISPreferences oPref = new GISPreferences(User.Preferences);
            if (oPref.LayerGroup != null && State.LayerGroups.ContainsKey(oPref.LayerGroup))
            {
                State.SelectedGroup = oPref.LayerGroup;
            }
            return oResult;
        }

        /// <summary>
        /// Data layers are added before action layers, so the layer list starts with dataset
        /// layers. Always returns Success.
        /// </summary>
        private Result GatherLayers(MapDrawerDatasetsConfig datasetsConfiguration)
        {
            Result oResult = Result.Success;

            // Standard Layers
            this.GatherStandardLayers(datasetsConfiguration);

            // Action Layers
            this.GatherActionLayers();
            return oResult;
        }

        /// <summary>
        /// Creates one action layer per query command in State.Commands. When a dataset exists for
        /// the command's query moniker, the layer name gets a ":moniker" suffix, which showgisinfo
        /// later splits to find a dataset. The layer's on/off state copies the command's configured
        /// state.
        /// </summary>
        private void GatherActionLayers()
        {
            MapLayer oLayer;
            foreach (MapCommand oCommand in State.Commands)
            {
                if (oCommand.Type == MapCommandType.query)
                {
                    oLayer = new MapLayer();
                    oLayer.Name = State.GetNewLayerName();
                    if (!string.IsNullOrWhiteSpace(oCommand.QueryMoniker) &&
                        HasDataset(oCommand.QueryMoniker))
                    {
                        oLayer.Name += ":" + oCommand.QueryMoniker;                        
                    }
                    oLayer.Type = MapLayerType.action;
                    oLayer.CommandID = oCommand.ID;
                    oLayer.State = oCommand.State;
                    State.Layers.Add(oLayer);
                }
            }
        }

        /// <summary>
        /// Requires a signed-in security user and reads that user's preferences rather than the
        /// User field. Each dataset returned for those preferences becomes a data layer, with its
        /// MapDataset added alongside, unless its state resolves to deny. The last layer meeting
        /// LayerCanBeActive becomes active, and SetActiveLayer is called even when none qualifies.
        /// </summary>
        private void GatherStandardLayers(MapDrawerDatasetsConfig datasetsConfiguration)
        {            
            if (Welririx.Core.Security.UserSecurityService.IsCurrentUserAvailable == false)
            {
                throw new InvalidOperationException("User must be present to get profile datasets");
            }

            GISPreferences oPref = new GISPreferences(Welririx.Core.Security.UserSecurityService.CurrentUser.Preferences);

            MapLayer oActiveLayer = null;

            foreach (MapDrawerDatasetElement oDatasetEle in datasetsConfiguration.GetDatasetsForUser(oPref))
            {
                // The layer's state comes from GetLayerState, which weighs the group, main, custom
                // and role preferences.
                MapObjectState eDatasetState = this.GetLayerState(oDatasetEle.Alias, State.MapDrawerID, State.MapDrawerItemID, oPref.LayerGroup);
                if (eDatasetState != MapObjectState.deny)
                {
                    MapLayer oLayer = new MapLayer
                    {
                        Name = oDatasetEle.Name ?? State.GetNewLayerName(),
                        Type = MapLayerType.data,
                        Dataset = oDatasetEle.Alias,
                        State = eDatasetState,
                        MinZoom = oDatasetEle.MinZoom,
                        MaxZoom = oDatasetEle.MaxZoom,
                        Opacity = oDatasetEle.Opacity,
                        LayerType = oDatasetEle.LayerType,
                    };

                    // Each qualifying layer overwrites the previous candidate, so a later dataset
                    // in configuration order wins.
                    if (LayerCanBeActive(oLayer, oDatasetEle))
                    {
                        oActiveLayer = oLayer;
                    }
                    State.Datasets.Add(GetDataset(oDatasetEle));
                    State.Layers.Add(oLayer);
                }
            }

            State.SetActiveLayer(oActiveLayer);
        }

        /// <summary>
        /// A layer may become active only when it starts switched on, its dataset has both a name
        /// and a moniker, and it is not an overview-only layer.
        /// </summary>
        private bool LayerCanBeActive(MapLayer layer, MapDrawerDatasetElement datasetElement)
        {
            return (layer.State == MapObjectState.on &&
                   (!string.IsNullOrEmpty(datasetElement.Name)) &&
                   (!string.IsNullOrEmpty(datasetElement.Moniker)) &&
                   !layer.IsOverviewOnly);
        }

         /// <summary>
         /// Starts at off and applies preference maps in rising priority: the named group's map if
         /// that group exists, otherwise the main map; then the drawer item's custom map; then maps
         /// named after any role the user holds. Within one map the last preference matching the
         /// dataset wins. For example, main "on" followed by a role map "off" gives off.
         /// </summary>
         public MapObjectState GetLayerState(string dataset, string mapDrawerIdentifier, string mapDrawerItem, string layerGroup="")
        {
            Result oResult = Result.Success;
            MapObjectState eLayerState = MapObjectState.off;

            MapDrawerDatasetsConfig datasetsConfiguration = ServerApplication.ConfigContext.GetConfig("MapDrawerDatasets") as MapDrawerDatasetsConfig;

            bool specificGroup = false;
            // Once a group map with the given name exists, the main map is ignored even if that
            // group has no entry for this dataset. The state then stays off unless a later map
            // sets it.
            if (!string.IsNullOrWhiteSpace(layerGroup))
            {
                foreach (MapDrawerMapElement oMap in datasetsConfiguration.Config.PreferencesElement.Maps)
                {
                    if (oMap.PrefType == MapPrefType.group && layerGroup.Equals(oMap.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        specificGroup = true;
                        foreach (MapDrawerPrefElement oPref in oMap.Prefs)
                        {
                            if (MapUtils.KeyValueMatch(dataset, oPref.Dataset))
                            {
                                eLayerState = (MapObjectState)Enum.Parse(typeof(MapObjectState), oPref.State.ToString(), true);
                            }
                        }
                    }
                }
            }

            if(!specificGroup)
            {            
                foreach (MapDrawerMapElement oMap in datasetsConfiguration.Config.PreferencesElement.Maps)
                {
                    if (oMap.PrefType == MapPrefType.main)
                    {
                        foreach (MapDrawerPrefElement oPref in oMap.Prefs)
                        {
                            if (MapUtils.KeyValueMatch(dataset, oPref.Dataset))
                            {
                                eLayerState = (MapObjectState)Enum.Parse(typeof(MapObjectState), oPref.State.ToString(), true);
                            }
                        }
                    }
                }
            }

            // The drawer and item are looked up by the ids passed in. A custom preference name on
            // the item selects a custom map by name.
            MapDrawerConfig drawerConfiguration = ServerApplication.ConfigContext.GetConfig("MapDrawer") as MapDrawerConfig;
            
            MapDrawerConfigElement oDrawer = drawerConfiguration.MapDrawers.GetMapDrawer(mapDrawerIdentifier);
            MapDrawerItemConfigElement oItem = oDrawer.Items.GetItem(mapDrawerItem);
            string sCustomPreferece = oItem.CustomPreferece;
            if (MapUtils.HasValue(sCustomPreferece))
            {
                foreach (MapDrawerMapElement oMap in datasetsConfiguration.Config.PreferencesElement.Maps)
                {
                    if (oMap.PrefType == MapPrefType.custom)
                    {
                        if (MapUtils.KeyValueMatch(oMap.Name, sCustomPreferece))
                        {
                            foreach (MapDrawerPrefElement oPref in oMap.Prefs)
                            {
                                if (MapUtils.KeyValueMatch(dataset, oPref.Dataset))
                                {
                                    eLayerState = (MapObjectState)Enum.Parse(typeof(MapObjectState), oPref.State.ToString(), true);
                                }
                            }
                        }
                    }
                }
            }

            // Every assignedrole map is checked. The user's role keys are reloaded for each such
            // map, and a single role component is reused across the keys.
            foreach (MapDrawerMapElement oMap in datasetsConfiguration.Config.PreferencesElement.Maps)
            {
                if (oMap.PrefType == MapPrefType.assignedrole)
                {
                    int[] iRoleList = new int[] { };
                    oResult += User.GetRoleKeys(ref iRoleList);
                    IAccessRole oRole = ServerApplication.NewComponent("Welririx.Core.AccessControl.AccessRole",User) as IAccessRole;
                    foreach (int iRoleKey in iRoleList)
                    {
                        oRole.RoleKey = iRoleKey;
                        oResult += oRole.LoadByKey();
                        // Role and map names are compared case-insensitively through ToLower. The
                        // first matching role applies its preferences and ends the search for that
                        // map.
                        if (oRole.RoleName.ToLower() == oMap.Name.ToLower())
                        {
                            foreach (MapDrawerPrefElement oPref in oMap.Prefs)
                            {
                                if (MapUtils.KeyValueMatch(dataset, oPref.Dataset))
                                {
                                    eLayerState = (MapObjectState)Enum.Parse(typeof(MapObjectState), oPref.State.ToString(), true);
                                }
                            }
                            break;
                        }
                    }
                }
            }

            return eLayerState;
        }

        /// <summary>
        /// Strips a trailing ":digits" type suffix before creating the component. For example,
        /// "Welririx.AssetManagement.AgencyDefinedAsset:12" is created as
        /// "Welririx.AssetManagement.AgencyDefinedAsset"; monikers without such a suffix pass
        /// unchanged.
        /// </summary>
        public static IComponent CreateComponent(string moniker, IAccessUser user)
        {
            Regex typeSuffixRegex = new Regex(@"(?<moniker>(\w+\.)*\w+):(?<comptype>\d+)$");

            if (typeSuffixRegex.IsMatch(moniker))
            {
                Match match = typeSuffixRegex.Match(moniker);
                moniker = match.Groups["moniker"].Value;
            }

            return ServerApplication.NewComponent(moniker, user);
        }

        private IComponent CreateComponent(string moniker)
        {
            return CreateComponent(moniker, this.User);
        }

        /// <summary>
        /// Gives the moniker used to match datasets and symbology. Agency-defined or configured
        /// assets implementing IBaseAsset get "Welririx.AssetManagement.AgencyDefinedAsset:"
        /// followed by their asset type; every other component keeps its own MonikerName.
        /// </summary>
        private string GetMonikerName(IComponent component)
        {
            string sMonikerName = component.MonikerName;

            if (sMonikerName.StartsWith(
                   "Welririx.AssetManagement.AgencyDefined", 
                    StringComparison.InvariantCultureIgnoreCase) || 
                IsConfiguredAsset(component))
            {
                if (component is IBaseAsset)
                {
                    IBaseAsset oAsset = component as IBaseAsset;

                    sMonikerName = string.Format("{0}:{1}",
                        "Welririx.AssetManagement.AgencyDefinedAsset", 
                        oAsset.AssetType.AssetType);
                }
            }

            return sMonikerName;
        }

        /// <summary>
        /// Groups requests by the type of their locating component and queries features once per
        /// group. A request whose locating component has no valid key becomes a GPS point marker
        /// directly. Requests with no locating component produce nothing. Within a group, the
        /// requests and their locating components are kept in two lists at matching positions.
        /// </summary>
        private Result LocateComponents(IEnumerable<MarkerRequest> markerRequests, out List<MapMarker> markers)
        {
            Result oResult = Result.Success;
            List<MapMarker> oMarkers = new List<MapMarker>();
            markers = oMarkers;

            Dictionary<string, List<MarkerRequest>> dLocateTypeMap = new Dictionary<string, List<MarkerRequest>>();
            Dictionary<string, List<IComponent>> dLocateCompMap = new Dictionary<string, List<IComponent>>();

            int maxFeatureCount = MaxFeatureCount;

            // Load all the geometry we can.
            foreach (MarkerRequest markerRequest in markerRequests)
            {
                IComponent oComp = markerRequest.Component;

                IComponent oLocComp = null;
                // GetLocatingComponent follows LocateProperty chains and falls back to
                // KeepLooking. It yields null for components that do not implement IGISComponent.
                oResult += GetLocatingComponent(oComp, out oLocComp);

                oResult += CheckComponent(ref oLocComp);
                //if not null
                if ((oLocComp != null) && (oResult.IsSuccess))
                {
                    if (MapUtils.ValidKey(oLocComp.PrimaryKey))
                    {
                        string sLocateType = GetMonikerName(oLocComp);
                        if (dLocateTypeMap.ContainsKey(sLocateType))
                        {
                            List<MarkerRequest> oMarkerRequest = dLocateTypeMap[sLocateType];
                            oMarkerRequest.Add(markerRequest);

                            List<IComponent> oLocateComps = dLocateCompMap[sLocateType];
                            oLocateComps.Add(oLocComp);
                        }
                        else
                        {
                            List<MarkerRequest> oMarkerRequest = new List<MarkerRequest>();
                            oMarkerRequest.Add(markerRequest);
                            dLocateTypeMap.Add(sLocateType, oMarkerRequest);

                            List<IComponent> oLocateComps = new List<IComponent>();
                            oLocateComps.Add(oLocComp);

                            dLocateCompMap.Add(sLocateType, oLocateComps);
                        }
                    }
                    else
                    {
                        // A locating component without a valid key can still be placed from its
                        // GPS coordinates. The helper yields null when those coordinates do not
                        // form a valid point.
                        MapMarker oMarker = GetMarkerForCompWithNoKey(markerRequest, oLocComp);
                        if (oMarker != null)
                        {
                            oMarkers.Add(oMarker);
                        }
                    }
                }
            }

            // Process batches.
            foreach (string sGroupKey in dLocateTypeMap.Keys)
            {
                List<MarkerRequest> oMarkerRequest = dLocateTypeMap[sGroupKey];
                List<IComponent> oLocateComps = dLocateCompMap[sGroupKey];

                if (oMarkerRequest != null && oMarkerRequest.Count > 0)
                {
                    // GetMarkersFromRequest calls this with requests sharing one component
                    // MonikerName, and the group key fixes the locate type. The first entries
                    // therefore stand for the whole group.
                    string sWelririxType = GetMonikerName(oMarkerRequest[0].Component);
                    string sLocateType = GetMonikerName(oLocateComps[0]);
                    List<MapMarker> oTempMarkers = new List<MapMarker>();
                    List<MapFeature> oFeatures = new List<MapFeature>();

                    for (int i = 0; i < oMarkerRequest.Count; i++)
                    {
                        IComponent oComp = oMarkerRequest[i].Component;
                        IComponent oLocateComp = oLocateComps[i];

                        // Both lists were filled together, so index i pairs each request with its
                        // own locating component.
                        string sWelririxKey = oComp.PrimaryKey.ToString();
                        string sLocateKey = oLocateComp.PrimaryKey.ToString();
                        string sWelririxTag = oMarkerRequest[i].Tag;

                        // Only markers already committed to oMarkers, from earlier groups or from
                        // keyless components, are checked here. A marker is created for each
                        // locate key and type pair not already committed.
                        if (!oMarkers.Exists(T => T.LocateKey == sLocateKey && T.LocateType == sLocateType))
                        {
                            MapMarker oMarker = new MapMarker(sWelririxType, sWelririxKey, sLocateType, sLocateKey, false);
                            oMarker.Tag = sWelririxTag;
                            oTempMarkers.Add(oMarker);
                        }
                    }

                    // Features are fetched for every locating component in the group, including
                    // those whose marker was skipped above.
                    oResult += BatchGetFeatures(oLocateComps, out oFeatures);
                    if (oResult.IsSuccess && oFeatures.Count > 0)
                    {
                        oResult += TieMarkersWithFeatures(ref oTempMarkers, oFeatures);
                        oResult += SetMarkersIcon(ref oTempMarkers,oMarkerRequest);
                        // Markers that matched no feature and have no points are dropped.
                        oTempMarkers.RemoveAll(M =>
                            M.FeatureID.Length == 0 && M.Points.Count == 0);

                        // Budget example: with MaxFeatureCount 100, a first group of 60 markers is
                        // added and leaves 40. A second group of 40 is not below 40, so it is
                        // trimmed by zero and added, a user warning is raised, and the remaining
                        // groups are skipped.
                        if (oTempMarkers.Count < maxFeatureCount)
                        {
                            oMarkers.AddRange(oTempMarkers);
                            maxFeatureCount -= oTempMarkers.Count;
                        }
                        else
                        {
                            // RemoveRange keeps the first maxFeatureCount markers of this group.
                            oTempMarkers.RemoveRange(maxFeatureCount, oTempMarkers.Count - maxFeatureCount);
                            oMarkers.AddRange(oTempMarkers);
                            string sShortMessage = "Exceeded MaxFeatureCount";
                            ServerApplication.Strings.LoadLocalString(ref sShortMessage,
                                this, "MaxFeatureCount", this.MaxFeatureCount.ToString());

                            oResult += new Result(
                                400, ResultSeverity.Info, sShortMessage);
                            ServerApplication.AddUserWarningToWebContext(oResult);
                            break;
                        }
                    }
                }
            }

            return oResult;
        }

        /// <summary>
        /// Builds a single point marker from the GPS coordinates of the locating component, or of
        /// the request's own component when none was given. Its icon comes from the request's
        /// component, and the request's icon path replaces the file when set. Returns null when the
        /// point is invalid.
        /// </summary>
        private MapMarker GetMarkerForCompWithNoKey(MarkerRequest markerRequest, IComponent p_oLocComp)
        {
            Result oResult = Result.Success;

            MapMarker oMarker = null;
            IComponent oComp = markerRequest.Component;
            if (p_oLocComp == null)
            {
                p_oLocComp = oComp;
            }
            IGISComponent oGISComp = (IGISComponent)p_oLocComp;

            MapPoint oPoint = new MapPoint(oGISComp.GPSXCoordinate, oGISComp.GPSYCoordinate, oGISComp.GPSZCoordinate);
            if (oPoint.IsValid)
            {
                oMarker = new MapMarker(GetMonikerName(oComp), oComp.PrimaryKey.ToString(), GetMonikerName(p_oLocComp), p_oLocComp.PrimaryKey.ToString(), false);
                oMarker.Points.Add(oPoint);
                oMarker.FeatureType = MapFeatureType.point;
                MapImage icon = null;
                oResult += GetIcon(oComp, out icon);
                if (!string.IsNullOrWhiteSpace(markerRequest.IconPath))
                {
                    icon.File = markerRequest.IconPath;
                }
                oMarker.Icon = icon;
            }

            return oMarker;
        }

        /// <summary>
        /// Recursive. A non-GIS component yields null; a GIS component whose LocateProperty is
        /// empty or __this__ locates itself; otherwise the property's value is followed by the same
        /// rules. At every GIS level, ValidateLocatingComponent then checks the result and may
        /// replace it with a search starting from that level's component.
        /// </summary>
        private Result GetLocatingComponent(IComponent p_oComp, out IComponent p_oLocComp)
        {
            Result oResult = Result.Success;


            IGISComponent oGISComp = p_oComp as IGISComponent;
            if (oGISComp != null)
            {
                string sLocateProp = oGISComp.LocateProperty;

                if (string.IsNullOrEmpty(sLocateProp) ||
                    "__this__".Equals(sLocateProp))
                {
                    p_oLocComp = p_oComp;
                }
                else
                {
                    oResult += GetLocatingComponent(p_oComp.GetProperty(sLocateProp) as IComponent, out p_oLocComp);
                }
                oResult += ValidateLocatingComponent(p_oComp, ref p_oLocComp);
            }
            else
            {
                p_oLocComp = null;
            }

            return oResult;
        }

        /// <summary>
        /// The found component is kept only when it exists, has a valid key and ShouldWeKeepLooking
        /// accepts it. Otherwise KeepLooking searches again from the original component, and its
        /// answer, possibly null, replaces it.
        /// </summary>
        private Result ValidateLocatingComponent(IComponent comp, ref IComponent locatingComp)
        {
            Result oResult = Result.Success;
            bool bDigDeeper = locatingComp == null
                              || !MapUtils.ValidKey(locatingComp.PrimaryKey);

            if (!bDigDeeper)
            {
                bDigDeeper = ShouldWeKeepLooking(locatingComp);
            }

            if (bDigDeeper)
            {
                locatingComp = KeepLooking(comp);
            }
            return oResult;
        }

        /// <summary>
        /// Tries three routes in order. First, each of the component's LocatingProperties until one
        /// yields a component. Failing that, an asset repeats the search on its Detail. Failing
        /// that too, a dirty component with ID columns is loaded by ID and kept when that gives a
        /// valid key. A non-null LocatingProperties list that finds nothing returns null without
        /// trying the other routes.
        /// </summary>
        private IComponent KeepLooking(IComponent comp)
        {
            IComponent locatingComp = null;
            string[] locatingProps = (comp as IGISComponent).LocatingProperties;
            if (locatingProps != null)
            {
                foreach (var oLocatingProp in locatingProps)
                {
                    locatingComp = GetLocatingComponentForProperty(comp,oLocatingProp);
                    if (locatingComp != null)
                    {
                        break;
                    }
                }
            }
            else if (comp is IAsset)
            {
                IBaseAsset oChild = (comp as IAsset).Detail;
                if (oChild != null)
                {
                    locatingComp = KeepLooking(oChild);
                }
            }
            else if (comp.IsDirty() && comp.IDColumns.Count > 0)
            {
                if (comp.IsDirty() && comp.IDColumns.Count > 0)
                {
                    comp.LoadByID().Assert("Unable to load the component");
                    if (MapUtils.ValidKey(comp.PrimaryKey))
                    {
                        locatingComp = comp;
                    }
                    else
                    {
                        locatingComp = null;
                    }
                }
                else
                {
                    locatingComp = null;
                }
            }
            return locatingComp;
        }

        /// <summary>
        /// Non-GIS components always need further searching. A GIS component is loaded first if it
        /// is unloaded or dirty, then accepted when its GPS X coordinate is non-zero. With an X of
        /// zero it is accepted only when a dataset exists for its moniker or, for an asset, for its
        /// Detail's moniker.
        /// </summary>
        private bool ShouldWeKeepLooking(IComponent locatingComponent)
        {
            bool bKeepLooking = false;
            IGISComponent oGISComp = locatingComponent as IGISComponent;
            if (oGISComp != null)
            {
                if (locatingComponent.IsDirty() || !locatingComponent.IsLoaded)
                {
                    locatingComponent.Load();
                }

                if (0.0 == oGISComp.GPSXCoordinate)
                {
                    string sMonikerName = GetMonikerName(locatingComponent);
                    if (locatingComponent is IAsset)
                    {
                        IBaseAsset oChild = (locatingComponent as IAsset).Detail;
                        if (oChild != null)
                        {
                            sMonikerName = GetMonikerName(oChild);
                        }
                    }
                    bKeepLooking = !HasDataset(sMonikerName);
                }
            }
            else
            {
                bKeepLooking = true;
            }

            return bKeepLooking;
        }

        //So sometimes the locatingProp is null
        private IComponent GetLocatingComponentForProperty(IComponent comp, string p)
        {
            // A blank property gives null. __this__ returns the component itself only when its GPS
            // coordinates make a valid point. Any other name is followed through
            // GetLocatingComponent, including its validation and fallback search.
            IComponent locatingComp = null;
            if (string.IsNullOrWhiteSpace(p))
            {
                return locatingComp;
            }
            else if ("__this__".Equals(p) && comp is IGISComponent)
            {
                IGISComponent oGISComp = (IGISComponent)comp;

                MapPoint oPoint = new MapPoint(oGISComp.GPSXCoordinate, oGISComp.GPSYCoordinate, oGISComp.GPSZCoordinate);

                if (oPoint.IsValid)
                {
                    locatingComp = comp;
                }
            }
            else
            {
                GetLocatingComponent(comp.GetProperty(p) as IComponent, out locatingComp).Assert();
            }
            return locatingComp;
        }

        /// <summary>
        /// Serialises the query, logs it and calls the service. The service returns a status XML
        /// and hands back the answered query through the ref string. On success the query is
        /// reloaded from that XML, and each result field is tagged link, id or geo by comparing its
        /// name, ignoring case, with the dataset's configured fields. That tagging is how
        /// TieMarkersWithFeatures and GetMarkersFromFeatures find the fields. Each feature also
        /// gets the dataset's name, alias and feature type.
        /// </summary>
        public Result CallGetFeatures(ref MapQuery mapQuery)
        {
            Result oResult = Result.Success;
            // With IgnoreGIS set, the query is returned as built, its result features unchanged,
            // and the Result is Success.
            if (!IgnoreGIS)
            {
                string sMapQueryXml = mapQuery.ToXML();
                MapDataset oDataset = mapQuery.FeatureDataset;

                // write feature request query to log
                MapApplicationUtils.LogMapRequest(
                    MapApplicationUtils.MapRequestType.GetFeatures, sMapQueryXml, null);

                string sMapResult = MapService.GetFeatures(ref sMapQueryXml);

                // write feature response query to log
                MapApplicationUtils.LogMapResponse(
                    MapApplicationUtils.MapRequestType.GetFeatures, sMapQueryXml);

                oResult += GetResultFromMapResult(sMapResult);
                if (oResult.IsSuccess)
                {
                    mapQuery.FromXML(sMapQueryXml);
                    foreach (MapFeature oFeature in mapQuery.ResultFeatures)
                    {
                        foreach (MapField oField in oFeature.Fields)
                        {
                            if (oField.Name.Equals(
                                  oDataset.DataLinkField, StringComparison.InvariantCultureIgnoreCase))
                            {
                                oField.FieldType = MapFieldType.link;
                            }
                            else if (oField.Name.Equals(
                                      oDataset.FeatureIDField, StringComparison.InvariantCultureIgnoreCase))
                            {
                                oField.FieldType = MapFieldType.id;
                            }
                            else if (oField.Name.Equals(
                                      oDataset.GeometryField, StringComparison.InvariantCultureIgnoreCase))
                            {
                                oField.FieldType = MapFieldType.geo;
                            }
                        }
                        oFeature.Layer = oDataset.Name;
                        oFeature.Alias = oDataset.Alias;
                        oFeature.FeatureType = mapQuery.FeatureDataset.FeatureType;
                    }
                }
            }
            return oResult;
        }

        /// <summary>
        /// For each marker, the first feature that has both link and geometry fields and whose link
        /// value equals the marker's locate key is tied to it. The tie sets points, glow points,
        /// feature id and feature type, plus the layer alias when the marker's own type is the
        /// locate type. Unmatched markers are left as they were.
        /// </summary>
        public Result TieMarkersWithFeatures(ref List<MapMarker> p_oMarkers, List<MapFeature> p_oFeatures)
        {
            Result oResult = Result.Success;
            foreach (MapMarker oMarker in p_oMarkers)
            {
                foreach (MapFeature oFeature in p_oFeatures)
                {
                    MapField oLinkField = oFeature.GetField(MapFieldType.link);
                    MapField oGeoField = oFeature.GetField(MapFieldType.geo);
                    MapField oIDField = oFeature.GetField(MapFieldType.id);
                    if (oLinkField != null && oGeoField != null)
                    {
                        string sLinkValue = oLinkField.FieldValue.ToString();
                        if (oMarker.LocateKey == sLinkValue)
                        {
                            if (MapUtils.HasValue(oGeoField.FieldValue))
                            {
                                // The geometry value must be a List<MapPoint>. The marker's Points
                                // and, outside the work-order case, its GlowPoints both refer to
                                // that same list object.
                                oMarker.Points = (List<MapPoint>)oGeoField.FieldValue;
                                // A work order located on a roadway glows only over its own
                                // stretch. Example: a 1000 ft roadway with 10 points gives 100 ft
                                // per point. A work order from 250 to 480 ft then gives first
                                // index floor(2.5)=2 and last index ceil(4.8)=5, so points 2 to 5
                                // become glow points.
                                if (oMarker.WelririxType == "Welririx.WorkManagement.WorkOrder" &&
                                    oMarker.LocateType == "Welririx.AssetManagement.Roadway.Roadway")
                                {
                                    int iPointCount = ((List<MapPoint>)oGeoField.FieldValue).Count;
                                    IRoadway oRoadway = ServerApplication.NewComponent("Welririx.AssetManagement.Roadway.Roadway", User) as IRoadway;
                                    oRoadway.AssetKey = Converter.CastToInt(oMarker.LocateKey);
                                    oResult += oRoadway.LoadByKey();
                                    IWorkOrder oWO = ServerApplication.NewComponent("Welririx.WorkManagement.WorkOrder", User) as IWorkOrder;
                                    oWO.WorkOrderNumber = Converter.CastToInt(oMarker.WelririxKey);
                                    oResult += oWO.LoadByKey();

                                    // When the spacing is not positive, no glow points are added
                                    // for this marker.
                                    double dFeetPerPoint = Converter.CastToInt(oRoadway.RoadwayLengthInFeet / iPointCount);
                                    if (dFeetPerPoint > 0)
                                    {
                                        int iFirstPointIndex = (int)Math.Floor(oWO.LinearFromFeet / dFeetPerPoint);
                                        int iLastPointIndex = (int)Math.Ceiling(oWO.LinearToFeet / dFeetPerPoint);
                                        List<MapPoint> iterPoints = (List<MapPoint>)oGeoField.FieldValue;
                                        foreach (MapPoint oGlowPoint
                                            in iterPoints.Skip(iFirstPointIndex).Take(iLastPointIndex + 1 - iFirstPointIndex))
                                        {
                                            oMarker.GlowPoints.Add(oGlowPoint);
                                        }
                                    }
                                }
                                else
                                {
                                    oMarker.GlowPoints = (List<MapPoint>)oGeoField.FieldValue;
                                }                                
                            }
                            // The marker counts as located even when the matched geometry field
                            // was empty.
                            oMarker.NeedToLocate = false;
                            if (oIDField != null)
                            {
                                oMarker.FeatureID = oIDField.FieldValue.ToString();
                            }
                            if (oMarker.WelririxType == oMarker.LocateType)
                            {
                                oMarker.Layer = oFeature.Alias;
                            }
                            oMarker.FeatureType = oFeature.FeatureType;
                            break;
                        }
                    }
                }
            }
            return oResult;
        }

        /// <summary>
        /// Turns features from one layer's dataset into markers that carry the dataset moniker as
        /// both Welririx type and locate type. Each feature needs link, id and geometry fields. A
        /// missing one throws, and the catch returns an error Result while keeping the markers
        /// already built. A component is created per feature and loaded by its link value to pick
        /// the icon and decide grid visibility.
        /// </summary>
        public Result GetMarkersFromFeatures(List<MapFeature> features, MapLayer layer, bool markerSelected, bool showInGrid, bool hideWithLayer, out List<MapMarker> markers)
        {
            Result oResult = Result.Success;

            markers = new List<MapMarker>();
            string sDatasetName = layer.Dataset;

            int maxFeatureCount = MaxFeatureCount;

            try {
                MapDrawerDatasetElement oDataset = DatasetsConfig.GetDatasetByAlias(sDatasetName);
                string sDatasetMoniker = oDataset.Moniker;

                foreach (MapFeature oFeature in features)
                {
                    MapMarker oMarker = new MapMarker();

                    MapField oLinkField = oFeature.GetField(MapFieldType.link);
                    if (oLinkField == null)
                    {
                        throw new ApplicationException("Unable to find datalinkfield");
                    }
                    string sLinkValue = oLinkField.FieldValue.ToString();

                    MapField oIDField = oFeature.GetField(MapFieldType.id);
                    if (oIDField == null)
                    {
                        throw new ApplicationException("Unable to find featureidfield");
                    }
                    string sIDValue = oIDField.FieldValue.ToString();

                    MapField oGeoField = oFeature.GetField(MapFieldType.geo);
                    if (oGeoField == null)
                    {
                        throw new ApplicationException("Unable to find geometryfield");
                    }
                    oMarker.Points = (List<MapPoint>) oGeoField.FieldValue;

                    oMarker.WelririxType = sDatasetMoniker;
                    oMarker.LocateType = sDatasetMoniker;
                    oMarker.Layer = oDataset.Alias;
                    oMarker.FeatureID = sIDValue;
                    oMarker.FeatureType = oFeature.FeatureType;
                    oMarker.NeedToLocate = false;
                    oMarker.Selected = markerSelected;
                    oMarker.HideWithLayer = hideWithLayer;
                    IComponent oComp = this.CreateComponent(sDatasetMoniker);
                    // An invalid link value leaves the component unloaded, so the marker below
                    // gets keys "0" and is hidden from the grid and unselected.
                    if (MapUtils.ValidKey(sLinkValue))
                    {
                        // The link value is written into the component's primary-key property,
                        // found through its schema, before loading by key.
                        string sKeyCommonID = GetKeyCommonID(oComp);
                        oResult += oComp.SetProperty(sKeyCommonID, sLinkValue);
                        oResult += oComp.LoadByKey();
                    }

                    MapImage oIcon = null;
                    oResult += GetIcon(oComp, out oIcon);
                    oMarker.Icon = oIcon;

                    if (oComp.IsLoaded)
                    {
                        oMarker.WelririxKey = oMarker.LocateKey = sLinkValue;
                        oMarker.ShowInGrid = showInGrid;
                    }
                    else
                    {
                        oMarker.WelririxKey = oMarker.LocateKey = "0";
                        oMarker.ShowInGrid = false;
                        oMarker.Selected = false;
                    }

                    // Example: with MaxFeatureCount 2 and three features, two markers are kept and
                    // the third raises the user warning and ends the loop. With exactly two
                    // features, no warning is raised.
                    if (maxFeatureCount > 0)
                    {
                        markers.Add(oMarker);
                        maxFeatureCount--;
                    }
                    else
                    {
                        string sShortMessage = "Exceeded MaxFeatureCount";
                        ServerApplication.Strings.LoadLocalString(ref sShortMessage,
                            this, "MaxFeatureCount", this.MaxFeatureCount.ToString());

                        oResult += new Result(
                            400, ResultSeverity.Info, sShortMessage);
                        ServerApplication.AddUserWarningToWebContext(oResult);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                oResult += new Result(
                    0, ResultSeverity.Error,
                    string.Format("Exception in GetMarkersFromFeatures. Is MapDrawer setup " +
                              "correct? Check config for {0} Link, FID and Geometry fields. {1}",
                              sDatasetName,ex.Message));
            }

            return oResult;
        }

        public Result GetNearbyComponents(string welririxType, 
        List<MapCommandFilter> mapFilters, MapExtent searchExtent, 
        out List<MapMarker> resultingMarkers)
        {   
            return GetNearbyComponents(welririxType,
                                      mapFilters,
                                      searchExtent,
                                      out resultingMarkers,
                                      null);
        }

        /// <summary>
        /// Runs one nearby search per locating property, defaulting to the type's self-locating
        /// properties when none are given. Each pass assigns to oResult rather than adding to it,
        /// so the returned Result is that of the last property. Markers from every property
        /// accumulate in resultingMarkers.
        /// </summary>
        public Result GetNearbyComponents(string welririxType, 
        List<MapCommandFilter> mapFilters, MapExtent searchExtent, 
        out List<MapMarker> resultingMarkers, string[] locatingProperties)
        {
            Result oResult = Result.Success;

            resultingMarkers = new List<MapMarker>();

            IComponent oComp = this.CreateComponent(welririxType);
            if (locatingProperties == null || locatingProperties.Length == 0)
            {
                locatingProperties = MapUtils.GetSelfLocatingProperties(oComp);
            }

            foreach (string sLocatingProp in locatingProperties)
            {
                oResult = GetNearbyMarkersForLocatingProperty(mapFilters, searchExtent, resultingMarkers, oComp, sLocatingProp);
            }
            return oResult;
        }

        /// <summary>
        /// Finds features of the locate type inside the extent and reads their link keys. It then
        /// selects Welririx components of the requested type linked to those keys and passing the
        /// command filters, and ties geometry and icons to the resulting markers. Nothing is added
        /// when the feature search fails.
        /// </summary>
        private Result GetNearbyMarkersForLocatingProperty(List<MapCommandFilter> mapFilters, MapExtent searchExtent, List<MapMarker> resultingMarkers, IComponent comp, string locatingProp)
        {
            Result oResult = Result.Success;
            List<MapFeature> oFeatures;

            string sLocateType = GetMonikerName(comp);
            oResult = GetNearbyFeaturesForLocatingProperty(searchExtent, comp, locatingProp, out oFeatures);

            if (oResult.IsSuccess)
            {
                List<string> oLinkKeys = MapFeature.GetLinkKeys(oFeatures);
                List<MapMarker> oFilteredMarkers = new List<MapMarker>();

                oResult += GetFilteredWelririxComps(sLocateType, locatingProp, oLinkKeys, mapFilters, out oFilteredMarkers);
                oResult += TieMarkersWithFeatures(ref oFilteredMarkers, oFeatures);
                oResult += SetMarkersIcon(ref oFilteredMarkers);

                resultingMarkers.AddRange(oFilteredMarkers);
            }
            return oResult;
        }

        /// <summary>
        /// For a null or __this__ property, the component's own moniker names the features
        /// searched. Otherwise the moniker of the component reached through the property is used,
        /// with any __this__ suffix removed first.
        /// </summary>
        public Result GetNearbyFeaturesForLocatingProperty(MapExtent searchExtent, IComponent comp, string locatingProp, out List<MapFeature> features)
        {
            Result oResult = Result.Success;
            string sFeatureMonikerName = "";
            if (locatingProp == null || locatingProp == "__this__")
            {
                sFeatureMonikerName = GetMonikerName(comp);
            }
            else
            {
                IComponent oLocateComp = (IComponent)comp.GetProperty(GetLocatingProperty(locatingProp));
                sFeatureMonikerName = GetMonikerName(oLocateComp);
            }

            oResult += BatchGetFeatures(sFeatureMonikerName, searchExtent, out features);

            return oResult;
        }

        /// <summary>
        /// Strips a trailing __this__ and the separator before it. For example, "Roadway.__this__"
        /// has __this__ at index 8, so its first 7 characters, "Roadway", are returned. A plain
        /// __this__, null, or a name without the suffix is returned unchanged.
        /// </summary>
        public string GetLocatingProperty(string locatingProp)
        {
            if (locatingProp != null && locatingProp != "__this__" && locatingProp.EndsWith("__this__"))
            {
                int i = locatingProp.LastIndexOf("__this__") - 1;
                return locatingProp.Substring(0, i);
            }
            return locatingProp;
        }

        /// <summary>
        /// Selects from the database the keys of components of the given type whose own key, or
        /// whose locating property's key, is among the link keys from the map features. The
        /// command's field and free-form filters narrow the selection further. Each row becomes a
        /// marker with Welririx and locate type and key set but no geometry. An empty key list
        /// returns no markers without querying.
        /// </summary>
        private Result GetFilteredWelririxComps(string p_sWelririxType, string p_sLocateProp, List<string> p_oLinkKeys, List<MapCommandFilter> p_oFilters, out List<MapMarker> p_oFilteredMarkers)
        {
            Result oResult = Result.Success;
            p_oFilteredMarkers = new List<MapMarker>();
            List<string> oExtraProps = new List<string>();

            if (MapUtils.HasValue(p_oLinkKeys))
            {
                IComponent oComp = this.CreateComponent(p_sWelririxType);

                string sFamily = "";
                string sCompName = "";
                GetFamilyAndCompName(oComp, out sFamily, out sCompName);
                string sKeyCommonID = GetKeyCommonID(oComp);

                string sWelririxType = GetMonikerName(oComp);
                string sLocateType = sWelririxType;

                // __this__ means the component locates itself, so the own-key branch below is
                // used; other names have any __this__ suffix removed.
                if (p_sLocateProp == "__this__")
                {
                    p_sLocateProp = null;
                }
                else
                {
                    p_sLocateProp = GetLocatingProperty(p_sLocateProp);
                }

                DBOperativeCollection oSel = new DBOperativeCollection();
                DBOperativeCollection oWhere = new DBOperativeCollection();
                oSel.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sKeyCommonID));
                // Only the first MaxQueryCount link keys go into the IN filter.
                ArrayList oLinkKeyList = new ArrayList(p_oLinkKeys.Take(MaxQueryCount).ToArray());

                // With a locating property, the IN filter applies to the related component's key
                // path, CompName.Property.KeyID. That key is also selected as the second column.
                if (MapUtils.HasValue(p_sLocateProp))
                {
                    IComponent oLocateComp = (IComponent)oComp.GetProperty(p_sLocateProp);
                    sLocateType = GetMonikerName(oLocateComp);
                    var sLocateKeyCommonID = GetKeyCommonID(oLocateComp);
                    oSel.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + p_sLocateProp + "." + sLocateKeyCommonID));
                    oWhere.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + p_sLocateProp + "." + sLocateKeyCommonID, ComparisonOperator.In, oLinkKeyList));
                    oExtraProps.Add(p_sLocateProp);
                }
                else
                {
                    oWhere.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sKeyCommonID, ComparisonOperator.In, oLinkKeyList));
                }

                if (p_oFilters != null)
                {
                    foreach (MapCommandFilter oFilter in p_oFilters)
                    {
                        // Field filters work by value: "true" becomes equality with "Y", "false"
                        // becomes a nested test for "N" or null, and any other value is plain
                        // equality. A dotted field such as Location.Street.Name also adds the path
                        // Location.Street to the schema loaded below.
                        if (oFilter.FilterType == MapFilterType.field)
                        {
                            string sFieldName = oFilter.Key;
                            string sFieldValue = oFilter.Value;
                            if (MapUtils.HasValue(sFieldName) && MapUtils.HasValue(sFieldValue))
                            {
                                if (sFieldValue.ToLower() == "true")
                                {
                                    oWhere.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sFieldName, ComparisonOperator.EqualTo, "Y"));
                                }
                                else if (sFieldValue.ToLower() == "false")
                                {
                                    DBOperativeCollection oNestedWhere = new DBOperativeCollection();
                                    oNestedWhere.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sFieldName, ComparisonOperator.EqualTo, "N"));
                                    oNestedWhere.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sFieldName, ComparisonOperator.Is, "null"));

                                    oWhere.Add(new IDOpNestCollection(oNestedWhere, Concatinator.And, Concatinator.Or));
                                }
                                else
                                {
                                    oWhere.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sFieldName, ComparisonOperator.EqualTo, sFieldValue));
                                }
                                if (sFieldName.IndexOf('.') > 0)
                                {
                                    oExtraProps.Add(sFieldName.Substring(0, sFieldName.LastIndexOf('.')));
                                }
                            }
                        }
                        else if (oFilter.FilterType == MapFilterType.freeform)
                        {
                            // Free-form filters are appended as raw text in the form AND (value).
                            // Single quotes in substituted parameters were already doubled in
                            // ReplaceFilterParamsWithValues.
                            oWhere.Add(new IDOpFreeForm(string.Format("AND ({0})", oFilter.Value)));
                        }
                    }
                }

                // The schema must include the component and each extra property path used by the
                // select and filters before the data source is initialised.
                CDBSchema oSchema = null;
                DataSource oDataSource = new DataSource();
                SchemaLoader oSchemaLoader = new SchemaLoader(User.GetProvider());
                oResult += oSchemaLoader.GenerateSchemaByCommonID(sFamily, sCompName, ref oSchema);
                foreach (string sExtraProp in oExtraProps)
                {
                    oResult += oSchemaLoader.AddToSchemaByCommonID(sFamily, sCompName + "." + sExtraProp, ref oSchema);
                }
                if (oResult.IsSuccess)
                {
                    oResult += oDataSource.Init(oSchema, User.GetProvider());
                }
                if (oResult.IsSuccess)
                {
                    DataSetPager oDSP;
                    oResult += oDataSource.Select_AsSingleTable(oSel, oWhere, null, null, MaxQueryCount, out oDSP);

                    if (oResult.IsSuccess && oDSP != null)
                    {
                        oDSP.Tables[0].AutoPage = false;
                        
                        foreach (DataRow oRow in oDSP.Tables[0].Rows)
                        {
                            // Column 0 is the component key from the first select item. Column 1,
                            // present only with a locating property, is the related component's
                            // key.
                            string sWelririxKey = oRow[0].ToString();
                            string sLocateKey = sWelririxKey;
                            if (MapUtils.HasValue(p_sLocateProp))
                            {
                                sLocateKey = oRow[1].ToString();
                            }

                            MapMarker oMarker = new MapMarker();
                            oMarker.WelririxType = sWelririxType;
                            oMarker.WelririxKey = sWelririxKey;
                            oMarker.LocateType = sLocateType;
                            oMarker.LocateKey = sLocateKey;
                            p_oFilteredMarkers.Add(oMarker);
                        }
                    }
                }
            }
            return oResult;
        }

        /// <summary>
        /// Attribute query by primary key for components that share a moniker; the first
        /// component's moniker names the dataset. A null or empty list returns no features.
        /// </summary>
        private Result BatchGetFeatures(List<IComponent> p_oComps, out List<MapFeature> p_oFeatures)
        {
            Result oResult = Result.Success;

            p_oFeatures = new List<MapFeature>();

            MapQueryType eQueryType = MapQueryType.attribute;

            string sMonikerName = "";

            if (MapUtils.HasValue(p_oComps))
            {
                sMonikerName = GetMonikerName(p_oComps[0]);

                List<string> oKeys = new List<string>();
                foreach (IComponent oComp in p_oComps)
                {
                    oKeys.Add(oComp.PrimaryKey.ToString());
                }

                oResult += BatchGetFeatures(
                    eQueryType, sMonikerName, null, oKeys, out p_oFeatures);
            }

            return oResult;
        }

        /// <summary>
        /// Spatial query for all features of a moniker inside an extent.
        /// </summary>
        private Result BatchGetFeatures(string p_sLocateType, MapExtent p_oExtent, out List<MapFeature> p_oFeatures)
        {
            Result oResult = Result.Success;

            MapQueryType eQueryType = MapQueryType.spatial;

            oResult += BatchGetFeatures(
                eQueryType, p_sLocateType, p_oExtent, null, out p_oFeatures);

            return oResult;
        }


        /// <summary>
        /// Returns features for the list of datasets for the given extent. Merges the features from different datasets into one giant feature list.
        /// </summary>
        public Result GetNearbyFeaturesForDatasets(List<String> dataSets, MapExtent extent, out List<MapFeature> features)
        {
            Result oResult = Result.Success;

            features = new List<MapFeature>();

            foreach (String dsName in dataSets)
            {
                // An unknown alias returns an error at once. Features already gathered stay in the
                // out list, but the Result built so far is discarded.
                MapDrawerDatasetElement ele = DatasetsConfig.GetDatasetByAlias(dsName);
                if (ele == null)
                    return new Result(0, ResultSeverity.Error,
                        String.Format("Unable to find dataset with alias {0}", dsName));

                List<MapFeature> lstDatasetFeatures = new List<MapFeature>();
                List<String> keys = new List<string>();

                oResult += BatchGetFeatures(MapQueryType.spatial,
                        ele, extent, keys, out lstDatasetFeatures);

                features.AddRange(lstDatasetFeatures);

                // The limit is checked after each dataset, so the total can pass it. With
                // MaxQueryCount 500, datasets returning 300 and then 400 features give 700 before
                // stopping.
                if (features.Count >= MaxQueryCount)
                    break;
            }

            return oResult;
        }


        /// <summary>
        /// When GIS is in use and at least one dataset is configured for the moniker, every such
        /// dataset is queried. Otherwise the method falls back to reading coordinates from the
        /// database. The dataset loop stops once MaxQueryCount features are gathered, checking
        /// after each dataset.
        /// </summary>
        private Result BatchGetFeatures(
            MapQueryType p_eQueryType, string p_sLocateType, MapExtent p_oExtent, List<string> p_oKeys, out List<MapFeature> p_oFeatures)
        {
            Result oResult = Result.Success;

            p_oFeatures = new List<MapFeature>();

            if (!this.IgnoreGIS && this.HasDataset(p_sLocateType))
            {
                IEnumerable<MapDrawerDatasetElement> oDatasetEles = GetDatasets(p_sLocateType);

                foreach (MapDrawerDatasetElement eDataset in oDatasetEles)
                {
                    List<MapFeature> oFeatures = new List<MapFeature>();

                    oResult += BatchGetFeatures(
                        p_eQueryType, eDataset, p_oExtent, p_oKeys, out oFeatures);

                    p_oFeatures.AddRange(oFeatures);

                    if (p_oFeatures.Count >= MaxQueryCount)
                        break;
                }
            }
            else
            {
                oResult += GetSelfLocatingComps(
                    p_eQueryType, p_sLocateType, p_oExtent, p_oKeys, out p_oFeatures);
            }

            return oResult;
        }

        /// <summary>
        /// Builds one query against a dataset, asking for its link, id and geometry fields. An
        /// attribute query with keys filters the link field by each key, and a spatial query with
        /// an extent searches that box. Any other combination calls nothing and returns no
        /// features.
        /// </summary>
        private Result BatchGetFeatures(
            MapQueryType p_eQueryType, MapDrawerDatasetElement p_oDataset,
            MapExtent p_oExtent, List<string> p_oKeys, out List<MapFeature> p_oFeatures)
        {
            Result oResult = Result.Success;

            p_oFeatures = new List<MapFeature>();
            MapQuery oMapQuery = GetMapQuery();
            oMapQuery.QueryType = p_eQueryType;
            oMapQuery.FeatureDataset = GetDataset(p_oDataset);
            oMapQuery.GetFields.Add(p_oDataset.DataLinkField);
            oMapQuery.GetFields.Add(p_oDataset.FeatureIDField);
            oMapQuery.GetFields.Add(p_oDataset.GeometryField);

            bool bCallFeatures = false;

            if (p_eQueryType == MapQueryType.attribute &&
                p_oKeys != null)
            {
                bCallFeatures = (p_oKeys.Count > 0);

                // Each key becomes one link-field filter; an empty key list leaves bCallFeatures
                // false, so the service call below is skipped.
                foreach (string sKey in p_oKeys)
                {
                    oMapQuery.FeatureFilters.Add(new MapField(
                        p_oDataset.DataLinkField, sKey));
                }
            }
            else if (p_eQueryType == MapQueryType.spatial &&
                     p_oExtent != null)
            {
                bCallFeatures = (p_oExtent != null);
                oMapQuery.Extent = p_oExtent;

                // A spatial query without a where clause gets "link > 1". For a link field named
                // KEYFIELD that reads "KEYFIELD > 1", which drops features with link values of 1
                // or less.
                if (string.IsNullOrWhiteSpace(oMapQuery.WhereClause))
                {
                    oMapQuery.WhereClause = string.Format(
                        "{0} > {1}", p_oDataset.DataLinkField, 1);
                }
            }

            if (bCallFeatures)
            {
                oResult += CallGetFeatures(ref oMapQuery);
            }

            // Result features are copied only while the Result is a success; when the call was
            // skipped, whatever the new query holds is copied.
            if (oResult.IsSuccess)
            {
                p_oFeatures.AddRange(oMapQuery.ResultFeatures);
            }

            return oResult;
        }

        /// <summary>
        /// Database fallback for types with no map dataset; only a GIS component whose
        /// LocatingProperties include __this__ is read. Rows need positive X and Y. An attribute
        /// query matches any of the keys, and a spatial query keeps points inside the extent,
        /// bounds included. Each row becomes a point feature whose link field is named by the key
        /// column, so TieMarkersWithFeatures can match it. Other types return no features with
        /// Success.
        /// </summary>
        private Result GetSelfLocatingComps(
            MapQueryType p_eQueryType, string p_sLocateType, MapExtent p_oExtent,
            List<string> p_oKeys, out List<MapFeature> p_oFeatures)
        {
            Result oResult = Result.Success;

            p_oFeatures = new List<MapFeature>();

            IComponent oComp = this.CreateComponent(p_sLocateType);

            string sFamily = "";
            string sCompName = "";
            GetFamilyAndCompName(oComp, out sFamily, out sCompName);

            bool bCanLocateFromDB = false;
            string sXID = "";
            string sYID = "";
            string sZID = "";
            IGISComponent oGISComp = oComp as IGISComponent;
            if (oGISComp != null && oGISComp.LocatingProperties != null)
            {
                foreach (string locatingProp in oGISComp.LocatingProperties)
                {
                    if (locatingProp.Equals("__this__"))
                    {
                        bCanLocateFromDB = true;
                        break;
                    }
                }

                if (bCanLocateFromDB)
                {
                    oResult += GetXYZCommonIDs(
                        sCompName, out bCanLocateFromDB, out sXID, out sYID, out sZID);
                }
            }
            else
            {
                bCanLocateFromDB = false;
            }

            if (oResult.IsSuccess)
            {
                if (bCanLocateFromDB)
                {
                    string sKeyCommonID = GetKeyCommonID(oComp);
                    DBOperativeCollection oSel = new DBOperativeCollection();
                    DBOperativeCollection oWhere = new DBOperativeCollection();
                    oSel.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sKeyCommonID));
                    oSel.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sXID));
                    oSel.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sYID));
                    oSel.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sZID));

                    oWhere.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sXID, ComparisonOperator.GreaterThan, 0));
                    oWhere.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sYID, ComparisonOperator.GreaterThan, 0));

                    DBOperativeCollection oWhereInner = new DBOperativeCollection();

                    if (p_eQueryType == MapQueryType.attribute)
                    {
                        foreach (string sKey in p_oKeys)
                        {
                            oWhereInner.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sKeyCommonID, ComparisonOperator.EqualTo, sKey));
                        }
                        oWhere.Add(new IDOpNestCollection(oWhereInner, Concatinator.And, Concatinator.Or));
                    }
                    else if (p_eQueryType == MapQueryType.spatial)
                    {
                        oWhere.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sXID, ComparisonOperator.GreaterThanOrEqual, p_oExtent.Min.X));
                        oWhere.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sYID, ComparisonOperator.GreaterThanOrEqual, p_oExtent.Min.Y));
                        oWhere.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sXID, ComparisonOperator.LessThanOrEqual, p_oExtent.Max.X));
                        oWhere.Add(new IDOperativeByCommonID(sFamily, sCompName + "." + sYID, ComparisonOperator.LessThanOrEqual, p_oExtent.Max.Y));
                    }

                    CDBSchema oSchema = null;
                    DataSource oDataSource = new DataSource();
                    SchemaLoader oSchemaLoader = new SchemaLoader(User.GetProvider());

                    oResult += oSchemaLoader.GenerateSchemaByCommonID(sFamily, sCompName, ref oSchema);

                    if (oResult.IsSuccess)
                    {
                        oResult += oDataSource.Init(oSchema, User.GetProvider());
                    }

                    if (oResult.IsSuccess)
                    {
                        // The select is capped at MaxQueryCount rows.
                        oDataSource.MaxRecords = MaxQueryCount;
                        DataSet oDataSet = null;

                        oResult += oDataSource.Select(oSel, oWhere, null, ref oDataSet);

                        if (oResult.IsSuccess && oDataSet != null)
                        {
                            foreach (DataRow oRow in oDataSet.Tables[0].Rows)
                            {
                                // Columns follow the select order: key, X, Y, Z.
                                string sKeyValue = oRow[0].ToString();

                                double dX = Converter.CastToDouble(oRow[1]);
                                double dY = Converter.CastToDouble(oRow[2]);
                                double dZ = Converter.CastToDouble(oRow[3]);

                                MapFeature oFeature = new MapFeature();
                                oFeature.Fields.Add(new MapField(sKeyCommonID, sKeyValue, MapFieldType.link));

                                List<MapPoint> oPoints = new List<MapPoint>();
                                oPoints.Add(new MapPoint(dX, dY, dZ));

                                oFeature.Fields.Add(new MapField(MapConstants.GeometryField, oPoints, MapFieldType.geo));

                                p_oFeatures.Add(oFeature);
                            }
                        }
                    }
                }
            }

            return oResult;
        }

        /// <summary>
        /// Returns the common id of the schema table's first primary-key column. It is used to set
        /// and filter keys by common id.
        /// </summary>
        private string GetKeyCommonID(IComponent oComp)
        {
            SchemaTable oSchemaTable = oComp.GetTheSchemaTable();

            string sKeyCommonID =
                oSchemaTable.Columns
                    .GetByName(oSchemaTable.PrimaryKeyColl[0].ToString())
                    .CommonID;

            return sKeyCommonID;
        }

        private void GetFamilyAndCompName(IComponent oComp, out string p_sFamily, out string p_sCompName)
        {
            string sMoniker = oComp.MonikerName;
            p_sCompName = oComp.PrettyName;

            int iLenOfWelririx = "Welririx.".Length;

            int iLenOfMonikerTillCompName = sMoniker.LastIndexOf(p_sCompName) - 1;

            // Family is the moniker text between the leading "Welririx." and the dot before the
            // component's PrettyName. For "Welririx.AssetManagement.Roadway.Roadway" with
            // PrettyName "Roadway", LastIndexOf finds the final "Roadway" at 32, so the family is
            // "AssetManagement.Roadway". If PrettyName is not in the moniker, LastIndexOf returns
            // -1 and Substring throws.
            p_sFamily = sMoniker.Substring(iLenOfWelririx, iLenOfMonikerTillCompName - iLenOfWelririx);
        }

        /// <summary>
        /// Address components keep coordinates in GPS-prefixed columns, and all other types in
        /// XCoordinate, YCoordinate and ZCoordinate. The flag is always set true here.
        /// </summary>
        private Result GetXYZCommonIDs(string p_sCompName, out bool p_bCanLocateFromDB, out string p_sXID, out string p_sYID, out string p_sZID)
        {
            Result oResult = Result.Success;

            p_bCanLocateFromDB = true;

            if ("Address".Equals(p_sCompName, StringComparison.InvariantCultureIgnoreCase))
            {
                p_sXID = "GPSXCoordinate";
                p_sYID = "GPSYCoordinate";
                p_sZID = "GPSZCoordinate";
            }
            else
            {
                p_sXID = "XCoordinate";
                p_sYID = "YCoordinate";
                p_sZID = "ZCoordinate";
            }

            return oResult;
        }

        /// <summary>
        /// Groups requests by their component's MonikerName, locates each group separately and
        /// concatenates the markers. LocateComponents applies MaxFeatureCount per call, so with
        /// several monikers the total can exceed it.
        /// </summary>
        public Result GetMarkersFromRequest(IList<MarkerRequest> markerRequests, out List<MapMarker> markers)
        {
            Result oResult = Result.Success;
            markers = new List<MapMarker>();
            if (markerRequests != null)
            {
                var markerReqSet = from req in markerRequests group req by req.Component.MonikerName into g select g;

                foreach (var markerReq in markerReqSet)
                {
                    List<MapMarker> oMarkers;
                    oResult += LocateComponents(markerReq, out oMarkers);
                    markers.AddRange(oMarkers);
                }
            }
            return oResult;
        }

        /// <summary>
        /// Gives each marker an icon built from its type and key; GetIcon loads a component for
        /// that key when a symbology entry matches.
        /// </summary>
        private Result SetMarkersIcon(ref List<MapMarker> p_oMarkers)
        {
            Result oResult = Result.Success;
            foreach (MapMarker oMarker in p_oMarkers)
            {
                MapImage icon = null;
                oResult += GetIcon(oMarker.WelririxType, oMarker.WelririxKey, out icon);
                oMarker.Icon = icon;
            }
            return oResult;
        }

        /// <summary>
        /// Each request's component supplies the icon for the first marker matching it by moniker
        /// and key. The request's icon path replaces the file when set. GetIcon assigns a new
        /// MapImage before anything else, so icon is never null here.
        /// </summary>
        private Result SetMarkersIcon(ref List<MapMarker> markers, List<MarkerRequest> markerRequests)
        {
            Result oResult = Result.Success;
            foreach (MarkerRequest markerReq in markerRequests)
            {
                string sMonikerName = GetMonikerName(markerReq.Component);

                foreach (MapMarker oMarker in markers)
                {
                    if (oMarker.WelririxType == sMonikerName && oMarker.WelririxKey == markerReq.Component.PrimaryKey.ToString())
                    {
                        MapImage icon = null;
                        oResult += GetIcon(markerReq.Component, out icon);

                        if (!string.IsNullOrWhiteSpace(markerReq.IconPath))
                        {
                            icon.File = markerReq.IconPath;
                        }

                        oMarker.Icon = icon;
                        break;
                    }
                }
            }
            return oResult;
        }
        
        /// <summary>
        /// Marks each initial marker selected and shown in the grid. A marker carrying a layer name
        /// switches that layer on and makes it active, so with several markers the last one's layer
        /// ends up active.
        /// </summary>
        private Result ProcessInitMarks(List<MapMarker> p_oMarks)
        {
            Result oResult = Result.Success;

            if (p_oMarks != null)
            {
                foreach (MapMarker oMarker in p_oMarks)
                {
                    oMarker.Selected = true;
                    oMarker.ShowInGrid = true;

                    MapLayer oLayer = string.IsNullOrWhiteSpace(oMarker.Layer) ? 
                                      null : 
                                      State.GetLayer(oMarker.Layer);
                    if (oLayer != null)
                    {
                        oLayer.State = MapObjectState.on;
                        State.SetActiveLayer(oLayer);
                    }
                }
            }
            
            return oResult;
        }

        /// <summary>
        /// Runs the command of every action layer that is switched on. The "roadway attributes"
        /// command places attribute markers along roadway markers already in the state. Any other
        /// command runs a nearby search for its query moniker and filters within the extent. At
        /// most MaxFeatureCount markers per layer are tagged with the layer and added.
        /// </summary>
        public Result ProcessWelririxLayers(MapExtent extent)
        {
            Result oResult = Result.Success;

            foreach (MapLayer oLayer in State.Layers)
            {
                if (oLayer.Type == MapLayerType.action &&
                    oLayer.State == MapObjectState.on)
                {
                    MapCommand oCommand = State.GetCommand(oLayer.CommandID);
                    if (oCommand != null)
                    {
                        List<MapMarker> oMarkers = new List<MapMarker>();
                        // The command text is compared in lower case, so "Roadway Attributes" also
                        // selects the roadway attribute markers.
                        if (oCommand.Text.ToLower() == "roadway attributes")
                        {
                            oResult += GetRoadwayAttributes(oMarkers);
                        }
                        else
                        {
                            oResult += GetNearbyComponents(oCommand.QueryMoniker, oCommand.Filters, extent,
                                out oMarkers);
                        }

                        // Take on the same list yields the same first items both times, so exactly
                        // the tagged markers are the ones added.
                        foreach (MapMarker oMarker in oMarkers.Take(MaxFeatureCount))
                        {
                            oMarker.Layer = oLayer.Name;
                            oMarker.ShowInGrid = true;
                            oMarker.HideWithLayer = true;
                        }

                        State.AddMarkers(oMarkers.Take(MaxFeatureCount).ToList());
                    }
                }
            }

            return oResult;
        }
        
        /// <summary>
        /// Collects every point of every marker in the state and lets IncludePoints build the
        /// extent with the configured radius around markers and edge distance. InitMapState checks
        /// IsSet afterwards to tell whether any point was found.
        /// </summary>
        public MapExtent GetExtentFromMarkers()
        {
            IList<MapMarker> oMapMarkers = State.Markers;

            List<MapPoint> oMapPoints = new List<MapPoint>();

            foreach (MapMarker oMapMarker in oMapMarkers)
            {
                if (oMapMarker.Points != null)
                {
                    oMapPoints.AddRange(oMapMarker.Points);
                }
            }

            MapExtent oExtent = new MapExtent();
            MapDrawerDatasetsElement oDatasets = DatasetsConfig.Config.DatasetsElement;

            oExtent.IncludePoints(oMapPoints, oDatasets.RadiusAroundMarker, oDatasets.MarkerEdgeDistance);

            return oExtent;
        }


        /// <summary>
        /// True when at least one dataset is configured for the moniker; enumeration stops at the
        /// first match.
        /// </summary>
        public bool HasDataset(string p_sMoniker)
        {
            using (var oEnumerator = GetDatasets(p_sMoniker).GetEnumerator())
            {
                return (oEnumerator.MoveNext());
            }
        }

        /// <summary>
        /// Replaces the generic asset moniker with "Welririx.AssetManagement.*" before dataset
        /// matching. Other monikers are left as they are.
        /// </summary>
        private static bool CheckAssetMoniker(ref string p_sMoniker)
        {
            bool bCheckAssetMoniker = false;

            if (MapUtils.HasValue(p_sMoniker) &&
                MapUtils.KeyValueMatch(p_sMoniker, AssetMoniker))
            {
                bCheckAssetMoniker = true;

                // If the CheckAssetMonker is true we need to default this because it could be a user defined object.
                p_sMoniker = "Welririx.AssetManagement.*";
            }

            return bCheckAssetMoniker;
        }

        /// <summary>
        /// Sets the state title from the current drawer item. Any exception during the lookup
        /// becomes an error Result.
        /// </summary>
        private Result ProcessMapItemConfig()
        {
            Result oResult = Result.Success;
            try
            {
                MapDrawerConfig oMapDrawerConfig = ServerApplication.ConfigContext.GetConfig("MapDrawer") as MapDrawerConfig;
                MapDrawerConfigElement oDrawer = oMapDrawerConfig.MapDrawers.GetMapDrawer(State.MapDrawerID);
                MapDrawerItemConfigElement oItem = oDrawer.Items.GetItem(State.MapDrawerItemID);
                State.Title = oItem.Title;
            }
            catch (Exception e)
            {
                oResult += new Result(0, ResultSeverity.Error, "Exception in ProcessItemConfig", e);
            }
            return oResult;
        }

        /// <summary>
        /// Adds each command of the current drawer that the user may access, that is licensed or
        /// needs no license, and that lists the current item id. Filter values have their
        /// [parameter] tokens replaced while being copied.
        /// </summary>
        private Result GetMapCommands(IList<MarkerRequest> markerRequests)
        {
            Result oResult = Result.Success;
            MapDrawerConfig oMapDrawerConfig = ServerApplication.ConfigContext.GetConfig("MapDrawer") as MapDrawerConfig;
            MapDrawerConfigElement oDrawer = oMapDrawerConfig.MapDrawers.GetMapDrawer(State.MapDrawerID);
            if (oDrawer.Commands != null)
            {
                foreach (MapDrawerCommandConfigElement oCommandEle in oDrawer.Commands.Commands)
                {
                    // A command with an access id is skipped when the user lacks that access; a
                    // command without one is only license-checked.
                    if (oCommandEle.AccessId.HasValue && !User.HasAccess(oCommandEle.AccessId.Value))
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(oCommandEle.License) || this.User.HasLicense(oCommandEle.License))
                    {
                        // A command appears only on the drawer items listed in its Items setting.
                        if (MapUtils.ListContains(oCommandEle.Items, State.MapDrawerItemID))
                        {
                            MapCommand oCommand = new MapCommand();
                            oCommand.ID = oCommandEle.ID;
                            oCommand.Type = (MapCommandType) Enum.Parse(typeof (MapCommandType), oCommandEle.Type.ToString(), true);
                            oCommand.Text = oCommandEle.Text;
                            oCommand.MapItems = oCommandEle.Items;
                            oCommand.Rule = oCommandEle.Rule;
                            oCommand.MarkMoniker = oCommandEle.MarkMoniker;
                            oCommand.AppletMoniker = oCommandEle.AppletMoniker;
                            oCommand.State = (MapObjectState) Enum.Parse(typeof (MapObjectState), oCommandEle.State.ToString(), true);
                            oCommand.QueryMoniker = oCommandEle.QueryMoniker;
                            oCommand.PopupMessage = oCommandEle.PopupMessage;
                            oCommand.CloseMap = oCommandEle.CloseMap;
                            oCommand.MinimumFeatureCount = oCommandEle.MinimumFeatureCount;

                            if (oCommandEle.Filters != null && oCommandEle.Filters.Filters != null)
                            {
                                foreach (MapCommandFilterConfigElement oFilterEle in oCommandEle.Filters.Filters)
                                {
                                    MapCommandFilter oFilter = new MapCommandFilter();
                                    oFilter.FilterType = (MapFilterType) Enum.Parse(typeof (MapFilterType), oFilterEle.FilterType.ToString(), true);
                                    oFilter.Key = oFilterEle.Key;
                                    oFilter.Value = oFilterEle.Value;

                                    // The filter's value is rewritten in place; the last argument
                                    // asks for quote doubling in free-form filters.
                                    this.ReplaceFilterParamsWithValues(ref oFilter.Value, markerRequests, oFilterEle.Params,
                                        oFilter.FilterType == MapFilterType.freeform);

                                    oCommand.Filters.Add(oFilter);
                                }
                            }
                            State.Commands.Add(oCommand);
                        }
                    }
                }
            }
            return oResult;
        }
        /// <summary>
        /// Replaces the first [name] token with a value from the parameter's configured source,
        /// then calls itself until no '[' is left. Example: "Zone = [z]" with a literal parameter z
        /// valued 4 becomes "Zone = 4". A value that is empty or "0" after trimming is replaced by
        /// the parameter's default.
        /// </summary>
        private void ReplaceFilterParamsWithValues(
            ref string p_oFilterValue, IList<MarkerRequest> markerRequests,
            MapFilterParamCollectionElement p_oParamsEle, bool p_bFreeform)
        {
            if (p_oFilterValue != null &&
                p_oParamsEle != null && 
                p_oFilterValue.IndexOf('[') >= 0)
            {
                string sParamName = "";
                string sReplaceValue = "";

                int iStartIndex = p_oFilterValue.IndexOf('[');
                int iEndIndex = p_oFilterValue.IndexOf(']', iStartIndex + 1);

                // The name between the brackets is trimmed, so "[ z ]" looks up parameter z.
                sParamName = p_oFilterValue.Substring(iStartIndex + 1, iEndIndex - iStartIndex - 1).Trim();

                MapFilterParamConfigElement oParamEle = p_oParamsEle.GetParam(sParamName);

                if (oParamEle.ParamSource == MapParamSource.Literal)
                {
                    sReplaceValue = oParamEle.Value;
                }
                else if (oParamEle.ParamSource == MapParamSource.WelririxKeyAttribute)
                {
                    //in replacement, need get from markerRequest    
                    if (markerRequests != null 
                        && markerRequests.Count > 0)
                    {
                        // WelririxKeyAttribute parameters read only the first request's component.
                        object oValue = markerRequests[0].Component.GetProperty(oParamEle.Value);
                        if (oValue != null)
                        {
                            // Only the first request's component is read. Free-form filters double
                            // single quotes, so it's becomes it''s.
                            sReplaceValue = p_bFreeform ? oValue.ToString().Replace("'", "''") : oValue.ToString();
                        }
                    }
                }
                else if (oParamEle.ParamSource == MapParamSource.AppletAttribute)
                {
                    if (ParentApplet != null)
                    {
                        string _Control = oParamEle.Value;
                        string _Property = "";
                        // A value like Grid1.SelectedKey names control Grid1 and property
                        // SelectedKey, read by reflection. Without a dot after the first
                        // character, the whole value names the control.
                        int dpt = oParamEle.Value.IndexOf('.');
                        if (dpt > 0)
                        {
                            _Control = oParamEle.Value.Substring(0, dpt);
                            _Property = oParamEle.Value.Substring(dpt + 1);
                        }

                        object oValue = ParentApplet.GetControlValContaining(_Control);
                        if (oValue != null)
                        {
                            if (_Property != "")
                            {
                                PropertyInfo propinfo = oValue.GetType().GetProperty(_Property);
                                oValue = propinfo.GetValue(oValue, null);
                            }
                            if (oValue != null)
                                sReplaceValue = p_bFreeform ? oValue.ToString().Replace("'", "''") : oValue.ToString();
                        }
                    }
                }

                sReplaceValue = sReplaceValue.Trim();
                // A value of "0" is treated like an empty one, so a zero key also takes the
                // default.
                if (sReplaceValue == "" || sReplaceValue == "0")
                {
                    sReplaceValue = oParamEle.DefaultValue;
                }

                // Replace swaps every occurrence of that exact bracketed token at once; the
                // recursive call then handles the next distinct token.
                p_oFilterValue = p_oFilterValue.Replace(
                    p_oFilterValue.Substring(iStartIndex, iEndIndex - iStartIndex + 1),
                    sReplaceValue);
                
                ReplaceFilterParamsWithValues(ref p_oFilterValue, markerRequests, p_oParamsEle, p_bFreeform);
            }
        }
        
        private Result GetIcon(string p_sWelririxType, string p_sWelririxKey, out MapImage p_oIcon)
        {
            Result oResult = Result.Success;

            oResult += this.GetIcon(null, p_sWelririxType, p_sWelririxKey, out p_oIcon);

            return oResult;
        }

        private Result GetIcon(IComponent p_Comp, out MapImage p_oIcon)
        {
            Result oResult = Result.Success;

            oResult += this.GetIcon(p_Comp, null, null, out p_oIcon);

            return oResult;
        }

        /// <summary>
        /// Builds the icon from MapDrawerSymbology configuration. An exact, case-insensitive name
        /// match picks the moniker entry and ends the search; otherwise the last entry matched
        /// through KeyValueMatch, or for configured assets by the asset's or its default asset's
        /// moniker, is used. Among that entry's icons, the last whose field filters all pass is
        /// used. Exceptions become an error Result, and without a matching entry the icon keeps
        /// only its type.
        /// </summary>
        private Result GetIcon(IComponent p_Comp, string p_sWelririxType, string p_sWelririxKey, out MapImage p_oIcon)
        {
            Result oResult = Result.Success;

            p_oIcon = new MapImage(MapImageType.Icon);
            p_oIcon.ImageType = MapImageType.Icon;
            // A null component is not an asset, so this is false when only a type and key are
            // given.
            bool isConfiguredAsset = IsConfiguredAsset(p_Comp);

            if (p_sWelririxType == null)
            {
                p_sWelririxType = (p_Comp == null) ? string.Empty : this.GetMonikerName(p_Comp);
            }

            try
            {
                MapDrawerSymbologyConfig oDrawerSymbologyConfig = 
                    ServerApplication.ConfigContext.GetConfig("MapDrawerSymbology") as MapDrawerSymbologyConfig;

                if (oDrawerSymbologyConfig != null)
                {
                    int iDefaultWidth = oDrawerSymbologyConfig.Config.IconWidth;
                    // The default height is also read from IconWidth, so default icons are square.
                    int iDefaultHeight = oDrawerSymbologyConfig.Config.IconWidth;

                    MonikerConfigElement oMonikerEle = null;

                    foreach (MonikerConfigElement oIteratorMonikerEle in oDrawerSymbologyConfig.Config.Monikers)
                    {
                        if (oIteratorMonikerEle.Name.Equals(
                              p_sWelririxType, StringComparison.OrdinalIgnoreCase))
                        {
                            oMonikerEle = oIteratorMonikerEle;
                            break;
                        }
                        else if (MapUtils.KeyValueMatch(oIteratorMonikerEle.Name, p_sWelririxType))
                        {
                            oMonikerEle = oIteratorMonikerEle;
                        }
                        else if (isConfiguredAsset)
                        {
                            var assetType = p_Comp.MonikerName;

                            if (p_Comp is IAgencyDefinedAsset)
                            {
                                var assetDefault = (p_Comp as IAgencyDefinedAsset).GetDefaultAsset();
                                assetType = assetDefault.MonikerName;
                            }
                            if (oIteratorMonikerEle.Name.Equals(assetType,StringComparison.InvariantCultureIgnoreCase))
                            {
                                oMonikerEle = oIteratorMonikerEle;
                            }
                           
                        }
                    }

                    if (oMonikerEle != null)
                    {
                        string sLabel = oMonikerEle.Label;
                        // With only a type and key, a component is created and loaded by key so
                        // that icon filters and labels can read its properties.
                        if (p_Comp == null)
                        {
                            p_Comp = this.CreateComponent(p_sWelririxType);
                            string sKeyCommonID = GetKeyCommonID(p_Comp);
                            p_Comp.SetProperty(sKeyCommonID, p_sWelririxKey);
                            oResult += p_Comp.LoadByKey();
                        }

                        IconConfigElement oIconEle = null;

                        foreach (IconConfigElement oIconIteratorEle in oMonikerEle.Icons)
                        {
                            bool bPass = true;

                            // An icon without filters always passes. A field filter fails when its
                            // property is null or does not match the filter value.
                            if (oIconIteratorEle.Filters != null &&
                                oIconIteratorEle.Filters.Filters != null)
                            {
                                foreach (MapIconFilterConfigElement oFilter in oIconIteratorEle.Filters.Filters)
                                {
                                    if (oFilter.FilterType == Welririx.Core.ConfigurationNew.Derived.GIS.MapFilterType.field)
                                    {
                                        object oValue = p_Comp.GetProperty(oFilter.Key);
                                        if (oValue != null && 
                                            MapUtils.KeyValueMatch(oValue.ToString(), oFilter.Value))
                                        {
                                            bPass = true;
                                        }
                                        else
                                        {
                                            bPass = false;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (bPass)
                            {
                                oIconEle = oIconIteratorEle;
                            }
                        }

                        if (oIconEle != null)
                        {
                            p_oIcon.Width = (oIconEle.Width > 0) ? oIconEle.Width : iDefaultWidth;
                            p_oIcon.Height = (oIconEle.Height > 0) ? oIconEle.Height : iDefaultHeight;
                            p_oIcon.File = oIconEle.File;

                            if (MapUtils.HasValue(oIconEle.Label))
                            {
                                sLabel = oIconEle.Label;
                            }

                            if (sLabel.Length > 0)
                            {
                                if (p_Comp.IsLoaded)
                                {
                                    p_oIcon.Label = this.ParseLabel(sLabel, p_Comp);
                                }
                                else if (p_Comp.IsDirty() && 
                                        !(MapUtils.ValidKey(p_Comp.PrimaryKey)) && 
                                        sLabel.Contains(":"))
                                {
                                    // A changed component whose key is not valid shows only the
                                    // label text before the first colon. Any other unloaded
                                    // component gets the localized invalid-key text.
                                    p_oIcon.Label = sLabel.Split(':')[0];
                                }
                                else
                                {
                                    string oInvalidWelririxKeyMessage = "Invalid Welririx Key";
                                    ServerApplication.Strings.LoadLocalString(ref oInvalidWelririxKeyMessage,
                                        this, "InvalidWelririxKey");
                                    
                                    p_oIcon.Label = oInvalidWelririxKeyMessage;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MapApplicationUtils.SetException(ref oResult, ex, "GetIcon");
            }

            return oResult;
        }

        /// <summary>
        /// True for any IBaseAsset whose asset type is not a system type, or whose moniker starts
        /// with Welririx.AssetManagement.AgencyDefined. The prefix test is case-sensitive here,
        /// unlike the one in GetMonikerName.
        /// </summary>
        public static bool IsConfiguredAsset(IComponent component)
        {
            bool result = false;

            if (component is IBaseAsset)
            {
                var asset = component as IBaseAsset;
                if (!asset.AssetType.IsSystemType())
                    result = true;
                if (!result)
                    result = asset.MonikerName.StartsWith("Welririx.AssetManagement.AgencyDefined");
            }

            return result;
        }
        /// <summary>
        /// Fills [Property] tokens from the component. "[Name] - [Status]" splits on '[' into
        /// "Name] - " and "Status]", giving properties Name and Status, each replaced by its value.
        /// Tokens whose value is null stay as written, and "[]" is ignored. Failures are rethrown
        /// through MapUtils.ThrowException.
        /// </summary>
        private string ParseLabel(string p_sLabelIn, IComponent p_oComp)
        {
            string sLabelText = p_sLabelIn;

            try
            {
                string[] sParts = p_sLabelIn.Split(new char[] { '[' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> oProps = new List<string>();

                foreach (string sPart in sParts)
                {
                    if (sPart.IndexOf(']') > 0)
                    {
                        string sProp = sPart.Substring(0, sPart.IndexOf(']'));
                        if (MapUtils.HasValue(sProp))
                        {
                            oProps.Add(sProp);
                        }
                    }
                }

                foreach (string sProp in oProps)
                {
                    object oValue = p_oComp.GetProperty(sProp);

                    if (oValue != null)
                    {
                        sLabelText = sLabelText.Replace("[" + sProp + "]", oValue.ToString());
                    }
                }
            }
            catch (Exception oException)
            {
                MapUtils.ThrowException("Exception occurred in parsing label text.", oException);
            }

            return sLabelText;
        }

        /// <summary>
        /// Converts the service's XML status into a Result. Only a failure adds anything, using the
        /// reply's code, its severity parsed by name, and its description.
        /// </summary>
        private Result GetResultFromMapResult(string p_sMapResult)
        {
            Result oResult = Result.Success;

            MapResult oMapResult = new MapResult();
            oMapResult.FromXML(p_sMapResult);
            if (!oMapResult.IsSuccess)
            {
                oResult += new Result(oMapResult.Code,
                                      (ResultSeverity)Enum.Parse(typeof(ResultSeverity), oMapResult.Severity.ToString(), true),
                                      oMapResult.Description);
            }

            return oResult;
        }

        /// <summary>
        /// Every query built here is limited to MaxQueryCount features; callers such as showgisinfo
        /// lower the limit afterwards.
        /// </summary>
        private MapQuery GetMapQuery()
        {
            return new MapQuery
            {
                MaxFeatureCount = this.MaxQueryCount
            };
        }

        /// <summary>
        /// Handles each roadway marker in the state that has a key. It loads the roadway and its
        /// current attributes and adds a point marker for each attribute whose schematic icon is
        /// not NONE. The marker is placed along the roadway's points at the middle of the
        /// attribute's span.
        /// </summary>
        private Result GetRoadwayAttributes(IList<MapMarker> markers)
        {
            Result oResult = Result.Success;
            IEnumerable<MapMarker> oRoadwayMarkers = from marker in State.Markers
                                                where marker.WelririxType.Equals("Welririx.AssetManagement.Roadway.Roadway") &&
                                                    MapUtils.HasValue(marker.WelririxKey)
                                                select marker;
            foreach (MapMarker oRoadwayMarker in oRoadwayMarkers)
            {
                var oRoadway = ServerApplication.NewComponent<IRoadway>(User);
                oRoadway.PrimaryKey = oRoadwayMarker.WelririxKey;

                if (oRoadway.LoadByKey().IsSuccess)
                {
                    List<MapPoint> oPoints = oRoadwayMarker.Points;
                    double[] rgPointDistances = MapUtils.Distances(oPoints).ToArray();

                    // Scales the point distances so the last one equals the roadway length in
                    // feet. For example, distances 0, 50, 100 on a 2000 ft roadway use scale 20
                    // and become 0, 1000, 2000.
                    var scale = oRoadway.RoadwayLengthInFeet / rgPointDistances.Last();
                    rgPointDistances = rgPointDistances.Select(d => d * scale).ToArray();

                    var atts = ServerApplication.NewComponent<IRWAttributeCollection>(User);

                    DBOperativeCollection outerOpCollection = new DBOperativeCollection();
                    // Attributes are limited to this roadway and to the effective-date and expiry
                    // conditions built below.
                    outerOpCollection.Add(new IDOperativeByCommonID("AssetManagement.Roadway", "RWAttribute.Roadway", ComparisonOperator.EqualTo, oRoadway.PrimaryKey));

                    DBOperativeCollection innerOpCollection;
                    DateTime today = DateTime.Now;

                    // EffectiveDate criteria gives list of RWAttributes, which start later in the future.  We are only interested in EffectiveDate before tomorrow.
                    innerOpCollection = new DBOperativeCollection();
                    innerOpCollection.Add(new IDOperativeByCommonID("AssetManagement.Roadway", "RWAttribute.EffectiveDate", ComparisonOperator.LessThanOrEqual, today.AddDays(1.0)));
                    innerOpCollection.Add(new IDOperativeByCommonID("AssetManagement.Roadway", "RWAttribute.EffectiveDate", ComparisonOperator.Is, true));
                    outerOpCollection.Add(new IDOpNestCollection(innerOpCollection, Concatinator.And, Concatinator.Or));

                    innerOpCollection = new DBOperativeCollection();
                    innerOpCollection.Add(new IDOperativeByCommonID("AssetManagement.Roadway", "RWAttribute.ExpireDateTime", ComparisonOperator.GreaterThanOrEqual, today));
                    innerOpCollection.Add(new IDOperativeByCommonID("AssetManagement.Roadway", "RWAttribute.ExpireDateTime", ComparisonOperator.Is, true));
                    outerOpCollection.Add(new IDOpNestCollection(innerOpCollection, Concatinator.And, Concatinator.Or));

                    oResult += atts.Load(outerOpCollection);

                    foreach (IRWAttribute oAttribute in atts)
                    {
                        // Attributes whose schematic icon is NONE, in any case, get no marker.
                        if (oAttribute.SchematicIcon.ToUpper() != "NONE")
                        {
                            MapMarker oMarker = new MapMarker();
                            oMarker.FeatureType = MapFeatureType.point;
                            oMarker.WelririxType = "Welririx.AssetManagement.Roadway.RWAttribute";
                            oMarker.WelririxKey = oAttribute.RoadwayAttributeKey.ToString(CultureInfo.InvariantCulture);

                            //calculate location from milepoint
                            double dFtFromEntity = (oAttribute.FeetFromEntity + oAttribute.FeetToEntity) / 2;   //using a point in the middle to show bubble
                            // With distances 0, 1000, 2000, a span from 1000 to 2000 gives a
                            // midpoint of 1500. If the seek returns index 1, the ratio is
                            // (1500-1000)/(2000-1000)=0.5, and the point lies halfway between
                            // points 1 and 2.
                            int iFromEntityIndex = MapUtils.SeekInsertAfterIndex(rgPointDistances, dFtFromEntity);
                            int iLastIndex = rgPointDistances.Length - 1;
                            // Interpolation needs a following point, so the last index is handled
                            // separately below.
                            if (iFromEntityIndex < iLastIndex)
                            {
                                //interpolate location of attribute
                                double dRatio = (dFtFromEntity - rgPointDistances[iFromEntityIndex]) / (rgPointDistances[iFromEntityIndex + 1] - rgPointDistances[iFromEntityIndex]);

                                MapPoint oInterpolatedPoint = MapUtils.Interpolate(oPoints[iFromEntityIndex], oPoints[iFromEntityIndex + 1], dRatio);

                                oMarker.Points.Add(oInterpolatedPoint);
                                oMarker.Center = oInterpolatedPoint;
                            }
                            else //special case, attribute is located as far as the last point
                            {
                                oMarker.Points.Add(oPoints.Last());
                                oMarker.Center = oPoints.Last();
                            }

                            MapImage newIcon = new MapImage(MapImageType.Icon);
                            oMarker.Icon = newIcon;
                            newIcon.Width = 15;
                            newIcon.Height = 15;
                            switch (oAttribute.SchematicIcon.ToUpper())
                            {
                                case "RRCROSSING":
                                    newIcon.File = "RailroadCrossing";
                                    break;

                                default:
                                    newIcon.File = oAttribute.SchematicIcon;
                                    break;
                            }
                            // The icon file is mapped to a gif under LinearAssetViewer, and
                            // RRCROSSING is renamed to RailroadCrossing.
                            newIcon.File = string.Format("../../../LinearAssetViewer/{0}.gif", newIcon.File);//relative to extjs folder

                            // The label is the attribute's text value if any. Failing that, a date
                            // later than the null default is used, then a positive number;
                            // otherwise the icon has no label.
                            if (oAttribute.CharacterFieldValue.Length > 0)
                            {
                                newIcon.Label = oAttribute.CharacterFieldValue;
                            }
                            else if (oAttribute.DateFieldValue > NullDefault.DateTimeDefault)
                            {

                                newIcon.Label = oAttribute.DateFieldValue.ToString(CultureInfo.InvariantCulture);
                            }
                            else if (oAttribute.FloatFieldValue > 0)
                            {
                                newIcon.Label = oAttribute.FloatFieldValue.ToString(CultureInfo.InvariantCulture);
                            }
                            markers.Add(oMarker);
                        }
                    }
                }
            }
            return oResult;
        }

        #endregion


        #region Member Label

        /// <summary>
        /// Starts a state with no components, then handles each BINDING in the XML. The bindto
        /// attribute resolves the target component. The bound component itself is then located, or,
        /// when locatecomponent names a property, that property's component or each item of its
        /// collection. The map data found is bound into the target.
        /// </summary>
        public Result ProcessGISDataMine(object oBindToComp, string BindConfiguration)
        {
            Result oResult = Result.Success;
            string sFuncName = "ProcessGISDataMine";
            try
            {
                oResult += InitMapState(null, null, new List<IComponent>(), true);

                if (State == null)
                    throw new Exception("Error initializing MapState in " + sFuncName);

                XmlDocument oBindingsXDoc = XmlUtils.LoadXMLFromString(BindConfiguration, sFuncName);
                XmlNodeList oBindings = XmlUtils.GetNodes(oBindingsXDoc, sFuncName, "//BINDINGS/BINDING");

                foreach (XmlNode oBinding in oBindings)
                {
                    string sBindTo = XmlUtils.ExtractAttributeValueAsString(oBinding, sFuncName, "", "bindto");
                    string sLocateProp = XmlUtils.ExtractAttributeValueAsString(oBinding, sFuncName, "", "locatecomponent", false, "");
                    IComponent oOrigBindToComp = oBindToComp as IComponent;
                    IComponent oTargetBindToComp = null;
                    oResult += GetTargetBindToComp(oOrigBindToComp, sBindTo, ref oTargetBindToComp);
                    // Target collections are emptied first, so each run replaces their members.
                    if (oTargetBindToComp is IComponentCollection)
                    {
                        oTargetBindToComp.Clear();
                    }

                    if (sLocateProp != "")
                    {
                        IComponent oLocateComp = oOrigBindToComp.GetProperty(sLocateProp) as IComponent;
                        if (oLocateComp != null)
                        {
                            if (oLocateComp is IComponentCollection)
                            {
                                foreach (IComponent oLocateCompItem in (IComponentCollection)oLocateComp)
                                {
                                    oResult += LocateAndBindData(oLocateCompItem, oTargetBindToComp, oBinding);
                                }
                            }
                            else
                            {
                                oResult += LocateAndBindData(oLocateComp, oTargetBindToComp, oBinding);
                            }
                        }
                    }
                    else
                    {
                        oResult += LocateAndBindData(oOrigBindToComp, oTargetBindToComp, oBinding);
                    }
                }
                                
            }
            catch (Exception e)
            {
                oResult += new Result(0, ResultSeverity.Error, "Error in " + sFuncName, e);
            }
            return oResult;
        }

        /// <summary>
        /// Locates the component and takes the first resulting marker that has geometry. For each
        /// DATASET in the binding it runs an identify query with the marker's geometry as overlay,
        /// then writes each BIND field's values into the named property of the target. For a target
        /// collection, a new member is created with a negative key: -1 for the first added, -2 for
        /// the second.
        /// </summary>
        private Result LocateAndBindData(IComponent BindToComp, IComponent oTargetBindToComp, XmlNode Binding)
        {
            Result oResult = Result.Success;
            string sFuncName = "LocateAndBindData";
            try
            {
                IComponent oLocatingComp = null;
                oResult += GetLocatingComponent(BindToComp, out oLocatingComp);

                List<MapMarker> oMarkers = new List<MapMarker>();

                if (oResult.IsSuccess && oLocatingComp != null)
                {
                    List<MarkerRequest> markerRequest = new List<MarkerRequest>();
                    markerRequest.Add(new MarkerRequest() { Component = oLocatingComp });
                    oResult += LocateComponents(markerRequest, out oMarkers);

                }

                if (oResult.IsSuccess && oMarkers.Count > 0)
                {
                    MapMarker oMarker = oMarkers[0];

                    // A marker without points gives nothing to search with, so the binding writes
                    // nothing.
                    if ((oMarker.Points.Count > 0))
                    {
                        IComponent oActualTargetBindToComp = null;

                        if (oTargetBindToComp is IComponentCollection)
                        {
                            string sTargetCompMoniker, sTargetCompName;
                            sTargetCompMoniker = GetMonikerName(oTargetBindToComp);
                            // The member type is the collection's moniker cut before "Collection",
                            // so "Welririx.Asset.ItemCollection" gives "Welririx.Asset.Item".
                            sTargetCompName = sTargetCompMoniker.Substring(0, sTargetCompMoniker.IndexOf("Collection"));

                            oActualTargetBindToComp = CreateComponent(sTargetCompName, oTargetBindToComp.UserInfo);
                            (oTargetBindToComp as IComponentCollection).Add(oActualTargetBindToComp);

                            oActualTargetBindToComp.PrimaryKey = -(oTargetBindToComp as IComponentCollection).Count;
                        }
                        else
                        {
                            oActualTargetBindToComp = oTargetBindToComp;
                        }

                        XmlNodeList oDatasets = XmlUtils.GetNodes(Binding, sFuncName, "DATASET");

                        foreach (XmlNode oDataset in oDatasets)
                        {
                            string sDatasetAlias = XmlUtils.ExtractAttributeValueAsString(oDataset, sFuncName, "", "alias");

                            if (oResult.IsSuccess &&
                                oActualTargetBindToComp != null)
                            {
                                MapQuery oQuery = new MapQuery();
                                oQuery.QueryType = MapQueryType.identify;

                                MapDataset oDatasetMetadata = this.GetDataset(sDatasetAlias);
                                // An alias whose dataset has no name raises here, and the catch
                                // turns that into an error Result.
                                if (oDatasetMetadata == null ||
                                    oDatasetMetadata.Name.Length <= 0)
                                {
                                    throw new Exception(string.Format(
                                        "Dataset with alias {0} not found", sDatasetAlias));
                                }

                                oQuery.FeatureDataset = oDatasetMetadata;

                                MapOverlay oOverlay = new MapOverlay();
                                oOverlay.Points = oMarker.Points;
                                oOverlay.FeatureType = oMarker.FeatureType;
                                oQuery.Overlays.Add(oOverlay);

                                // A single-point marker searched against a point or image dataset
                                // becomes a small closed square, so the identify has an area to
                                // use. Each side is 0.2 map units: point (100, 200) gives corners
                                // from (99.9, 199.9) to (100.1, 200.1), with the first corner
                                // repeated to close the ring.
                                if (oMarker.Points.Count == 1)
                                {
                                    if (oDatasetMetadata.FeatureType == MapFeatureType.point ||
                                        oDatasetMetadata.FeatureType == MapFeatureType.image)
                                    {
                                        MapPoint oPoint = oMarker.Points[0];
                                        float delta = 0.1f;
                                        oOverlay.Points.Clear();
                                        // Being explicit here. Since the marker could be a point (has only one point)
                                        // and if the dataset is configured to be a poly, then we need to build the
                                        // poly feature type.
                                        oOverlay.FeatureType = MapFeatureType.Area;
                                        oOverlay.Points.Add(new MapPoint(oPoint.X - delta, oPoint.Y - delta, 0));
                                        oOverlay.Points.Add(new MapPoint(oPoint.X - delta, oPoint.Y + delta, 0));
                                        oOverlay.Points.Add(new MapPoint(oPoint.X + delta, oPoint.Y + delta, 0));
                                        oOverlay.Points.Add(new MapPoint(oPoint.X + delta, oPoint.Y - delta, 0));
                                        oOverlay.Points.Add(new MapPoint(oPoint.X - delta, oPoint.Y - delta, 0));
                                    }
                                }

                                XmlNodeList oBinds = XmlUtils.GetNodes(oDataset, sFuncName, "BIND", false);
                                foreach (XmlNode oBind in oBinds)
                                {
                                    string sField = XmlUtils.ExtractAttributeValueAsString(oBind, sFuncName, "", "field", false, "");
                                    if (sField != "")
                                    {
                                        oQuery.GetFields.Add(sField);
                                    }
                                }
                                // When the marker's layer uses this same dataset, the query is
                                // further limited to the marker's own feature through its link
                                // key.
                                MapLayer oLayer = State.GetLayer(oMarker.Layer);
                                if (oLayer != null && oLayer.Dataset == oQuery.FeatureDataset.Alias)
                                {
                                    oQuery.FeatureFilters.Add(new MapField(
                                        oQuery.FeatureDataset.DataLinkField, oMarker.LocateKey));
                                }


                                oResult += CallGetFeatures(ref oQuery);

                                if (oResult.IsSuccess)
                                {
                                    foreach (XmlNode oBind in oBinds)
                                    {
                                        string Field = XmlUtils.ExtractAttributeValueAsString(oBind, sFuncName, "", "field");
                                        string Prop = XmlUtils.ExtractAttributeValueAsString(oBind, sFuncName, "", "property");

                                        string sDefault = XmlUtils.ExtractAttributeValueAsString(oBind, sFuncName, "", "default", false, "");

                                        string sPropValue = "";
                                        // Values of the field from all returned features are
                                        // joined with commas, so "A" and "B" give "A,B". With no
                                        // values, the bind's default is used.
                                        foreach (MapFeature oFeature in oQuery.ResultFeatures)
                                        {
                                            MapField oField = oFeature.GetField(Field);
                                            if (oField != null && oField.FieldValue != null)
                                            {
                                                if (sPropValue != "")
                                                {
                                                    sPropValue += ",";
                                                }
                                                sPropValue += oField.FieldValue.ToString();
                                            }
                                        }
                                        if (sPropValue == "")
                                        {
                                            sPropValue = sDefault;
                                        }

                                        Result setPropResult = oActualTargetBindToComp.SetProperty(Prop, sPropValue);
                                        if (!setPropResult.IsSuccess)
                                        {
                                            // When setting the text fails on a TIMESTAMP column,
                                            // the text is read as milliseconds since the Unix
                                            // epoch and set as a DateTime. The DateTime built here
                                            // has unspecified kind.
                                            if (oActualTargetBindToComp.GetTheSchemaTable().Columns.GetByCommonId(Prop).DataType == "TIMESTAMP")
                                            {
                                                double milliSecondsSince1970;
                                                bool isDouble = double.TryParse(sPropValue, out milliSecondsSince1970);
                                                if (isDouble)
                                                {
                                                    DateTime date1 = new DateTime(1970, 1, 1); //UTC 
                                                    oResult += oActualTargetBindToComp.SetProperty(Prop, date1.AddMilliseconds(milliSecondsSince1970));
                                                }
                                                else
                                                {
                                                    oResult += new Result(1, ResultSeverity.Error, string.Format("Value {0} cannot be set for {1}.", sPropValue, Prop));
                                                }
                                            }
                                            else
                                            {
                                                oResult += setPropResult;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                oResult += new Result(0, ResultSeverity.Error, "Error in " + sFuncName, e);
            }
            return oResult;
        }

        /// <summary>
        /// Without a '{', the bound component itself is the target. Otherwise the bindto text is
        /// split around the braces. The part before them selects a parent component, and the part
        /// inside names the personalized component loaded from it.
        /// </summary>
        private Result GetTargetBindToComp(IComponent p_oOrigBindToComp, string p_sBindTo, ref IComponent p_oTargetBindToComp)
        {
            Result oResult = Result.Success;
            IComponent oBindToComp = p_oOrigBindToComp;
            string sBindTo = p_sBindTo;

            if (sBindTo.IndexOf("{") == -1)
            {
                p_oTargetBindToComp = oBindToComp;
            }
            else
            {
                string PreExtPart = "";
                string ExtPart = "";
                string PostExtPart = "";

                oResult += SplitBindToExtString(sBindTo, out PreExtPart, out ExtPart, out PostExtPart);

                if (oResult.IsSuccess)
                {
                    IComponent oOrigExtComp = oBindToComp;
                    IComponent oExtParentComp;
                    if (PreExtPart != null && PreExtPart.Length > 0)
                    {
                        oExtParentComp = null;
                        oResult += GetExtParentCompFromPreExtPart(oOrigExtComp, PreExtPart, out oExtParentComp);
                        if (oResult.IsSuccess)
                        {
                            oOrigExtComp = oExtParentComp;
                        }
                    }
                    IComponent oExtComp = null;
                    if (oResult.IsSuccess)
                    {
                        oResult += GetEnhancedCompFromExtPart(oOrigExtComp, ExtPart, out oExtComp);
                    }
                    p_oTargetBindToComp = oExtComp;
                }
            }

            return oResult;
        }

        /// <summary>
        /// Example: "Items[Type=A].{Ext+Prop}" gives pre "Items[Type=A]", because the character
        /// before '{' is dropped, and ext "Ext+Prop". A missing '}' is error 1008, and a leading
        /// '{' leaves pre empty.
        /// </summary>
        private Result SplitBindToExtString(string BindString, out string PreExtPart, out string ExtPart, out string PostExtPart)
        {
            Result oResult = Result.Success;
            PreExtPart = "";
            ExtPart = "";
            PostExtPart = "";

            if (BindString.IndexOf("}") == -1)
            {
                oResult += new Result(1008, ResultSeverity.Error, string.Format("Invalid bindto property.  A \"{0}\" was found without a matching \"{1}\" (\"{2}\").", "{", "}", BindString));
            }

            if (oResult.IsSuccess)
            {
                if (BindString.IndexOf("{") != 0)
                {
                    PreExtPart = BindString.Substring(0, BindString.IndexOf("{") - 1);
                }
                ExtPart = BindString.Substring(BindString.IndexOf("{") + 1, BindString.IndexOf("}") - BindString.IndexOf("{") - 1);
            }

            return oResult;
        }

        /// <summary>
        /// "Prop[Col=Val]" reads Prop from the parent. If that is a collection, the first item
        /// whose Col value as text equals the trimmed Val exactly is picked; a non-collection is
        /// used as is. Without a '[' after the first character, the whole text names the property,
        /// and a collection gives its first item, with an empty collection an error. A path that
        /// ends with no component adds error 1008.
        /// </summary>
        private Result GetExtParentCompFromPreExtPart(IComponent ParentWelririxComp, string PreExtPart, out IComponent ExtParentComp)
        {
            ExtParentComp = null;
            IComponent oComp = null;
            Result oResult = Result.Success;

            if (PreExtPart.IndexOf("[") > 0)
            {
                int indTopen, indTclose, indEqual;
                indTopen = PreExtPart.IndexOf("[");
                indTclose = PreExtPart.IndexOf("]");
                indEqual = PreExtPart.IndexOf("=");

                // The bracket filter must have '=' between '[' and ']', as in Items[Type=A]; any
                // other layout is error 1008.
                if (indTclose > indEqual && indEqual > indTopen)
                {
                    string sCompPropName, sTableFilterExpression;
                    sCompPropName = PreExtPart.Substring(0, indTopen);
                    sTableFilterExpression = PreExtPart.Substring(indTopen + 1, indTclose - indTopen - 1);

                    if (sCompPropName == null || sCompPropName.Length <= 0 || sTableFilterExpression == null || sTableFilterExpression.Length <= 0)
                    {
                        oResult += new Result(this, 1008, ResultSeverity.Error, "Invalid expression: " + PreExtPart + " in DataMine.config");
                    }

                    if (oResult.IsSuccess)
                    {
                        oComp = ParentWelririxComp.GetProperty(sCompPropName) as IComponent;
                    }

                    if (oComp != null)
                    {
                        if (oComp is IComponentCollection)
                        {
                            IComponentCollection oCompCol = oComp as IComponentCollection;
                            indEqual = sTableFilterExpression.IndexOf("=");
                            string sColCommonID = sTableFilterExpression.Substring(0, indEqual);
                            string sColValue = sTableFilterExpression.Substring(indEqual + 1);
                            if (sColCommonID != null && sColValue != null)
                            {
                                sColCommonID = sColCommonID.Trim();
                                sColValue = sColValue.Trim();
                                if (sColCommonID.Length <= 0 || sColValue.Length <= 0)
                                {
                                    oResult += new Result(this, 1008, ResultSeverity.Error, "Invalid [where filter] expression: " + sTableFilterExpression + " in DataMine.config");
                                }
                            }
                            else
                            {
                                oResult += new Result(this, 1008, ResultSeverity.Error, "Invalid [where filter] expression: " + sTableFilterExpression + " in DataMine.config");
                            }

                            foreach (IComponent oTestComp in oCompCol)
                            {
                                if (!oResult.IsSuccess)
                                {
                                    break;
                                }

                                object oTestPropVal = oTestComp.GetProperty(sColCommonID);
                                if (oTestPropVal != null && oTestPropVal.ToString().Equals(sColValue))
                                {
                                    ExtParentComp = oTestComp;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            ExtParentComp = oComp;
                        }
                    }
                    else
                    {
                        oResult += new Result(this, 1008, ResultSeverity.Error, "Invalid comp property: " + sCompPropName + " in expression: " + PreExtPart + " in DataMine.config");
                    }
                }
                else
                {
                    oResult += new Result(this, 1008, ResultSeverity.Error, "Invalid [where filter] expression: " + PreExtPart + " in DataMine.config");
                }
            }
            else
            {
                oComp = ParentWelririxComp.GetProperty(PreExtPart) as IComponent;
                if (oComp is IComponentCollection)
                {
                    IComponentCollection oCompCol = oComp as IComponentCollection;
                    if (oCompCol.Count > 0)
                    {
                        ExtParentComp = oCompCol[0];
                    }
                    else
                    {
                        oResult += new Result(this, 1008, ResultSeverity.Error, ((IComponent)oCompCol).MonikerName + " does not have records for datamine.");
                    }
                }
                else
                {
                    ExtParentComp = oComp;
                }
            }

            if (oResult.IsSuccess
                  && ExtParentComp == null)
            {
                oResult += new Result(this, 1008, ResultSeverity.Error, "Invalid pre extension expression: " + PreExtPart + " in DataMine.config");
            }

            return oResult;
        }

        private Result GetEnhancedCompFromExtPart(IComponent ExtParentComp, string ExtPart, out IComponent ExtComp)
        {
            Result oResult = Result.Success;
            ExtComp = null;
            IEnhancedComponent eComp = null;
            // "Moniker+Prop" loads the personalized component by moniker and takes its Prop as the
            // target. Without a '+' after the first character, the whole text is the moniker. A
            // missing component or property adds error 1008 and leaves the out value null.
            if (ExtPart.IndexOf("+") > 0)
            {
                IEnhancedComponent ePersComp;
                string sPersMoniker = ExtPart.Substring(0, ExtPart.IndexOf("+"));
                string sPropName = ExtPart.Substring(ExtPart.IndexOf("+") + 1);
                oResult += ExtParentComp.LoadPersonalizedComponent(sPersMoniker, out ePersComp);
                if (oResult.IsSuccess)
                {
                    if (ePersComp != null)
                    {
                        eComp = ePersComp.GetProperty(sPropName) as IEnhancedComponent;
                        if (eComp == null)
                        {
                            oResult += new Result(this, 1008, ResultSeverity.Error, "Invalid Extension Comp Property: {}+" + sPropName + " specified in DataMine.config");
                        }
                    }
                    else
                    {
                        oResult += new Result(this, 1008, ResultSeverity.Error, "Invalid Extension Comp Moniker: {" + sPersMoniker + "+} specified in DataMine.config");
                    }
                }
            }
            else
            {
                oResult += ExtParentComp.LoadPersonalizedComponent(ExtPart, out eComp);
                if (eComp == null)
                {
                    oResult += new Result(this, 1008, ResultSeverity.Error, "Invalid Extension Comp Moniker: {" + ExtPart + "} specified in DataMine.config");
                }
            }
            if (oResult.IsSuccess && eComp != null)
            {
                ExtComp = eComp;
            }
            return oResult;
        }
        #endregion
    }

}
