using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ServerControls.Tests.Agency;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ServerControls.Tests.Applets
{
    /// <summary>
    /// A parent view of the tests: it adds the start's record viewer as its child (AddRecord), or a contained applet
    /// into a container (Contain), and tells the browser its children (Children).
    /// </summary>
    public class ParentTestApplet : VisualApplet
    {
        protected override string PageUrl { get { return "Record.aspx"; } }

        public Result AddRecord(int key)
        {
            string id = null;
            Result result = AddChildApplet(RecordMonk, ref id, null, null, key);
            return result.HasFailed ? result : Children();
        }

        public Result Contain(string container)
        {
            Result result = AddChildAppletEx(null, typeof(ContainedTestApplet).FullName, container, null);
            return result.HasFailed ? result : Children();
        }

        /// <summary>What the posted form gave: control values, the view's width, the clean flag, a child's record.</summary>
        public Result Show(string child)
        {
            string bind = "[" + child + "," + RecordMonk + "]Record.";
            return Page.AddCommand(new CmdRenderScript(string.Format("show('{0}','{1}','{2}','{3}',{4},{5},'{6}','{7}','{8}');",
                ControlValues["Tabs"], ControlValues["NAME"], ControlValues["STATUS!"], ControlValues["Photo"],
                Page.ViewWidth, IsClean,
                GetComponentProperty(bind + "NAME"), GetComponentProperty(bind + "STATUS"), GetComponentProperty(bind + "AMOUNT"))));
        }

        public Result Children()
        {
            return Page.AddCommand(new CmdRenderScript("children([" + string.Join(",", ChildDelegates.Cast<VisualDelegate>().Select(d => "'" + d.AppletID + "'")) + "]);"));
        }

        internal const string RecordMonk = "Welririx.Start.RecordApplet";
    }

    /// <summary>A contained applet without a page of its own.</summary>
    public class ContainedTestApplet : ContainedVisualApplet
    {
    }

    /// <summary>
    /// Applets from the browser's rules (CBlock.aspx) and pages: their state in the session between requests,
    /// from creation through restoring to clean-up, of a view and of its children.
    /// </summary>
    public class AppletStateTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public AppletStateTests(AgencySite site)
        {
            m_Site = site;
        }

        internal static string Rule(AgencySite site, string monk, string apid, string method, string vid, string data, string args)
        {
            var form = new Dictionary<string, string> { { "monk", monk }, { "apid", apid }, { "method", method }, { "vid", vid }, { "data", data }, { "args", args } };
            return site.Post("CBlock.aspx", "application/x-www-form-urlencoded",
                string.Join("&", form.Where(p => p.Value != null).Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value))));
        }

        private static string Key(int key)
        {
            return "<PARAM val='" + key + "' type='System.Int32'/>";
        }

        /// <summary>The applet id of the view that the rule's answer loads.</summary>
        internal static string Loaded(string script, string monk)
        {
            Match view = Regex.Match(script, @"loadView\(""[^""]*"",""" + Regex.Escape(monk) + @""",""([^""]+)""");
            Assert.True(view.Success, script);
            return view.Groups[1].Value;
        }

        private string RecordPage(string apid, string vid)
        {
            return m_Site.Get("Record.aspx", "monk=" + ParentTestApplet.RecordMonk + "&apid=" + Uri.EscapeDataString(apid) + "&vid=" + vid);
        }

        private static string[] Children(string script)
        {
            Match children = Regex.Match(script, @"children\(\[([^\]]*)\]\);");
            Assert.True(children.Success, script);
            return children.Groups[1].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => id.Trim('\'')).ToArray();
        }

        [Fact]
        public void A_view_applet_keeps_its_state_in_the_session_until_its_last_view_cleans_it_up()
        {
            string apid = Loaded(Rule(m_Site, ParentTestApplet.RecordMonk, null, "InitView", "VID_1", null, Key(2)), ParentTestApplet.RecordMonk);
            Assert.Contains("Noise on Main Street", RecordPage(apid, "VID_1"));

            // A second view of the same instance: its state is restored, and it is held twice.
            Loaded(Rule(m_Site, ParentTestApplet.RecordMonk, apid, "InitView", "VID_2", null, Key(2)), ParentTestApplet.RecordMonk);
            Rule(m_Site, ParentTestApplet.RecordMonk, apid, VisualApplet.CleanUpMethodName, "VID_2", null, null);
            Assert.Contains("Noise on Main Street", RecordPage(apid, "VID_1"));

            Rule(m_Site, ParentTestApplet.RecordMonk, apid, VisualApplet.CleanUpMethodName, "VID_1", null, null);
            string lost = RecordPage(apid, "VID_1");
            Assert.DoesNotContain("Noise on Main Street", lost);
            Assert.Contains("openErrorMsg('Error Result','Session has been lost'", lost);
        }

        [Fact]
        public void A_killed_child_is_cleaned_up_and_its_parent_hears_of_it_even_when_the_parent_is_gone()
        {
            string parent = Loaded(Rule(m_Site, typeof(ParentTestApplet).FullName, null, "InitView", "VID_3", null, null), typeof(ParentTestApplet).FullName);
            string first = Children(Rule(m_Site, typeof(ParentTestApplet).FullName, parent, "AddRecord", "VID_3", null, Key(1))).Single();
            string second = Children(Rule(m_Site, typeof(ParentTestApplet).FullName, parent, "AddRecord", "VID_3", null, Key(3))).Last();
            Assert.Contains("Fence at 12 Oak Street", RecordPage(first, "VID_4"));

            // The parent cleans up the child, then runs the method it was given: the child has left its list.
            string killed = Rule(m_Site, typeof(ParentTestApplet).FullName, parent, VisualApplet.KillAppletInstanceName, "VID_3", null,
                "<PARAM val='" + first + "' type='System.String'/><PARAM val='" + ParentTestApplet.RecordMonk + "' type='System.String'/><PARAM val='Children' type='System.String'/>");
            Assert.Equal(new[] { second }, Children(killed));
            Assert.Contains("Session has been lost", RecordPage(first, "VID_4"));
            Assert.Contains("Garage at 3 Elm Road", RecordPage(second, "VID_5"));

            // The parent's clean-up cancels the children it still has.
            Assert.DoesNotContain("openErrorMsg", Rule(m_Site, typeof(ParentTestApplet).FullName, parent, VisualApplet.CleanUpMethodName, "VID_3", null, null));
            Assert.Contains("Session has been lost", Rule(m_Site, typeof(ParentTestApplet).FullName, parent, "Children", "VID_3", null, null));
            Assert.Contains("Session has been lost", RecordPage(second, "VID_5"));

            // A kill sent to a parent that is gone (session timeout, 30106) cleans up the view named in its arguments.
            string record = Loaded(Rule(m_Site, ParentTestApplet.RecordMonk, null, "InitView", "VID_6", null, Key(3)), ParentTestApplet.RecordMonk);
            Assert.Contains("Garage at 3 Elm Road", RecordPage(record, "VID_6"));
            string answer = Rule(m_Site, typeof(ParentTestApplet).FullName, parent, VisualApplet.KillAppletInstanceName, "VID_3", null,
                "<PARAM val='" + record + "' type='System.String'/><PARAM val='" + ParentTestApplet.RecordMonk + "' type='System.String'/><PARAM val='Children' type='System.String'/>");
            Assert.DoesNotContain("openErrorMsg", answer);
            Assert.Contains("Session has been lost", RecordPage(record, "VID_6"));
        }

        [Fact]
        public void A_posted_form_gives_control_values_and_page_state_and_its_items_reach_the_component_of_the_applet_they_name()
        {
            string parent = Loaded(Rule(m_Site, typeof(ParentTestApplet).FullName, null, "InitView", "VID_7", null, null), typeof(ParentTestApplet).FullName);
            string child = Children(Rule(m_Site, typeof(ParentTestApplet).FullName, parent, "AddRecord", "VID_7", null, Key(1))).Single();
            string data = "<DATA><TABPANE id='Tabs' currentTab='Notes'/><PAGEPROP name='viewwidth' value='640'/><PAGEPROP name='isclean' value='false'/>" +
                          "<COMP id='Record' apid='" + child + "'><ITEM name='NAME' dest='NAME' val='Fence moved'/><ITEM name='STATUS!' dest='STATUS' val='Gone'/></COMP>" +
                          "<ITEM name='AMOUNT' dest='AMOUNT' val='1'/><DOWNLOADONLYITEM name='Photo'/></DATA>";

            string script = Rule(m_Site, typeof(ParentTestApplet).FullName, parent, "Show", "VID_7", data, "<PARAM val='" + child + "' type='System.String'/>");

            // Items outside a COMP, and names with '!', are control values only.
            Assert.Contains("show('Notes','Fence moved','Gone','',640,False,'Fence moved','Open','150.00');", script);

            // A page property without a value is passed over: the clean flag stays as the last rule left it.
            script = Rule(m_Site, typeof(ParentTestApplet).FullName, parent, "Show", "VID_7", "<DATA><PAGEPROP name='isclean'/></DATA>", "<PARAM val='" + child + "' type='System.String'/>");
            Assert.Contains("show('','','','',0,False,'Fence moved','Open','150.00');", script);
        }

        [Fact]
        public void A_contained_child_is_added_once_per_container_of_a_view_and_initialised_again_after()
        {
            string parent = Loaded(Rule(m_Site, typeof(ParentTestApplet).FullName, null, "InitView", "VID_6", null, null), typeof(ParentTestApplet).FullName);
            string child = Children(Rule(m_Site, typeof(ParentTestApplet).FullName, parent, "Contain", "VID_6", null, "<PARAM val='Box' type='System.String'/>")).Single();
            Assert.StartsWith(typeof(ContainedTestApplet).FullName + ":", child);

            Assert.Equal(new[] { child }, Children(Rule(m_Site, typeof(ParentTestApplet).FullName, parent, "Contain", "VID_6", null, "<PARAM val='Box' type='System.String'/>")));
            string[] two = Children(Rule(m_Site, typeof(ParentTestApplet).FullName, parent, "Contain", "VID_6", null, "<PARAM val='Other' type='System.String'/>"));
            Assert.Equal(2, two.Length);
            Assert.Equal(child, two[0]);
        }
    }
}
