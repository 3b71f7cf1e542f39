/*
 * Writes one statement that calls updateColumnHeader on a grid to set a column's title and
 * tooltip. The constructor without a tooltip leaves it null.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{    
    /// <summary>
    /// Builds a command to invoke the 'updateColumnHeader' procedure in a grid
    /// </summary>
    public class CmdSetGridColumnTitle : Command
    {
        string _gridID;
        string _columnName;
        string _title;
        string _tooltip;

        public CmdSetGridColumnTitle(string gridID, string columnName, string title, string tooltip)
        {
            _gridID = gridID;
            _columnName = columnName;
            _title = title;
            _tooltip = tooltip;
        }

        /// <summary>
        /// The tooltip stays null here, and Render sends it as an empty string.
        /// </summary>
        public CmdSetGridColumnTitle(string gridID, string columnName, string title)
        {
            _gridID = gridID;
            _columnName = columnName;
            _title = title;
        }
        protected override void Render(HtmlTextWriter writer)
        {

            // When either the grid id or the column name is null or empty, nothing is written. The
            // title and tooltip fall back to an empty string when null, so there are always three
            // string arguments.
            if (!string.IsNullOrEmpty(_gridID) && !string.IsNullOrEmpty(_columnName))
            {                
                writer.Write("cview.getControl(\"{0}\", \"ipsDataGrid\").instance().updateColumnHeader(\"{1}\", \"{2}\", \"{3}\" );", _gridID, JSUtils.EscapeString(_columnName), JSUtils.EscapeString(_title ?? string.Empty), JSUtils.EscapeString(_tooltip ?? string.Empty));
            }
        }
    }

}
