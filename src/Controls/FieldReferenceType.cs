/*
 * Two field reference kinds; Standard is zero, so it is the default.
 */
namespace Welririx.UI.Web.Controls
{
    public enum FieldReferenceType
    {
        Standard,
        Hidden
    }
}
