/*
 * Writes one statement that calls resetTreeNode for the given node, which clears that node's
 * children so they are reloaded.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// This tells a node to remove all the children and reload them
    /// </summary>
    public class CmdResetNode : CmdTreeCommand
    {
        string m_ParentNodeId;

        public CmdResetNode(string controlId, string parentNodeId) : base(controlId)
        {            
            m_ParentNodeId = parentNodeId;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The node id is escaped into a double-quoted literal. Both overloads write this same
            // line, looking the tree up by ControlId.
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").resetTreeNode(\"{1}\");",ControlId, JSUtils.EscapeString(m_ParentNodeId));
        }
        public override void Render(HtmlTextWriter writer, string var)
        {
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").resetTreeNode(\"{1}\");",ControlId, JSUtils.EscapeString(m_ParentNodeId));
        }
    }
}
