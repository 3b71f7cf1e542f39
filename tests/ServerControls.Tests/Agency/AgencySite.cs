using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Threading;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Xml.Linq;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.Core.Security;

namespace ServerControls.Tests.Agency
{
    /// <summary>
    /// An ASP.NET application domain over a temporary copy of web/ (the built assemblies in its bin, the tests' database
    /// in its web.config). Agency code writes its sources, assemblies and personalization file there, away from
    /// web/ and from the application path of the other tests. Work is run there inside a request.
    /// </summary>
    public sealed class AgencySite : IDisposable
    {
        private readonly Domain m_Domain;

        public string Folder { get; private set; }

        public AgencySite()
        {
            string output = Path.GetDirectoryName(new Uri(typeof(AgencySite).Assembly.CodeBase).LocalPath);
            string web = output;
            while (!File.Exists(Path.Combine(web, "web", "Config", "SysConfig.config"))) web = Path.GetDirectoryName(web);
            web = Path.Combine(web, "web");
            Folder = Path.Combine(Path.GetTempPath(), "agency-site-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(web, "*", SearchOption.AllDirectories))
            {
                string relative = file.Substring(web.Length + 1);
                if (relative.StartsWith("bin" + Path.DirectorySeparatorChar)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Folder, relative)));
                File.Copy(file, Path.Combine(Folder, relative));
            }
            Directory.CreateDirectory(Path.Combine(Folder, "bin"));
            foreach (string file in Directory.GetFiles(output, "*.dll"))
                File.Copy(file, Path.Combine(Folder, "bin", Path.GetFileName(file)));
            string webConfig = Path.Combine(Folder, "web.config");
            XDocument config = XDocument.Load(webConfig);
            config.Root.Element("connectionStrings").Elements("add").Single(e => (string)e.Attribute("name") == "Welririx")
                .SetAttributeValue("connectionString", ConfigurationManager.ConnectionStrings["Welririx"].ConnectionString);
            config.Save(webConfig);
            m_Domain = (Domain)ApplicationHost.CreateApplicationHost(typeof(Domain), "/", Folder);
        }

        /// <summary>Runs the work in the site's domain, in a request for Default.aspx; an exception comes back as its text.</summary>
        public string Run(Func<string> work)
        {
            return m_Domain.Run(work);
        }

        /// <summary>The page's HTML, as the site serves it.</summary>
        public string Get(string page, string query)
        {
            return m_Domain.Get(page, query);
        }

        /// <summary>The answer to a body posted to the page, in the same session as <see cref="Get"/>.</summary>
        public string Post(string page, string contentType, string body)
        {
            return m_Domain.Post(page, contentType, body);
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (Exception) { }
        }

        /// <summary>The seeded clerk, signed in through the tests' provider (in the site's domain).</summary>
        public static IAccessUser Clerk()
        {
            CDBProvider provider;
            ServerApplication.GetProvider("Welririx", out provider).Assert();
            IAccessUser user;
            ServerApplication.NewUserComponent(provider, out user).Assert();
            user.UserKey = 1;
            user.LoadByKey().Assert();
            return user;
        }

        /// <summary>Gives the request a session in which the seeded clerk is signed in (in the site's domain).</summary>
        public static void SignIn()
        {
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("agency-tests",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current.Session[UserSecurityService.SessionKey] = Clerk();
        }

        public class Domain : MarshalByRefObject
        {
            private string m_Cookie;

            /// <summary>One browser's requests: the session cookie is kept from one to the next.</summary>
            public string Get(string page, string query)
            {
                var output = new StringWriter();
                var request = new Request(this, page, query, output);
                HttpRuntime.ProcessRequest(request);
                request.Done.WaitOne();
                return output.ToString();
            }

            public string Post(string page, string contentType, string body)
            {
                var output = new StringWriter();
                var request = new Request(this, page, "", output) { ContentType = contentType, Body = System.Text.Encoding.UTF8.GetBytes(body) };
                HttpRuntime.ProcessRequest(request);
                request.Done.WaitOne();
                return output.ToString();
            }

            private class Request : SimpleWorkerRequest
            {
                private readonly Domain m_Domain;
                public readonly ManualResetEvent Done = new ManualResetEvent(false);
                public string ContentType;
                public byte[] Body;
                public Request(Domain domain, string page, string query, TextWriter output) : base(page, query, output) { m_Domain = domain; }
                public override string GetHttpVerbName() { return Body == null ? base.GetHttpVerbName() : "POST"; }
                public override byte[] GetPreloadedEntityBody() { return Body ?? base.GetPreloadedEntityBody(); }
                public override bool IsEntireEntityBodyIsPreloaded() { return Body != null || base.IsEntireEntityBodyIsPreloaded(); }
                public override string GetKnownRequestHeader(int index)
                {
                    if (index == HeaderCookie) return m_Domain.m_Cookie;
                    if (Body != null && index == HeaderContentType) return ContentType;
                    if (Body != null && index == HeaderContentLength) return Body.Length.ToString();
                    return base.GetKnownRequestHeader(index);
                }
                public override void SendKnownResponseHeader(int index, string value) { if (index == HeaderSetCookie) Keep(value); base.SendKnownResponseHeader(index, value); }
                public override void SendUnknownResponseHeader(string name, string value) { if (name == "Set-Cookie") Keep(value); base.SendUnknownResponseHeader(name, value); }
                public override void EndOfRequest() { Done.Set(); }
                private void Keep(string cookie) { m_Domain.m_Cookie = cookie.Split(';')[0]; }
            }

            public string Run(Func<string> work)
            {
                HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Default.aspx", "", new StringWriter()));
                // As the site's Application_Start does on its first request.
                if (!ServerApplication.IsInitialized) ServerApplication.Initialize(HttpRuntime.AppDomainAppPath);
                try
                {
                    return work();
                }
                catch (Exception e)
                {
                    return "Exception: " + e;
                }
                finally
                {
                    HttpContext.Current = null;
                }
            }

            public override object InitializeLifetimeService() { return null; }
        }
    }
}
