using System.Security.Principal;

using Welririx.Core;




namespace Welririx.UI.Web
{
    public class Identity
    {
        /// <summary>
        /// The Windows identity the request runs under (the impersonated user when impersonation is on),
        /// the same one that IsAnonymous looks at.
        /// </summary>
        public static WindowsIdentity CurrentUser
        {
            get
            {
                return WindowsIdentity.GetCurrent();
            }
        }

        public static bool IsAnonymous
        {
            get
            {
                bool isAnon = false;
                // With claims authentication enabled, this always reports false, meaning not
                // anonymous.
                if (ServerApplication.SysConfig.ClaimsAuthentication == false)
                {
                    WindowsIdentity wid = WindowsIdentity.GetCurrent();

                    //this is the only way to detect an Anonymous user... so far.
                    if (wid != null)
                    {
                        // Anyone who is not a Kerberos impersonated identity counts as anonymous,
                        // including NTLM-authenticated users.
                        isAnon = (wid.ImpersonationLevel != TokenImpersonationLevel.Impersonation || wid.AuthenticationType != "Kerberos");
                    }
                }
                return isAnon;
            }
        }
    }
}
