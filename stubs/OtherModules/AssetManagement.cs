// Stand-ins for the asset management module's applets: the contained views of an AssetControl's type,
// Welririx.AssetManagement.AssetControl_NULLApplet (no type chosen) and AgencyDefinedAssetApplet (the agency's types,
// db/seed.sql), and the asset lookup, AssetControlLookupApplet (VisualApplet.OpenAgencyPopupSearch("ASSET")), which
// lists the assets of the type handed.
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Stubs.OtherModules;

namespace Welririx.AssetManagement
{
    public class AssetControl_NULLApplet : ContainedStandInApplet { }

    public class AgencyDefinedAssetApplet : ContainedStandInApplet { }

    public class AssetControlLookupApplet : StandInApplet
    {
        public Result InitView(int assetType, int typeFlag)
        {
            List(new DBOperativeCollection { new IDOperativeByCommonID("AssetManagement", "Asset.ASSETTYPE", assetType) }, null);
            return Open("Assets", null, assetType, typeFlag);
        }
    }
}
