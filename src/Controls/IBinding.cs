/*
 * Contract for anything that exposes a readable and writable Bind string.
 */
namespace Welririx.UI.Web.Controls
{
    public interface IBinding
    {
        string Bind{get;set;}
    }
}
