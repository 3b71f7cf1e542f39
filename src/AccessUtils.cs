/*
 * Answers whether the current user holds an access right, a license or a purchased server license,
 * with one overload taking a Control and one taking an Applet for each check. Control overloads
 * look up the user as an IAccessUser stored in the page session under
 * SessionConstants.CurrentUser. Applet overloads use the applet's CurrentUser instead. Every
 * overload returns false when the control, page, session, applet or user is missing.
 */
using System.Security;
using System.Web.UI;
using Welririx.Core.AccessControl;
using Welririx.ServerControls;
using System.Web;

namespace Welririx.UI.Web
{
    public class AccessUtils
    {
        /// <summary>
        /// Private so the class is used only through its static helpers.
        /// </summary>
        private AccessUtils()
        {
        }

        public static bool HasRight(Control oCtrl, int iAccId)
        {
            bool bHasRight = false;
            // A right id of 0 is granted before any user lookup, so it returns true even with no
            // page or session.
            if( iAccId == 0 ) //0 = no rights required
            {
                bHasRight = true;
            }
            else if (oCtrl != null && oCtrl.Page != null && oCtrl.Page.Session != null)
            {
                // The explicit cast throws if the session entry holds another type; a missing
                // entry stays null and yields false.
                IAccessUser oUser = (IAccessUser) oCtrl.Page.Session[SessionConstants.CurrentUser];
                if( oUser != null )
                {
                    bHasRight = oUser.HasAccess(iAccId);
                }
            }
            return bHasRight;
        }

        /// <summary>
        /// Unlike the Control overload, id 0 gets no shortcut here; the result is whatever the
        /// user's HasAccess returns for it.
        /// </summary>
        public static bool HasRight(Applet oApplet, int iAccId)
        {
            bool bHasRight = false;
            if (oApplet != null && oApplet.CurrentUser != null)
            {
                bHasRight = oApplet.CurrentUser.HasAccess(iAccId);
            }

            return bHasRight;
        }


        public static bool HasLicense(Control oCtrl, string sLicenseName)
        {
            bool bHasRight = false;
            // A null or empty license name counts as no license required and is granted without a
            // user.
            if(sLicenseName == null || sLicenseName == string.Empty )
            {
                bHasRight = true;
            }
            else if (oCtrl != null && oCtrl.Page != null && oCtrl.Page.Session != null)
            {
                IAccessUser oUser = (IAccessUser)oCtrl.Page.Session[SessionConstants.CurrentUser];
                if (oUser != null)
                {
                    bHasRight = oUser.HasLicense(sLicenseName);
                }
            }
            return bHasRight;
        }

        /// <summary>
        /// There is no empty-name shortcut here; the name, even null, goes straight to the user's
        /// HasLicense.
        /// </summary>
        public static bool HasLicense(Applet oApplet, string sLicenseName)
        {
            bool bHasRight = false;
            if (oApplet != null && oApplet.CurrentUser != null)
            {
                bHasRight = oApplet.CurrentUser.HasLicense(sLicenseName);
            }
            
            return bHasRight;
        }

        public static bool HasPurchasedLicense(Control oCtrl, string sLicenseName)
        {
            bool bHasRight = false;
            if (sLicenseName == null || sLicenseName == string.Empty)
            {
                bHasRight = true;
            }
            else if (oCtrl != null && oCtrl.Page != null && oCtrl.Page.Session != null)
            {
                IAccessUser oUser = (IAccessUser)oCtrl.Page.Session[SessionConstants.CurrentUser];
                if (oUser != null)
                {
                    // Checks HasPurchasedServerLicense rather than HasLicense, so this asks about
                    // a purchased server license specifically.
                    bHasRight = oUser.HasPurchasedServerLicense(sLicenseName);
                }
            }
            return bHasRight;
        }

        public static bool HasPurchasedLicense(Applet oApplet, string sLicenseName)
        {
            bool bHasRight = false;
            if (oApplet != null && oApplet.CurrentUser != null)
            {
                bHasRight = oApplet.CurrentUser.HasPurchasedServerLicense(sLicenseName);
            }

            return bHasRight;
        }
    }
}
