using System.Linq;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Saved per-column user settings for a grid.
    /// </summary>
    public struct GridColumnPreference
    {
        /// <summary>
        /// Column id the setting applies to.
        /// </summary>
        public string id;

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public int width;

        /// <summary>
        /// Null means no preference saved, so the grid default is used.
        /// </summary>
        public bool? hide;

        /// <summary>
        /// Indicates if the column should be excluded from being a part of a unique identifier 
        /// </summary>
        public bool excludeFromUniqueId;

    }
}
