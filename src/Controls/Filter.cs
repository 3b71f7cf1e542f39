/*
 * Filter kinds by value type, plus one filter based on column contents; TextFilter is zero.
 */
namespace Welririx.UI.Web.Controls
{
    public enum Filter
    {
        TextFilter,
        IntegerFilter,
        DecimalFilter,
        DateFilter,
        CheckboxFilter,
        SelectFilter,
        ColumnContentsFilter
    }
}
