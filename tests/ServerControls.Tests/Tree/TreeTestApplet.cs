/*
 * Gives the tree tests two rules, each of which queues commands for the tree control TREE on Page
 * and returns only the Result of its final AddCommand call. The tests read the script these
 * commands produce.
 */
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace ServerControls.Tests.Tree
{
    /// <summary>The applet of Pages/Tree.aspx: its rules change the tree TREE through tree commands.</summary>
    public class TreeTestApplet : VisualApplet
    {
        public Result ChangeTree()
        {
            var node = new TreeNodeWeb { NodeId = "2", DisplayText = "Noise on Main Street", IconUrl = "complaint.gif" };
            node.ContextMenu.Add(new MenuCommand("Open", "OnOpen"));
            // Right 1099 guards this item, and the tests expect it to be missing from the script
            // for a user who lacks that right.
            node.ContextMenu.Add(new MenuCommand("Purge", "OnPurge") { ViewAccessId = 1099 });
            Page.AddCommand(new CmdAddTreeNode("TREE", "Complaints", node));
            Page.AddCommand(new CmdTreeReplaceNode("TREE", "1", new TreeNodeWeb { NodeId = "1", DisplayText = "Fence (closed)" }));
            Page.AddCommand(new CmdTreeDeleteNode("TREE", "3"));
            Page.AddCommand(new CmdTreeExpandNode("TREE", "Complaints"));
            // The tests expect the slash in this node id to be escaped as \/ in the script's call
            // argument.
            Page.AddCommand(new CmdTreeCollapseNode("TREE", "Permits/Open"));
            Page.AddCommand(new CmdTreeSelectNode("TREE", "2"));
            Page.AddCommand(new CmdTreeSetNodeText("TREE", "2", "Noise \"late\""));
            return Page.AddCommand(new CmdSetTreeNodeIcon("TREE", "2", "closed.gif"));
        }

        /// <summary>Adds a node without opening its parent, grafts it under another node and gives that node a new menu.</summary>
        public Result MoveNode()
        {
            // The trailing false appears in the script as addChildNode's second argument; adding a
            // node without the flag gives true there.
            Page.AddCommand(new CmdAddTreeNode("TREE", "Complaints", new TreeNodeWeb { NodeId = "4", DisplayText = "Barking dog" }, false));
            Page.AddCommand(new CmdTreeGraftNode("TREE", "4", "Permits/Open"));
            // With true, the script removes the node's existing menu items before it adds Reopen.
            return Page.AddCommand(new CmdAddTreeContextMenuCommands("TREE", "Permits/Open", true, new MenuCommand("Reopen", "OnReopen")));
        }
    }
}
