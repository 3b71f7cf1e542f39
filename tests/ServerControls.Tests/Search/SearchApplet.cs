using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.Search
{
    /// <summary>
    /// Stands in, in the tests, for the search module's applet (Welririx.Search.SearchApplet, another module) that the popup
    /// searches open: it takes what the opener passes (modal, initial search, and the moniker and bind searched for) and
    /// opens its page, Search.aspx, modal when asked.
    /// </summary>
    public class SearchApplet : VisualApplet
    {
        public Result InitView(bool modal, bool initialSearch)
        {
            return modal ? OpenModalWindow("Search.aspx") : OpenWindow("Search.aspx");
        }

        public Result InitView(bool modal, bool initialSearch, string moniker, string bind)
        {
            return modal ? OpenModalWindow("Search.aspx", "Search " + moniker + " for " + bind) : OpenWindow("Search.aspx");
        }
    }
}
