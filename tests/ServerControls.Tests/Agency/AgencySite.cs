using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Xml.Linq;
using ServerControls.Tests.AssetManagement;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.Core.Security;

namespace ServerControls.Tests.Agency
{
    /// <summary>
    /// An ASP.NET application domain over a temporary copy of web/ (the built assemblies in its bin, the tests' database
    /// in its web.config), with the tests' pages: Controls/Pages beside the start's, Charts/Pages under test/. Agency code
    /// writes its sources, assemblies and personalization file there, away from web/ and from the application path of the
    /// other tests. Work is run there inside a request.
    /// </summary>
    public sealed class AgencySite : IDisposable
    {
        private readonly Domain m_Domain;

        public string Folder { get; private set; }

        public AgencySite()
        {
            string output = Path.GetDirectoryName(new Uri(typeof(AgencySite).Assembly.CodeBase).LocalPath);
            string tests = Path.Combine(SignedIn.Web, "..", "tests", "ServerControls.Tests");
            Folder = Path.Combine(Path.GetTempPath(), "agency-site-" + Guid.NewGuid().ToString("N"));
            Copy(SignedIn.Web, Folder);
            Copy(Path.Combine(tests, "Controls", "Pages"), Folder);
            Copy(Path.Combine(tests, "Charts", "Pages"), Path.Combine(Folder, "test"));
            foreach (string page in new[] { "OtherModule.aspx", "OtherModule.ascx" })
                File.Copy(Path.Combine(SignedIn.Web, "..", "stubs", "OtherModules", page), Path.Combine(Folder, page), true);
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

        /// <summary>Copies the folder's files and folders, less bin/.</summary>
        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from).Where(d => Path.GetFileName(d) != "bin"))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>Runs the work in the site's domain, in a request for Default.aspx; an exception comes back as its text.</summary>
        public string Run(Func<string> work)
        {
            return m_Domain.Run(work);
        }

        /// <summary>The page's HTML, as the site serves it.</summary>
        public string Get(string page, string query)
        {
            int status;
            string type;
            return Encoding.UTF8.GetString(m_Domain.Send(page, query, null, null, out status, out type));
        }

        /// <summary>The answer to a body posted to the page, in the same session as <see cref="Get(string, string)"/>.</summary>
        public string Post(string page, string contentType, string body)
        {
            int status;
            string type;
            return Encoding.UTF8.GetString(m_Domain.Send(page, "", contentType, Encoding.UTF8.GetBytes(body), out status, out type));
        }

        /// <summary>GETs the path (with its query); gives the body and its content type, and throws on any status but 200.</summary>
        public byte[] Get(string url, out string contentType)
        {
            int i = url.IndexOf('?'), status;
            byte[] body = m_Domain.Send(i < 0 ? url : url.Substring(0, i), i < 0 ? "" : url.Substring(i + 1), null, null, out status, out contentType);
            if (status != 200)
                throw new InvalidOperationException(url + ": " + status + "\n" + Encoding.UTF8.GetString(body));
            return body;
        }

        public string GetText(string url)
        {
            string type;
            return Encoding.UTF8.GetString(Get(url, out type));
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

            /// <summary>One browser's requests: the session cookie is kept from one to the next. A body makes it a POST.</summary>
            public byte[] Send(string path, string query, string contentType, byte[] body, out int status, out string responseType)
            {
                var request = new Request(this, path, query) { ContentType = contentType, Body = body };
                HttpRuntime.ProcessRequest(request);
                if (!request.Done.WaitOne(TimeSpan.FromMinutes(2)))
                    throw new TimeoutException(path + " did not answer");
                status = request.Status;
                responseType = request.ResponseType;
                return request.Output.ToArray();
            }

            private class Request : SimpleWorkerRequest
            {
                private readonly Domain m_Domain;
                private readonly string m_Path, m_Query;
                public readonly MemoryStream Output = new MemoryStream();
                public readonly ManualResetEvent Done = new ManualResetEvent(false);
                public int Status = 200;
                public string ContentType, ResponseType;
                public byte[] Body;
                public Request(Domain domain, string path, string query) : base(path.TrimStart('/'), query, TextWriter.Null)
                {
                    m_Domain = domain; m_Path = "/" + path.TrimStart('/'); m_Query = query;
                }
                public override string GetUriPath() { return m_Path; }
                public override string GetFilePath() { return m_Path; }
                public override string GetPathInfo() { return ""; }
                public override string GetRawUrl() { return m_Query.Length == 0 ? m_Path : m_Path + "?" + m_Query; }
                public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, m_Path.TrimStart('/')); }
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
                public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
                public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }
                public override void SendUnknownResponseHeader(string name, string value)
                {
                    if (name == "Content-Type") ResponseType = value;
                    if (name == "Set-Cookie") m_Domain.m_Cookie = value.Split(';')[0];
                }
                public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }
                public override void SendResponseFromFile(string filename, long offset, long length)
                {
                    using (FileStream file = File.OpenRead(filename))
                    {
                        file.Seek(offset, SeekOrigin.Begin);
                        byte[] data = new byte[length];
                        Output.Write(data, 0, file.Read(data, 0, data.Length));
                    }
                }
                // A failed request (as when a page does not compile) ends by closing the connection.
                public override void EndOfRequest() { Done.Set(); }
                public override void CloseConnection() { Done.Set(); }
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
