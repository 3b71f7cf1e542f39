/*
 * Writes a graftNode call that moves a node under a new parent. The two overloads find the tree in
 * different ways: directly through the view, or through a script variable that a caller has
 * already set.
 */
using System.Web.UI;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// changes the parent node of a node.
    /// </summary>     
    public class CmdTreeGraftNode : CmdTreeCommand
    {
        string m_NodeId;

        string m_NewParentNodeId;

        public CmdTreeGraftNode(string controlId, string nodeId, string newParentNodeId) : base(controlId)
        {
            m_NodeId = nodeId;
            m_NewParentNodeId = newParentNodeId;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Finds the tree as an element of GetView(ViewId).document.all named by ControlId.
            // Both node ids are passed through JSUtils.Quote.
            writer.WriteLine("GetView('{3}').document.all.{0}.graftNode({1}, {2});", ControlId, JSUtils.Quote(m_NodeId), JSUtils.Quote(m_NewParentNodeId), ViewId);
        }
        public override void Render(HtmlTextWriter writer, string var)
        {
            // Uses the variable name passed in, for example temp when the batch command writes it,
            // so that variable must already hold the tree.
            writer.WriteLine("{0}.graftNode({1}, {2});",var, JSUtils.Quote(m_NodeId), JSUtils.Quote(m_NewParentNodeId));
        }
    }
}
