/*
 * Loads the asset type configuration from the repository's web folder and queries it. The first
 * test reads lists, families, viewers and parents; the second checks how GetAssetTypes leaves out
 * unpurchased types and fails on an unknown list id. Each test gets a fresh config from Loaded,
 * which fails the test unless Load succeeds.
 */
using System.Collections;
using System.Linq;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ServerControls.Tests.AssetManagement
{
    /// <summary>Queries of web/AssetTypeConfig.config: Water (Hydrant, Valve) and Streets (Sign) families, lists Point and All.</summary>
    public class AssetTypeConfigTests
    {
        static AssetTypeConfig Loaded()
        {
            var config = new AssetTypeConfig();
            Assert.True(config.Load(SignedIn.Web).IsSuccess);
            return config;
        }

        [Fact]
        public void Lists_families_viewers_and_parents_are_read_from_the_file()
        {
            var config = Loaded();
            Assert.Equal(new[] { "Hydrant", "Valve", "Sign" }, ((AssetList)config.GetAssetList("Point")).Assets.Cast<string>());
            Assert.Equal("Water Valve", ((AssetType)config.GetAssetType("Valve")).FullDisplayname);
            Assert.Equal("Welririx.AssetManagement.Streets.SignViewerApplet", config.GetAssetViewer(3));
            Assert.True(config.IsValidAssetTypeListID("Water"));
            Assert.False(config.IsValidAssetTypeListID("Hydrant"));
            string parent = null;
            // The parent comes back through the ref argument: type 1 resolves to Hydrant.
            config.GetParentAssetType(1, ref parent);
            Assert.Equal("Hydrant", parent);
        }

        [Fact]
        public void Types_whose_licence_was_not_purchased_are_left_out_and_unknown_ids_fail()
        {
            var config = Loaded();
            var user = SignedIn.Clerk();
            var all = new Hashtable();
            // The "*" list would give every type, but none of them is purchased, so the table
            // stays empty while the call still succeeds.
            Assert.True(config.GetAssetTypes(user, "*", "", ref all).IsSuccess);
            Assert.Empty(all);

            var direct = new Hashtable();
            // With "DirectlySpecified" the ids come from the string, so keys 1 and 3 are both
            // present, each with a null value.
            Assert.True(config.GetAssetTypes(user, "DirectlySpecified", "1,3", ref direct).IsSuccess);
            Assert.Equal(2, direct.Count);
            Assert.Null(direct[1]);

            var none = new Hashtable();
            Assert.Equal(48000, config.GetAssetTypes(user, "Nothing", "", ref none).Code);
            Assert.Empty(none);
        }
    }
}
