using System.Collections.Generic;
using System.Web.UI;
using System.Web.Script.Serialization;
using System;


namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Holds the map controll id and Tags - this is basically what you are removing when you call
    /// 
    /// exmaple:
    /// 
    /// var results = '[';
    /// results += '{"TagKey":"' + TagKey + '","TagDescription":"DESC","ClassKey":219332,"ClassName":"Class 219332","ProfileKey":1599,"H3GeoX":-2806088.1716493578,";
    /// results += '"H3GeoY":-622776.1350322799,"StickPin":{"Name":"ST_VW_ACTV_APPS","Moniker":"App:AssetMgmtStreet.NowExploreAtPoint",' ;
    /// results += '"ModuleName":"1"} }';        
    /// results += ']';
    /// 
    /// var o = eval('(' + results + ')');
    /// var list = new Array();
    /// 
    /// for (var i = 0; i < o.length; i++) {
    ////// NOTE: In this example we are passed JSON as a string of type number.  It has to be converted
    ////// into an equivalently typed variable so that the rpc call receives it in the server as the correct type.
    /// var t = o[i].TagKey;
    /// var k = new Number(t); 
    /// list.push(k);
    /// }
    /// 
    /// var map = '<%=MapID%>';
    /// var control = eval(map);
    /// 
    /// if(control.ClearMarkersByTag)
    /// {
    /// control.ClearMarkersByTag(list);
    /// }
    /// 
    /// </summary>
    public class CmdClearMapMarkersByTagName : Command
    {
        public string MapID { get; set; }
        public List<object> Tags { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            // Throws instead of emitting a no-op script when the map id is missing or there are no
            // tags.
            if (MapID == null || Tags == null || Tags.Count == 0) throw new InvalidOperationException("Map and associated tags must be provided");

            // Written before the call below, so the client control is found under the name MapID
            // before ClearMarkersByTag uses it.
            writer.WriteLine(ControlUtils.GetFindControlScript(MapID, MapID));

            var s = new JavaScriptSerializer();

#pragma warning disable 612,618 //No easy migration path.
            // Tags become a JSON array that keeps each element's .NET type, so a numeric key stays
            // a JSON number.
            var tags = s.Serialize(Tags.ToArray());
#pragma warning restore 612,618

            // MapID is written as a bare script identifier, neither quoted nor encoded, so it must
            // be a valid identifier.
            writer.WriteLine(MapID + ".ClearMarkersByTag( " + tags + " ); ");
        }
    }
}
