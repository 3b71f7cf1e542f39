/*
 * Snippet placement kinds; Inline is zero, so it is the default.
 */
namespace Welririx.UI.Web.Controls
{
    public enum SnippetReferenceType
    {
        Inline,
        Startup,
        Client
    }
}
