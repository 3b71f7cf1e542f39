using System.IO;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.SessionState;

namespace Welririx.ServerControls.Ajax
{
    /// <summary>
    /// The AJAX endpoint: reads the posted JSON SessionEnvelope, runs its applet events in a server session
    /// context and writes the response envelope (actions and results) as JSON.
    /// </summary>
    public class ServerSessionHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            var serializer = new JavaScriptSerializer();
            serializer.RegisterConverters(new JavaScriptConverter[] { new WelririxJavaScriptConverter() });
            string json;
            using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                json = reader.ReadToEnd();

            ServerSessionContext.Enter(serializer.Deserialize<SessionEnvelope>(json));
            SessionEnvelope response;
            try
            {
                AppletManager.ProcessRequest(ServerSessionContext.Current);
            }
            finally
            {
                response = ServerSessionContext.Exit();
            }

            context.Response.ContentType = "application/json";
            context.Response.AddHeader("Cache-Control", "no-cache");
            context.Response.Write(serializer.Serialize(response));
        }
    }
}
