/*
 * Writes one statement that calls setTreeNodeIcon to change the image of one tree node, given the
 * node id and an image id.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Changes the image (highlights) a tree node
    /// </summary>  
    public class CmdSetTreeNodeIcon : CmdTreeCommand
    {
        string m_NodeId;
        string m_ImageId;

        public CmdSetTreeNodeIcon(string controlId, string nodeId, string imageId) : base(controlId)
        {
            m_NodeId = nodeId;
            m_ImageId = imageId;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // A null image id is sent as an empty string. Both ids are escaped for their
            // double-quoted literals, and the other overload writes the same line.
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").setTreeNodeIcon(\"{1}\", \"{2}\");",ControlId, JSUtils.EscapeString(m_NodeId), JSUtils.EscapeString(m_ImageId ?? string.Empty));
        }
        public override void Render(HtmlTextWriter writer, string var)
        {
            writer.Write("cview.getControl(\"{0}\", \"ipsTree\").setTreeNodeIcon(\"{1}\", \"{2}\");",ControlId, JSUtils.EscapeString(m_NodeId), JSUtils.EscapeString(m_ImageId ?? string.Empty));
        }
    }
}
