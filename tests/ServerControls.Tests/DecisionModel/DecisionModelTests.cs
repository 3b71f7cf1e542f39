/*
 * Tests the decision-model control and its commands on a signed-in AgencySite that the class
 * fixture shares across tests. Rendering leaves the control's element holding only an empty
 * RootChildren, while the tree under RootNodeId goes into the client bag as nested parentId/nodes
 * text. Each command renders as one call on the control's client alias.
 */
using System.IO;
using System.Web.UI;
using ServerControls.Tests.Agency;
using ServerControls.Tests.AssetManagement;
using Welririx.Core.DecisionModel;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ServerControls.Tests.DecisionModel
{
    public class DecisionModelTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public DecisionModelTests(AgencySite site)
        {
            m_Site = site;
        }

        [Fact]
        public void Renders_the_tree_under_its_root_in_the_control_bag()
        {
            string output = SignedIn.In(m_Site, () =>
            {
                var model = new Welririx.UI.Web.Controls.DecisionModel { ID = "dm", RootNodeId = 1, RootNodeDisplayText = "Pavement" };
                var cracked = new DecisionModelNode(2, "Cracked \"alligator\"");
                cracked.Children.Add(new DecisionModelNode(4, "Overlay"));
                model.RootChildren.Add(cracked);
                model.RootChildren.Add(new DecisionModelNode(3, "Sound"));
                return SignedIn.Render(model);
            });

            // Carriage returns, newlines and tabs are removed first, so the check does not depend
            // on how the markup is indented.
            Assert.Contains("<div id=\"dm\"><RootChildren></RootChildren></div>", output.Replace("\r", "").Replace("\n", "").Replace("\t", ""));
            Assert.Contains("type: 'ipsDecisionModel'", output);
            Assert.Contains("'rootNodeDisplayText': \"Pavement\"", output);
            // The tree sits in the bag as a quoted string, so it is escaped twice. A node text's
            // own quotes become \" and the quotes inside that text become \\\", as the "alligator"
            // node shows.
            Assert.Contains("{parentId:1,nodes:[{id:2,text:\\\"Cracked \\\\\\\"alligator\\\\\\\"\\\",nodes:[{id:4,text:\\\"Overlay\\\"}]},{id:3,text:\\\"Sound\\\"}]}", output);
        }

        [Fact]
        public void Commands_edit_the_tree_through_the_controls_client_alias()
        {
            string output = SignedIn.In(m_Site, () =>
            {
                var page = SignedIn.Page();
                var added = new DecisionModelNode(5, "Mill and fill");
                added.Children.Add(new DecisionModelNode(6, "Two inches"));
                // Node 5 is added under parent 2 at index 0. In a command the tree is written as a
                // plain object, not as the escaped string the bag holds.
                page.AddCommand(new CmdDecisionModelAddNode("dm", 2, added, 0));
                page.AddCommand(new CmdDecisionModelEditNode("dm", 3, "Sound surface"));
                // The arguments come out in the order given: node 4, new parent 3, index 1.
                page.AddCommand(new CmdDecisionModelMoveNode("dm", 4, 3, 1));
                page.AddCommand(new CmdDecisionModelDeleteNode("dm", 2));
                page.AddCommand(new CmdDecisionModelSearchResults("dm", new[] { 3, 6 }));
                var writer = new StringWriter();
                // Only the page's queued commands are rendered, so the output is just their
                // script.
                page.Commands.RenderContent(new HtmlTextWriter(writer));
                return writer.ToString();
            });

            Assert.Contains(".addNodes({parentId:2,nodes:[{id:5,text:\"Mill and fill\",nodes:[{id:6,text:\"Two inches\"}]}]},0);", output);
            Assert.Contains(".editNode(3, \"Sound surface\");", output);
            Assert.Contains(".moveNode(4, 3, 1);", output);
            Assert.Contains(".deleteNode(2);", output);
            Assert.Contains(".setSearchResults([3,6]);", output);
        }
    }
}
