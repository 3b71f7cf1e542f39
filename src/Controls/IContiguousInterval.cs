namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Defines functionality for any object that represents an interval which is contiguous with another interval.
    /// </summary>
    public interface IContiguousInterval
    {
        /// <summary>
        /// Object this interval describes.
        /// </summary>
        object LinkedObject { get; }
        /// <summary>
        /// Start of the interval, in the same units as End.
        /// </summary>
        double Begin { get; }
        /// <summary>
        /// Contiguous with the next interval when that one's Begin equals this End.
        /// </summary>
        double End { get; }
    }
}
