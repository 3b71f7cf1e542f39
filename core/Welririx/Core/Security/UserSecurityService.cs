using System;
using System.Web;
using Welririx.Core.AccessControl;

namespace Welririx.Core.Security
{
    /// <summary>
    /// The user of the current request: the one entered for it, else the session's signed-in user; outside a
    /// request, the one entered on the thread.
    /// </summary>
    public static class UserSecurityService
    {
        /// <summary>The session key the pages keep the signed-in user under.</summary>
        public const string SessionKey = "HITS_CURRENT_USER";
        private const string ItemKey = "Welririx.Core.Security.UserSecurityService.User";
        [ThreadStatic] private static IAccessUser t_User;

        public static IAccessUser CurrentUser
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null) return t_User;
                var user = context.Items[ItemKey] as IAccessUser;
                if (user == null && context.Session != null) user = context.Session[SessionKey] as IAccessUser;
                return user;
            }
        }

        public static bool IsCurrentUserAvailable { get { return CurrentUser != null; } }

        /// <summary>Makes the user the current one for the rest of the request (or the thread).</summary>
        public static void EnterUserSecurityContext(IAccessUser user)
        {
            HttpContext context = HttpContext.Current;
            if (context == null) t_User = user;
            else context.Items[ItemKey] = user;
        }
    }
}
