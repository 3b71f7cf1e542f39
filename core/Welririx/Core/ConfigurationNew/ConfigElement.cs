using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Welririx.Core.ConfigurationNew
{
    /// <summary>
    /// One element of a configuration file. Values are attributes; a missing or empty attribute gives the default.
    /// </summary>
    public abstract class ConfigElement
    {
        private readonly XmlElement m_Element;

        protected ConfigElement(XmlElement element)
        {
            m_Element = element;
        }

        protected string Attr(string name)
        {
            return m_Element != null && m_Element.HasAttribute(name) ? m_Element.GetAttribute(name) : null;
        }

        protected int Int(string name, int defaultValue = 0)
        {
            int value;
            return int.TryParse(Attr(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        protected int? NullableInt(string name)
        {
            int value;
            return int.TryParse(Attr(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : (int?)null;
        }

        protected double Double(string name, double defaultValue = 0)
        {
            double value;
            return double.TryParse(Attr(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        protected bool Bool(string name, bool defaultValue = false)
        {
            bool value;
            return bool.TryParse(Attr(name), out value) ? value : defaultValue;
        }

        protected T Enum<T>(string name, T defaultValue) where T : struct
        {
            T value;
            return System.Enum.TryParse(Attr(name), true, out value) ? value : defaultValue;
        }

        /// <summary>The child elements with the tag, in document order, made into elements.</summary>
        protected List<T> Children<T>(string tag, Func<XmlElement, T> make)
        {
            if (m_Element == null) return new List<T>();
            return m_Element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == tag).Select(make).ToList();
        }

        /// <summary>The first child element with the tag, or null.</summary>
        protected T Child<T>(string tag, Func<XmlElement, T> make) where T : class
        {
            XmlElement child = m_Element == null ? null : m_Element.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == tag);
            return child == null ? null : make(child);
        }

        /// <summary>The text of the first child element with the tag, or null.</summary>
        protected string ChildText(string tag)
        {
            XmlElement child = m_Element == null ? null : m_Element.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == tag);
            return child == null ? null : child.InnerText.Trim();
        }
    }

    /// <summary>A configuration file whose root is read into the element <typeparamref name="T"/>.</summary>
    public abstract class ConfigSection<T> : Welririx.Core.Configuration.XMLConfigSource where T : ConfigElement
    {
        private readonly Func<XmlElement, T> m_Make;

        protected ConfigSection(string fileName, string customFileName, Func<XmlElement, T> make) : base(fileName, customFileName)
        {
            m_Make = make;
            Load();
        }

        public T Config { get; private set; }

        protected override void Read(XmlElement root)
        {
            Config = m_Make(root);
        }
    }
}
