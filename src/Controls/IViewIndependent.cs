namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Command that is written before every view's command function (not tied to a view).
    /// </summary>
    public interface IViewIndependent
    {
    }
}
