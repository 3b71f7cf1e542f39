using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Grid primary key column
    /// a grid column with primary key is required to allow for automatic updates when a grid is editable
    /// </summary>
    public class GridPrimaryKeyColumn:GridInternalColumn
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GridPrimaryKeyColumn()
        {
            // this column is not displayed in the list_type attribute however it will appear in the html
            // as a hide column
            HideAlways = true;
        }

        /// <summary>
        /// rendering
        /// render the source keys list
        /// this is just a dummy column which is not shown in the list_type attribute
        /// </summary>
        /// <param name="writer">Writer</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // Writes a client script call rather than markup, so the key column reaches the
            // browser as an internal column holding only its ID and data type name.
            writer.Write("grid.appendInternalColumn(\"PRIM\",\"{0}\",\"{1}\");\n", ID, GridTypes.TypeToString(DataType));
        }
    }
}
