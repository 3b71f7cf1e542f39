/*
 * Two docking sides; Left is zero, so it is the type's default value.
 */
namespace Welririx.UI.Web.Controls
{
    public enum DockPosition
    {
        Left,
        Right
    }
}
