// Stand-in for the search module's applet, Welririx.Search.SearchApplet, that the popup searches of VisualApplet open:
// it lists the rows of the moniker (ordered by the bound column) or of the conditions handed, to pick one from.
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Stubs.OtherModules;

namespace Welririx.Search
{
    public class SearchApplet : StandInApplet
    {
        public Core.Result InitView(bool modal, bool initialSearch)
        {
            return Open(null, modal, "Search", null);
        }

        public Core.Result InitView(string title, bool modal, bool initialSearch)
        {
            return Open(null, modal, title, null);
        }

        public Core.Result InitView(bool modal, bool initialSearch, string moniker, string bind)
        {
            return InitView("Search " + moniker + " for " + bind, modal, initialSearch, moniker, bind);
        }

        public Core.Result InitView(string title, bool modal, bool initialSearch, string moniker, string bind)
        {
            List(null, new DBOperativeCollection { new IDOperativeByCommonID(Moniker.GetFamilyName(moniker), bind) });
            return Open(null, modal, title, null);
        }

        /// <summary>A search on its own page (the opener's control path) of the rows that the conditions give.</summary>
        public Core.Result InitView(bool modal, bool initialSearch, string ctrl, DBOperativeCollection ops)
        {
            List(ops, null);
            return Open(ctrl, modal, "Search", null);
        }
    }
}
