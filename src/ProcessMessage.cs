using System;
using System.Collections.Generic;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using Welririx.Core;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Storage;

namespace Welririx.UI.Web
{
	/// <summary>
	/// The rule endpoint: the browser posts an applet's rule (apid, monk, method, vid, src, the form data XML as
	/// data, and the arguments as PARAM tags in args). The rule runs through VisualApplet.CallEventProc on this
	/// page, and the answer is the script of the commands that the call queued. The page's form carries the view
	/// id and whether the rule came from the menu (fromMenu), as a view page's form does. web.config serves it at
	/// CBlock.aspx, the name under which VisualApplet.GetPageName takes the page from the view's stored URL.
	/// </summary>
	public class ProcessMessage : Controls.Page, IRequiresSessionState
	{
		protected override void OnLoad(EventArgs e)
		{
			string vid = Request.Form["vid"], method = Request.Form["method"];
			DataValues = Request.Form["data"];
			LocalStorage.Storage.ViewId = vid;
			var form = new HtmlForm();
			form.Attributes["vid"] = vid;
			form.Attributes["fromMenu"] = Request.Form["fromMenu"] ?? "false";
			Controls.Add(form);
			form.Controls.Add(Commands);

			var rule = new VisualContext(Request.Form["src"], this, null, Request.Form["apid"], Request.Form["monk"], null, null, vid);
			Result r = VisualApplet.CallEventProc(rule, method, (EventDelegate)null, ReadArguments(Request.Form["args"]));
			// The result of KillAppletInstance is not reported: its view is going away.
			if (r.HasFailed && method != VisualApplet.KillAppletInstanceName)
				VisualApplet.OpenErrorBox(r, this);
		}

		protected override void OnPreRender(EventArgs e)
		{
			Commands.Items.Insert(0, new Controls.CmdShowUserWarnings());
		}

		protected override void Render(HtmlTextWriter writer)
		{
			Response.ContentType = "text/javascript";
			Response.AddHeader("Cache-Control", "no-cache");
			Commands.RenderContent(writer, false);
			if (CurrentUser != null)
				CurrentUser.UsersDefaultProvider.CloseConnection();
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
