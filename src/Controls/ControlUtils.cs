/*
 * Static helpers that build JavaScript snippets for locating views and controls on the client.
 */
using System.Web;
using System.Web.UI;
using Welririx.Core;

namespace Welririx.UI.Web.Controls {
	public class ControlUtils {
		public static void RenderFindControlScript(System.Web.UI.HtmlTextWriter writer, string var, string id) {
			writer.WriteLine(ControlUtils.GetFindControlScript(var, id));
		}

		public static string GetFindControlScript(string var, string id) {
			// Searches cview.document with an empty type and view id.
			return GetFindControlScript(var, id, "cview.document", "", "");
		}

		public static string GetViewDocument(string viewId) {
			return GetView(viewId) + ".document";
		}

		public static string GetView(string viewId) {
			return "GetView('" + viewId + "')";
		}

		public static string GetFindControlScript(string var, string id, string doc, string type = "", string viewId = "") {
			// The view id is written before the type, so ("c", "x", "d", "T", "V") gives var
			// c=GetControl("x",d, "V", "T");.
			return string.Format("var {0}=GetControl(\"{1}\",{2}, \"{3}\", \"{4}\");", var, id, doc, viewId, type);
		}
	}
}
