using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Welririx.Core.Business;

namespace Welririx.Core.Configuration
{
    /// <summary>
    /// The monikers file (Config/Monikers.config): MONIKER(name, label, pagepath) entries with ASSOCIATION(name, value)
    /// children.
    /// </summary>
    internal class MonikersConfig : XMLConfigSource
    {
        private Dictionary<string, XmlElement> m_Monikers = new Dictionary<string, XmlElement>();

        public MonikersConfig(string fileName) : base(fileName)
        {
            Load();
        }

        protected override void Read(XmlElement root)
        {
            var monikers = new Dictionary<string, XmlElement>();
            foreach (XmlElement e in root.GetElementsByTagName("MONIKER"))
                monikers[e.GetAttribute("name")] = e;
            m_Monikers = monikers;
        }

        /// <summary>
        /// The moniker of that name. One not in the file is made from its name when <paramref name="create"/> is set
        /// (no page path, its own name as label); otherwise the result is NoDataFound and the moniker null.
        /// </summary>
        public Result GetMoniker(string name, bool create, out Moniker moniker)
        {
            moniker = null;
            if (string.IsNullOrEmpty(name))
                return new Result(30130, ResultSeverity.Error, "A moniker needs a name");
            XmlElement element;
            var associations = new Hashtable(StringComparer.OrdinalIgnoreCase);
            if (m_Monikers.TryGetValue(name, out element))
            {
                foreach (XmlElement a in element.GetElementsByTagName("ASSOCIATION"))
                    associations[a.GetAttribute("name")] = a.GetAttribute("value");
                moniker = new Moniker(name, element.HasAttribute("label") ? element.GetAttribute("label") : Moniker.GetCompName(name),
                    element.GetAttribute("pagepath"), associations);
            }
            else if (create)
                moniker = new Moniker(name, Moniker.GetCompName(name), string.Empty, associations);
            else
                return Result.NoDataFound;
            return Result.Success;
        }
    }
}
