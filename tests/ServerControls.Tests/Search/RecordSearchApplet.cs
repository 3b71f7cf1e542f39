using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using DataGrid = Welririx.UI.Web.Controls.Grid;

namespace ServerControls.Tests.Search
{
    /// <summary>
    /// A search of the start's records on RecordSearch.aspx (<see cref="SearchTests.SearchPage"/>): opened with the start of
    /// a name, it searches when its page opens and lists the rows in the grid Results. Its components: "Record", the values
    /// searched for, and "RecordType", the dates of a range of effective dates. It gives no search parameters of its own.
    /// </summary>
    public class RecordListApplet : BrowserSearchApplet
    {
        protected override string PageUrl { get { return "RecordSearch.aspx"; } }

        public override Result InitView(object name)
        {
            IComponent record = NewComponent("Welririx.Start.Record");
            Result result = record.SetProperty("NAME", name);
            AddComponent(record, "Record");
            AddComponent(NewComponent("Welririx.Start.RecordType"), "RecordType");
            return result.IsSuccess ? base.InitView(name) : result;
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

    /// <summary>The record search whose parameters are the values of the page's controls bound to "Record".</summary>
    public class RecordSearchApplet : RecordListApplet
    {
        public override Result GetSearchParams(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection order, bool keysOnly)
        {
            var bound = new Dictionary<string, IList<string>>();
            Result result = AddBoundComponentsToList(Page, bound, ExcludeControl);
            return result.IsSuccess ? AddComponentParameters("Record", "Record", bound, where) : result;
        }
    }
}
