/*
 * Keeps an ordered list of connections in which no two share a connection id, and writes them as a
 * JavaScript object literal. Add ignores a repeat of an id to the same node and throws if that id
 * points to a different node. ToJavascript writes each row's ids, leaves out fields that match the
 * previous row, and gathers icon URLs into one shared table that rows refer to by index.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

namespace Welririx.Core.Network {
    public class NetworkConnectionCollection : IEnumerable {
        private readonly ArrayList m_oConnectionList;

        public NetworkConnectionCollection() {
            m_oConnectionList = new ArrayList();
        }

        /// <summary>
        /// A repeat with the same connection and node ids returns early, so the first instance's
        /// display texts, types and icon are kept.
        /// </summary>
        public void Add(NetworkConnection oConnection) {
            foreach (NetworkConnection oInnerConnection in m_oConnectionList) {
                if (oConnection.ConnectionId == oInnerConnection.ConnectionId) {
                    if (oConnection.NodeId != oInnerConnection.NodeId) {
                        throw new ArgumentException(String.Format("Trying to add connection \"{0}\" to \"{1}\".  Another connection with the same id exists to \"{2}\".", oConnection.ConnectionId, oConnection.NodeId, oInnerConnection.NodeId));
                    }
                    return;
                }
            }

            m_oConnectionList.Add(oConnection);
        }

        public IEnumerator GetEnumerator() {
            return m_oConnectionList.GetEnumerator();
        }

        public string ToJavascript(string sOriginatingNodeId) {
            var oSb = new StringBuilder();
            var oIconSb = new StringBuilder();

            oSb.Append("{");
            /* node id */
            oSb.AppendFormat("parentId:{0}", Welririx.UI.Web.Controls.JSUtils.Quote(sOriginatingNodeId));
            oSb.Append(",");
            oSb.Append("addList:[");

            // Maps each icon URL to its index in iconUrls; index 0 is the empty string, used by
            // rows with no icon.
            var oIconSet = new HybridDictionary();
            oIconSet.Add("", 0);
            oIconSb.Append("\"\"");

            // These hold the previous row's values, so up, mt, nt and ic are written only on a
            // change. A first row that is not upstream and has both types NotSet writes none of
            // up, mt or nt. The icon starts at -1, so the first row always writes ic.
            bool bUpstream = false;
            int iIcon = -1;
            NetworkType eNetworkType = NetworkType.NotSet;
            NetworkType eNodeType = NetworkType.NotSet;
            bool bDoneOne = false;

            /* main data */
            foreach (NetworkConnection oConnection in m_oConnectionList) {
                if (bDoneOne) {
                    oSb.Append(",");
                } else {
                    bDoneOne = true;
                }
                
                oSb.Append("{");
                oSb.AppendFormat("id:{0},", Welririx.UI.Web.Controls.JSUtils.Quote(oConnection.NodeId));
                oSb.AppendFormat("m:{0},", Welririx.UI.Web.Controls.JSUtils.Quote(oConnection.ConnectionId));

                if (oConnection.UpStream != bUpstream) {
                    oSb.AppendFormat("up:\"{0}\",", oConnection.UpStream ? "Y" : "N");
                }

                if (oConnection.ConnectionType != eNetworkType) {
                    oSb.AppendFormat("mt:\"{0}\",", oConnection.ConnectionType);
                }

                if (oConnection.NodeType != eNodeType) {
                    oSb.AppendFormat("nt:\"{0}\",", oConnection.NodeType);
                }

                if (oConnection.ConnectionDisplayText != oConnection.ConnectionId) {
                    oSb.AppendFormat("vm:{0},", Welririx.UI.Web.Controls.JSUtils.Quote(oConnection.ConnectionDisplayText));
                }

                if (oConnection.NodeDisplayText != oConnection.NodeId) {
                    oSb.AppendFormat("vid:{0},", Welririx.UI.Web.Controls.JSUtils.Quote(oConnection.NodeDisplayText));
                }

                int iIconId = 0;
                string sIcon = oConnection.IconUrl;

                if (sIcon != null && sIcon != string.Empty) {
                    if (oIconSet.Contains(sIcon)) {
                        iIconId = (int) oIconSet[sIcon];
                    }
                    else {
                        // A new URL gets the next index: icons "a.png", "b.png", "a.png" give rows
                        // ic 1, 2, 1 and iconUrls ["","a.png","b.png"].
                        iIconId = oIconSet.Count;
                        oIconSb.Append(",");
                        oIconSb.Append(Welririx.UI.Web.Controls.JSUtils.Quote(sIcon));
                        oIconSet[sIcon] = iIconId;
                    }
                }

                // A row without an icon has icon 0, written when the row before it had another.
                if (iIconId != iIcon) {
                    oSb.AppendFormat("ic:{0},", iIconId.ToString());
                }

                bUpstream = oConnection.UpStream;
                eNetworkType = oConnection.ConnectionType;
                eNodeType = oConnection.NodeType;
                iIcon = iIconId;

                // Every field above ends in a comma and id is always written, so exactly one
                // trailing comma is dropped before the row closes.
                oSb.Length -= 1; //remove comma
                oSb.Append("}");
            }

            oSb.Append("]");
            oSb.Append(",");
            oSb.AppendFormat("iconUrls:[{0}]", oIconSb.ToString());

            oSb.Append("}");
            return oSb.ToString();
        }
    }
}
