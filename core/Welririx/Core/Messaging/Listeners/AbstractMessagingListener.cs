using Welririx.Core.Interfaces.CoreInterfaces.Messaging;

namespace Welririx.Core.Messaging.Listeners
{
    /// <summary>A listener that the messaging configuration registers; it hears of each message once its data is exported.</summary>
    public abstract class AbstractMessagingListener
    {
        public virtual void AfterMessageExported(IMessagingContext context)
        {
        }
    }
}
