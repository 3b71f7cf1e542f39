/*
 * Opens the record applet on record 2 with an InitView rule and fetches Record.aspx for it. It
 * checks that the page posts a ContextPublish message for that record to the parent window. It
 * then steps to the next record and opens ChoicePage.aspx, checking that neither posts a message
 * nor reports an error.
 */
using System;
using ServerControls.Tests.Agency;
using ServerControls.Tests.Applets;
using Xunit;

namespace ServerControls.Tests.ContextPublishing
{
    /// <summary>The start publishes the record its record viewer shows (web/Config/ContextPublishing.config) to the page's listener.</summary>
    public class StartPublishingTests : IClassFixture<AgencySite>
    {
        private const string Monk = "Welririx.Start.RecordApplet";
        private readonly AgencySite m_Site;

        public StartPublishingTests(AgencySite site)
        {
            m_Site = site;
        }

        [Fact]
        public void The_record_page_publishes_its_record_and_the_start_pages_and_rules_still_work()
        {
            // The Int32 argument 2 is the record shown, and the published message carries it as
            // bodId "2".
            string apid = AppletStateTests.Loaded(AppletStateTests.Rule(m_Site, Monk, null, "InitView", "VID_1", null, "<PARAM val='2' type='System.Int32'/>"), Monk);
            string html = m_Site.Get("Record.aspx", "monk=" + Monk + "&apid=" + Uri.EscapeDataString(apid) + "&vid=VID_1");

            Assert.Contains("'textValueNoFire': \"Noise on Main Street\"", html);
            Assert.Contains("window.parent.postMessage({\"trigger\":\"ContextPublish\",\"verb\":\"Publish\",\"noun\":\"Welririx.Start.Record\"", html);
            Assert.Contains("\"bodId\":\"2\"", html);
            Assert.DoesNotContain("openErrorMsg", html);

            // Stepping to the next record is not published; the rule answers as before.
            string script = AppletStateTests.Rule(m_Site, Monk, apid, "InfoNextButtonClicked", "VID_1", null, "<PARAM val='3' type='System.Int32'/><PARAM val='False' type='System.Boolean'/>");
            Assert.DoesNotContain("postMessage", script);
            Assert.DoesNotContain("openErrorMsg", script);

            // ChoicePage.aspx asked with an empty query still serves the clerk's header and posts
            // no message.
            html = m_Site.Get("ChoicePage.aspx", "");
            Assert.Contains("clerk (Casey Clerk)", html);
            Assert.DoesNotContain("openErrorMsg", html);
            Assert.DoesNotContain("postMessage", html);
        }
    }
}
