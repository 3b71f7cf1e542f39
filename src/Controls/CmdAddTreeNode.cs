using System;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Command to add a tree node to the specified TreeControl.
    /// How it works: <p> You must specify a parent ID and a new child ID.  
    /// The Parent ID could be a pre-existing node, or it could be a new node.
    /// Use the child ID to add any future options that may utilize this node (for
    /// example, right mouse click context menus, etc.) 
    /// </p>
    /// </summary>
    public class CmdAddTreeNode : CmdTreeCommand
    {
        string m_ParentNodeId;
        TreeNodeWeb m_TreeNode;

        /// <summary>
        /// Reads and writes the wrapped node's tooltip, so setting it before the node exists
        /// throws.
        /// </summary>
        public override string ToolTip
        {
            get { return m_TreeNode.ToolTip; }
            set { m_TreeNode.ToolTip = value; }
        }

        [Obsolete("Consider using CmdAddTreeNode (string, string, TreeNodeWeb) instead")]
        public CmdAddTreeNode(string controlId, string parentNodeId, string childNodeId, string text, string imageUrl) : this(controlId, parentNodeId, childNodeId, text, false, imageUrl)
        {            
        }

        [Obsolete("Consider using CmdAddTreeNode (string, string, TreeNodeWeb) instead")]
        public CmdAddTreeNode(string controlId, string parentNodeId, string childNodeId, string text, bool hasCheckBox, string imageUrl) : this(controlId, parentNodeId, childNodeId, text, hasCheckBox, imageUrl, TreeCheckedState.NoChange)
        {
        }

        [Obsolete("Consider using CmdAddTreeNode (string, string, TreeNodeWeb) instead")]
        public CmdAddTreeNode(string controlId, string parentNodeId, string childNodeId, string text) : this(controlId, parentNodeId, childNodeId, text, false, "")
        {
        }

        [Obsolete("Consider using CmdAddTreeNode (string, string, TreeNodeWeb) instead")]
        public CmdAddTreeNode(string controlId, string parentNodeId, string childNodeId, string text, bool hasCheckBox) : this(controlId, parentNodeId, childNodeId, text, hasCheckBox, "")
        {
        }

        [Obsolete("Consider using CmdAddTreeNode (string, string, TreeNodeWeb) instead")]
        public CmdAddTreeNode(string controlId, string parentNodeId, string childNodeId, string text, bool hasCheckBox, TreeCheckedState state) : this(controlId, parentNodeId, childNodeId, text, hasCheckBox, "", state)
        {
        }
        /// <summary>
        /// Parents are expanded unless the four-argument TreeNodeWeb constructor says otherwise.
        /// </summary>
        private bool m_ExpandParent = true;

        /// <summary>
        /// All obsolete overloads end here and build a TreeNodeWeb from the loose values; shorter
        /// overloads default to no checkbox, no icon and the NoChange checked state.
        /// </summary>
        [Obsolete("Consider using CmdAddTreeNode (string, string, TreeNodeWeb) instead")]
        public CmdAddTreeNode(string controlId, string parentNodeId, string childNodeId, string text, bool hasCheckBox, string imageUrl, TreeCheckedState state) : base(controlId)
        {
            m_ParentNodeId = parentNodeId;
            m_TreeNode=new TreeNodeWeb();
            m_TreeNode.NodeId = childNodeId;
            m_TreeNode.DisplayText = text;
            m_TreeNode.HasCheckBox = hasCheckBox;
            m_TreeNode.IconUrl = imageUrl;
            m_TreeNode.CheckedState = state;
        }

        public CmdAddTreeNode(string controlId, string parentNodeId, TreeNodeWeb childNode) : base(controlId)
        {
            m_ParentNodeId = parentNodeId;
            m_TreeNode = childNode;
        }

        public CmdAddTreeNode(string controlId, string parentNodeId, TreeNodeWeb childNode, bool expandParent) : this(controlId, parentNodeId, childNode)
        {
            m_ExpandParent = expandParent;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Page must implement IWelririxPage; the node renders itself so its menus can refer to
            // the shared cache.
            m_TreeNode.RenderAdd(writer, ControlId, m_ParentNodeId, m_ExpandParent, ((IWelririxPage)Page).CurrentUser);
        }
        public override void Render(HtmlTextWriter writer, string var)
        {
            m_TreeNode.RenderAdd(writer, ControlId, m_ParentNodeId, m_ExpandParent, ((IWelririxPage)Page).CurrentUser);
        }
        /// <summary>
        /// Passes the shared cache to the node so menus added through CmdMultipleTreeCommands are
        /// declared once up front.
        /// </summary>
        public override void UseMenuCommandCache(MenuCommandCache cache)
        {
            m_TreeNode.UseMenuCommandCache(cache);
        }
    }
    public class CmdAddRootTreeNode: CmdAddTreeNode
    {
        /// <summary>
        /// The parent id is the literal "Root".
        /// </summary>
        public CmdAddRootTreeNode(string controlId,TreeNodeWeb childNode) : base(controlId,"Root",childNode)
        {
        }
    }
}
