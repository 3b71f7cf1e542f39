/*
 * Describes one link from a node: the connection id, the node it reaches, its direction, the
 * connection and node types, and an icon URL. The three constructors chain from fewest to most
 * arguments. The shortest leaves both types at their default and the icon URL null, and only the
 * longest sets the display texts. Only the display texts can change after construction.
 */
namespace Welririx.Core.Network {
    public class NetworkConnection {
        private readonly string m_sNodeId;
        private string m_sNodeDisplayText;
        private readonly bool m_bUpStream;
        private readonly string m_sConnectionId;
        private string m_sConnectionDisplayText;
        private readonly NetworkType m_iConnectionType;
        private readonly NetworkType m_iNodeType;
        private readonly string m_sIconUrl;

        public NetworkConnection(string sConnectionId, string sNodeId, bool bUpStream) {
            m_sNodeId = sNodeId;
            m_bUpStream = bUpStream;
            m_sConnectionId = sConnectionId;
        }

        public NetworkConnection(string sConnectionId, NetworkType iConnectionType, string sNodeId, NetworkType iNodeType, string sIconUrl, bool bUpStream) : this(sConnectionId, sNodeId, bUpStream) {
            m_iConnectionType = iConnectionType;
            m_iNodeType = iNodeType;
            m_sIconUrl = sIconUrl;
        }

        public NetworkConnection(string sConnectionId, string sConnectionDisplayText, NetworkType iConnectionType, string sNodeId, string sNodeDisplayText, NetworkType iNodeType, string sIconUrl, bool bUpStream) : this(sConnectionId, iConnectionType, sNodeId, iNodeType, sIconUrl, bUpStream) {
            m_sConnectionDisplayText = sConnectionDisplayText;
            m_sNodeDisplayText = sNodeDisplayText;
        }

        public string NodeId {
            get { return m_sNodeId; }
        }

        public string NodeDisplayText {
            // With no display text, null or empty, the node id is returned, so node "N1" shows as
            // "N1". NetworkConnectionCollection depends on this equality to leave out its vid
            // field.
            get {
                if (m_sNodeDisplayText == null || m_sNodeDisplayText == string.Empty) {
                    return m_sNodeId;
                }
                return m_sNodeDisplayText;
            }
            set { m_sNodeDisplayText = value; }
        }

        public bool UpStream {
            get { return m_bUpStream; }
        }

        public string ConnectionId {
            get { return m_sConnectionId; }
        }

        public string ConnectionDisplayText {
            get {
                // Falls back to the connection id the same way, so an unset text equals
                // ConnectionId and the collection's script writer leaves out vm.
                if (m_sConnectionDisplayText == null || m_sConnectionDisplayText == string.Empty) {
                    return m_sConnectionId;
                }
                return m_sConnectionDisplayText;
            }
            set { m_sConnectionDisplayText = value; }
        }

        public NetworkType ConnectionType {
            get { return m_iConnectionType; }
        }

        public NetworkType NodeType {
            get { return m_iNodeType; }
        }

        public string IconUrl {
            get { return m_sIconUrl; }
        }
    }
}
