using System.IO;
using System.Runtime.CompilerServices;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.Core.Security;

namespace ServerControls.Tests.AssetManagement
{
    /// <summary>The start's clerk (user 1 of db/seed.sql), signed in on the test's thread over the web/ folder.</summary>
    public static class SignedIn
    {
        /// <summary>The repository's web/ folder, found from this source file's place.</summary>
        public static string Web { get { return Where(); } }

        private static string Where([CallerFilePath] string file = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", "..", "..", "web"));
        }

        public static IAccessUser Clerk()
        {
            ServerApplication.Initialize(Web);
            CDBProvider provider;
            ServerApplication.GetProvider("Welririx", out provider).Assert();
            IAccessUser user;
            ServerApplication.NewUserComponent(provider, out user).Assert();
            user.UserKey = 1;
            user.LoadByKey().Assert();
            UserSecurityService.EnterUserSecurityContext(user);
            return user;
        }
    }
}
