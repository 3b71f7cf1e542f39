using System;
using System.IO;
using System.Xml;

namespace Welririx.Core.Configuration
{
    /// <summary>
    /// A configuration read from one XML file. A customization file beside it, when it exists, adds its root's
    /// children to the file's root. Subscribers of <see cref="FileRefresh"/> hear of each change to the file, after
    /// the configuration has read it again.
    /// </summary>
    public abstract class XMLConfigSource
    {
        private FileSystemWatcher m_Watcher;
        private FileSystemEventHandler m_FileRefresh;

        protected XMLConfigSource(string fileName, string customFileName = null)
        {
            FileName = fileName;
            CustomFileName = customFileName;
        }

        public string FileName { get; private set; }
        protected string CustomFileName { get; private set; }

        /// <summary>Raised after the file changed on disk and was read again.</summary>
        public event FileSystemEventHandler FileRefresh
        {
            add
            {
                lock (this)
                {
                    m_FileRefresh += value;
                    if (m_Watcher == null)
                    {
                        m_Watcher = new FileSystemWatcher(System.IO.Path.GetDirectoryName(FileName), System.IO.Path.GetFileName(FileName));
                        m_Watcher.Changed += (sender, e) => Refresh(e);
                        m_Watcher.EnableRaisingEvents = true;
                    }
                }
            }
            remove { lock (this) m_FileRefresh -= value; }
        }

        private void Refresh(FileSystemEventArgs e)
        {
            // A file caught half written fails to read; the old configuration stays until the next change.
            try { lock (this) Load(); }
            catch (Exception) { return; }
            var handler = m_FileRefresh;
            if (handler != null) handler(this, e);
        }

        /// <summary>Reads the file (and its customization) and hands the root to <see cref="Read"/>.</summary>
        public void Load()
        {
            XmlDocument doc = ReadDocument(FileName);
            if (!string.IsNullOrEmpty(CustomFileName) && File.Exists(CustomFileName))
            {
                XmlDocument custom = ReadDocument(CustomFileName);
                foreach (XmlNode node in custom.DocumentElement.ChildNodes)
                    doc.DocumentElement.AppendChild(doc.ImportNode(node, true));
            }
            Read(doc.DocumentElement);
        }

        internal static XmlDocument ReadDocument(string fileName)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(fileName);
            return doc;
        }

        protected abstract void Read(XmlElement root);
    }
}
