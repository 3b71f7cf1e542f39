using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Messaging;
using Welririx.Core.Messaging.Listeners;
using Welririx.Core.Security;
using Welririx.Core.Interfaces.CoreInterfaces.Messaging;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.Messaging.Listeners {
	/// <summary>
	/// Messaging listener that adds the exported message data as a script command to the page stored in the message variables
	/// </summary>
	public class ControlCommandListener : AbstractMessagingListener
	{
		public override void AfterMessageExported(IMessagingContext context)
		{
			object o;

			// Only messages that carry an IWelririxPage under "page" are rendered; all others are
			// ignored quietly.
			if (context.Message.Variables.TryGetValue("page", out o))
			{
				IWelririxPage page = o as IWelririxPage;

				if (page != null)
				{
					page.AddCommand(new CmdRenderScript(context.Message.Data));
				}
			}
		}
	}
}
