/*
 * Contract for saving content along with its original and modified forms, and reading content
 * back.
 */
namespace Welririx.UI.Web.ContentManager
{
    public interface IContainer
    {
        void Save(string content, string original, string modified);
        string GetContent();
    }
}
