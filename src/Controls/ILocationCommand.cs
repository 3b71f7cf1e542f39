/*
 * Command that carries a URL and whether it opens in a new window.
 */
namespace Welririx.UI.Web.Controls
{
    public interface ILocationCommand
    {
        string URL { get; }

        bool OpensNewWindow { get; }
    }
}
