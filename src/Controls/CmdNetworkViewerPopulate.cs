/*
 * Sends a set of network connections to a network browser control on the client. Callers fill
 * Items after construction. Render then serializes the collection relative to the originating node
 * and passes it to the control's addNodes, looking the control up by its id.
 */
using System.Web;
using System.Web.UI;

using Welririx.Core;
using Welririx.Core.Logging;

namespace Welririx.UI.Web.Controls
{
    public class CmdNetworkViewerPopulate : Command, IControlCommand
    {
        #region MEMBER
        private string m_sClientAlias, m_sControlId, m_sOriginatingNodeId;
        private Welririx.Core.Network.NetworkConnectionCollection m_oItems;
        #endregion

        #region CTORS
        public CmdNetworkViewerPopulate(string sControlId, string sOriginatingNodeId)
            : base()
        {
            m_sControlId = sControlId;
            // Starts empty, so rendering before any connections are added sends an empty
            // collection.
            m_oItems = new Core.Network.NetworkConnectionCollection();
            m_sOriginatingNodeId = sOriginatingNodeId;
        }
        #endregion


        #region PROPERTIES
        public Core.Network.NetworkConnectionCollection Items
        {
            get { return m_oItems; }
        }

        string IControlCommand.ControlClientId
        {
            get { return m_sControlId; }
        }

        void IControlCommand.SetClientAlias(string alias)
        {
            m_sClientAlias = alias;
        }

        bool IControlCommand.IsInNavigationBar
        {
            get { return false; }
        }
        #endregion


        #region METHODS
        protected override void Render(HtmlTextWriter writer)
        {
          
            // Serialization happens only at Render, so every connection added to Items up to that
            // point is included.
            string sItems = m_oItems.ToJavascript(m_sOriginatingNodeId);

            // Send the data
            writer.Write("cview.getControl({0}, \"ipsNetworkBrowser\").addNodes({1});",
                JSUtils.Quote(m_sControlId), sItems);
        }
        #endregion
    }
}
