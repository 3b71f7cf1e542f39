using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.Messaging.Listeners;

namespace Welririx.Core.Messaging.Configuration
{
    /// <summary>Who the application is to the receivers of its messages.</summary>
    public interface IConfiguration
    {
        string GetAccountingEntityId();
        string GetFromLogicalId();
        string GetLocationId();
    }

    /// <summary>
    /// The messaging configuration (Config/Messaging.config unless the system settings name another): the
    /// application's accounting entity, logical id and location, and the listeners (LISTENER type) that hear of every
    /// message sent.
    /// </summary>
    public static class MessagingConfigurationFactory
    {
        private static readonly object s_Lock = new object();
        private static MessagingConfig s_Instance;

        public static IConfiguration Instance
        {
            get { return Config; }
        }

        internal static MessagingConfig Config
        {
            get
            {
                lock (s_Lock)
                {
                    string file = System.IO.Path.Combine(ServerApplication.Path, ServerApplication.SysConfig.GetConfigurationFileName("Messaging"));
                    if (s_Instance == null || s_Instance.FileName != file) s_Instance = new MessagingConfig(file);
                    return s_Instance;
                }
            }
        }
    }

    internal class MessagingConfig : ConfigSection<MessagingConfigElement>, IConfiguration
    {
        public MessagingConfig(string fileName) : base(fileName, null, e => new MessagingConfigElement(e)) { }

        public string GetAccountingEntityId() { return Config.Attribute("accountingentity"); }
        public string GetFromLogicalId() { return Config.Attribute("logicalid"); }
        public string GetLocationId() { return Config.Attribute("locationid"); }

        /// <summary>A new listener of each registered type, in the order of the file.</summary>
        public IEnumerable<AbstractMessagingListener> CreateListeners()
        {
            foreach (string typeName in Config.ListenerTypes)
            {
                Type type;
                ServerApplication.GetType(typeName, out type).Assert("Unknown messaging listener " + typeName);
                yield return (AbstractMessagingListener)Activator.CreateInstance(type);
            }
        }
    }

    internal class MessagingConfigElement : ConfigElement
    {
        public MessagingConfigElement(XmlElement element) : base(element)
        {
            ListenerTypes = Children("LISTENER", e => e.GetAttribute("type")).Where(t => t.Length > 0).ToList();
        }

        public string Attribute(string name) { return Attr(name); }
        public List<string> ListenerTypes { get; private set; }
    }
}
