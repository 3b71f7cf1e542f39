/*
 * Writes one statement that shows or hides a single named column of a data grid, choosing
 * hideColumns when the hide flag is set and showColumns otherwise.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Builds a command to invoke the 'hideColumn' or 'showColumn' procedure in a grid
    /// </summary>
    public class CmdChangeGridColumnVisibility: Command
    {
        string _gridID;
        string _columnName;
        bool _hide;

        public CmdChangeGridColumnVisibility(string gridID, string columnName, bool hide)
        {
            _gridID = gridID;
            _columnName = columnName;
            _hide = hide;
        }
        protected override void Render(HtmlTextWriter writer)
        {

            // When either the grid id or the column name is null or empty, nothing at all is
            // written.
            if (!string.IsNullOrEmpty(_gridID) && !string.IsNullOrEmpty(_columnName))
            {
                string method = "showColumns";
                if (_hide) method = "hideColumns";


                // The column name is wrapped in a one-element array, because the grid methods take
                // a list of columns.
                writer.Write("cview.getControl(\"{0}\", \"ipsDataGrid\").instance().{1}([\"{2}\"]);", _gridID, method, JSUtils.EscapeString(_columnName));
            }
        }
    }

}
