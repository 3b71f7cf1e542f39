using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using ServerControls.Tests.Agency;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Security;
using Welririx.UI.Web;
using WelririxPage = Welririx.UI.Web.Controls.Page;

namespace ServerControls.Tests.AssetManagement
{
    /// <summary>
    /// The start's clerk (user 1 of db/seed.sql) signed in; and, in the request of an ASP.NET site (<see cref="AgencySite"/>),
    /// the application's page in the clerk's session to render controls in.
    /// </summary>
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
            IAccessUser user = AgencySite.Clerk();
            UserSecurityService.EnterUserSecurityContext(user);
            return user;
        }

        /// <summary>Runs the work in the site's request; its exception fails the test.</summary>
        public static string In(AgencySite site, Func<string> work)
        {
            string result = site.Run(work);
            if (result != null && result.StartsWith("Exception: ", StringComparison.Ordinal)) throw new Exception(result);
            return result;
        }

        /// <summary>A page of the site's current request, whose session holds the clerk.</summary>
        public static WelririxPage Page()
        {
            HttpContext context = HttpContext.Current;
            if (context.Session == null) SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Session[SessionConstants.CurrentUser] = Clerk();
            return new WelririxPage();
        }

        /// <summary>Pre-renders and renders the control on its page (a new one when it has none): its HTML, a line, then the control bags it added.</summary>
        public static string Render(Control control)
        {
            WelririxPage page = control.Page as WelririxPage;
            if (page == null)
            {
                page = Page();
                page.Controls.Add(control);
            }
            var html = new StringWriter();
            string script = page.Commands.ControlInitWithinContext(() =>
            {
                typeof(Control).GetMethod("OnPreRender", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
                control.RenderControl(new HtmlTextWriter(html));
            });
            return html + "\n" + script;
        }
    }
}
