<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.ImageGenerator" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Drawing" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="System.Net" %>
<%@ Import Namespace="Welririx.AssetManagement.Roadway" %>
<%@ Import Namespace="Welririx.Core" %>
<%@ Import Namespace="Welririx.Core.AccessControl" %>
<%@ Import Namespace="Welririx.Core.Business" %>
<%@ Import Namespace="Welririx.GIS" %>
<%@ Import Namespace="Welririx.UI.Web.Controls" %>
<script runat="server">
    // The GIS strip of the linear asset viewer (the URL of LinearViewer's reload of its GIS view): the map of the
    // roadway "assetid" from "begin" to "end" feet along it, "width" x "height" pixels, drawn by the map service.
    protected override void Generate(out ClientImageMap map, out System.Drawing.Image im)
    {
        map = new ClientImageMap();
        var q = Request.QueryString;
        Result result = Strip(CurrentUser, q["assetid"], double.Parse(q["begin"]), double.Parse(q["end"]),
                              (int)float.Parse(q["width"]), (int)float.Parse(q["height"]), out im);
        if (result.HasFailed)
            throw new ResultException(result);
    }

    // The roadway placed on the map as the map drawer places a component (which needs the "GIS Map Drawer" licence),
    // then its strip.
    public static Result Strip(IAccessUser user, object assetId, double begin, double end, int width, int height, out System.Drawing.Image im)
    {
        im = null;
        IRoadway roadway = ServerApplication.NewComponent<IRoadway>(user);
        roadway.PrimaryKey = assetId;
        Result result = roadway.LoadByKey();
        MapApplication mapApp = new MapApplication(user);
        if (result.IsSuccess)
            result = mapApp.InitMapState(null, null, new List<IComponent> { roadway });
        return result.IsSuccess ? Strip(mapApp, roadway, begin, end, width, height, out im) : result;
    }

    // The strip of the range of the roadway's line on the map (measured in the roadway's feet): the extent of the
    // range's points, widened as the map widens a marker's, drawn into the map service's tile cache and read from there.
    public static Result Strip(MapApplication mapApp, IRoadway roadway, double begin, double end, int width, int height, out System.Drawing.Image im)
    {
        im = null;
        MapMarker line = mapApp.State.Markers.FirstOrDefault(m => m.WelririxType == roadway.MonikerName && m.WelririxKey == roadway.PrimaryKey.ToString() && m.Points.Count > 1);
        if (line == null)
            return new Result(typeof(MapDrawer), 400, ResultSeverity.Error, "The map has no line of the roadway " + roadway.PrimaryKey + ".");
        double length = MapUtils.Distances(line.Points).Last();
        double[] feet = MapUtils.Distances(line.Points).Select(d => d * roadway.RoadwayLengthInFeet / length).ToArray();
        var points = line.Points.Where((p, i) => feet[i] > begin && feet[i] < end).ToList();
        foreach (double at in new[] { begin, end })
        {
            int i = Math.Min(MapUtils.SeekInsertAfterIndex(feet, at), feet.Length - 2);
            points.Add(MapUtils.Interpolate(line.Points[i], line.Points[i + 1], (at - feet[i]) / (feet[i + 1] - feet[i])));
        }
        MapState state = mapApp.State;
        state.Event.Name = "refresh";
        state.Event.Request.Extent.IncludePoints(points, mapApp.DatasetsConfig.Config.DatasetsElement.RadiusAroundMarker, mapApp.DatasetsConfig.Config.DatasetsElement.MarkerEdgeDistance);
        state.Event.Request.CustomData = width + ":" + height;
        Result result = mapApp.HandleMapEvent(ref state);
        if (result.IsSuccess)
            using (WebClient client = new WebClient { Credentials = CredentialCache.DefaultCredentials })
                im = System.Drawing.Image.FromStream(new MemoryStream(client.DownloadData(state.TileCacheURL + state.MapImage)));
        return result;
    }
</script>
