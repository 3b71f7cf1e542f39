/*
 * Checks both the tree that Tree.aspx serves and the JavaScript that the applet's tree rules
 * produce, by searching the returned text for exact substrings. The xUnit class fixture shares one
 * AgencySite among all tests of the class. The markup test reads the tree's data through
 * TestPages.Bag. Each rule test first gets an id from Open.aspx for the applet's moniker, then
 * runs one rule against a named view.
 */
using ServerControls.Tests.Agency;
using ServerControls.Tests.Controls;
using Xunit;

namespace ServerControls.Tests.Tree
{
    /// <summary>
    /// The tree of Pages/Tree.aspx as the site serves it, and the tree commands of its applet's rules, answered as the
    /// browser's rules are.
    /// </summary>
    public class TreeTests : IClassFixture<AgencySite>
    {
        /// <summary>
        /// Full type name of TreeTestApplet, used as the moniker both when opening the page and
        /// when running its rules.
        /// </summary>
        private const string Applet = "ServerControls.Tests.Tree.TreeTestApplet";
        private readonly AgencySite m_Site;

        public TreeTests(AgencySite site)
        {
            m_Site = site;
        }

        [Fact]
        public void A_tree_sends_its_nodes_and_the_context_menus_the_user_may_use()
        {
            string html = TestPages.Open(m_Site, "Tree.aspx", "", Applet);
            string tree = TestPages.Bag(html, "TREE");

            Assert.Contains("<div class=\"inforScrollableArea\">", html);
            // The substrings must match exactly, so any change in the property order, quoting or
            // spacing of the serialized tree fails these checks.
            Assert.Contains("'min-WIDTH': \"200px\",'min-HEIGHT': \"300px\",'top': \"20px\",'left': \"10px\",", tree);
            Assert.Contains("'HasCheckboxes': true,'OnClickRuleId': \"OnNodeClick\",'OnNeedsChildrenRuleId': \"OnNodeChildren\",", tree);
            Assert.Contains("'json_data': {'data': [{'data': {'title': \"Records\",'attr': {'id': \"Root\",'title': \"\"},'icon': \"none\"},", tree);
            // In the served tree data, node ids appear unescaped, as "Permits/Open", whereas the
            // rule scripts escape the slash.
            Assert.Contains("'children': [{'data': {'title': \"Open permits\",'attr': {'id': \"Permits/Open\",'title': \"Permits still open\"},'icon': \"permit.gif\"},'three': false,'state': \"\",'HasCheckbox': true,'InitiallyExpanded': true,'MightHaveChildren': true,'CheckedState': \"Checked\",'children': [{'data': {'title': \"Fence at 12 Oak Street\"", tree);
            Assert.Contains("{'data': {'title': \"Complaints\",'attr': {'id': \"Complaints\"", tree);
            // The tree's and the root's menu; the purge needs right 1099, which the clerk does not hold.
            Assert.Contains("'contextItems': [{'nodeId': \"Root\",'menu': [{'disp': \"Refresh\",'js': \"\",'rule': \"OnRefresh\",'monk': \"\",'item': \"\",'visible': true,'cmdId': \"\",'validates': false}," +
                "{'disp': \"New record\",'js': \"\",'rule': \"OnNew\",", tree);
            Assert.Contains("{'children': [{'nodeId': \"Permits/Open\",'menu': [{'disp': \"Close all\",'js': \"\",'rule': \"OnCloseAll\",'monk': \"\",'item': \"permits\",", tree);
            // This is checked over the whole tree data, so no node may carry the item.
            Assert.DoesNotContain("Purge", tree);
        }

        [Fact]
        public void A_rules_tree_commands_are_answered_as_calls_on_the_tree_of_its_view()
        {
            string apid = m_Site.Get("Open.aspx", "monk=" + Applet);
            string script = TestPages.Rule(m_Site, Applet, apid, "ChangeTree", "VID_7");

            // The script first binds cview to the view whose id was passed, VID_7, and the calls
            // checked below go through it.
            Assert.Contains("var cview=GetView('VID_7'); var c0 = ", script);
            // A node added without the flag is expected with true as the second argument. A node
            // without a tooltip gets an empty title, no checkbox and the check state NoChange.
            Assert.Contains("cview.getControl(\"TREE\", \"ipsTree\").addChildNode({'id': \"Complaints\"}, true, {'data': {'title': \"Noise on Main Street\",'attr': {'id': \"2\",'title': \"\"},'icon': \"complaint.gif\"}," +
                "'three': false,'state': \"\",'HasCheckbox': false,'InitiallyExpanded': true,'MightHaveChildren': true,'CheckedState': \"NoChange\"}, [{'nodeId': \"2\",'menu': [{'disp': \"Open\",", script);
            // This matches Purge only as the closing item of the node's menu, so it fails only if
            // the item is sent in that position.
            Assert.DoesNotContain("'disp': \"Purge\",'js': \"\",'rule': \"OnPurge\",'monk': \"\",'item': \"\",'visible': true,'cmdId': \"\",'validates': false}]}]", script);
            Assert.Contains("cview.getControl(\"TREE\", \"ipsTree\").replaceChildNode(\"1\", {'data': {'title': \"Fence (closed)\"", script);
            Assert.Contains("cview.getControl(\"TREE\", \"ipsTree\").deleteNode(\"3\");", script);
            Assert.Contains("cview.getControl(\"TREE\", \"ipsTree\").expandTreeNode(\"Complaints\");", script);
            // Inside the JavaScript string, the slash is escaped as \/.
            Assert.Contains("cview.getControl(\"TREE\", \"ipsTree\").collapseTreeNode(\"Permits\\/Open\");", script);
            Assert.Contains("cview.getControl(\"TREE\", \"ipsTree\").selectTreeNode(\"2\");", script);
            Assert.Contains("cview.getControl(\"TREE\", \"ipsTree\").setTreeNodeText(\"2\", \"Noise \\\"late\\\"\");", script);
            Assert.Contains("cview.getControl(\"TREE\", \"ipsTree\").setTreeNodeIcon(\"2\", \"closed.gif\");", script);
        }

        [Fact]
        public void A_node_added_closed_keeps_its_parent_closed_and_grafts_and_menus_go_to_the_node_the_tree_knows()
        {
            string apid = m_Site.Get("Open.aspx", "monk=" + Applet);
            string script = TestPages.Rule(m_Site, Applet, apid, "MoveNode", "VID_8");

            // This is the same call as in the previous test, but with the flag false, which is
            // expected as addChildNode's second argument.
            Assert.Contains(".addChildNode({'id': \"Complaints\"}, false, {'data': {'title': \"Barking dog\"", script);
            Assert.Contains("var temp = cview.getControl(\"TREE\", \"ipsTree\");", script);
            Assert.Contains("temp.graftNode(\"4\", \"Permits\\/Open\");", script);
            // The graft call relies on temp, so its declaration must come first; the script text
            // serves as the failure message.
            Assert.True(script.IndexOf("var temp = ") < script.IndexOf("temp.graftNode"), script);
            // Replacing a menu takes two calls, a remove-all followed by an add, in that order.
            // The menu's own nodeId keeps the unescaped slash.
            Assert.Contains("cview.getControl(\"TREE\", \"ipsTree\").removeAllContextMenuItems(\"Permits\\/Open\");" +
                "cview.getControl(\"TREE\", \"ipsTree\").addContextMenuItems(\"Permits\\/Open\", [{'nodeId': \"Permits/Open\",'menu': [{'disp': \"Reopen\"", script);
        }
    }
}
