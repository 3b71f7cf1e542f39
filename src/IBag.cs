/*
 * Fluent bag in which each add returns the bag, and AddNotEmpty accepts only string values.
 */
namespace Welririx.UI.Web
{
    public interface IBag
    {
        IBag Add(string name, object value, bool wrapIfNeeded = true, string formatter = "");
        IBag AddNotEmpty(string name, string value, bool wrapIfNeeded = true, string formatter = "");
    }
}
