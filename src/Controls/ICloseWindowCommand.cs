namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Command that closes the window it runs in.
    /// </summary>
    public interface ICloseWindowCommand
    {
    }
}
