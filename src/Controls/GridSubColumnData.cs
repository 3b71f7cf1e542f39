/*
 * Sub-grid link column that adds no behaviour of its own to GridSubColumnLink.
 */
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    public class GridSubColumnData : GridSubColumnLink
    {

        public GridSubColumnData()
            : base()
        {
        }
    }
}
