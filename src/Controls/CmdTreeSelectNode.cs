/*
 * Writes one statement that calls selectTreeNode on the tree found by ControlId to select the
 * given node.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Selects a particular node
    /// </summary>
    public class CmdTreeSelectNode : CmdTreeCommand
    {
        string m_SetFocusNodeId;

        public CmdTreeSelectNode(string controlId, string setFocusNodeId) : base(controlId)
        {
            m_SetFocusNodeId = setFocusNodeId;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The node id is escaped into a double-quoted literal. The other overload writes the
            // same line.
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").selectTreeNode(\"{1}\");",ControlId, JSUtils.EscapeString(m_SetFocusNodeId));
        }
        public override void Render(HtmlTextWriter writer, string var)
        {
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").selectTreeNode(\"{1}\");", ControlId, JSUtils.EscapeString(m_SetFocusNodeId));
        }
    }
}
