/*
 * Writes one statement that calls noMoreTreeNodes on a tree for the given parent node, which hides
 * that node's '+' marker.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Used to hide the '+' node
    /// </summary>
    public class CmdNoMoreTreeNodes : CmdTreeCommand
    {
        string m_ParentNodeId;

        public CmdNoMoreTreeNodes(string controlId, string parentNodeId) : base(controlId)
        {            
            m_ParentNodeId = parentNodeId;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The tree is found by ControlId and the parent id is escaped for the double-quoted
            // literal. The other overload writes the same line.
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").noMoreTreeNodes(\"{1}\");",ControlId, JSUtils.EscapeString(m_ParentNodeId));
        }
        public override void Render(HtmlTextWriter writer, string var)
        {
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").noMoreTreeNodes(\"{1}\");", ControlId, JSUtils.EscapeString(m_ParentNodeId));
        }
    }
}
