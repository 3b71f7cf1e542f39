/*
 * Reads the autocomplete settings. AutoCompleteConfig loads the main and custom files and builds
 * one AutoCompleteConfigElement from their root. That element wraps COMPONENTS, whose COMPONENT
 * children are filtered by their enabled flag, and CODEDEFINITION. Both kinds share
 * BaseComponentConfigElement, which reads the moniker, lookup property, display text, minimum
 * characters, service URL and an optional INDEXES child. IndexesConfigElement then yields the
 * INDEX properties, either all of them or only those with one behavior.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Welririx.Core.ConfigurationNew.Derived.IndexSearch
{
    /// <summary>
    /// Autocomplete of bound edit boxes (Config/AutoComplete.config): the components (by moniker) whose property is
    /// looked up as the user types, the other properties (indexes) that narrow the lookup, and the same for code
    /// definitions.
    /// </summary>
    public class AutoCompleteConfig : ConfigSection<AutoCompleteConfigElement>
    {
        public AutoCompleteConfig(string fileName, string customFileName) : base(fileName, customFileName, e => new AutoCompleteConfigElement(e)) { }
    }

    public class AutoCompleteConfigElement : ConfigElement
    {
        public AutoCompleteConfigElement(XmlElement element) : base(element)
        {
            // A missing COMPONENTS element is replaced by one built from null, so Components is
            // never null; CodeDefinition has no such fallback and may be null.
            Components = Child("COMPONENTS", e => new ComponentsConfigElement(e)) ?? new ComponentsConfigElement(null);
            CodeDefinition = Child("CODEDEFINITION", e => new CodeDefinitionConfigElement(e));
        }

        public bool Enabled { get { return Bool("enabled"); } }
        public ComponentsConfigElement Components { get; private set; }
        public CodeDefinitionConfigElement CodeDefinition { get; private set; }
    }

    public class ComponentsConfigElement : ConfigElement
    {
        private readonly List<ComponentConfigElement> m_Components;

        public ComponentsConfigElement(XmlElement element) : base(element)
        {
            m_Components = Children("COMPONENT", e => new ComponentConfigElement(e));
        }

        /// <summary>
        /// Returns a fresh list of the components whose enabled attribute is true or absent (see
        /// Enabled below); an empty COMPONENTS gives an empty list.
        /// </summary>
        public IEnumerable<ComponentConfigElement> GetAllEnabedComponents()
        {
            return m_Components.Where(c => c.Enabled).ToList();
        }
    }

    /// <summary>What is looked up for a component: the property, the text shown, and the indexes that narrow it.</summary>
    public abstract class BaseComponentConfigElement : ConfigElement
    {
        private string m_Moniker;

        protected BaseComponentConfigElement(XmlElement element) : base(element)
        {
            m_Moniker = Attr("moniker");
            Indexes = Child("INDEXES", e => new IndexesConfigElement(e));
        }

        /// <summary>
        /// Read once in the constructor and settable afterwards. Assigning it changes what this
        /// property returns but not ComponentConfigElement.Id, which rereads the moniker attribute
        /// on each call.
        /// </summary>
        public string Moniker { get { return m_Moniker; } set { m_Moniker = value; } }
        public string Property { get { return Attr("property"); } }
        /// <summary>
        /// With no display attribute, the text shown falls back to the looked-up property name.
        /// </summary>
        public string Display { get { return Attr("display") ?? Property; } }
        public int MinChars { get { return Int("minchars"); } }
        public string ServiceUrl { get { return Attr("serviceurl"); } }
        public bool Enabled { get { return Bool("enabled", true); } }
        /// <summary>The indexes, or null when only the property itself is indexed.</summary>
        public IndexesConfigElement Indexes { get; private set; }
    }

    public class ComponentConfigElement : BaseComponentConfigElement
    {
        public ComponentConfigElement(XmlElement element) : base(element) { }

        /// <summary>The component's moniker, under which the lookups are grouped.</summary>
        public string Id { get { return Attr("moniker"); } }
    }

    public class CodeDefinitionConfigElement : BaseComponentConfigElement
    {
        public CodeDefinitionConfigElement(XmlElement element) : base(element) { }
    }

    public enum IndexToAutoCompletePropertyBehavior { Normal, SelfReference, Multiple }

    public class IndexesConfigElement : ConfigElement
    {
        private readonly List<IndexConfigElement> m_Indexes;

        public IndexesConfigElement(XmlElement element) : base(element)
        {
            m_Indexes = Children("INDEX", e => new IndexConfigElement(e));
        }

        public IEnumerable<string> GetIndexes()
        {
            // Lists every INDEX property whatever its behavior; a property named twice appears
            // twice.
            return m_Indexes.Select(i => i.Property).ToList();
        }

        /// <summary>The indexed properties that behave as asked.</summary>
        public IEnumerable<string> GetSpecificIndexBehaviors(IndexToAutoCompletePropertyBehavior behavior)
        {
            // Example: with INDEX entries A (no behavior attribute) and B (behavior Multiple),
            // asking for Normal gives [A] and asking for Multiple gives [B], because a missing
            // behavior counts as Normal.
            return m_Indexes.Where(i => i.Behavior == behavior).Select(i => i.Property).ToList();
        }
    }

    public class IndexConfigElement : ConfigElement
    {
        public IndexConfigElement(XmlElement element) : base(element) { }

        public string Property { get { return Attr("property"); } }
        public IndexToAutoCompletePropertyBehavior Behavior { get { return Enum("behavior", IndexToAutoCompletePropertyBehavior.Normal); } }
    }
}
