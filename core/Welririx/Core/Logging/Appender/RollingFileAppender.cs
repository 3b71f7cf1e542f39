using System;
using System.IO;
using System.Text;

namespace Welririx.Core.Logging.Appender
{
    /// <summary>
    /// Appends entries to a text file. By date (the default), the file of an earlier day is renamed to
    /// <c>name.yyyyMMdd</c> on the first entry of a new day; by size, a file over <see cref="MaxFileSize"/> is
    /// renamed to <c>name.1</c> (older ones to .2 …, keeping <see cref="MaxBackups"/>).
    /// </summary>
    public class RollingFileAppender : IAppender
    {
        public enum RollingMode { Date, Size }

        public const long MaxFileSize = 10 * 1024 * 1024;
        public const int MaxBackups = 10;

        private readonly object m_Sync = new object();

        public string FileName { get; set; }
        public RollingMode RollingStyle { get; set; }
        public ILayout Layout { get; set; }

        public void Append(Result entry)
        {
            string text = (Layout ?? new Welririx.Core.Logging.Layout.ResultLayout()).Format(entry);
            lock (m_Sync)
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(FileName));
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                Roll(Encoding.UTF8.GetByteCount(text));
                File.AppendAllText(FileName, text, new UTF8Encoding(false));
            }
        }

        private void Roll(int adding)
        {
            var file = new FileInfo(FileName);
            if (!file.Exists) return;
            if (RollingStyle == RollingMode.Date)
            {
                if (file.LastWriteTime.Date >= DateTime.Now.Date) return;
                string target = FileName + "." + file.LastWriteTime.ToString("yyyyMMdd");
                if (File.Exists(target)) File.Delete(target);
                file.MoveTo(target);
            }
            else if (file.Length + adding > MaxFileSize)
            {
                string oldest = FileName + "." + MaxBackups;
                if (File.Exists(oldest)) File.Delete(oldest);
                for (int i = MaxBackups - 1; i >= 1; i--)
                    if (File.Exists(FileName + "." + i)) File.Move(FileName + "." + i, FileName + "." + (i + 1));
                file.MoveTo(FileName + ".1");
            }
        }
    }
}
