/*
 * Command whose only member is a read-only Script string.
 */
namespace Welririx.UI.Web.Controls
{
    public interface IQuickStringCommand
    {
        string Script { get; }
    }
}
