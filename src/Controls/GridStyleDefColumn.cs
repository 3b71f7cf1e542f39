using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// the style column is a helper column for the grid.
    /// it is a UNBOUND column can is used to provide a custom styles for the row.
    /// th8e content is generated in the stored proc and should be included in any SELECT statement passed to the grid
    /// the content of this column 
    /// A active book would have a VALUE of 'active'
    /// a book on hold would have a VALUE of 'onhold'
    /// and so on
    /// The value in this box is returned as a custom_style element in the JSON object that is returned to the client
    /// each row in the gird will have this element in addition to its array of cell values
    /// The custom_style must appear as the LAST value in the SELECT statement. Once a style has been added to the
    /// stored proc then the style must be applied to the GridStyleDefColumn.
    /// </summary>
    public class GridStyleDefColumn:GridInternalColumn
    {
        string m_Style;

        /// <summary>
        /// A named custom style. Each custom style will be associated with an image in the image sprites table.
        /// </summary>
        public string StyleDef
        {
            get
            {
                return m_Style;
            }
            set
            {
                m_Style = value;
            }
        }

        /// <summary>
        /// Constructor
        /// Set appropriate default for the style column
        /// </summary>
        public GridStyleDefColumn()
        {
            // Leaves the column visible so the style value travels with each row, while the zero
            // width and blank formatter keep it out of sight.
            HideAlways = false;
        }

        /// <summary>
        /// Retrieve cell formatter
        /// </summary>
        public override Formatter? CellFormatter
        {
            // The getter always returns the blank formatter and the setter discards the value, so
            // no configured formatter can show the style text in the cell.
            get
            {
                // zero width column
                // always push as blank
                return Formatter.ipsBlankFormatter;
            }
            set
            {
            }
        }

        /// <summary>
        /// Override GetAttributes()
        /// </summary>
        /// <param name="state">State</param>
        /// <param name="isSubGrid">isSubGrid</param>
        /// <returns></returns>
        public override JSONObject GetAttributes(GridState state, bool isSubGrid = false)
        {
            //sometimes doesn't get set in editor
            DisplayName = "";

            // zero width column
            Width = new Unit(0);
            // Width and caption are set before the base call so they land in the attributes it
            // builds.
            JSONObject columnAttributes = base.GetAttributes(state, isSubGrid);
            return columnAttributes;
        }
    }
}
