namespace Welririx.UI.Web.Controls
{
    public partial class AssetControl
    {
        /// <summary>
        /// Client widget type of the control's bag; the content manager's proxy renders the same type.
        /// </summary>
        private const string APPLET_MONIKER = "ipsAsset";
    }
}
