using System.Collections.Generic;
using System.Xml;

namespace Welririx.Core.ConfigurationNew.Derived.DocumentProviders
{
    /// <summary>
    /// The document providers (Config/DocumentProviders.config): PROVIDERS/PROVIDER entries naming the assembly and
    /// class that reach a document management system.
    /// </summary>
    public class DocumentProvidersConfig : ConfigSection<DocumentProvidersConfigElement>
    {
        public DocumentProvidersConfig(string fileName, string applicationPath)
            : base(fileName, null, e => new DocumentProvidersConfigElement(e, applicationPath)) { }
    }

    public class DocumentProvidersConfigElement : ConfigElement
    {
        public DocumentProvidersConfigElement(XmlElement element, string applicationPath) : base(element)
        {
            List = Child("PROVIDERS", e => new DocumentProviderListElement(e, applicationPath)) ?? new DocumentProviderListElement(null, applicationPath);
        }

        public DocumentProviderListElement List { get; private set; }
    }

    public class DocumentProviderListElement : ConfigElement
    {
        private readonly List<DocumentProviderElement> m_Providers;

        public DocumentProviderListElement(XmlElement element, string applicationPath) : base(element)
        {
            m_Providers = Children("PROVIDER", e => new DocumentProviderElement(e, applicationPath));
        }

        public IEnumerable<DocumentProviderElement> DocumentProviders { get { return m_Providers; } }
    }

    public class DocumentProviderElement : ConfigElement
    {
        private readonly string m_ApplicationPath;

        public DocumentProviderElement(XmlElement element, string applicationPath) : base(element)
        {
            m_ApplicationPath = applicationPath;
        }

        /// <summary>The kind of provider, for example "EDMS".</summary>
        public string Type { get { return Attr("type") ?? ""; } }
        public string Name { get { return Attr("name") ?? ""; } }
        /// <summary>The full path of the provider's assembly (a relative setting is rooted at the application folder).</summary>
        public string AssemblyLocation
        {
            get { string file = Attr("assembly"); return string.IsNullOrEmpty(file) ? "" : System.IO.Path.Combine(m_ApplicationPath, file); }
        }
        public string ProviderFullClassName { get { return Attr("class") ?? ""; } }
        /// <summary>The key of the formula that builds the provider's search from the record.</summary>
        public int SearchFormulaKey { get { return Int("searchformulakey"); } }
    }
}
