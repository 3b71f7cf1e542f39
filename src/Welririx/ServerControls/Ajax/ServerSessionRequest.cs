/*
 * Wraps the session envelope read from a client request; AppletManager takes its applet envelopes
 * from here.
 */
using Welririx.UI.Web.Ajax.Actions;

namespace Welririx.ServerControls.Ajax
{
    public class ServerSessionRequest 
    {
        private SessionEnvelope _sessionEnvelope;

        private IAction _action;
        
        /// <summary>
        /// Internal, so only code in this assembly can create a request. The envelope is stored as
        /// given, with no copy or null check.
        /// </summary>
        internal ServerSessionRequest(SessionEnvelope requestEnvelope) 
        {   
            _sessionEnvelope = requestEnvelope;
        }


        public SessionEnvelope SessionEnvelope 
        {
            get { return _sessionEnvelope;}    
        }

        public IAction Action 
        {
            get{return _action;} 
        }
    }
}
