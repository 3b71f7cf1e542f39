using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace Welririx.Core
{
    /// <summary>Reading XML text and files, and escaping text for XML.</summary>
    public static class XmlUtils
    {
        /// <summary>
        /// A reader over XML text. Posted page data is a run of elements with no single root, so text without
        /// an XML declaration is read as a fragment.
        /// </summary>
        public static XmlTextReader ReadXml(string xml)
        {
            xml = xml ?? string.Empty;
            if (xml.TrimStart('\uFEFF', ' ', '\t', '\r', '\n').StartsWith("<?xml", StringComparison.Ordinal))
                return new XmlTextReader(new StringReader(xml));
            return new XmlTextReader(xml, XmlNodeType.Element, null);
        }

        public static string XmlEscapeString(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        private static readonly Regex s_Entity = new Regex("&(lt|gt|quot|apos|amp|#[0-9]+|#x[0-9a-fA-F]+);", RegexOptions.Compiled);

        public static string XmlUnEscapeString(string text)
        {
            if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
            return s_Entity.Replace(text, m =>
            {
                string e = m.Groups[1].Value;
                switch (e)
                {
                    case "lt": return "<";
                    case "gt": return ">";
                    case "quot": return "\"";
                    case "apos": return "'";
                    case "amp": return "&";
                }
                int code = e[1] == 'x' ? Convert.ToInt32(e.Substring(2), 16) : int.Parse(e.Substring(1));
                return char.ConvertFromUtf32(code);
            });
        }

        public static Result LoadXMLDomFromFile(string fileName, ref XmlDocument doc)
        {
            try
            {
                var loaded = new XmlDocument();
                loaded.Load(fileName);
                doc = loaded;
                return Result.Success;
            }
            catch (Exception e)
            {
                return new Result(typeof(XmlUtils), ResultEvent.INVALID_ATTRIBUTE_XML, ResultSeverity.Error, "Could not load XML file " + fileName + ": " + e.Message, e);
            }
        }

        /// <summary>Parses XML text; a parse error is thrown naming the calling function.</summary>
        public static XmlDocument LoadXMLFromString(string xml, string caller)
        {
            var doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException e)
            {
                throw new XmlException(caller + ": invalid XML: " + e.Message, e);
            }
            return doc;
        }

        /// <summary>The nodes an XPath selects below a node; when required, finding none is an error naming the caller.</summary>
        public static XmlNodeList GetNodes(XmlNode node, string caller, string xpath, bool required = true)
        {
            XmlNodeList nodes = node.SelectNodes(xpath);
            if (required && nodes.Count == 0)
                throw new XmlException(string.Format("{0}: no {1} node found", caller, xpath));
            return nodes;
        }

        /// <summary>
        /// The value of an attribute of the node, or of the node that <paramref name="xpath"/> selects below it
        /// (empty: the node itself). A missing attribute is an error when required, else gives the default.
        /// </summary>
        public static string ExtractAttributeValueAsString(XmlNode node, string caller, string xpath, string attribute, bool required = true, string defaultValue = "")
        {
            XmlNode target = string.IsNullOrEmpty(xpath) ? node : node.SelectSingleNode(xpath);
            XmlAttribute attr = target == null || target.Attributes == null ? null : target.Attributes[attribute];
            if (attr != null) return attr.Value;
            if (required)
                throw new XmlException(string.Format("{0}: attribute {1} missing on {2}", caller, attribute, node.Name));
            return defaultValue;
        }
    }
}
