using System.Web.UI;

namespace Welririx.UI.Web.Controls
{    /// <summary>
    /// This tells a node to remove all the children and it's children and reload them
    /// This is very usefull when a node may have changes that are not know (ie a higher
    /// level node also needs to be updated)
    /// </summary>
    public class CmdResetNodeAndSiblings : CmdTreeCommand
    {
        string m_ParentNodeId;

        public CmdResetNodeAndSiblings(string controlId, string parentNodeId) : base(controlId)
        {            
            m_ParentNodeId = parentNodeId;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Unlike CmdResetNode, this resets starting from the parent side via resetTreeParent;
            // both overloads match.
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").resetTreeParent(\"{1}\");",ControlId, JSUtils.EscapeString(m_ParentNodeId));
        }
        public override void Render(HtmlTextWriter writer, string var)
        {
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").resetTreeParent(\"{1}\");",ControlId, JSUtils.EscapeString(m_ParentNodeId));
        }
    }
}
