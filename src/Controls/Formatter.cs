/*
 * Names the cell, link and template formatters, plus a None choice.
 */
namespace Welririx.UI.Web.Controls
{
    public enum Formatter
    {
        TextCellFormatter,
        DateCellFormatter,
        IntegerCellFormatter,
        DecimalCellFormatter,
        CellTemplateFormatter,
        CheckboxCellFormatter,
        LinkFormatter,
        ipsLinkFormatter,
        MultiLineTextCellFormatter,
        ipsGridTextFormatter,
        ipsHtmlFormatter,
        DetailTemplateFormatter,
        ipsBlankFormatter,
        ipsCellValueListFormatter,
        SelectCellFormatter,
        /// <summary>
        /// None has the value 15, not zero, so a default Formatter value means TextCellFormatter
        /// rather than None.
        /// </summary>
        None
    }
}
