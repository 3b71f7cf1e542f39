/*
 * Tests the network browser at three levels. First the rendered control and its client options,
 * then the populate command that turns connections into an addNodes script call, then the
 * connection collection's compact encoding and the mains list unescaping. The encoding writes each
 * connection against the one before it, so a field such as the main or node type, the names, the
 * flag or the icon appears only when it changes. Icons are written as an index into a shared
 * iconUrls list whose first slot is empty.
 */
using System;
using ServerControls.Tests.Agency;
using ServerControls.Tests.AssetManagement;
using ServerControls.Tests.Commands;
using Welririx.Core.Network;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ServerControls.Tests.Network
{
    /// <summary>The network browser control, the command that adds connections to it, and the mains lists its rules get.</summary>
    public class NetworkBrowserTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public NetworkBrowserTests(AgencySite site)
        {
            m_Site = site;
        }

        [Fact]
        public void The_browser_renders_its_root_node_and_rules_and_a_command_adds_the_connections_of_a_node()
        {
            // The control is built and rendered inside the callback given to SignedIn.In, and the
            // markup that callback returns is what the assertions search. Only TOP is set on the
            // style, so 'left' comes out as 0px, and the zoom rule was never set, so its key is
            // absent.
            string html = SignedIn.In(m_Site, () =>
            {
                var browser = new NetworkBrowser { ID = "Sewers", OriginalNodeId = "MH-1", OriginalNodeType = NetworkType.Sewer, OnNeedsMoreDataRule = "MoreNodes" };
                browser.Style["TOP"] = "40px";
                return SignedIn.Render(browser);
            });
            Assert.Contains("<div id=\"Sewers\">", html);
            Assert.Contains("type: 'ipsNetworkBrowser'", html);
            Assert.Contains("'rootNodeId': \"MH-1\"", html);
            Assert.Contains("'rootNodeType': \"Sewer\"", html);
            Assert.Contains("'top': \"40px\"", html);
            Assert.Contains("'left': \"0px\"", html);
            Assert.Contains("'needsMoreDataRule': \"MoreNodes\"", html);
            Assert.DoesNotContain("zoomNodeRule", html);

            string script = SignedIn.In(m_Site, () => CommandTests.Script(page =>
            {
                var populate = new CmdNetworkViewerPopulate("Sewers", "MH-1");
                // M-1 comes first, so everything is written: its types, both names (with the inner
                // quotes escaped) and mh.png as ic:1. M-2 repeats the types and the icon and
                // differs only in its true flag, written up:"Y". M-3 switches to Storm and
                // outfall.png (ic:2) but keeps the true flag, so it has no up.
                populate.Items.Add(new NetworkConnection("M-1", "Main 1", NetworkType.Sewer, "MH-2", "Manhole \"2\"", NetworkType.Sewer, "mh.png", false));
                populate.Items.Add(new NetworkConnection("M-2", NetworkType.Sewer, "MH-3", NetworkType.Sewer, "mh.png", true));
                populate.Items.Add(new NetworkConnection("M-3", NetworkType.Storm, "OUT-1", NetworkType.Storm, "outfall.png", true));
                page.AddCommand(populate);
            }));
            Assert.Contains("cview.getControl(\"Sewers\", \"ipsNetworkBrowser\").addNodes({parentId:\"MH-1\",addList:[" +
                            "{id:\"MH-2\",m:\"M-1\",mt:\"Sewer\",nt:\"Sewer\",vm:\"Main 1\",vid:\"Manhole \\\"2\\\"\",ic:1}," +
                            "{id:\"MH-3\",m:\"M-2\",up:\"Y\"}," +
                            "{id:\"OUT-1\",m:\"M-3\",mt:\"Storm\",nt:\"Storm\",ic:2}],iconUrls:[\"\",\"mh.png\",\"outfall.png\"]});", script);
        }

        [Fact]
        public void Each_connection_lists_only_what_differs_from_the_one_before_it_so_a_node_without_an_icon_says_so()
        {
            var connections = new NetworkConnectionCollection();
            connections.Add(new NetworkConnection("M-1", NetworkType.Water, "V-1", NetworkType.Water, "valve.png", false));
            connections.Add(new NetworkConnection("M-2", NetworkType.Water, "H-1", NetworkType.Water, null, false));
            // The same main to the same node adds no third entry, as the expected list shows,
            // while the same main to another node throws below.
            connections.Add(new NetworkConnection("M-2", "H-1", false));

            // H-1's null icon differs from valve.png, so it is written as ic:0, the empty first
            // slot of iconUrls.
            Assert.Equal("{parentId:\"V-0\",addList:[{id:\"V-1\",m:\"M-1\",mt:\"Water\",nt:\"Water\",ic:1},{id:\"H-1\",m:\"M-2\",ic:0}],iconUrls:[\"\",\"valve.png\"]}",
                connections.ToJavascript("V-0"));
            Assert.Throws<ArgumentException>(() => connections.Add(new NetworkConnection("M-2", "H-9", false)));
        }

        [Fact]
        public void A_mains_list_is_split_at_its_commas_and_its_escapes_undone()
        {
            // A backtick escapes what follows: `' stands for a comma and `` for a backtick. So
            // M``'4 becomes M`'4, and only bare commas split the list.
            Assert.Equal(new[] { "M-1", "M,2", "M`3", "M`'4" }, NetworkUtilities.UnescapeMainsList("M-1,M`'2,M``3,M``'4"));
        }
    }
}
