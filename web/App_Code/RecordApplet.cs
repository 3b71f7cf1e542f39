using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;

namespace Welririx.Start
{
    /// <summary>
    /// The start's record viewer (the moniker the configuration names): shows the START.RECORD row of the key it is
    /// opened with on Record.aspx, as the component "Record"; the key "new" (the menu's New Record) gives an empty one.
    /// </summary>
    public class RecordApplet : InfoViewerApplet
    {
        protected override string PageUrl { get { return "Record.aspx"; } }

        public override Result InitView(object key)
        {
            IComponent record = NewComponent("Welririx.Start.Record");
            Result result = Result.Success;
            if (!"new".Equals(key))
            {
                record.PrimaryKey = key;
                result = record.LoadByKey();
            }
            if (result.IsSuccess)
            {
                AddComponent(record, "Record");
                result = InitInfoViewer(key, "Record");
            }
            return result.IsSuccess ? base.InitView(key) : result;
        }
    }
}
