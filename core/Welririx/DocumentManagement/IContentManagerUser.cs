using Welririx.Core.AccessControl;

namespace Welririx.DocumentManagement
{
    /// <summary>A user who signs in to manage content only: pages show such a user no application menu.</summary>
    public interface IContentManagerUser : IAccessUser
    {
    }
}
