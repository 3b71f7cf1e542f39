/*
 * Kinds of referenced file; SinglePageScript is pinned at 5, so the values skip 4.
 */
namespace Welririx.UI.Web.Controls
{
    public enum FileReferenceType
    {
        JavaScript,
        Resources,
        Class,
        HTML,
        SinglePageScript = 5,
        StyleSheet,
        VBScript
    }
}
