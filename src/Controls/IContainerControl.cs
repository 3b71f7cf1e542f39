namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Control that holds other controls; the content manager does not turn its text into a literal.
    /// </summary>
    public interface IContainerControl
    {
    }
}
