/*
 * Writes one statement that calls setTreeNodeText to change the text shown for a tree node,
 * passing the node id and the new text.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{    
    /// <summary>
    /// Tells a node to change it's textual description
    /// </summary>
    public class CmdTreeSetNodeText : CmdTreeCommand
    {
        string m_TargetNodeId;
        string m_NodeText;

        public CmdTreeSetNodeText(string controlId, string targetNodeId, string nodeText) : base(controlId)
        {            
            m_TargetNodeId = targetNodeId;
            m_NodeText = nodeText;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Both values are escaped into double-quoted literals. Unlike the message and icon
            // commands, a null text is not replaced with an empty string here.
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").setTreeNodeText(\"{1}\", \"{2}\");",ControlId, JSUtils.EscapeString(m_TargetNodeId), JSUtils.EscapeString(m_NodeText));            
        }
        public override void Render(HtmlTextWriter writer, string var)
        {
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").setTreeNodeText(\"{1}\", \"{2}\");", ControlId, JSUtils.EscapeString(m_TargetNodeId), JSUtils.EscapeString(m_NodeText));            
        }
    }
}
