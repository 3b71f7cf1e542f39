namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Command that must run after a modal user message has been accepted (it is handed to the message as a callback).
    /// </summary>
    public interface ISequenceDependentCommand
    {
    }
}
