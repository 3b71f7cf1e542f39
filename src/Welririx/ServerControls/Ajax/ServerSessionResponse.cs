/*
 * Holds the envelope that AppletManager fills with actions and results. It starts with empty
 * lists, so items can be added right away.
 */
namespace Welririx.ServerControls.Ajax
{
    public class ServerSessionResponse 
    {
        private SessionEnvelope _sessionEnvelope;

        internal ServerSessionResponse() 
        {
            _sessionEnvelope = new SessionEnvelope();
        }


        public SessionEnvelope SessionEnvelope 
        {
            get { return _sessionEnvelope; }
        }
    }
}
