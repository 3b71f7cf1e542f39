using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;

namespace Welririx.Core.AgencyUtils
{
    /// <summary>
    /// The agency personalization file (Config/AgencyPersonalization.config unless the system settings name another)
    /// and the folder of the agency's generated sources (<see cref="ServerApplication.GetEnhancementDirectory"/>, with
    /// the compiled assemblies under its bin). The file holds the extension classes (EXTCLASSES/NAMESPACE/EXTCLASS),
    /// the pages they are linked to (PAGELINKS/FAMILY/APPLET/PAGE/EXTAUTO) and the assemblies that could not be deleted
    /// (LOCKEDASSEMBLIES/ASSEMBLY). A thread that opens it to write holds it locked until it saves or releases it.
    /// </summary>
    public static class AgencyConfig
    {
        private const string RootTag = "AGENCYPERSONALIZATION";
        private const int LockWaitMilliseconds = 10000;

        [ThreadStatic]
        private static FileStream t_Lock;

        /// <summary>The application-relative virtual folder of the generated sources, ending with "/".</summary>
        public static string RelativeSourceFilePath
        {
            get { return "~/" + ServerApplication.GetEnhancementDirectory() + "/"; }
        }

        /// <summary>The physical folder of the generated sources, ending with a separator.</summary>
        public static string PhysicalSourceFilePath
        {
            get { return Path.Combine(ServerApplication.Path, ServerApplication.GetEnhancementDirectory()) + Path.DirectorySeparatorChar; }
        }

        /// <summary>The physical folder of the personalization file, ending with a separator.</summary>
        public static string PhysicalConfigPath
        {
            get { return Path.GetDirectoryName(ConfigFile) + Path.DirectorySeparatorChar; }
        }

        /// <summary>The personalization file's name.</summary>
        public static string AgencyConfigFile
        {
            get { return Path.GetFileName(ConfigFile); }
        }

        private static string ConfigFile
        {
            get { return Path.Combine(ServerApplication.Path, ServerApplication.SysConfig.GetConfigurationFileName("AgencyPersonalization")); }
        }

        #region The file

