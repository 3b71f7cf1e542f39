/*
 * Hands out named logs that pass entries at or above a severity level to their appenders.
 * LogService keeps one log per name, ignoring case; each wraps a DefaultLogger whose level starts
 * at Error and which has no appenders until some are added to it.
 */
using System;
using System.Collections.Generic;

namespace Welririx.Core.Logging
{
    public static class Logger
    {
        /// <summary>Passes the entries at or above its level to each of its appenders.</summary>
        public class DefaultLogger : ILogger
        {
            private readonly List<IAppender> m_Appenders = new List<IAppender>();

            public DefaultLogger(string name)
            {
                Name = name;
                LogLevel = ResultSeverity.Error;
            }

            public string Name { get; private set; }
            public ResultSeverity LogLevel { get; set; }

            public void AddAppender(IAppender appender)
            {
                lock (m_Appenders) m_Appenders.Add(appender);
            }

            public bool IsEnabled(ResultSeverity severity)
            {
                return severity >= LogLevel;
            }

            /// <summary>Logging never fails its caller: an appender that cannot write drops the entry.</summary>
            public void Log(Result entry)
            {
                if (entry == null || !IsEnabled(entry.Severity)) return;
                IAppender[] appenders;
                // Copying the list under the lock lets appenders be added while an entry is
                // written, and keeps appender calls outside the lock.
                lock (m_Appenders) appenders = m_Appenders.ToArray();
                foreach (IAppender appender in appenders)
                {
                    // Each appender is tried on its own, so one that throws doesn't stop the rest;
                    // the failure goes only to trace output.
                    try { appender.Append(entry); }
                    catch (Exception e) { System.Diagnostics.Trace.WriteLine("Log " + Name + " could not write: " + e.Message); }
                }
            }
        }
    }

    internal class Log : ILog
    {
        private readonly Logger.DefaultLogger m_Logger;

        public Log(string name) { m_Logger = new Logger.DefaultLogger(name); }

        public ILogger Logger { get { return m_Logger; } }

        public void Error(string message) { Write(ResultSeverity.Error, message); }
        public void Warn(string message) { Write(ResultSeverity.Warning, message); }
        public void Info(string message) { Write(ResultSeverity.Information, message); }

        private void Write(ResultSeverity severity, string message)
        {
            // The level is checked first so no Result is built for a dropped entry; the entry
            // carries the log's name and code 0.
            if (m_Logger.IsEnabled(severity)) m_Logger.Log(new Result(m_Logger.Name, 0, severity, message));
        }
    }

    public static class LogService
    {
        private static readonly Dictionary<string, ILog> s_Logs = new Dictionary<string, ILog>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The log of that name, made on first use with no appender.</summary>
        public static ILog GetLogger(string name)
        {
            lock (s_Logs)
            {
                ILog log;
                // "Audit" and "AUDIT" give the same log, so a level or appender set on it holds
                // for every caller of either name.
                if (!s_Logs.TryGetValue(name, out log)) s_Logs.Add(name, log = new Log(name));
                return log;
            }
        }
    }
}
