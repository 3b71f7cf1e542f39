/*
 * Contract for items that expose a read-only integer Order.
 */
namespace Welririx.UI.Web.Controls
{
    public interface IOrdered
    {
        int Order { get; }
    }
}
