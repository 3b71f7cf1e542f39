using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Xml;
using Welririx.Core;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Storage;

namespace Welririx.UI.Web
{
	/// <summary>
	/// The rule endpoint: the browser posts an applet's rule (apid, monk, method, vid, src, the form data XML as
	/// data, and the arguments as PARAM tags in args). The rule runs through VisualApplet.CallEventProc on a page
	/// object, and the answer is the script of the commands that the call queued.
	/// </summary>
	public class ProcessMessage : IHttpHandler, IRequiresSessionState
	{
		public bool IsReusable { get { return true; } }

		public void ProcessRequest(HttpContext context)
		{
			HttpRequest request = context.Request;
			string vid = request.Form["vid"];
			var page = new Controls.Page();
			page.DataValues = request.Form["data"];
			LocalStorage.Storage.ViewId = vid;

			var rule = new VisualContext(request.Form["src"], page, null, request.Form["apid"], request.Form["monk"], null, null, vid);
			string method = request.Form["method"];
			Result r = page.Commands.RunWithinView(vid, () =>
			{
				Result res = VisualApplet.CallEventProc(rule, method, (EventDelegate)null, ReadArguments(request.Form["args"]));
				// The result of KillAppletInstance is not reported: the view is going away.
				if (res.HasFailed && method != VisualApplet.KillAppletInstanceName)
					VisualApplet.OpenErrorBox(res, page);
				return res;
			});

			context.Response.ContentType = "text/javascript";
			context.Response.AddHeader("Cache-Control", "no-cache");
			using (var writer = new HtmlTextWriter(context.Response.Output))
				page.Commands.RenderContent(writer, false);
			if (page.CurrentUser != null)
				page.CurrentUser.UsersDefaultProvider.CloseConnection();
		}

		/// <summary>The rule's arguments from their PARAM tags (Converter.ObjectToParamTag); an empty tag is null.</summary>
		public static object[] ReadArguments(string tags)
		{
			var args = new List<object>();
			if (!string.IsNullOrEmpty(tags))
			{
				var doc = new XmlDocument();
				doc.LoadXml("<ARGS>" + tags + "</ARGS>");
				foreach (XmlElement param in doc.DocumentElement.SelectNodes("PARAM"))
					args.Add(param.HasAttribute("val") ? Converter.StringToObject(param.GetAttribute("val"), param.GetAttribute("type")) : null);
			}
			return args.ToArray();
		}
	}
}
