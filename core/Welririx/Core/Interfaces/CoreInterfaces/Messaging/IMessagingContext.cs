using Welririx.Core.Messaging;

namespace Welririx.Core.Interfaces.CoreInterfaces.Messaging
{
    /// <summary>What a messaging listener is handed: the message being sent.</summary>
    public interface IMessagingContext
    {
        OutboundMessage Message { get; }
    }
}
