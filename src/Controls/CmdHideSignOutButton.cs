using System.Web;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Hide the SignOut button for TP View.
    /// </summary>
    public class CmdHideSignOutButton : Command
    {
        /// <summary>
        /// Hide the SignOut button
        /// </summary>
        /// <param name="writer"></param>
        protected override void Render(HtmlTextWriter writer)
        {
            // Relies on a hideSignOutButton function being present on the page.
            writer.WriteLine("hideSignOutButton();");
        }
    }
}
