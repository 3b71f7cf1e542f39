using Welririx.ServerControls.Ajax;

namespace Welririx.UI.Web.Ajax.Actions
{
    /// <summary>
    /// Defines a generic action to be taken by the calling client.
    /// </summary>
    public interface IAction : IJavascriptSerializable
    {
        /// <summary>
        /// Gets the name of the action.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets or sets the source's event message that caused this action to be performed.
        /// </summary>
        EventMessage Source { get; set; }
    }
}
