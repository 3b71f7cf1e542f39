/*
 * Names the cell editor kinds, from plain text, numeric, date and checkbox up to lookup and
 * multi-line text.
 */
namespace Welririx.UI.Web.Controls
{
    public enum Editor
    {
        TextCellEditor,
        IntegerCellEditor,
        DecimalCellEditor,
        DateCellEditor,
        CheckboxCellEditor,
        SelectCellEditor,
        LookupCellEditor,
        LongTextCellEditor,
        MultiLineTextCellEditor,
        /// <summary>
        /// The three ips-prefixed values come after the standard editors and are numbered 9 to 11.
        /// </summary>
        ipsGridTextEditor,
        ipsCellValueListEditor,
        ipsHtmlCellEditor
    }
}
