using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Welririx.Core
{
    /// <summary>
    /// The texts that the code shows, by id, read from a plain strings file:
    /// <c>&lt;STRINGS&gt;&lt;STRING id="Help"&gt;Help&lt;/STRING&gt;…&lt;/STRINGS&gt;</c>. A text may hold
    /// <c>{0}</c>… for the arguments given. There is one set of texts, whatever the owner asking.
    /// </summary>
    public class StringResources
    {
        private readonly Dictionary<string, string> m_Strings;
        private readonly Dictionary<string, Dictionary<string, string>> m_Files = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public StringResources(string fileName)
        {
            m_Strings = File.Exists(fileName) ? Read(fileName) : new Dictionary<string, string>();
        }

        /// <summary>The text of the id; an unknown id gives <c>![id]!</c>, so that it shows on the page.</summary>
        public string LoadLocalString(string id)
        {
            return LoadLocalString(id, (Type)null);
        }

        public string LoadLocalString(string id, Type owner, params string[] args)
        {
            string text;
            return m_Strings.TryGetValue(id ?? string.Empty, out text) ? Format(text, args) : "![" + id + "]!";
        }

        public string LoadLocalString(string id, object owner, params string[] args)
        {
            return LoadLocalString(id, owner == null ? null : owner.GetType(), args);
        }

        /// <summary>Sets dest to the text of the id. An unknown id leaves dest as it was and gives NoDataFound.</summary>
        public Result LoadLocalString(ref string dest, Type owner, string id, params string[] args)
        {
            string text;
            if (!m_Strings.TryGetValue(id ?? string.Empty, out text)) return Result.NoDataFound;
            dest = Format(text, args);
            return Result.Success;
        }

        public Result LoadLocalString(ref string dest, object owner, string id, params string[] args)
        {
            return LoadLocalString(ref dest, owner == null ? null : owner.GetType(), id, args);
        }

        /// <summary>
        /// Sets dest to the text of the id in another strings file (a path below the application, or a .resx
        /// file). A missing file or id sets dest to <c>![id]!</c> and fails.
        /// </summary>
        public Result LoadStringFromResourceFile(ref string dest, string ident, string fileName, params string[] args)
        {
            string text = null;
            try
            {
                Dictionary<string, string> strings;
                lock (m_Files)
                {
                    if (!m_Files.TryGetValue(fileName, out strings))
                    {
                        string path = System.IO.Path.IsPathRooted(fileName) ? fileName : System.IO.Path.Combine(ServerApplication.Path, fileName);
                        m_Files.Add(fileName, strings = Read(path));
                    }
                }
                strings.TryGetValue(ident ?? string.Empty, out text);
            }
            catch (Exception)
            {
            }
            if (text == null)
            {
                dest = "![" + ident + "]!";
                return new Result(15001, ResultSeverity.Fatal, string.Format("Failed to find a resource string '{1}' for file '{0}'", fileName, ident));
            }
            dest = Format(text, args);
            return Result.Success;
        }

        private static Dictionary<string, string> Read(string fileName)
        {
            var strings = new Dictionary<string, string>(StringComparer.Ordinal);
            var doc = new XmlDocument();
            doc.Load(fileName);
            foreach (XmlElement e in doc.SelectNodes("/STRINGS/STRING[@id]"))
                strings[e.GetAttribute("id")] = e.InnerText;
            foreach (XmlElement e in doc.SelectNodes("/root/data[@name]"))
                strings[e.GetAttribute("name")] = e["value"] == null ? string.Empty : e["value"].InnerText;
            return strings;
        }

        private static string Format(string text, string[] args)
        {
            if (args == null || args.Length == 0) return text;
            try { return string.Format(ServerApplication.Culture, text, args); }
            catch (FormatException) { return text; }
        }
    }
}
