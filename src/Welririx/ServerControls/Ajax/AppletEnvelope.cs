/*
 * Carries the events raised by one applet instance, identified by a moniker and an applet ID,
 * between browser and server as a JSON dictionary. The public constructor starts with an empty
 * event list for building a message. The private dictionary constructor is the one the converter
 * finds by reflection when reading JSON, and Serialize writes the same three keys back.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Welririx.ServerControls.Ajax
{
    public class AppletEnvelope : IJavascriptSerializable 

    {

        private const string APPLET_ID_KEY = "AppletID";

        private const string MONIKER_KEY = "Moniker";

        private const string APPLET_EVENTS_KEY = "AppletEvents";


        private string _appletID;

        private string _moniker;

        private List<EventMessage> _appletEvents;

        public AppletEnvelope(string moniker,string appletID)
        {
            _appletID = appletID;
            _moniker = moniker;
            _appletEvents = new List<EventMessage>();
        }

        /// <summary>
        /// Reads each key with the indexer and checks none of them for presence, unlike
        /// EventMessage, which falls back to defaults for missing keys.
        /// </summary>
        private AppletEnvelope(IDictionary<string, object> data, JavaScriptSerializer deserializer)
        {
            _appletID = deserializer.ConvertToType<string>(data[APPLET_ID_KEY]);
            _moniker = deserializer.ConvertToType<string>(data[MONIKER_KEY]);
            _appletEvents = deserializer.ConvertToType<List<EventMessage>>(data[APPLET_EVENTS_KEY]);
        }


        /// <summary>
        /// Uses the same three keys the dictionary constructor reads, so a round trip restores
        /// every field.
        /// </summary>
        void IJavascriptSerializable.Serialize(IDictionary<string, object> data)
        {
            data[APPLET_ID_KEY] = _appletID;
            data[MONIKER_KEY] = _moniker;
            data[APPLET_EVENTS_KEY] = _appletEvents;
        }

        public string AppletID
        {
            get { return _appletID; }
        }

        public string Moniker
        {
            get { return _moniker; }
        }

        public IList<EventMessage> AppletEvents
        {
            get { return _appletEvents; }
        }


    }
}
