namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Command that is written before its view's function, so it runs without waiting for the view's controls.
    /// </summary>
    public interface IControlCreationIndependent
    {
    }
}
