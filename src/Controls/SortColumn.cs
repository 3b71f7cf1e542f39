namespace Welririx.UI.Web.Controls
{
    using Welririx.Core;
    using System.Web.UI;

    /// <summary>
    /// Summary description for SortColumn.
    /// </summary>
    public class SortColumn
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the Sort Column Name.
        /// </summary>
        /// <value>Sort Column Name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the db field to sort by.
        /// </summary>
        /// <value>Db field to sort by.</value>
        public string Field { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to sort ascending.
        /// </summary>
        /// <value>ascending - true, Descending - false.</value>
        public bool SortAsc { get; set; }

        /// <summary>
        /// Gets or sets the priority of the column in a Multi column sort.
        /// </summary>
        /// <value>sort priority.</value>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the nesting level of this column for hierarchical grids.
        /// </summary>
        /// <value>priority.</value>
        public int Level { get; set; }

        #endregion


    }
}
