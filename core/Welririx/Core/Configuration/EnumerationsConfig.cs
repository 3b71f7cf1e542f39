using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Welririx.Core.Configuration
{
    /// <summary>
    /// How enumerations show (Config/Enumerations.config): ENUM entries by type name, with the member that means
    /// "none", whether the values are stored as characters, and the display text of members (VALUE).
    /// </summary>
    public class EnumerationsConfig : XMLConfigSource
    {
        private Dictionary<string, XmlElement> m_Enums = new Dictionary<string, XmlElement>();
        private readonly Dictionary<Type, EnumerationUtil> m_Utils = new Dictionary<Type, EnumerationUtil>();

        public EnumerationsConfig(string fileName) : base(fileName)
        {
            Load();
        }

        protected override void Read(XmlElement root)
        {
            var enums = new Dictionary<string, XmlElement>();
            foreach (XmlElement e in root.GetElementsByTagName("ENUM"))
                enums[e.GetAttribute("type")] = e;
            lock (m_Utils)
            {
                m_Enums = enums;
                m_Utils.Clear();
            }
        }

        /// <summary>The members of the enumeration and how they show; kept per type.</summary>
        public EnumerationUtil GetEnumerationUtil(Type enumType)
        {
            lock (m_Utils)
            {
                EnumerationUtil util;
                if (!m_Utils.TryGetValue(enumType, out util))
                {
                    XmlElement config;
                    m_Enums.TryGetValue(enumType.FullName, out config);
                    util = new EnumerationUtil(enumType, config);
                    m_Utils.Add(enumType, util);
                }
                return util;
            }
        }
    }

    /// <summary>
    /// The members of an enumeration in declared order (the same boxed values each time, so that a member compares
    /// equal to <see cref="NoneValue"/>), with their display texts.
    /// </summary>
    public class EnumerationUtil : IEnumerable
    {
        private readonly List<Enum> m_Values;
        private readonly Dictionary<string, string> m_Texts = new Dictionary<string, string>();

        public EnumerationUtil(Type enumType, XmlElement config)
        {
            m_Values = Enum.GetValues(enumType).Cast<Enum>().ToList();
            string none = "None";
            if (config != null)
            {
                if (config.HasAttribute("none")) none = config.GetAttribute("none");
                IsChar = config.GetAttribute("char") == "true";
                foreach (XmlElement value in config.GetElementsByTagName("VALUE"))
                    m_Texts[value.GetAttribute("name")] = value.GetAttribute("text");
            }
            NoneValue = m_Values.FirstOrDefault(v => v.ToString() == none);
        }

        public int Count { get { return m_Values.Count; } }
        public bool HasNoneValue { get { return NoneValue != null; } }
        /// <summary>The member that stands for no value, or null.</summary>
        public Enum NoneValue { get; private set; }
        /// <summary>Whether the values are stored as the characters of their codes.</summary>
        internal bool IsChar { get; private set; }

        public string GetDisplayText(Enum value)
        {
            string text;
            return m_Texts.TryGetValue(value.ToString(), out text) ? text : value.ToString();
        }

        /// <summary>The stored value of the member: its code, or the character of its code.</summary>
        public object GetUnderlyingValue(Enum value, bool isChar)
        {
            long code = Convert.ToInt64(value);
            return isChar ? (object)(char)code : Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
        }

        public IEnumerator GetEnumerator() { return m_Values.GetEnumerator(); }

        /// <summary>
        /// The enumeration type of a bound property: <paramref name="bind"/> is "list.Property[.Property…]" on the
        /// component of <paramref name="moniker"/> (a type's full name); <paramref name="isChar"/> tells whether its
        /// values are stored as characters.
        /// </summary>
        public static Result GetEnumerationTypeInfo(string moniker, string bind, out Type enumType, out bool isChar)
        {
            enumType = null;
            isChar = false;
            Type type;
            Result result = ServerApplication.GetType(moniker, out type);
            if (result.HasFailed) return result;
            foreach (string name in bind.Split('.').Skip(1))
            {
                PropertyInfo property = type.GetProperty(name);
                if (property == null)
                    return new Result(30121, ResultSeverity.Error, string.Format("{0} has no property {1} (bind {2})", type.FullName, name, bind));
                type = property.PropertyType;
            }
            if (!type.IsEnum)
                return new Result(30122, ResultSeverity.Error, string.Format("The bind {0} of {1} is not an enumeration", bind, moniker));
            enumType = type;
            isChar = ServerApplication.EnumerationsConfig.GetEnumerationUtil(type).IsChar;
            return Result.Success;
        }
    }
}
