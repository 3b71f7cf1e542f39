namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Defines all possible rendering modes for the AssetControl
    /// </summary>
    public enum AssetControlRenderMode
    {
        /// <summary>
        /// Standard vertical render mode, where all fields are listed, all elements are shown, and a mileage map is shown.
        /// This is the default mode.
        /// </summary>
        Standard,
        /// <summary>
        /// A vertical render mode, with fewer fields and no mile map render.
        /// </summary>
        Vertical,
        /// <summary>
        /// A compact mode, where the Element grid is scrunched in with the other fields.
        /// </summary>
        HorizontalCompact
    }
}
