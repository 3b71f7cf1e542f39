/*
 * Shows the warnings collected in ServerApplication.UserWarnings as one modal message box, joining
 * their descriptions with <br>, then clears them from the context once rendered.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	public class CmdShowUserWarnings : Command, IUserMessageCommand
	{
		private List<Command> _callBackCommands;
		public bool ImposeModal
		{
			// A null warnings list counts as no warnings.
			get { return ServerApplication.UserWarnings != null && ServerApplication.UserWarnings.Count > 0; }
		}

		public string Message
		{
			get
			{
                string message = "";
                if (ServerApplication.UserWarnings != null)
                {
                    foreach (Result result in ServerApplication.UserWarnings)
                    {
                        // A break goes in only once the text so far is non-blank, so no break
                        // comes before the first description.
                        if (!String.IsNullOrWhiteSpace(message))
                        {
                            message += "<br>";
                        }

                        message += result.Description;
                    }
                }

                return message;
			}
		}

		public void PrependMessage(IUserMessageCommand msg)
		{
            if(ServerApplication.UserWarnings != null){
			    // The other command's message becomes an informational warning with code 0 and
			    // then appears through Message like any other warning.
			    ServerApplication.UserWarnings.Add(new Result(0, ResultSeverity.Informational, msg.Message));
		    }
        }

		public void SetCallbackCommands(List<Command> cmds)
		{
			_callBackCommands = cmds;
		}

		protected override void Render(HtmlTextWriter writer)
		{
            if (ServerApplication.UserWarnings != null)
            {
                // A null button array gives Spacer,Close, and the non-empty title stops setTitle
                // from replacing it. The box is added as a child so that RenderChildren writes it.
                CmdShowMessageBox msgbox = new CmdShowMessageBox(
                    CmdShowMessageBox.MessageBoxType.Message, "Message", Message, null, -1, -1, false, null, null);
                Controls.Add(msgbox);

                if (msgbox != null)
                {
                    msgbox.SetCallbackCommands(_callBackCommands);
                }

                RenderChildren(writer);

                ServerApplication.ClearUserWarningsFromContext();
            }
		}
	}
}
