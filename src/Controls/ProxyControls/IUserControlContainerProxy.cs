namespace Welririx.UI.Web.Controls.ProxyControls
{
    /// <summary>
    /// Content-manager proxy of a UserControlContainer.
    /// </summary>
    public interface IUserControlContainerProxy
    {
    }
}
