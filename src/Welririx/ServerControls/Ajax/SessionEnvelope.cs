/*
 * The top-level message, holding applet envelopes, session-level events, actions and string
 * results. The parameterless constructor creates four empty lists for building a response, and the
 * dictionary constructor rebuilds a request from JSON. Serialize writes four keys, but reading
 * JSON fills only three.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Welririx.UI.Web.Ajax.Actions;

namespace Welririx.ServerControls.Ajax
{
    public class SessionEnvelope : IJavascriptSerializable 
    {

        private List<AppletEnvelope> _appletEnvelopes;

        private List<EventMessage> _sessionEvents;

        private List<IAction> _actions;

        public SessionEnvelope() 
        {   
            _appletEnvelopes = new List<AppletEnvelope>();
            _sessionEvents = new List<EventMessage>();
            _actions = new List<IAction>();
            Results = new List<string>();
        }

        /// <summary>
        /// Results is not read here and stays null, so only envelopes built by the parameterless
        /// constructor have a Results list. Each key read here is looked up with the indexer, with
        /// no presence check.
        /// </summary>
        public SessionEnvelope(IDictionary<string, object> data, JavaScriptSerializer deserializer)
        {
            _appletEnvelopes = deserializer.ConvertToType<List<AppletEnvelope>>(data["AppletEnvelopes"]);
            _sessionEvents = deserializer.ConvertToType<List<EventMessage>>(data["SessionEvents"]);
            _actions = deserializer.ConvertToType<List<IAction>>(data["Actions"]);
        }

        #region IJavascriptSerializable Members

        public void Serialize(IDictionary<string, object> data) 
        {   
            data["AppletEnvelopes"] = _appletEnvelopes;
            data["SessionEvents"] = _sessionEvents;
            data["Results"] = Results;
            data["Actions"] = _actions;

        }

        #endregion
        
        public IList<AppletEnvelope> AppletEnvelopes 
        {
            get { return _appletEnvelopes; }
        }

        public IList<EventMessage> SessionEvents 
        {
            get { return _sessionEvents; }
        }

        public IList<IAction> Actions 
        {
            get { return _actions; }
        }

        /// <summary>
        /// A public field, so any code can replace the list. It is written out under the "Results"
        /// key.
        /// </summary>
        public IList<string> Results;
    }
}
