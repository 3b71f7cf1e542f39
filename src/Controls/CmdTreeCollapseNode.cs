/*
 * Writes one statement that collapses the given node of the tree, calling collapseTreeNode on the
 * tree found by ControlId.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Collapses a tree node
    /// </summary>
    public class CmdTreeCollapseNode : CmdTreeCommand
    {
        string m_CollapseNodeId;

        public CmdTreeCollapseNode(string controlId, string collapseNodeId) : base(controlId)
        {
            m_CollapseNodeId = collapseNodeId;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The node id is escaped into a double-quoted literal. The other overload writes the
            // same line.
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").collapseTreeNode(\"{1}\");",ControlId, JSUtils.EscapeString(m_CollapseNodeId));
        }

        public override void Render(HtmlTextWriter writer, string var)
        {
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").collapseTreeNode(\"{1}\");", ControlId, JSUtils.EscapeString(m_CollapseNodeId));
        }
    }
}
