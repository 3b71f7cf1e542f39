/*
 * Drives MapApplication's map events against the in-process map server that MapSite configures,
 * plus the static map drawer menu lookup. Each test builds a MapState with Map, which sends a
 * groupchange for a layer group. It may add markers for start records with Mark, sets the event's
 * request fields and sends the event through Handle. It then reads the changed state or the
 * event's Response.ObjValue. Every helper makes a new MapApplication for the user entered by the
 * field initializer, so between events the only thing carried over is the MapState itself.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.GIS;
using Welririx.GISLib;
using Welririx.UI.Web;
using Xunit;

namespace ServerControls.Tests.GIS
{
    /// <summary>
    /// Map events through MapApplication against the map-server stand-in. The map's state is built the way the
    /// unlicensed part of the code builds it (a group change); the start's records are the located components.
    /// </summary>
    public class MapEventTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test enters the site and the
        /// clerk's security context again before it uses the map.
        /// </summary>
        private readonly IAccessUser m_oUser = MapSite.Enter();

        private MapState Map(string p_sGroup, MapState p_oState = null)
        {
            // A passed state is reused so that a second group change rebuilds the layers of that
            // same state, as GroupChange_SavesTheGroupAndRebuildsTheLayersForIt does.
            MapState oState = p_oState ?? new MapState();
            oState.SelectedGroup = p_sGroup;
            oState.Event.Name = "groupchange";
            // HandleMapEvent takes the state by ref, so the instance it leaves in oState is the
            // one returned.
            new MapApplication(m_oUser).HandleMapEvent(ref oState).Assert();
            return oState;
        }

        private void Mark(MapState p_oState, params int[] p_rgKeys)
        {
            List<MapMarker> oMarkers;
            // Each key becomes a Start.Record component with only its primary key set. The "given"
            // tag lets tests tell these markers from the ones the server adds, which have a null
            // tag.
            new MapApplication(m_oUser).GetMarkersFromRequest(p_rgKeys.Select(k =>
            {
                Welririx.Core.Business.IComponent oRecord = ServerApplication.NewComponent("Welririx.Start.Record", m_oUser);
                oRecord.PrimaryKey = k;
                return new MarkerRequest { Component = oRecord, Tag = "given" };
            }).ToList(), out oMarkers).Assert();
            // The markers only reach the state here; without this step a refresh or buffer has no
            // given markers to draw or measure from.
            p_oState.AddMarkers(oMarkers);
        }

        private Result Handle(MapState p_oState, string p_sEvent)
        {
            p_oState.Event.Name = p_sEvent;
            // The Result is returned without Assert, so a test can check a failure, as
            // Refresh_ReportsWhatTheServerRefuses does.
            return new MapApplication(m_oUser).HandleMapEvent(ref p_oState);
        }

        [Fact]
        public void Refresh_DrawsTheExtentAndMarksGivenAndNearbyRecords()
        {
            MapState oState = Map("All");
            Mark(oState, 1, 3);
            oState.Event.Name = "refresh";
            // CustomData carries width and height, and the drawn image is asserted to be 400 by
            // 300.
            oState.Event.Request.Extent = new MapExtent(989000, 199000, 1004000, 212000);
            oState.Event.Request.CustomData = "400:300";

            // The applet method the client's map calls by name, with the state as it posts it.
            MethodSet oApplet = null;
            // The state goes through its TypeConverter to a string, XML-escaped, into the applet
            // method. The answer string is converted back into a MapState, which is the round trip
            // the client's map makes.
            MethodSet.CreateInstance(new Context(null, typeof(InfoViewerApplet).FullName, m_oUser), ref oApplet).Assert();
            TypeConverter oConverter = TypeDescriptor.GetConverter(typeof(MapState));
            string sAnswer = ((VisualApplet)oApplet).HandleMapRefreshAsync(XmlUtils.XmlEscapeString((string)oConverter.ConvertTo(oState, typeof(string))));
            MapState oPosted = (MapState)oConverter.ConvertFrom(sAnswer);

            // MapImage is a file name relative to the server's tile cache, so the image is opened
            // from there.
            using (Image oImage = Image.FromFile(Path.Combine(MapServerHost.Shared.TileCache, oPosted.MapImage)))
            {
                Assert.Equal(new Size(400, 300), oImage.Size);
            }
            // Record 1 keeps its "given" tag, while its point, label and layer come from the
            // record's located data.
            MapMarker oGiven = oPosted.Markers.Single(m => m.Tag == "given" && m.WelririxKey == "1");
            Assert.Equal(985000, oGiven.Points.Single().X);
            Assert.Equal("Fence at 12 Oak Street", oGiven.Icon.Label);
            Assert.Equal("Records", oGiven.Layer);
            // The query command's layer holds the linked records inside the extent (links above 1).
            string sAction = oPosted.Layers.Single(l => l.Type == MapLayerType.action).Name;
            // Record 3 was also marked as given, yet it appears again in the action layer, because
            // the action layer is filled from the extent and not from the given markers.
            Assert.Equal(new[] { "2", "3" }, oPosted.Markers.Where(m => m.Layer == sAction).Select(m => m.WelririxKey).OrderBy(k => k));
            Assert.Equal("RecordClosed.gif", oPosted.Markers.Single(m => m.Layer == sAction && m.WelririxKey == "2").Icon.File);
        }

        [Fact]
        public void Refresh_ReportsWhatTheServerRefuses()
        {
            MapState oState = Map("All");
            // The server's data has no Hydrants dataset, so the refresh fails, and the server's
            // own error text must come through in the Result.
            oState.Layers.Add(new MapLayer { Name = "Hydrants", Type = MapLayerType.data, Dataset = "Hydrants" });
            oState.Event.Request.Extent = new MapExtent(989000, 199000, 1004000, 212000);
            oState.Event.Request.CustomData = "400:300";

            Result oResult = Handle(oState, "refresh");

            Assert.True(oResult.HasFailed);
            Assert.Contains("Unknown dataset Hydrants", oResult.ToString());
        }

        [Fact]
        public void IdentifyAll_ListsTheFeaturesOfEachShownLayerAtThePoint()
        {
            MapState oState = Map("All");
            // The point is the centre of the 200-unit square extent below: (990400+990600)/2 =
            // 990500 and (200900+201100)/2 = 201000.
            oState.Event.Request.Point = new MapPoint(990500, 201000, 0);
            oState.Event.Request.Extent = new MapExtent(990400, 200900, 990600, 201100);

            Handle(oState, "identifyall").Assert();

            // For identifyall, ObjValue is a dictionary from layer name to the features found at
            // the point.
            var oFound = (Dictionary<string, IList<MapFeature>>)oState.Event.Response.ObjValue;
            Assert.Equal(new[] { "Parcels", "Records" }, oFound.Keys.OrderBy(k => k));
            MapFeature oRecord = oFound["Records"].Single();
            Assert.Equal("2", oRecord.GetField(MapFieldType.link).FieldValue);
            // The shape column is not returned as a field of an identified feature.
            Assert.Null(oRecord.GetField("SHAPE"));
            Assert.Equal("40-MAIN", oFound["Parcels"].Single().GetField("PARCELID").FieldValue);
        }

        [Fact]
        public void Buffer_MarksTheTargetLayersRecordsWithinTheDistance()
        {
            MapState oState = Map("All");
            Mark(oState, 1);
            // The target layer is switched off first; the last assert shows that the buffer
            // switches it back on.
            oState.Layers.Single(l => l.Dataset == "Records").State = MapObjectState.off;
            oState.Event.Request.BufferTarget = "Records";
            oState.Event.Request.BufferDistance = 9000;

            Handle(oState, "buffer").Assert();

            // Markers with a null tag are the ones the buffer added: records 1 and 2 lie within
            // 9000 of record 1.
            Assert.Equal(new[] { "1", "2" }, oState.Markers.Where(m => m.Tag == null).Select(m => m.WelririxKey).OrderBy(k => k));
            MapOverlay oBuffer = oState.Overlays.Single();
            Assert.Equal(MapFeatureType.Area, oBuffer.FeatureType);
            // The overlay's leftmost X is record 1's X of 985000 less the 9000 distance, which is
            // 976000.
            Assert.Equal(985000 - 9000, oBuffer.Points.Min(p => p.X));
            Assert.Equal(MapObjectState.on, oState.Layers.Single(l => l.Dataset == "Records").State);
        }

        [Fact]
        public void GenerateLegend_DrawsTheLegendDatasets()
        {
            string sLegend = Path.Combine(MapServerHost.Shared.TileCache, "legend.png");
            // The old legend is deleted first, so reading it afterwards proves that this event
            // wrote it.
            File.Delete(sLegend);

            Handle(Map("All"), "generatelegend").Assert();

            using (Image oImage = Image.FromFile(sLegend))
            {
                Assert.Equal(8 + 20 * 2, oImage.Height);
            }
        }

        [Fact]
        public void GroupChange_SavesTheGroupAndRebuildsTheLayersForIt()
        {
            MapState oState = Map("All");
            Assert.Equal(new[] { "Parcels", "Records" }, oState.Layers.Where(l => l.Type == MapLayerType.data).Select(l => l.Dataset).OrderBy(d => d));

            // The same state is passed again, and the rebuild replaces group All's layers instead
            // of adding to them.
            Map("RecordsOnly", oState);

            Assert.Equal("RecordsOnly", oState.SelectedGroup);
            Assert.Equal(new[] { "Records" }, oState.Layers.Where(l => l.Type == MapLayerType.data).Select(l => l.Dataset));
            // Exactly one action layer and one command remain after the second group change, so
            // nothing from group All is doubled.
            Assert.Single(oState.Layers, l => l.Type == MapLayerType.action);
            Assert.Single(oState.Commands);
            Assert.True(oState.Layers.Single(l => l.Dataset == "Records").Active);
            // The user returned by a second Enter is read, which shows that the group was stored
            // as a preference and not only set on the state.
            IAccessUser oStored = MapSite.Enter();
            Assert.Equal("RecordsOnly", oStored.Preferences["GIS", "MapDrawer", "LayerGroup"]);
        }

        [Fact]
        public void TileGeneration_RendersTheRequestedTiles()
        {
            MapState oState = Map("All");
            // CustomData lists tile URLs separated by '|'. Each URL's path below TileCache names
            // the file that must appear under the server's tile cache.
            oState.Event.Request.CustomData = "http://127.0.0.1/mapservices810/TileCache/Parcels/1/x/0-1.png|" +
                                               "http://127.0.0.1/mapservices810/TileCache/Records/2/x/3-2.png";

            Handle(oState, "tilegeneration").Assert();

            Assert.True(File.Exists(Path.Combine(MapServerHost.Shared.TileCache, "Parcels", "1", "x", "0-1.png")));
            Assert.True(File.Exists(Path.Combine(MapServerHost.Shared.TileCache, "Records", "2", "x", "3-2.png")));
        }

        [Fact]
        public void Activate_MarksTheActiveLayersFeaturesInTheExtent()
        {
            MapState oState = Map("RecordsOnly");
            // The extent's corners are given largest first, and activate still finds records 2 and
            // 3 inside it.
            oState.Event.Request.Extent = new MapExtent(1004000, 212000, 989000, 199000);

            Handle(oState, "activate").Assert();

            Assert.Equal(new[] { "2", "3" }, oState.Markers.Select(m => m.WelririxKey).OrderBy(k => k));
        }

        [Fact]
        public void ShowGisInfo_ReadsTheMarkersFeature()
        {
            MapState oState = Map("All");
            Mark(oState, 3);

            Handle(oState, "showgisinfo").Assert();

            // For showgisinfo, ObjValue is a list of features, not the dictionary that identifyall
            // returns.
            MapFeature oFeature = ((List<MapFeature>)oState.Event.Response.ObjValue).Single();
            Assert.Equal("Garage at 3 Elm Road", oFeature.GetField("NAME").FieldValue);
        }

        [Fact]
        public void MapDrawerItems_AreMenuCommandsThatOpenTheMapWindow()
        {
            Welririx.UI.Web.Controls.MenuCommandCollection oCommands;
            Welririx.UI.Web.Controls.Map.GetMapDrawerItems("GIS.DummyMapDrawer", out oCommands).Assert();

            Assert.Equal(1, oCommands.Count);
            Assert.Equal("OpenMapWindow", oCommands[0].ServerRule);
            // The rule parameter joins the drawer name and 0 with "-_-".
            Assert.Equal("GIS.DummyMapDrawer-_-0", oCommands[0].ServerRuleParameter);
            Assert.Equal("Map", oCommands[0].DisplayText);
            // An unknown drawer name fails instead of returning an empty collection.
            Assert.True(Welririx.UI.Web.Controls.Map.GetMapDrawerItems("NoSuchDrawer", out oCommands).HasFailed);
        }
    }
}
