/*
 * Writes two script lines that look up a tree node by id and set a message on it. The first line
 * declares node and the second uses it, so they must stay in this order.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Sets a message on a tree node
    /// </summary>  
    public class CmdTreeSetNodeMessage : CmdTreeCommand
    {
        string m_NodeId;
        string m_Message = "";
        public CmdTreeSetNodeMessage(string controlId, string nodeId, string message) : base(controlId)
        {
            m_NodeId = nodeId;
            m_Message = message;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Finds the tree through GetView(ViewId).document.all by ControlId. The node id goes
            // through JSUtils.Quote.
            writer.WriteLine("var node=GetView('{2}').document.all.{0}.lookups.lookup({1});", ControlId, JSUtils.Quote(m_NodeId), ViewId);
            writer.WriteLine("GetView('{1}').document.all.{0}.SetNodeMessage(node,\"{2}\")", ControlId, ViewId, JSUtils.EscapeString(m_Message ?? string.Empty));
        }
        public override void Render(HtmlTextWriter writer, string var)
        {
            // Uses the variable that already holds the tree, and a null message is sent as an
            // empty string, as in the other overload.
            writer.WriteLine("var node={0}.lookups.lookup({1});", var, JSUtils.Quote(m_NodeId));
            writer.WriteLine("{0}.SetNodeMessage(node,\"{1}\")",var ,JSUtils.EscapeString(m_Message ?? string.Empty));
        }
    }
}
