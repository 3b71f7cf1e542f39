namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Input control that can be hosted in a container and placed on a page by the content manager.
    /// </summary>
    public interface IHostable
    {
    }
}
