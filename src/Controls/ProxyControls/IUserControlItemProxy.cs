/*
 * Proxy for a user-control item that holds its URL, its decorator and XML changes to its
 * sub-document.
 */
namespace Welririx.UI.Web.Controls.ProxyControls
{
    using System.Web.UI;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Summary description for IUserControlItemProxy.
    /// </summary>
    public interface IUserControlItemProxy : IControlProxy
    {
        string URL { get; set; }
        string Decorator { get; set; }
        /// <summary>
        /// Typed as an XmlElement, so the changes are held as a DOM node rather than as text.
        /// </summary>
        XmlElement SubDocumentChanges { get; set; }
        bool UseTemporaryChanges { get; set; }

    }
}
