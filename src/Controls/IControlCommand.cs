/*
 * Command tied to a control's client id, with a settable client alias and a flag for
 * navigation-bar placement.
 */
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    public interface IControlCommand
    {
        string ControlClientId { get; }

        void SetClientAlias(string alias);

        bool IsInNavigationBar { get; }
    }
}
