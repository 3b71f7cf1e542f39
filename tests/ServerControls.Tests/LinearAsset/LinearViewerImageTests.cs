/*
 * Runs the linear viewer's strip drawing by reflection from the compiled LinearViewerImage.aspx
 * page type, against the map provider that the constructor writes into the site's configuration.
 * The test first calls the overload taking a user, which reports the missing licence. It then
 * builds a MapApplication by hand, locates roadway 1 on it and calls the overload taking the map,
 * which writes the image to its last out argument. The refusal, success, image size, map extent
 * and the street's reach are joined into one string, so a single assertion checks them all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Compilation;
using ServerControls.Tests.Agency;
using ServerControls.Tests.AssetManagement;
using ServerControls.Tests.GIS;
using Welririx.AssetManagement.Roadway;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Security;
using Welririx.GIS;
using Xunit;

namespace ServerControls.Tests.LinearAsset
{
    /// <summary>
    /// The linear viewer's GIS strip, Core/MapDrawerApplet/LinearViewerImage.aspx of the start, with the start's map
    /// configuration and the map-server stand-in served in-process.
    /// </summary>
    public class LinearViewerImageTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public LinearViewerImageTests(AgencySite site)
        {
            m_Site = site;
            // Each fixture instance rewrites MapDrawerProviders.config so that its only provider,
            // marked default, is the shared MapServerHost's service URL.
            File.WriteAllText(Path.Combine(site.Folder, "Config", "MapDrawerProviders.config"),
                "<PROVIDERS><PROVIDER name=\"Test\" default=\"true\" service=\"" + MapServerHost.Shared.ServiceUrl + "\" /></PROVIDERS>");
        }

        [Fact]
        public void The_strip_is_refused_without_the_map_drawer_licence_and_behind_it_is_the_map_of_the_roadways_range()
        {
            string drawn = SignedIn.In(m_Site, () =>
            {
                IAccessUser user = AgencySite.Clerk();
                UserSecurityService.EnterUserSecurityContext(user);
                // Both Strip overloads are static, since Invoke gets null, so they are told apart
                // by the type of their first parameter.
                MethodInfo[] strip = BuildManager.GetCompiledType("~/Core/MapDrawerApplet/LinearViewerImage.aspx").GetMethods().Where(m => m.Name == "Strip").ToArray();
                // Roadway "1" from 0 to 5280 feet in a 400 by 60 pixel image; the last slot
                // receives the out value.
                object[] args = { user, "1", 0.0, 5280.0, 400, 60, null };
                Result refused = (Result)strip.Single(m => m.GetParameters()[0].ParameterType == typeof(IAccessUser)).Invoke(null, args);

                // Behind the check: the map's state as the unlicensed part of the code builds it (a group change), the
                // roadway located on it.
                MapApplication map = new MapApplication(user);
                MapState state = new MapState { SelectedGroup = "All" };
                state.Event.Name = "groupchange";
                map.HandleMapEvent(ref state).Assert();
                IRoadway roadway = ServerApplication.NewComponent<IRoadway>(user);
                roadway.AssetKey = 1;
                roadway.LoadByKey().Assert();
                List<MapMarker> markers;
                map.GetMarkersFromRequest(new List<MarkerRequest> { new MarkerRequest { Component = roadway } }, out markers).Assert();
                map.State.AddMarkers(markers);
                // The same range and image size as the refused call; after Invoke, args[6] holds
                // the drawn image.
                args = new object[] { map, roadway, 0.0, 5280.0, 400, 60, null };
                Result result = (Result)strip.Single(m => m.GetParameters()[0].ParameterType == typeof(MapApplication)).Invoke(null, args);

                using (Bitmap image = new Bitmap((Image)args[6]))
                {
                    // Main Street, drawn in the streets' grey, runs from one side of the strip to the other.
                    var street = Enumerable.Range(0, image.Width).Where(x => Enumerable.Range(0, image.Height).Any(y => image.GetPixel(x, y).ToArgb() == Color.FromArgb(0x70, 0x70, 0x70).ToArgb())).ToList();
                    Welririx.GISLib.MapExtent extent = map.State.Event.Request.Extent;
                    return refused.Description + "|" + result.IsSuccess + "|" + image.Width + "x" + image.Height + "|" +
                           extent.Min.X + " " + extent.Min.Y + " " + extent.Max.X + " " + extent.Max.Y + "|" + (street.Min() < 10 && street.Max() > 390);
                }
            });
            // The string holds the refusal text, the second call's success, the image size, the
            // extent's corners, and whether grey pixels reach within 10 pixels of both edges of
            // the 400-pixel strip.
            Assert.Equal("GIS Map Drawer is not licensed for clerk|True|400x60|987950 199950 996550 201550|True", drawn);
        }
    }
}
