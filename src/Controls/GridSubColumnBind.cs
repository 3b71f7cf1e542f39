/*
 * Sub-grid link column whose JSON form describes a detail panel. It wraps its sub-column
 * collection into one 'panel' column object that carries the key, bind and sort settings and a
 * list of sub-column attributes.
 */
namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// A GridSubColumnBind gives us the ability to use bind columns from a stored proc as the basis for the column names
    /// </summary>
    public class GridSubColumnBind : GridSubColumnLink
    {
        public GridSubColumnBind(string id, string title, string bind)
            : base(id, title, bind)
        {
            // Set the same way by both constructors.
            ExcludeFromUniqueId = true;
        }

        public GridSubColumnBind()
            : base()
        {
            ExcludeFromUniqueId = true;
        }

        public override JSONObject GetAttributes(GridState state, bool isSubGrid = false)
        {
            JSONObject columnAttributes = null;

            // With no sub-columns the method returns null, so GridColumnCollection.GetColumns
            // leaves this column out.
            if (Columns.Count > 0)
            {
                columnAttributes = new JSONObject();
                Grid parent = (Grid)Parent;
                string bind = "";
                // Bind value is the column's own Bind when non-empty, else its ID when the parent
                // grid uses bind names as IDs, else an empty string.
                if (Bind != null && Bind.Length > 0)
                    bind = Bind;
                else if(ParentGrid != null && ParentGrid.UseBindForId)
                    bind = ID;

                columnAttributes.Add("id", "panel")
                    .Add("sortable", false)
                    .Add("field", "")
                    .Add("cssClass", "detailTemplate")
                    .Add("editable", true)
                    .Add("keyColumn", PrimaryColumn)     // identifies which element is the key, its always the FIRST element in the column list
                    .Add("builtin", true)
                    .Add("bind", bind);
                // Sort settings are sent only when a sort column name is set.
                if (!string.IsNullOrEmpty(this.SortColumn))
                    columnAttributes.Add("sortCol", this.SortColumn)
                        .Add("sortAsc", this.SortAscending);

                JSONArray subColumnsArray = new JSONArray();

                foreach (GridColumn col in Columns)
                {
                    // Sub-columns are asked for sub-grid attributes, and any that return null are
                    // dropped from the list.
                    JSONObject subcol = col.GetAttributes(state, true);
                    if (subcol != null)
                        subColumnsArray.Add(subcol);
                }

                columnAttributes.Add("_subColumns", subColumnsArray);
            }
            return columnAttributes;
        }

        public void AddStyleColumn()
        {
            // Adds a style-definition helper column whose ID and bind name are both "_AUTO_STYLE".
            // Because it goes through Columns.Add, it gets the sub collection's parent grid.
            GridStyleDefColumn styleColumn = new GridStyleDefColumn();
            styleColumn.ID = styleColumn.Bind = "_AUTO_STYLE";
            Columns.Add(styleColumn);
        }
    }
}
