/*
 * Contract that turns an id found in given content into a control id.
 */
namespace Welririx.UI.Web.ContentManager
{
    public interface IIdDescovery
    {
        string GetControlId(string content, string id);
    }
}
