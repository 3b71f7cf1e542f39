/*
 * Provides one log for the content manager, created on first use. The first read of Log builds a
 * logger named "ContentManager" with a rolling file appender for ContentManager.txt and a minimum
 * level from system configuration. Later reads return that same instance.
 */
using System;
using System.IO;
using Welririx.Core;
using Welririx.Core.Logging;
using Welririx.Core.Logging.Appender;
using Welririx.Core.Logging.Layout;

namespace ServerControls.ContentManager.Logging
{
    public class Logger
    {
        public const string DefaultLogFolder = "Log";

        /// <summary>
        /// Lazy's default mode runs InitializeLog only once, even when several threads read Log at
        /// the same time.
        /// </summary>
        public static readonly Lazy<ILog> _log = new Lazy<ILog>(() => InitializeLog());

        private Logger() {}

        public static ILog Log
        {
            get { return _log.Value; }
        }

        private static ILog InitializeLog()
        {
            return CreateLogger("ContentManager", "ContentManager.txt");
        }

        private static ILog CreateLogger(string loggerName, string fileName)
        {
            ILog log = LogService.GetLogger(loggerName);
            var appender = new RollingFileAppender();
            appender.FileName = GetLogPath(fileName);
            appender.RollingStyle = default(RollingFileAppender.RollingMode);
            appender.Layout = new ResultLayout();
            // The cast requires the underlying logger to be a DefaultLogger; any other type throws
            // InvalidCastException on first access.
            var logger = (Welririx.Core.Logging.Logger.DefaultLogger)(object)log.Logger;
            logger.LogLevel = Result.GetLevel(ServerApplication.SysConfig.LogMinSeverity);
            logger.AddAppender(appender);
            return log;
        }

        private static string GetLogPath(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new ArgumentNullException("filename");
            }
            // The file goes beside the configured log destination file. When that folder is blank
            // or missing, it falls back to a Log folder under the application path, creating it if
            // needed.
            string folder = Path.GetDirectoryName(ServerApplication.SysConfig.LogDestinationFile);
            if (!Directory.Exists(folder) || string.IsNullOrWhiteSpace(folder))
            {
                folder = Path.Combine(ServerApplication.Path, DefaultLogFolder);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            return Path.Combine(folder, filename);
        }
    }
}
