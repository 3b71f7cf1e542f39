namespace Welririx.UI.Web.Controls.ProxyControls
{
    using System.Web.UI;
    using System.Xml.Serialization;

    /// <summary>
    /// Summary description for ICompositeControlProxy.
    /// </summary>
    public interface ICompositeControlProxy : IControlProxy
    {
        /// <summary>
        /// Name of the property that holds the child list.
        /// </summary>
        string ChildListPropertyName { get; }

    }
}
