namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Base class for helper columns used internally by the grid
    /// </summary>
    public class GridInternalColumn : GridColumn
    {
        /// <summary>
        /// Keeps the base column's id, title and bind; internal columns add no state of their own.
        /// </summary>
        public GridInternalColumn(string id, string title, string bind)
            : base(id, title, bind)
        {
        }

        public GridInternalColumn()
            : base()
        {
        }
    }
}
