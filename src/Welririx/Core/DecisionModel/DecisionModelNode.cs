using System.Collections;
using System.Text;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.DecisionModel
{
    /// <summary>A node of a decision model tree: its id, its text and the nodes under it.</summary>
    public class DecisionModelNode
    {
        private readonly DecisionModelNodeCollection m_oChildren = new DecisionModelNodeCollection();

        public DecisionModelNode(int iNodeId, string sDisplayText)
        {
            NodeId = iNodeId;
            DisplayText = sDisplayText;
        }

        public int NodeId { get; private set; }
        public string DisplayText { get; set; }

        public DecisionModelNodeCollection Children
        {
            get { return m_oChildren; }
        }
    }

    /// <summary>The nodes under one node, in order.</summary>
    public class DecisionModelNodeCollection : IEnumerable
    {
        private readonly ArrayList m_oNodes = new ArrayList();

        public void Add(DecisionModelNode oNode)
        {
            m_oNodes.Add(oNode);
        }

        public int Count
        {
            get { return m_oNodes.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_oNodes.GetEnumerator();
        }

        /// <summary>
        /// A script object literal of the nodes under the parent, with their subtrees:
        /// {parentId:1,nodes:[{id:2,text:"A",nodes:[...]},...]}; a node without children has no nodes.
        /// </summary>
        public string ToJavascript(int iParentNodeId)
        {
            var oSb = new StringBuilder();
            oSb.AppendFormat("{{parentId:{0},nodes:", iParentNodeId);
            AppendNodes(oSb);
            oSb.Append("}");
            return oSb.ToString();
        }

        private void AppendNodes(StringBuilder oSb)
        {
            oSb.Append("[");
            for (int i = 0; i < m_oNodes.Count; i++)
            {
                var oNode = (DecisionModelNode)m_oNodes[i];
                if (i > 0) oSb.Append(",");
                oSb.AppendFormat("{{id:{0},text:{1}", oNode.NodeId, JSUtils.Quote(oNode.DisplayText));
                if (oNode.Children.Count > 0)
                {
                    oSb.Append(",nodes:");
                    oNode.Children.AppendNodes(oSb);
                }
                oSb.Append("}");
            }
            oSb.Append("]");
        }
    }
}
