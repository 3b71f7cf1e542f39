/*
 * Source of grid columns with primary and sort columns, a settable sort direction and a caption
 * flag.
 */
namespace Welririx.UI.Web.Controls
{
    public interface iGridColumnSource
    {
        string PrimaryColumn { get; }
        string SortColumn { get; }
        bool SortAscending { get; set; }
        bool UseCaption { get; }
        GridColumnCollection Columns { get; }

    }
}
