using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using DataGrid = Welririx.UI.Web.Controls.Grid;

namespace ServerControls.Tests.Search
{
    /// <summary>
    /// A search of the start's records on the start's search page (RecordSearch.aspx) that gives no search parameters of
    /// its own: opened with the start of a name, it searches when its page opens.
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
}
