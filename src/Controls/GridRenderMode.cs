namespace Welririx.UI.Web.Controls
{
    public enum GridRenderMode
    {
        /// <summary>
        /// Default render mode, where column headers are laid out linearly and data is only viewed in a linear manner.
        /// </summary>
        Linear,
        /// <summary>
        /// A vertical layout option, where data displayed in rows is placed in vertical columns.
        /// </summary>
        Block,
        /// <summary>
        /// Block layout with a label beside each value.
        /// </summary>
        LabelBlock
    }
}
