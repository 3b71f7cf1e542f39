using System;
using System.IO;
using System.Xml;
using Welririx.Core.Business;

namespace Welririx.Core.Configuration
{
    /// <summary>
    /// The content layout (Config/ContentLayout.config): APPLETS/PRODFAMILY(name)/APPLET(name, title, infoviewer)/
    /// PAGE(name, title, description, path, sharedby) holding COMPONENT(complistid, mon, canlink, primary), UCCITEM and
    /// TABITEM entries. The content manager writes new entries into the file; each lookup reads it as it is.
    /// </summary>
    public class ContentConfig : XMLConfigSource
    {
        public ContentConfig(string fileName) : base(fileName) { }

        protected override void Read(XmlElement root) { }

        /// <summary>A reader on the PRODFAMILY element of the family (case ignored); NoDataFound when there is none.</summary>
        public Result FindProductFamilyNode(string familyName, out XmlTextReader reader)
        {
            reader = Open();
            if (FindElement(reader, "PRODFAMILY", familyName, -1)) return Result.Success;
            reader = null;
            return Result.NoDataFound;
        }

        /// <summary>A reader on the APPLET element of the applet's moniker (case ignored); NoDataFound when there is none.</summary>
        public Result FindAppletNode(string appletMoniker, out XmlTextReader reader)
        {
            Result result = FindProductFamilyNode(Moniker.GetFamilyName(appletMoniker), out reader);
            if (result.IsSuccess && !result.IsNoDataFound)
            {
                if (FindElement(reader, "APPLET", Moniker.GetCompName(appletMoniker), reader.Depth)) return Result.Success;
                reader = null;
                result = Result.NoDataFound;
            }
            return result;
        }

        /// <summary>
        /// The component of the applet's page whose record the page is about: the COMPONENT marked primary, else the
        /// first one. <paramref name="componentType"/> is its moniker's type (null when no loaded assembly has it).
        /// </summary>
        public Result GetPrimaryComponent(string appletMoniker, string pageName, out Type componentType, out string componentId)
        {
            componentType = null;
            componentId = null;
            var doc = ReadDocument(FileName);
            XmlElement page = null;
            foreach (XmlElement family in doc.DocumentElement.SelectNodes("//PRODFAMILY"))
                if (Same(family, Moniker.GetFamilyName(appletMoniker)))
                    foreach (XmlElement applet in family.SelectNodes("APPLET"))
                        if (Same(applet, Moniker.GetCompName(appletMoniker)))
                            foreach (XmlElement p in applet.SelectNodes("PAGE"))
                                if (page == null && Same(p, pageName)) page = p;
            if (page == null) return Result.NoDataFound;
            var component = page.SelectSingleNode("COMPONENT[@primary='true']") as XmlElement ?? page.SelectSingleNode("COMPONENT") as XmlElement;
            if (component == null) return Result.NoDataFound;
            componentId = component.GetAttribute("complistid");
            ServerApplication.GetType(component.GetAttribute("mon"), out componentType);
            return Result.Success;
        }

        private static bool Same(XmlElement element, string name)
        {
            return string.Equals(element.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase);
        }

        private XmlTextReader Open()
        {
            return new XmlTextReader(new StringReader(File.ReadAllText(FileName))) { XmlResolver = null, WhitespaceHandling = WhitespaceHandling.None };
        }

        /// <summary>Moves to the next element of the tag and name below <paramref name="depth"/> (any depth when -1).</summary>
        private static bool FindElement(XmlTextReader reader, string tag, string name, int depth)
        {
            while (reader.Read() && (depth < 0 || reader.Depth > depth))
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == tag &&
                    string.Equals(reader.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
