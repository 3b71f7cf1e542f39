/*
 * Message command that can impose modality, hold callback commands and take another message
 * command to prepend.
 */
using System.Collections.Generic;

namespace Welririx.UI.Web.Controls
{
    public interface IUserMessageCommand
    {
        bool ImposeModal { get; }

        string Message { get; }

        void SetCallbackCommands(List<Command> cmds);

        void PrependMessage(IUserMessageCommand msg);
    }
}
