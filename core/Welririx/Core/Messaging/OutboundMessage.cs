using System.Collections.Generic;
using Welririx.Core.Business;

namespace Welririx.Core.Messaging
{
    public enum MessageTrigger
    {
        /// <summary>An applet event publishes the context the user works in.</summary>
        ContextPublish
    }

    public enum MessageVerb
    {
        Publish
    }

    /// <summary>A message about a component (its noun is the moniker it is published under) and the variables sent with it.</summary>
    public class OutboundMessage
    {
        public OutboundMessage(IComponent component, MessageTrigger trigger, string noun, MessageVerb verb)
        {
            Component = component;
            Trigger = trigger;
            Noun = noun;
            Verb = verb;
            Variables = new Dictionary<string, object>();
        }

        public IComponent Component { get; private set; }
        public MessageTrigger Trigger { get; private set; }
        public string Noun { get; private set; }
        public MessageVerb Verb { get; private set; }
        public IDictionary<string, object> Variables { get; private set; }
        /// <summary>The exported message: a script that posts it, as JSON, to the window that hosts the page.</summary>
        public string Data { get; internal set; }
    }

    public static class MessageFactory
    {
        public static OutboundMessage CreateOutboundMessage(IComponent component, MessageTrigger trigger, string noun, MessageVerb verb)
        {
            return new OutboundMessage(component, trigger, noun, verb);
        }
    }
}
