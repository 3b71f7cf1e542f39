/*
 * Proxy for a user-control container that exposes its applet moniker, child controls, plain and
 * undecorated ids, and item proxies.
 */
namespace Welririx.UI.Web.Controls.ProxyControls
{
    using System.Web.UI;
    using System.Xml.Serialization;

    /// <summary>
    /// Summary description for IAscxContainerProxy.
    /// </summary>
    public interface IAscxContainerProxy : IControlProxy
    {
        string AppletMoniker { get; }
        ControlCollection Controls { get; }
        string ID { get; }
        string UndecoratedID { get; }
        bool IsTemporaryContainer { get; set; }
        /// <summary>
        /// Holds the user-control item proxies; because it is settable, the whole collection can be
        /// replaced.
        /// </summary>
        UserControlItemProxyCollection UserContItemColl { get; set; }

    }
}
