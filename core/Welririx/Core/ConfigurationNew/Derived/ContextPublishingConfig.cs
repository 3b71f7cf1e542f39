using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Welririx.Core.ConfigurationNew.Derived
{
    /// <summary>
    /// Which applet events publish a context message (Config/ContextPublishing.config): MESSAGE entries, each for an
    /// event and the applets (APPLET) that raise it.
    /// </summary>
    public class ContextPublishingConfig : ConfigSection<ContextPublishingConfigElement>
    {
        public ContextPublishingConfig(string fileName, string customFileName) : base(fileName, customFileName, e => new ContextPublishingConfigElement(e)) { }
    }

    public class ContextPublishingConfigElement : ConfigElement
    {
        private readonly List<MessageConfigElement> m_Messages;

        public ContextPublishingConfigElement(XmlElement element) : base(element)
        {
            m_Messages = Children("MESSAGE", e => new MessageConfigElement(e));
        }

        /// <summary>The messages configured for the event (case ignored) that the applet of the moniker raises.</summary>
        public IEnumerable<MessageConfigElement> GetMessage(string @event, string moniker)
        {
            return m_Messages.Where(m => string.Equals(m.Event, @event, StringComparison.OrdinalIgnoreCase) &&
                                         m.Applets.Any(a => a.Moniker == moniker)).ToList();
        }
    }

    public class MessageConfigElement : ConfigElement
    {
        private readonly List<MessageAppletConfigElement> m_Applets;

        public MessageConfigElement(XmlElement element) : base(element)
        {
            m_Applets = Children("APPLET", e => new MessageAppletConfigElement(e));
        }

        internal string Event { get { return Attr("event"); } }
        /// <summary>The right needed to publish; 0 for none.</summary>
        public int AccessId { get { return Int("accessid"); } }
        /// <summary>The id of the applet's component whose data is published.</summary>
        public string CompList { get { return Attr("complist"); } }
        /// <summary>The moniker the message is published under.</summary>
        public string MessageMoniker { get { return Attr("messagemoniker"); } }
        public IEnumerable<MessageAppletConfigElement> Applets { get { return m_Applets; } }
    }

    public class MessageAppletConfigElement : ConfigElement
    {
        public MessageAppletConfigElement(XmlElement element) : base(element) { }

        public string Moniker { get { return Attr("moniker"); } }
        public string CompList { get { return Attr("complist"); } }
        public string MessageMoniker { get { return Attr("messagemoniker"); } }
    }
}
