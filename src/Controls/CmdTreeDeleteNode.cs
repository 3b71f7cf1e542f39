/*
 * Writes one statement that calls deleteNode on the tree found by ControlId to remove the node
 * with the given id.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Delete a node.
    /// </summary>
    public class CmdTreeDeleteNode : CmdTreeCommand
    {
        string m_OldNodeId;

        public CmdTreeDeleteNode(string controlId, string oldNodeId) : base(controlId)
        {
            m_OldNodeId = oldNodeId;
        }
        protected override void Render(HtmlTextWriter writer)
        {            
            // The node id is escaped into a double-quoted literal. The other overload writes the
            // same line.
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").deleteNode(\"{1}\");",ControlId, JSUtils.EscapeString(m_OldNodeId));
        }
        public override void Render(HtmlTextWriter writer, string var)
        {
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").deleteNode(\"{1}\");", ControlId, JSUtils.EscapeString(m_OldNodeId));
        }
    }
}
