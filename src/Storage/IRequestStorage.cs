using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.Storage
{
    /// <summary>
    /// Store that lasts for one request. The four lifecycle methods mark application start and end,
    /// and request start and end.
    /// </summary>
    public interface IRequestStorage
    {
        /// <summary>
        /// Values of the controls gathered during this request.
        /// </summary>
        Hashtable ControlValues { get; set; }
        /// <summary>
        /// Gets / Sets the number of appletevent handlers called.
        /// </summary>
        int EventAppletCalls { get; set; }
        /// <summary>
        /// Gets / Sets the current applet event being handled.
        /// </summary>
        string EventApplet { get; set; }

        /// <summary>
        /// Callers that asked for a new window.
        /// </summary>
        StringCollection ToWindowCallers { get; set; }
        /// <summary>
        /// Applets cached by key for this request.
        /// </summary>
        Dictionary<string, Applet> AppletCache { get; set; }
        /// <summary>
        /// Id of the view being handled.
        /// </summary>
        string ViewId { get; set; }
        /// <summary>
        /// Called once when the application starts.
        /// </summary>
        void ApplicationStart();
        void ApplicationEnd();
        /// <summary>
        /// Called at the start of every request.
        /// </summary>
        void RequestStart();
        /// <summary>
        /// Called when the request finishes.
        /// </summary>
        void RequestEnd();
    }
}
