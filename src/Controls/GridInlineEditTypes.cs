/*
 * Inline edit kinds; Both is zero, so it is the default value.
 */
namespace Welririx.UI.Web.Controls
{
    public enum GridInlineEditTypes
    {
        Both,
        Add,
        Update
    }
}
