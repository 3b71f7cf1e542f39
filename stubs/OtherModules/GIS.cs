// Stand-ins for the GIS module's applets: Welririx.GIS.GridMapCoordinatorApplet (the contained view of a
// GridMapCoordinatorControl), MainMapApplet (the map drawer's window, VisualApplet.OpenMap) and the map event windows
// GISInfoApplet, IdentifyAllApplet and BufferApplet (VisualApplet.HandleMapEvent), which answer MapDelegate with the
// map state handed (the buffer window also with its opened flag, so the map is updated).
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Stubs.OtherModules;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.GIS
{
    public class GridMapCoordinatorApplet : ContainedStandInApplet
    {
        /// <summary>The rule of the control's map tab.</summary>
        public Result OnMapTabSelected()
        {
            return Result.Success;
        }
    }

    public class MainMapApplet : StandInApplet
    {
        public Result InitView(string drawerId, string itemId, List<IComponent> components, VisualApplet caller)
        {
            return Open("Map " + drawerId + " " + itemId, null, components.Count);
        }
    }

    public class GISInfoApplet : StandInApplet
    {
        public Result InitView(MapState state)
        {
            return Open("GIS information", new object[] { state }, state.MapID);
        }
    }

    public class IdentifyAllApplet : StandInApplet
    {
        public Result InitView(MapState state)
        {
            return Open("Identify all", new object[] { state }, state.MapID);
        }
    }

    public class BufferApplet : StandInApplet
    {
        public Result InitView(MapState state)
        {
            return Open("Buffer", new object[] { state, true }, state.MapID);
        }
    }
}
