/*
 * Posts JSON session envelopes to ServerSession.ashx for SuggestTestApplet and checks the
 * deserialized response. Event builds one applet event. Send wraps the events in a single applet
 * envelope and turns single quotes into double quotes to form the JSON. It then deserializes with
 * JavaScriptSerializer, so objects arrive as dictionaries and arrays as ArrayList, which Item
 * unwraps. The tests expect a plain return value to land in Results as text, and a returned action
 * to land in Actions with its source event echoed. Unknown methods or applets are expected to add
 * nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using ServerControls.Tests.Agency;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Ajax.Actions;
using Xunit;

namespace ServerControls.Tests.Ajax
{
    /// <summary>An applet that answers the browser's AJAX events: suggestions, a failed result, a count.</summary>
    public class SuggestTestApplet : VisualApplet
    {
        /// <summary>
        /// With prefix "o", matched case-insensitively, Oak Street and Orchard Lane match for a
        /// count of 2. With "m" only Main Street matches, for a count of 1.
        /// </summary>
        private static readonly string[] Streets = { "Oak Street", "Main Street", "Elm Road", "Orchard Lane" };

        public SuggestionAction Suggest(string prefix)
        {
            // The response carries PickStreet as SelectRule and the matches in array order as
            // Items.
            return new SuggestionAction("PickStreet", Streets.Where(s => s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)));
        }

        public ResultAction Fail(string why)
        {
            // Description and exception share the same text, which the response is expected to
            // carry as Description and as Exception.Message.
            return new ResultAction(new Result(this, 40001, ResultSeverity.Error, why, new InvalidOperationException(why)));
        }

        public int Count(string prefix)
        {
            // A plain int, not an action, so the response lists it under Results as the text "2".
            return Streets.Count(s => s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The AJAX endpoint (ServerSession.ashx) as the browser posts to it: the session envelope's applet events run on
    /// their applets, actions and results come back in the response envelope.
    /// </summary>
    public class AjaxSessionTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public AjaxSessionTests(AgencySite site)
        {
            m_Site = site;
        }

        private static string Event(string method, params string[] args)
        {
            // Parameters are keyed by position, "0", "1" and so on. An argument must not contain a
            // single quote, because Send turns every single quote into a double quote. Source and
            // VID are fixed and are checked when they come back.
            return "{'MethodName':'" + method + "','Source':'Street','VID':'VID_1','Parameters':{" +
                   string.Join(",", args.Select((a, i) => "'" + i + "':'" + a + "'")) + "}}";
        }

        private Dictionary<string, object> Send(string apid, params string[] events)
        {
            // A null apid is written as JSON null for a fresh instance. The Moniker is the
            // applet's full type name.
            string envelope = "{'AppletEnvelopes':[{'AppletID':" + (apid == null ? "null" : "'" + apid + "'") + ",'Moniker':'" + typeof(SuggestTestApplet).FullName +
                              "','AppletEvents':[" + string.Join(",", events) + "]}],'SessionEvents':[],'Actions':[]}";
            string json = m_Site.Post("ServerSession.ashx", "application/json", envelope.Replace('\'', '"'));
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
        }

        private static Dictionary<string, object> Item(object list, int index)
        {
            return (Dictionary<string, object>)((ArrayList)list)[index];
        }

        [Fact]
        public void Each_event_runs_on_its_applet_and_its_action_or_result_comes_back_in_the_response()
        {
            // Three events in one envelope. Results holds only Count's "2", while Actions holds
            // the suggestion and then the failure, in event order.
            var answer = Send(null, Event("Suggest", "o"), Event("Count", "o"), Event("Fail", "No streets"));

            Assert.Equal(new object[] { "2" }, ((ArrayList)answer["Results"]).ToArray());
            var suggestion = Item(answer["Actions"], 0);
            Assert.Equal("SuggestionAction", suggestion["Name"]);
            Assert.Equal(new object[] { "Oak Street", "Orchard Lane" }, ((ArrayList)suggestion["Items"]).ToArray());
            Assert.Equal("PickStreet", suggestion["SelectRule"]);
            var source = (Dictionary<string, object>)suggestion["Source"];
            Assert.Equal("Suggest", source["MethodName"]);
            Assert.Equal("Street", source["Source"]);
            Assert.Equal("VID_1", source["VID"]);
            // Parameters are sent as an object keyed by position but come back as an array.
            Assert.Equal(new object[] { "o" }, ((ArrayList)source["Parameters"]).ToArray());

            var failure = Item(answer["Actions"], 1);
            Assert.Equal("ResultAction", failure["Name"]);
            Assert.Equal((int)ResultSeverity.Error, failure["Severity"]);
            Assert.Equal("No streets", failure["Description"]);
            Assert.Equal("No streets", ((Dictionary<string, object>)failure["Exception"])["Message"]);
            Assert.Equal("Fail", ((Dictionary<string, object>)failure["Source"])["MethodName"]);
        }

        [Fact]
        public void Events_for_a_method_the_applet_lacks_or_for_an_applet_gone_from_the_session_answer_nothing()
        {
            // The ":gone" suffix names an instance the session does not hold. Both lists are
            // expected to be empty, with no error action.
            var answer = Send(typeof(SuggestTestApplet).FullName + ":gone", Event("Count", "o"));
            Assert.Empty((ArrayList)answer["Results"]);
            Assert.Empty((ArrayList)answer["Actions"]);

            // The unknown method is skipped and the next event still runs. "m" matches only Main
            // Street, so the result is "1".
            answer = Send(null, Event("NoSuchMethod", "o"), Event("Count", "m"));
            Assert.Equal(new object[] { "1" }, ((ArrayList)answer["Results"]).ToArray());
            Assert.Empty((ArrayList)answer["Actions"]);
        }
    }
}
