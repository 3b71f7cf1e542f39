/*
 * Validation scope, which can be disabled, page-wide or per applet; Disabled is the default.
 */
namespace Welririx.UI.Web
{
    public enum PageValidationMode
    {
        Disabled,

        Page,
        Applet
    }
}
