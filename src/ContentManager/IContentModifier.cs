/*
 * Contract for editing content strings, either setting a control's position and size by id or
 * setting its label offset.
 */
namespace Welririx.UI.Web.ContentManager
{
    public interface IContentModifier
    {
        void ModifyPosition(string content, string id, string left, string top, string width, string height);
        void ModifyLabelOffset(string content, string id, int offset);
    }
}
