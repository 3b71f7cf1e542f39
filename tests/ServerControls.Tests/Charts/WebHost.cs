using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace ServerControls.Tests.Charts
{
    /// <summary>
    /// The start (web/) served in-process from a temporary copy: its pages, configuration and Global.asax, the built
    /// assemblies in bin/, and the tests' own pages (Charts/Pages) under test/. One browser session: the session
    /// cookie is sent back on every request.
    /// </summary>
    public sealed class WebHost
    {
        private static WebHost s_oShared;
        private readonly Domain m_oDomain;
        private string m_sCookie;

        public static WebHost Shared { get { return s_oShared ?? (s_oShared = new WebHost()); } }

        /// <summary>The repository's web/ folder, found above the tests' output folder.</summary>
        public static string WebFolder
        {
            get
            {
                string sRoot = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(sRoot, "web", "Config")))
                    sRoot = Path.GetDirectoryName(sRoot);
                return Path.Combine(sRoot, "web");
            }
        }

        private WebHost()
        {
            string sOutput = AppDomain.CurrentDomain.BaseDirectory;
            string sFolder = Path.Combine(Path.GetTempPath(), "web-" + Guid.NewGuid().ToString("N"));
            Copy(WebFolder, sFolder);
            Copy(Path.Combine(Path.GetDirectoryName(WebFolder), "tests", "ServerControls.Tests", "Charts", "Pages"), Path.Combine(sFolder, "test"));
            Directory.CreateDirectory(Path.Combine(sFolder, "bin"));
            foreach (string sFile in Directory.GetFiles(sOutput, "*.dll"))
                File.Copy(sFile, Path.Combine(sFolder, "bin", Path.GetFileName(sFile)), true);
            m_oDomain = (Domain)ApplicationHost.CreateApplicationHost(typeof(Domain), "/", sFolder);
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => { try { Directory.Delete(sFolder, true); } catch (Exception) { } };
        }

        private static void Copy(string p_sFrom, string p_sTo)
        {
            Directory.CreateDirectory(p_sTo);
            foreach (string sFile in Directory.GetFiles(p_sFrom))
                File.Copy(sFile, Path.Combine(p_sTo, Path.GetFileName(sFile)), true);
            foreach (string sDir in Directory.GetDirectories(p_sFrom).Where(d => Path.GetFileName(d) != "bin"))
                Copy(sDir, Path.Combine(p_sTo, Path.GetFileName(sDir)));
        }

        /// <summary>GETs the path (with its query); gives the body and its content type, and throws on any status but 200.</summary>
        public byte[] Get(string p_sUrl, out string p_sContentType)
        {
            lock (this)
            {
                int i = p_sUrl.IndexOf('?'), iStatus;
                string sSetCookie;
                byte[] rgBody = m_oDomain.Run(i < 0 ? p_sUrl : p_sUrl.Substring(0, i), i < 0 ? "" : p_sUrl.Substring(i + 1), m_sCookie,
                                              out iStatus, out p_sContentType, out sSetCookie);
                if (sSetCookie != null)
                    m_sCookie = sSetCookie.Split(';')[0];
                if (iStatus != 200)
                    throw new InvalidOperationException(p_sUrl + ": " + iStatus + "\n" + System.Text.Encoding.UTF8.GetString(rgBody));
                return rgBody;
            }
        }

        public string GetText(string p_sUrl)
        {
            string sType;
            return System.Text.Encoding.UTF8.GetString(Get(p_sUrl, out sType));
        }

        /// <summary>The ASP.NET side: runs one request through HttpRuntime.</summary>
        public class Domain : MarshalByRefObject
        {
            public byte[] Run(string path, string query, string cookie, out int status, out string contentType, out string setCookie)
            {
                Request oRequest = new Request(path, query, cookie);
                HttpRuntime.ProcessRequest(oRequest);
                if (!oRequest.Done.WaitOne(TimeSpan.FromMinutes(2)))
                    throw new TimeoutException(path + " did not answer");
                status = oRequest.Status;
                contentType = oRequest.ContentType;
                setCookie = oRequest.SetCookie;
                return oRequest.Output.ToArray();
            }

            public override object InitializeLifetimeService() { return null; }
        }

        private class Request : SimpleWorkerRequest
        {
            private readonly string m_sPath, m_sQuery, m_sCookie;
            public readonly MemoryStream Output = new MemoryStream();
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public int Status = 200;
            public string ContentType, SetCookie;

            public Request(string path, string query, string cookie) : base(path.TrimStart('/'), query, TextWriter.Null)
            {
                m_sPath = path; m_sQuery = query; m_sCookie = cookie;
            }

            public override string GetUriPath() { return m_sPath; }
            public override string GetFilePath() { return m_sPath; }
            public override string GetPathInfo() { return ""; }
            public override string GetRawUrl() { return m_sQuery.Length == 0 ? m_sPath : m_sPath + "?" + m_sQuery; }
            public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, m_sPath.TrimStart('/')); }

            public override string GetKnownRequestHeader(int index) { return index == HeaderCookie ? m_sCookie : base.GetKnownRequestHeader(index); }
            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
            public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }
            public override void SendUnknownResponseHeader(string name, string value)
            {
                if (name == "Content-Type") ContentType = value;
                if (name == "Set-Cookie") SetCookie = value;
            }
            public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }
            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                using (FileStream oFile = File.OpenRead(filename))
                {
                    oFile.Seek(offset, SeekOrigin.Begin);
                    byte[] rgData = new byte[length];
                    Output.Write(rgData, 0, oFile.Read(rgData, 0, rgData.Length));
                }
            }
            // A failed request (as when a page does not compile) ends by closing the connection.
            public override void EndOfRequest() { Done.Set(); }
            public override void CloseConnection() { Done.Set(); }
        }
    }
}
