/*
 * Writes script that swaps an existing tree node for a new one. The work is handed to the new
 * node's RenderReplace, together with the tree id, the old node's id and the page's CurrentUser.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    public class CmdTreeReplaceNode : CmdTreeCommand
    {
        string m_OldNodeId;
        TreeNodeWeb m_NewTreeNode;

        public CmdTreeReplaceNode(string controlId, string oldNodeId, TreeNodeWeb newNode) : base(controlId)
        {            
            m_OldNodeId = oldNodeId;          
            m_NewTreeNode = newNode;
        }
        protected override void Render(HtmlTextWriter writer)
        {

            // Page must implement IWelririxPage or the cast throws; the current user is passed for
            // rendering.
            m_NewTreeNode.RenderReplace(writer,  ControlId, m_OldNodeId, ((IWelririxPage)Page).CurrentUser);
        }
        /// <summary>
        /// Does the same as the other overload, so Page must implement IWelririxPage here too.
        /// </summary>
        public override void Render(HtmlTextWriter writer, string var)
        {
            m_NewTreeNode.RenderReplace(writer, ControlId, m_OldNodeId, ((IWelririxPage)Page).CurrentUser);
        }
    }
}
