/*
 * Writes one statement that calls setFocusNode on the tree found by ControlId to move focus to the
 * given node.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Sets the focus on a tree node
    /// </summary>
    public class CmdTreeSetFocusNode : CmdTreeCommand
    {
        string m_SetFocusNodeId;

        public CmdTreeSetFocusNode(string controlId, string setFocusNodeId) : base(controlId)
        {
            m_SetFocusNodeId = setFocusNodeId;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The node id is escaped into a double-quoted literal. The other overload writes the
            // same line.
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").setFocusNode(\"{1}\");",ControlId, JSUtils.EscapeString(m_SetFocusNodeId));
        }
        public override void Render(HtmlTextWriter writer, string var)
        {
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").setFocusNode(\"{1}\");",ControlId, JSUtils.EscapeString(m_SetFocusNodeId));
        }
    }
}
