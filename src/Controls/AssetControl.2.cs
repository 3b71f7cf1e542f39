namespace Welririx.UI.Web.Controls
{
    public partial class AssetControl
    {
        /// <summary>
        /// Client widget type of the control's bag; the content manager's proxy renders the same type.
        /// </summary>
        private const string APPLET_MONIKER = "ipsAsset";

        /// <summary>
        /// Whether the signed-in user's server licence includes the named licence (an empty name needs none).
        /// </summary>
        private bool HasPurchasedLicense(string licenseName)
        {
            return AccessUtils.HasPurchasedLicense(this, licenseName);
        }
    }
}
