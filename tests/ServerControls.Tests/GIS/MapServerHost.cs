/*
 * Hosts the map service inside the test process. The constructor copies the test build's
 * assemblies and two service files into a new temporary site folder, creates an ASP.NET
 * application domain over it, and starts an HttpListener on a free loopback port. A background
 * thread takes each listener request and hands its verb, path, query, headers and body across the
 * domain boundary to Domain.Run. Domain.Run pushes them through HttpRuntime with the Request
 * worker and blocks until the runtime ends the request, and the collected status, headers and body
 * are written back to the listener's response. Shared creates a single host on first use, and
 * Dispose closes the listener, which ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace ServerControls.Tests.GIS
{
    /// <summary>
    /// Serves the map-server stand-in (stubs/MapServer) in-process: an ASP.NET application domain over a
    /// temporary folder holding mapservices810/mapservice.asmx, fed by an HttpListener on 127.0.0.1 (paths unescaped, as a
    /// web server passes them on).
    /// </summary>
    public sealed class MapServerHost : IDisposable
    {
        /// <summary>
        /// The field is static, so every test in the domain reaches the same server and tile cache.
        /// </summary>
        private static MapServerHost s_oShared;
        private readonly HttpListener m_oListener = new HttpListener();

        public string Folder { get; private set; }
        public string ServiceUrl { get; private set; }
        /// <summary>
        /// Derived from Folder, so tiles written by the service land inside the site's own
        /// mapservices810 folder.
        /// </summary>
        public string TileCache { get { return Path.Combine(Folder, "mapservices810", "TileCache"); } }

        public static MapServerHost Shared { get { return s_oShared ?? (s_oShared = new MapServerHost()); } }

        /// <summary>The test build's folder (not the shadow copy the runner loads the tests from).</summary>
        public static string OutputFolder { get { return Path.GetDirectoryName(new Uri(typeof(MapServerHost).Assembly.CodeBase).LocalPath); } }

        private MapServerHost()
        {
            string sOutput = OutputFolder;
            // A GUID in the folder name keeps separate runs from sharing or overwriting a site.
            Folder = Path.Combine(Path.GetTempPath(), "mapserver-" + Guid.NewGuid().ToString("N"));
            // ASP.NET loads a site's assemblies from its bin folder, so every dll of the build is
            // copied there, including the one that holds Domain, which CreateApplicationHost
            // needs.
            Directory.CreateDirectory(Path.Combine(Folder, "bin"));
            Directory.CreateDirectory(Path.Combine(Folder, "mapservices810"));
            foreach (string sFile in Directory.GetFiles(sOutput, "*.dll"))
            {
                File.Copy(sFile, Path.Combine(Folder, "bin", Path.GetFileName(sFile)));
            }
            foreach (string sFile in new[] { "mapservice.asmx", "mapdata.xml" })
            {
                File.Copy(Path.Combine(sOutput, sFile), Path.Combine(Folder, "mapservices810", sFile));
            }
            // The call returns a proxy to a Domain created inside the new application domain,
            // whose root virtual path "/" maps to Folder.
            Domain oDomain = (Domain)ApplicationHost.CreateApplicationHost(typeof(Domain), "/", Folder);

            // Port 0 lets the system choose a free port. The TcpListener is stopped at once so
            // that the HttpListener can bind the same port number.
            TcpListener oPort = new TcpListener(IPAddress.Loopback, 0);
            oPort.Start();
            int iPort = ((IPEndPoint)oPort.LocalEndpoint).Port;
            oPort.Stop();
            m_oListener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
            m_oListener.Start();
            ServiceUrl = "http://127.0.0.1:" + iPort + "/mapservices810/mapservice.asmx";
            // A background thread does not keep the process alive once the tests finish.
            new Thread(() => Serve(oDomain)) { IsBackground = true }.Start();
        }

        private void Serve(Domain p_oDomain)
        {
            while (m_oListener.IsListening)
            {
                HttpListenerContext oContext;
                // After Dispose closes the listener, GetContext throws HttpListenerException, and
                // catching it ends the loop.
                try { oContext = m_oListener.GetContext(); } catch (HttpListenerException) { return; }
                HttpListenerRequest oRequest = oContext.Request;
                MemoryStream oBody = new MemoryStream();
                // The whole body is read here because it crosses to the other domain as one byte
                // array, and the worker reports it as fully preloaded.
                oRequest.InputStream.CopyTo(oBody);
                string[] sKeys = oRequest.Headers.AllKeys;
                int iStatus;
                string[] sOutKeys, sOutValues;
                // The query is passed without its leading '?', since the worker's GetRawUrl adds
                // the '?' back only when the query is not empty.
                byte[] rgOutput = p_oDomain.Run(oRequest.HttpMethod, oRequest.Url.LocalPath, oRequest.Url.Query.TrimStart('?'),
                    sKeys, sKeys.Select(k => oRequest.Headers[k]).ToArray(), oBody.ToArray(), out iStatus, out sOutKeys, out sOutValues);
                oContext.Response.StatusCode = iStatus;
                for (int i = 0; i < sOutKeys.Length; i++)
                {
                    // Content-Type goes through the response's property. Content-Length and
                    // Transfer-Encoding are left to HttpListener, which frames the written body
                    // itself.
                    if (sOutKeys[i] == "Content-Type")
                        oContext.Response.ContentType = sOutValues[i];
                    else if (sOutKeys[i] != "Content-Length" && sOutKeys[i] != "Transfer-Encoding")
                        oContext.Response.Headers[sOutKeys[i]] = sOutValues[i];
                }
                oContext.Response.OutputStream.Write(rgOutput, 0, rgOutput.Length);
                // Closing the response sends it and frees the connection for the next GetContext.
                oContext.Response.Close();
            }
        }

        public void Dispose()
        {
            m_oListener.Close();
        }

        /// <summary>The ASP.NET side: runs one request through HttpRuntime.</summary>
        public class Domain : MarshalByRefObject
        {
            /// <summary>
            /// Runs inside the ASP.NET domain; only strings, arrays and ints cross the boundary, so
            /// the results come back as out arrays.
            /// </summary>
            public byte[] Run(string verb, string path, string query, string[] keys, string[] values, byte[] body,
                              out int status, out string[] outKeys, out string[] outValues)
            {
                Request oRequest = new Request(verb, path, query, keys, values, body);
                HttpRuntime.ProcessRequest(oRequest);
                // ProcessRequest can finish on another thread; waiting for Done, which
                // EndOfRequest sets, keeps Run from reading a partial Output.
                oRequest.Done.WaitOne();
                status = oRequest.Status;
                outKeys = oRequest.OutKeys.ToArray();
                outValues = oRequest.OutValues.ToArray();
                return oRequest.Output.ToArray();
            }

            /// <summary>
            /// A null lease makes the remoting proxy never expire, so the long-lived Shared host
            /// keeps answering after the default lease time.
            /// </summary>
            public override object InitializeLifetimeService() { return null; }
        }

        /// <summary>
        /// Adapts one request to HttpWorkerRequest, keeping the response status, headers and body
        /// in memory for Run to collect.
        /// </summary>
        private class Request : HttpWorkerRequest
        {
            private readonly string m_sVerb, m_sPath, m_sQuery;
            private readonly string[] m_sKeys, m_sValues;
            private readonly byte[] m_rgBody;
            public readonly MemoryStream Output = new MemoryStream();
            public readonly List<string> OutKeys = new List<string>(), OutValues = new List<string>();
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            /// <summary>
            /// The status stays 200 unless the runtime calls SendStatus.
            /// </summary>
            public int Status = 200;

            public Request(string verb, string path, string query, string[] keys, string[] values, byte[] body)
            {
                m_sVerb = verb; m_sPath = path; m_sQuery = query; m_sKeys = keys; m_sValues = values; m_rgBody = body;
            }

            public override string GetUriPath() { return m_sPath; }
            public override string GetQueryString() { return m_sQuery; }
            /// <summary>
            /// For example, path "/a" with query "x=1" gives "/a?x=1", and an empty query gives
            /// "/a".
            /// </summary>
            public override string GetRawUrl() { return string.IsNullOrEmpty(m_sQuery) ? m_sPath : m_sPath + "?" + m_sQuery; }
            public override string GetHttpVerbName() { return m_sVerb; }
            public override string GetHttpVersion() { return "HTTP/1.1"; }
            public override string GetRemoteAddress() { return "127.0.0.1"; }
            public override int GetRemotePort() { return 0; }
            public override string GetLocalAddress() { return "127.0.0.1"; }
            /// <summary>
            /// The local port is always reported as 80, whatever port the listener really uses.
            /// </summary>
            public override int GetLocalPort() { return 80; }
            public override string GetFilePath() { return m_sPath; }
            public override string GetAppPath() { return HttpRuntime.AppDomainAppVirtualPath; }
            public override string GetAppPathTranslated() { return HttpRuntime.AppDomainAppPath; }
            public override string GetFilePathTranslated() { return MapPath(m_sPath); }
            /// <summary>
            /// The leading '/' is removed first, because Path.Combine with a rooted second part
            /// would drop the application path.
            /// </summary>
            public override string MapPath(string virtualPath) { return Path.Combine(HttpRuntime.AppDomainAppPath, virtualPath.TrimStart('/')); }
            /// <summary>
            /// Known headers are turned into their names and looked up in the same list as the
            /// other headers.
            /// </summary>
            public override string GetKnownRequestHeader(int index) { return GetUnknownRequestHeader(GetKnownRequestHeaderName(index)); }
            public override string GetUnknownRequestHeader(string name)
            {
                // Header names match case-insensitively, the first match wins, and a missing
                // header gives null.
                int i = Array.FindIndex(m_sKeys, k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
                return i < 0 ? null : m_sValues[i];
            }
            public override byte[] GetPreloadedEntityBody() { return m_rgBody; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            /// <summary>
            /// Nothing is left to read, because the whole body was preloaded.
            /// </summary>
            public override int ReadEntityBody(byte[] buffer, int size) { return 0; }
            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
            /// <summary>
            /// Known response headers are turned into names, so Serve sees a single list of name
            /// and value pairs.
            /// </summary>
            public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }
            public override void SendUnknownResponseHeader(string name, string value) { OutKeys.Add(name); OutValues.Add(value); }
            public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }
            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                byte[] rgData = File.ReadAllBytes(filename);
                // The whole file is read and then only the requested slice is written; offset and
                // length are narrowed to int.
                Output.Write(rgData, (int)offset, (int)length);
            }
            public override void SendResponseFromFile(IntPtr handle, long offset, long length) { throw new NotSupportedException(); }
            public override void FlushResponse(bool finalFlush) { }
            /// <summary>
            /// Releases Run's wait on Done.
            /// </summary>
            public override void EndOfRequest() { Done.Set(); }
        }
    }
}
