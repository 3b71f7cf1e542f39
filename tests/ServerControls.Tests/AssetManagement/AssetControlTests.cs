/*
 * Checks how AssetControl builds its child controls from the seeded asset types while the clerk is
 * signed in inside the site's request. Each test adds the control to the page from SignedIn.Page,
 * whose session holds the clerk, and then calls LoadAssetContent. It returns Describe's lines
 * through SignedIn.In, which turns a returned exception text into a failed test. The caller splits
 * those lines and compares the children, the type list and the applet container with the selected
 * type.
 */
using System.Linq;
using System.Web.UI.WebControls;
using ServerControls.Tests.Agency;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ServerControls.Tests.AssetManagement
{
    /// <summary>
    /// Asset types of db/seed.sql: Roadway (1) and Street Sign (2) need licences that are not purchased; Park Bench (101)
    /// and Playground (102), the agency's, need none. Lists: AllAssets (every type), Furniture (2, 101).
    /// </summary>
    public class AssetControlTests : IClassFixture<AgencySite>
    {
        /// <summary>
        /// The site fixture is made once for the class and is shared by both tests.
        /// </summary>
        private readonly AgencySite m_Site;

        public AssetControlTests(AgencySite site)
        {
            m_Site = site;
        }

        /// <summary>
        /// Joins three lines with newlines so that the caller can split them. The drop-down may be
        /// absent, which gives "no list", while Single throws unless there is exactly one applet
        /// container.
        /// </summary>
        static string Describe(AssetControl control)
        {
            var ddl = control.Controls.OfType<DropDownBox>().FirstOrDefault();
            var ucc = control.Controls.OfType<UserControlContainer>().Single();
            return string.Join("|", control.Controls.Cast<System.Web.UI.Control>().Select(c => c.GetType().Name + ":" + c.ID)) + "\n"
                + (ddl == null ? "no list" : string.Join(";", ddl.Items.Cast<DropDownItem>().Select(i => i.Text + "=" + i.Value)) + " default " + ddl.DefaultValue) + "\n"
                + ucc.AppletMoniker + " " + ucc.Bind + " " + control.AssetTypeValue;
        }

        [Fact]
        public void Loads_a_type_list_of_the_purchased_types_and_the_selected_types_applet()
        {
            string[] output = SignedIn.In(m_Site, () =>
            {
                var control = new AssetControl { ID = "acAsset", AssetListID = "*", LabelText = "Asset", LabelOffset = Unit.Pixel(120), Bind_Asset = "Asset" };
                SignedIn.Page().Controls.Add(control);
                // Set before loading, so 102 becomes the list's default and selects the Playground
                // type's applet.
                control.AssetTypeValue = 102;
                control.LoadAssetContent().Assert();
                return Describe(control);
            }).Split('\n');

            Assert.Equal("Label:acAsset_lbl|DropDownBox:acAsset_ddl|EditBox:acAssettypecodeEB|UserControlContainer:acAsset_UCC", output[0]);
            // Roadway and Street Sign are missing because their licences were not purchased. The
            // empty first item carries a null-applet value.
            Assert.Equal("=Welririx.AssetManagement.AssetControl_NULLApplet;Park Bench=101;Playground=102 default 102", output[1]);
            Assert.Equal("Welririx.AssetManagement.AgencyDefinedAssetApplet Asset.AssetKey 102", output[2]);
        }

        [Fact]
        public void A_list_with_one_purchased_type_shows_no_type_list_and_a_view_licence_keeps_the_content_out()
        {
            string[] output = SignedIn.In(m_Site, () =>
            {
                // Furniture holds types 2 and 101. Type 2 is unpurchased, so only one type
                // remains; no list is built and 101 is selected on its own.
                var control = new AssetControl { ID = "acAsset", AssetListID = "Furniture", LabelText = "Asset", LabelOffset = Unit.Pixel(120) };
                SignedIn.Page().Controls.Add(control);
                control.LoadAssetContent().Assert();
                string loaded = Describe(control);

                var licensed = new AssetControl { ID = "acLicensed", AssetListID = "Furniture", ViewLicense = "Asset Management" };
                SignedIn.Page().Controls.Add(licensed);
                // OnPreRender is protected, so reflection calls it. The unpurchased view licence
                // leaves this control with no children, as the last assertion checks.
                typeof(System.Web.UI.Control).GetMethod("OnPreRender", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(licensed, new object[] { System.EventArgs.Empty });
                return loaded + "\n" + licensed.Controls.Count;
            }).Split('\n');

            Assert.Equal("Label:acAsset_lbl|EditBox:acAssettypecodeEB|UserControlContainer:acAsset_UCC", output[0]);
            Assert.Equal("no list", output[1]);
            // Bind_Asset is unset here, so the bind has an empty prefix and reads ".AssetKey"
            // instead of "Asset.AssetKey".
            Assert.Equal("Welririx.AssetManagement.AgencyDefinedAssetApplet .AssetKey 101", output[2]);
            Assert.Equal("0", output[3]);
        }
    }
}
