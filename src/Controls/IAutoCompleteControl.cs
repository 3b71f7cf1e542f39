/*
 * Searchable control that can take an autocomplete attachment or report autocomplete as disabled.
 */
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    public interface IAutoCompleteControl : ISearchableControl
    {
        bool DisableAutoComplete { get; }

        void AttachAutoComplete(AttachAutoComplete autoComplete);
    }
}
