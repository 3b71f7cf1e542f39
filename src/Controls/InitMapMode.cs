namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// When the map gets set up.
    /// </summary>
    public enum InitMapMode
    {
        /// <summary>
        /// Map is initialized on session one of the page view render
        /// </summary>
        Immediate,
        /// <summary>
        /// Map is initialized only when needed
        /// </summary>
        OnDemand,
        /// <summary>
        /// Map initialization script code is not generated
        /// </summary>
        SkipScripts
    }
}
