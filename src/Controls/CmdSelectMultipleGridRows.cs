using System.Web.UI;
using System.Collections;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Build a command to send to the client. Simeiar to CmdSelectGridRowsByEntity,
    /// but units designated by keys (instead of entities)
    /// </summary>
    public class CmdSelectMultipleGridRows : Command
    {
        ArrayList _keyList;
        bool _select;
        string _gridID;
        bool _clearLastSelection = true;
        /// <summary>
        /// This overload always clears the previous selection.
        /// </summary>
        public CmdSelectMultipleGridRows(string gridID, ArrayList keyList, bool select)
        {
            _gridID = gridID;
            _keyList = keyList;
            _select = select;
            _clearLastSelection = true;
        }
        public CmdSelectMultipleGridRows(string gridID, ArrayList keyList, bool select, bool clearLastSelection)
        {
            _gridID = gridID;
            _keyList = keyList;
            _select = select;
            _clearLastSelection = clearLastSelection;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            JSONArray jsonSelectKeyList = new JSONArray();
            JSONObject jsonSel;
            
            // A null key list throws here; an empty list renders an empty array.
            foreach (object key in _keyList)
            {
                jsonSel = new JSONObject();
                jsonSel.Add("key", key)
                       .Add("select", _select);
                jsonSelectKeyList.Add(jsonSel);
            }

            // One entry per key, each carrying the same select flag, so a single call either
            // selects or deselects every listed row; the second argument says whether the rows
            // selected before are cleared first. The grid lookup is guarded, so the script
            // does nothing when the grid is absent.
            writer.WriteLine("var grid = GetView('{0}').getControl('{1}', 'ipsDataGrid'); if (grid) grid.selectRows({2}, {3});", ViewId, _gridID, jsonSelectKeyList.ToString(), new JSONValue(_clearLastSelection));
        }
    }
}
