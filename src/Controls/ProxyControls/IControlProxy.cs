/*
 * Base proxy contract covering tag name and namespace, saving markup through an HtmlTextWriter,
 * deciding on children and linking to a parent.
 */
namespace Welririx.UI.Web.Controls.ProxyControls
{
    using System.Web.UI;
    using System.Xml.Serialization;
    using Welririx.Core;

    /// <summary>
    /// Summary description for IControlProxy.
    /// </summary>
    public interface IControlProxy
    {
        string SrcTagName { get; }
        string Namespace { get; set; }
        Result Save(HtmlTextWriter writer);
        bool ShouldAddChild(Control child);
        /// <summary>
        /// Settable back-reference to the proxy whose collection holds this one.
        /// </summary>
        IControlProxy CollectionParent { get; set; }

    }
}
