using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using DataGrid = Welririx.UI.Web.Controls.Grid;

namespace Welririx.Start
{
    /// <summary>
    /// The start's record search (the moniker the menu and the data miner's Records tab name) on RecordSearch.aspx:
    /// opened with the start of a name (its key), else with "%" (any name), it searches when its page opens and lists
    /// the records in the grid Results. Its components: "Record", the values searched for, whose controls on the page
    /// give the search parameters, and "RecordType", the dates of a range of effective dates.
    /// </summary>
    public class RecordSearchApplet : BrowserSearchApplet
    {
        protected override string PageUrl { get { return "RecordSearch.aspx"; } }

        public override Result InitView()
        {
            IComponent record = NewComponent("Welririx.Start.Record");
            Result result = record.SetProperty("NAME", PrimaryKey ?? "%");
            AddComponent(record, "Record");
            AddComponent(NewComponent("Welririx.Start.RecordType"), "RecordType");
            return result.IsSuccess ? base.InitView() : result;
        }

        public override Result GetSearchParams(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection order, bool keysOnly)
        {
            var bound = new Dictionary<string, IList<string>>();
            Result result = AddBoundComponentsToList(Page, bound, ExcludeControl);
            return result.IsSuccess ? AddComponentParameters("Record", "Record", bound, where) : result;
        }

        protected override Result InitialLoad(string id)
        {
            Result result = base.InitialLoad(id);
            DataSetPager found = null;
            if (result.IsSuccess) result = DoSearch(out found);
            if (result.IsSuccess)
            {
                DataGrid grid = (DataGrid)GetByID("Results");
                result = grid.AddData(found.Tables[0].DataTable);
                if (result.IsSuccess) result = grid.State.Refresh(true);
            }
            return result;
        }
    }
}
