/*
 * Contract with a single method that returns a location as a string.
 */
namespace Welririx.UI.Web.ContentManager
{
    public interface ILocator
    {
        string GetLocation();
    }
}
