/*
 * Queues content URLs with their types for one view and writes a single client call: the view is
 * looked up into a local variable, and its AddViewContentReference receives the URL-to-type map as
 * JSON plus the callback text.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Web.UI;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for AddScriptReference.
	/// </summary>
	/// <filepath>Applets\Utilities\Controls\CmdAddViewContentReference.cs</filepath>
	public class CmdAddViewContentReference : Command
	{
		private string _viewId;
		private string _callBack;
		private Dictionary<string,string> _scripts = new Dictionary<string, string>();
		public CmdAddViewContentReference(string viewId, string callBack)
		{
			_viewId = viewId;
			_callBack = callBack;
		}

		public void AddContent(string type, string url)
		{
			// Keyed by URL, so a repeated URL is ignored and keeps its first type;
			// AddContent("script", "a.js") serializes as {"a.js":"script"}.
			if(!_scripts.ContainsKey(url))
				_scripts.Add(url, type);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Emits a local variable; the reference call itself goes through it.
			writer.WriteLine("var viewContent = {0};", ControlUtils.GetView(_viewId));
			JavaScriptSerializer ser = new JavaScriptSerializer();
			writer.WriteLine("viewContent.AddViewContentReference( {0}, {1} );", ser.Serialize(_scripts), _callBack);
		}
	}
}
