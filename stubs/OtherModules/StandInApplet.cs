// Stand-in: the shared base of the stand-ins for the other modules' applets (this folder). A window stand-in opens
// OtherModule.aspx showing what its opener handed it, lists a lookup's rows there through the library's own search
// (VisualApplet.GetSearchResults), and answers through the opener's callback: Pick with the grid state of the row the
// user picked, Answer with what the opener expects back. A contained stand-in loads OtherModule.ascx into its container.
using System.Collections;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Stubs.OtherModules
{
    public abstract class StandInApplet : VisualApplet
    {
        public const string Page = "OtherModule.aspx";

        /// <summary>Opens the page (modal unless asked otherwise) titled with what the opener handed.</summary>
        protected Result Open(string page, bool modal, string title, object[] answer, params object[] handed)
        {
            string shown = title + (handed.Length > 0 ? ": " + string.Join(", ", handed.Select(Describe)) : "");
            SaveStateValue("Answer", answer ?? new object[0]);
            return modal ? OpenModalWindow(page ?? Page, shown) : OpenWindow(page ?? Page);
        }

        protected Result Open(string title, object[] answer, params object[] handed)
        {
            return Open(null, true, title, answer, handed);
        }

        /// <summary>The rows that the page lists to pick from: those of the conditions, in the order given.</summary>
        protected void List(DBOperativeCollection where, DBOperativeCollection order)
        {
            SaveStateValue("Where", where);
            SaveStateValue("Order", order);
        }

        private static string Describe(object value)
        {
            if (value is object[]) return "[" + string.Join(", ", ((object[])value).Select(Describe)) + "]";
            if (value is IDictionary) return "{" + string.Join(", ", ((IDictionary)value).Cast<DictionaryEntry>().Select(e => e.Key + "=" + Describe(e.Value))) + "}";
            return value == null ? "" : Converter.CastToString(value);
        }

        protected override Result InitialLoad(string id)
        {
            Result result = base.InitialLoad(id);
            DBOperativeCollection where = GetStateValue<DBOperativeCollection>("Where"), order = GetStateValue<DBOperativeCollection>("Order");
            if (result.IsSuccess && (where != null || order != null))
            {
                DataSetPager found;
                result = GetSearchResults(out found, null, where, order);
                Grid grid = GetByID("Found") as Grid;
                if (result.IsSuccess && grid != null)
                {
                    DataTable table = found.Tables[0].DataTable;
                    foreach (DataColumn column in table.Columns)
                        grid.Columns.Add(new GridColumn(column.ColumnName, column.ColumnName, column.ColumnName));
                    grid.KeyColumn = table.Columns[0].ColumnName;
                    result = grid.AddData(table);
                    if (result.IsSuccess) result = grid.State.Refresh(true);
                }
            }
            return result;
        }

        /// <summary>The rule of a picked row: the opener's callback with the state of the grid the row was picked in.</summary>
        public Result Pick(GridState picked)
        {
            return Close(picked);
        }

        /// <summary>The rule of the page's close: the opener's callback with what it expects back.</summary>
        public Result Answer()
        {
            return Close(GetStateValue<object[]>("Answer"));
        }

        private Result Close(params object[] values)
        {
            return ParentDelegate != null && !string.IsNullOrEmpty(ParentDelegate.Method) ? CloseModalView(ParentDelegate, values) : CloseModalView(values);
        }
    }

    public abstract class ContainedStandInApplet : ContainedVisualApplet
    {
        protected override string PageUrl => "~/OtherModule.ascx";

        /// <summary>Swapped into a container by id (ChangeContainerChild), with the swapper's arguments.</summary>
        public Result InitViewEx(object key, string id, params object[] handed)
        {
            return base.InitViewEx(key, id);
        }

        /// <summary>Asked before it is swapped out: it cleans up and may go.</summary>
        public new Result OnCleanup()
        {
            CleanUpApplet();
            return new Result(0, ResultSeverity.Information, GetType().Name + " cleaned up");
        }
    }
}
