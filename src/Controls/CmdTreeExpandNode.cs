/*
 * Writes one statement that expands the given node, calling expandTreeNode on the tree found by
 * ControlId.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Expands a tree node
    /// </summary>
    public class CmdTreeExpandNode : CmdTreeCommand
    {
        string m_ExpandNodeId;

        public CmdTreeExpandNode(string controlId, string expandNodeId) : base(controlId)
        {
            m_ExpandNodeId = expandNodeId;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The node id is escaped into a double-quoted literal. The other overload writes the
            // same line.
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").expandTreeNode(\"{1}\");",ControlId, JSUtils.EscapeString(m_ExpandNodeId));
        }
        public override void Render(HtmlTextWriter writer, string var)
        {
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").expandTreeNode(\"{1}\");", ControlId, JSUtils.EscapeString(m_ExpandNodeId));
        }
    }
}
