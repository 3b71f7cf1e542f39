/*
 * Command that holds a settable reference to the Page it depends on.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    public interface IPageDependantCommand
    {
        Page DependentPage { get; set; }
    }
}
