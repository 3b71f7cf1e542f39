using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;

namespace ServerControls.Tests.AutoComplete
{
    /// <summary>
    /// A record (the table of Welririx.Start.Record) of a module that is licensed: autocomplete is set up for licensed
    /// components only, and no component of the start is licensed.
    /// </summary>
    public class LicensedRecord : Component
    {
        public override bool IsLicensed { get { return true; } }

        public override Result Initialize(string moniker, IAccessUser user, CDBProvider provider)
        {
            return base.Initialize("Welririx.Start.Record", user, provider);
        }
    }

    /// <summary>The applet of Pages/AutoComplete.aspx: the licensed record of the key in the query (1 by default) as "Record".</summary>
    public class AutoCompleteTestApplet : VisualApplet
    {
        protected override Result InitialLoad()
        {
            IComponent record = NewComponent(typeof(LicensedRecord).FullName);
            record.PrimaryKey = int.Parse(System.Web.HttpContext.Current.Request.QueryString["key"] ?? "1");
            Result result = record.LoadByKey();
            if (result.IsSuccess) AddComponent(record, "Record");
            return result.HasFailed ? result : base.InitialLoad();
        }
    }
}
