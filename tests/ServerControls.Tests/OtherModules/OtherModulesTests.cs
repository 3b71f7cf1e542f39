using System.Text.RegularExpressions;
using System.Web;
using ServerControls.Tests.Grid;
using Xunit;
using static ServerControls.Tests.Search.SearchTests;

namespace ServerControls.Tests.OtherModules
{
    /// <summary>
    /// The jobs that go on in the applets of other modules (stubs/OtherModules), opened from the start's record applet:
    /// an asset control's contained view, the attachment popup of an attachments control; and a page beside the map-server
    /// stand-in, which uses the library's map exchange types.
    /// </summary>
    public class OtherModulesTests : IClassFixture<RecordSite>
    {
        private readonly RecordSite m_Site;

        public OtherModulesTests(RecordSite site)
        {
            m_Site = site;
        }

        [Fact]
        public void An_asset_control_loads_the_view_of_no_type_and_choosing_a_type_swaps_in_the_types_view()
        {
            string record = m_Site.OpenRecord(1);
            string html = m_Site.Site.Get("Asset.aspx", "monk=" + RecordSite.Monk + "&apid=" + HttpUtility.UrlEncode(record) + "&vid=VID_81");
            Assert.Matches("apid=\"Welririx.AssetManagement.AssetControl_NULLApplet:[0-9a-f]+\"", html);
            Assert.Contains("'url': \"~/OtherModule.ascx\",'bind': \".AssetKey\",'id': \"acAsset_UCC\"", html);
            Assert.DoesNotContain("openErrorMsg", html);

            // The type list's choice, as the control's script posts it: the view of no type cleans up and the agency's view comes in.
            string script = m_Site.Post(record, "ChangeAssetContainerChild", "VID_81", "acAsset_ddl", null,
                Param("acAsset_UCC") + Param("") + Param("102") + Param(".AssetKey") + Param("true", "System.Boolean"));
            Assert.Contains("var placeholder = cview.getControl('acAsset_UCC', 'ipsPlaceholder'); if(placeholder){ var swapOptions = {};swapOptions.url='~/OtherModule.ascx';", script);
            Assert.Contains("swapOptions.monk='Welririx.AssetManagement.AgencyDefinedAssetApplet';", script);
            Assert.DoesNotContain("openErrorMsg", script);
        }

        [Fact]
        public void Adding_an_attachment_opens_the_attachment_window_which_calls_the_record_back()
        {
            string record = m_Site.OpenRecord(3);
            m_Site.Page(record, "VID_82");
            string data = "<DATA><COMP id='Record' apid='" + record + "'><ITEM name='ATTACH' isAttachments='true' monk='Welririx.Start.Record' keytype='System.Int32' " +
                          "val='3' appid='" + record + "' imagetype='Png' bind='Record.Attachments' dest='' /></COMP></DATA>";
            string script = m_Site.Post(record, "AddAttachment", "VID_82", "ATTACH", data, Param("false", "System.String"));

            Match open = Regex.Match(script, "openModalChild\\(\"OtherModule.aspx\",\"Welririx.Core.Attachments.AttachmentApplet\",\"(Welririx.Core.Attachments.AttachmentApplet:\\w+)\"");
            Assert.True(open.Success, script);
            Assert.Contains(",\"ATTACH\",null,null,\"Attachments: Welririx.Core.Attachments.AttachmentInfo, ", script);

            string answer = m_Site.Site.Get("Rule.aspx", "monk=Welririx.Core.Attachments.AttachmentApplet&apid=" + HttpUtility.UrlEncode(open.Groups[1].Value) + "&method=Answer&vid=VID_83");
            Assert.Contains("closeModalWindowEvent(\"" + record + "\",\"" + RecordSite.Monk + "\",\"UpdateAttachmentsAfterPopup\",", answer);
        }

        [Fact]
        public void A_page_of_the_application_names_the_map_exchange_types_of_one_assembly_beside_the_map_servers()
        {
            Assert.Equal("ServerControls", m_Site.Site.Get("Extent.aspx", "").Trim());
        }
    }
}