        /// <summary>Writes a new personalization file (when there is none) with the page links of the family and applet.</summary>
        public static Result InitializeNewConfigFile(string family, string applet)
        {
            try
            {
                Directory.CreateDirectory(PhysicalConfigPath);
                if (File.Exists(ConfigFile)) return Result.Success;
                var doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement(RootTag));
                GetExtensionClassesNode(doc, true);
                XmlNode links = GetPageLinksNode(doc, true);
                if (family != null)
                {
                    XmlNode familyNode = GetWelririxFamilyNode(doc, family, true, links);
                    if (applet != null) GetWelririxAppletNode(doc, applet, true, familyNode);
                }
                using (var file = new FileStream(ConfigFile, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    doc.Save(file);
                return Result.Success;
            }
            catch (Exception e)
            {
                return new Result(typeof(AgencyConfig), 53033, ResultSeverity.Error, "Unable to create the agency personalization file " + ConfigFile, e);
            }
        }

        /// <summary>The personalization file, or null when there is none.</summary>
        public static XmlDocument OpenDocToRead()
        {
            if (t_Lock != null) return Read(t_Lock);
            if (!File.Exists(ConfigFile)) return null;
            using (var file = new FileStream(ConfigFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return Read(file);
        }

        /// <summary>
        /// The personalization file, locked for this thread until <see cref="SaveDocument"/> or <see cref="ReleaseFileLock"/>;
        /// null when there is none or another thread holds it longer than the wait.
        /// </summary>
        public static XmlDocument OpenDocToWrite()
        {
            if (!File.Exists(ConfigFile) || !Lock()) return null;
            try
            {
                return Read(t_Lock);
            }
            catch (Exception)
            {
                ReleaseFileLock();
                throw;
            }
        }

        /// <summary>Writes the document to the personalization file and releases the lock.</summary>
        public static void SaveDocument(XmlDocument doc)
        {
            if (!Lock()) throw new IOException("The agency personalization file " + ConfigFile + " is locked.");
            try
            {
                var buffer = new MemoryStream();
                doc.Save(buffer);
                t_Lock.SetLength(0);
                t_Lock.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
                t_Lock.Flush();
            }
            finally
            {
                ReleaseFileLock();
            }
        }

        /// <summary>Releases this thread's lock of the file, if it holds one.</summary>
        public static void ReleaseFileLock()
        {
            if (t_Lock != null)
            {
                t_Lock.Dispose();
                t_Lock = null;
            }
        }

        private static bool Lock()
        {
            DateTime until = DateTime.UtcNow.AddMilliseconds(LockWaitMilliseconds);
            while (t_Lock == null)
            {
                try
                {
                    t_Lock = new FileStream(ConfigFile, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                }
                catch (IOException)
                {
                    if (DateTime.UtcNow > until || !File.Exists(ConfigFile)) return false;
                    Thread.Sleep(50);
                }
            }
            return true;
        }

        private static XmlDocument Read(Stream file)
        {
            var buffer = new MemoryStream();
            file.Position = 0;
            file.CopyTo(buffer);
            buffer.Position = 0;
            var doc = new XmlDocument();
            doc.Load(buffer);
            return doc;
        }

        #endregion

        #region Assemblies

        /// <summary>
        /// The number to append to <paramref name="baseName"/> for a new assembly in <paramref name="binFolder"/>: none when
        /// the plain name is free, else the lowest free one. A name is taken by a file of the folder (.dll or .dll.mod),
        /// by <paramref name="existingAssembly"/> (the one being replaced) and by an assembly already loaded.
        /// </summary>
        public static Result GetIdentityNumberString(string binFolder, string baseName, string existingAssembly, out string identity)
        {
            identity = "";
            try
            {
                string folder = binFolder.Replace('\\', Path.DirectorySeparatorChar);
                Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
                for (int n = 1; IsTaken(folder, baseName + identity, existingAssembly, loaded); n++)
                    identity = n.ToString(CultureInfo.InvariantCulture);
                return Result.Success;
            }
            catch (Exception e)
            {
                return new Result(typeof(AgencyConfig), 53034, ResultSeverity.Error, "Unable to number the assembly " + baseName, e);
            }
        }

        private static bool IsTaken(string folder, string name, string existingAssembly, Assembly[] loaded)
        {
            if (File.Exists(Path.Combine(folder, name + ".dll")) || File.Exists(Path.Combine(folder, name + ".dll.mod")) ||
                string.Equals(name + ".dll", existingAssembly, StringComparison.OrdinalIgnoreCase))
                return true;
            foreach (Assembly assembly in loaded)
                if (!assembly.IsDynamic && string.Equals(assembly.GetName().Name, name, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Deletes an agency assembly (of the bin folder under the root path) or, when it is locked, records it in the
        /// document; assemblies recorded earlier that can be deleted now are deleted and struck off.
        /// </summary>
        public static Result AddLockedAssembly(XmlDocument doc, string rootPath, string assemblyName)
        {
            XmlNode locked = Section(doc, "LOCKEDASSEMBLIES", true);
            foreach (XmlElement earlier in locked.SelectNodes("ASSEMBLY").Cast<XmlElement>().ToList())
                if (TryDelete(AssemblyFile(earlier.GetAttribute("rootpath"), earlier.GetAttribute("name"))))
                    locked.RemoveChild(earlier);
            if (!TryDelete(AssemblyFile(rootPath, assemblyName)))
            {
                XmlElement entry = doc.CreateElement("ASSEMBLY");
                entry.SetAttribute("name", assemblyName);
                entry.SetAttribute("rootpath", rootPath ?? "");
                locked.AppendChild(entry);
            }
            return Result.Success;
        }

        /// <summary>As the other overload, on the personalization file, which it opens and saves.</summary>
        public static Result AddLockedAssembly(string assemblyName, string rootPath)
        {
            XmlDocument doc = OpenDocToWrite();
            if (doc == null)
                return new Result(typeof(AgencyConfig), 53035, ResultSeverity.Error, "Unable to open the agency personalization file to record the locked assembly " + assemblyName);
            try
            {
                Result result = AddLockedAssembly(doc, rootPath, assemblyName);
                SaveDocument(doc);
                return result;
            }
            catch (Exception e)
            {
                ReleaseFileLock();
                return new Result(typeof(AgencyConfig), 53035, ResultSeverity.Error, "Unable to record the locked assembly " + assemblyName, e);
            }
        }

        internal static string AssemblyFile(string rootPath, string assemblyName)
        {
            return Path.Combine(Path.Combine(PhysicalSourceFilePath + (rootPath ?? ""), "bin"), assemblyName);
        }

        private static bool TryDelete(string file)
        {
            try
            {
                File.Delete(file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Nodes

        public static XmlNode GetExtensionClassesNode(XmlDocument doc, bool create)
        {
            return Section(doc, "EXTCLASSES", create);
        }

        /// <summary>The NAMESPACE node "&lt;agency&gt;.&lt;family&gt;" of the extension classes.</summary>
        public static XmlNode GetExtensionNamespaceNode(XmlDocument doc, string agency, string family, bool create, XmlNode classesNode)
        {
            return Named(doc, classesNode, "NAMESPACE", agency + "." + family, create);
        }

        /// <summary>The EXTCLASS node of the class in the namespace, or null.</summary>
        public static XmlNode GetExtClassNode(XmlDocument doc, string classNamespace, string className)
        {
            if (doc == null) return null;
            return Named(doc, Named(doc, GetExtensionClassesNode(doc, false), "NAMESPACE", classNamespace, false), "EXTCLASS", className, false);
        }

        public static XmlNode GetExtClassNode(XmlDocument doc, string agency, string family, string className)
        {
            return GetExtClassNode(doc, agency + "." + family, className);
        }

        public static XmlNode GetPageLinksNode(XmlDocument doc, bool create)
        {
            return Section(doc, "PAGELINKS", create);
        }

        public static XmlNode GetWelririxFamilyNode(XmlDocument doc, string family, bool create, XmlNode pageLinksNode)
        {
            return Named(doc, pageLinksNode, "FAMILY", family, create);
        }

        public static XmlNode GetWelririxAppletNode(XmlDocument doc, string applet, bool create, XmlNode familyNode)
        {
            return Named(doc, familyNode, "APPLET", applet, create);
        }

        public static XmlNode GetWelririxPageNode(XmlDocument doc, string page, bool create, XmlNode appletNode)
        {
            return Named(doc, appletNode, "PAGE", page, create);
        }

        private static XmlNode Section(XmlDocument doc, string tag, bool create)
        {
            XmlElement root = doc.DocumentElement;
            if (root == null)
            {
                if (!create) return null;
                root = (XmlElement)doc.AppendChild(doc.CreateElement(RootTag));
            }
            XmlNode section = root[tag];
            return section != null || !create ? section : root.AppendChild(doc.CreateElement(tag));
        }

        /// <summary>The child element of the tag whose name attribute is the name (case ignored).</summary>
        private static XmlNode Named(XmlDocument doc, XmlNode parent, string tag, string name, bool create)
        {
            if (parent == null) return null;
            foreach (XmlNode child in parent.ChildNodes)
                if (child.NodeType == XmlNodeType.Element && child.Name == tag &&
                    string.Equals(((XmlElement)child).GetAttribute("name"), name ?? "", StringComparison.OrdinalIgnoreCase))
                    return child;
            if (!create) return null;
            XmlElement element = doc.CreateElement(tag);
            element.SetAttribute("name", name ?? "");
            return parent.AppendChild(element);
        }

        #endregion
    }
}
