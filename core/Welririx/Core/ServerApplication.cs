using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using Welririx.Core.Logging;
using Welririx.Core.Logging.Appender;
using Welririx.Core.Logging.Layout;

namespace Welririx.Core
{
    /// <summary>
    /// The running application: where it lives, its texts, its log, the warnings of the current request and
    /// the lookup of types by name. (Members of this class use <c>System.IO.Path</c> by its full name: the
    /// class has a <see cref="Path"/> of its own.)
    /// </summary>
    public static partial class ServerApplication
    {
        private const string UserWarningsKey = "Welririx.Core.ServerApplication.UserWarnings";
        private static readonly object s_Sync = new object();
        private static string s_Path;
        private static StringResources s_Strings;
        private static Logger.DefaultLogger s_Logger;
        private static readonly ConcurrentDictionary<string, Type> s_Types = new ConcurrentDictionary<string, Type>();

        /// <summary>Codes of the results that the core raises.</summary>
        public static class CoreMessageIDs
        {
            public const long ERR_INVALID_INPUT = ResultEvent.INVALID_ARGUMENT;
        }

        /// <summary>Starts the application at its physical folder (the web site); texts and log are set up afresh.</summary>
        public static void Initialize(string applicationPath)
        {
            lock (s_Sync)
            {
                s_Path = applicationPath.TrimEnd('\\', '/');
                s_Strings = null;
                s_Logger = null;
                IsInitialized = true;
            }
        }

        public static bool IsInitialized { get; private set; }

        /// <summary>The application's physical folder, without a closing separator. Before Initialize: the web site's folder, else the program's.</summary>
        public static string Path
        {
            get
            {
                string path = s_Path;
                if (path == null && HostingEnvironment.IsHosted) path = HttpRuntime.AppDomainAppPath;
                return (path ?? AppDomain.CurrentDomain.BaseDirectory).TrimEnd('\\', '/');
            }
        }

        public static string AgencyName
        {
            get { return "Agency"; }
        }

        /// <summary>The texts of <c>Strings.xml</c> in the application folder (none when the file is missing).</summary>
        public static StringResources Strings
        {
            get
            {
                lock (s_Sync)
                {
                    if (s_Strings == null) s_Strings = new StringResources(System.IO.Path.Combine(Path, "Strings.xml"));
                    return s_Strings;
                }
            }
        }

        public static DateTime GetDateNow()
        {
            return DateTime.Now;
        }

        #region Logging

        /// <summary>The culture of the settings, in which values are shown and read (the thread's when there are no settings).</summary>
        internal static CultureInfo Culture
        {
            get
            {
                try { return SysConfig.Culture; }
                catch (Exception) { return CultureInfo.CurrentCulture; }
            }
        }

        /// <summary>The log's level and file from the settings; without settings, warnings and worse go to Log/Welririx.log.</summary>
        private static void LogSettings(out string minSeverity, out string file)
        {
            minSeverity = "Warning";
            file = System.IO.Path.Combine(System.IO.Path.Combine(Path, "Log"), "Welririx.log");
            try
            {
                minSeverity = SysConfig.LogMinSeverity;
                file = SysConfig.LogDestinationFile;
            }
            catch (Exception)
            {
            }
        }

        private static Logger.DefaultLogger CoreLogger
        {
            get
            {
                lock (s_Sync)
                {
                    if (s_Logger == null)
                    {
                        string minSeverity, file;
                        LogSettings(out minSeverity, out file);
                        var logger = new Logger.DefaultLogger("Welririx") { LogLevel = Result.GetLevel(minSeverity) };
                        logger.AddAppender(new RollingFileAppender { FileName = file, Layout = new ResultLayout() });
                        s_Logger = logger;
                    }
                    return s_Logger;
                }
            }
        }

        public static bool IsLogging(ResultSeverity severity)
        {
            return CoreLogger.IsEnabled(severity);
        }

        /// <summary>Whether an entry of this severity would be written; every category logs at the one level.</summary>
        public static bool IsLogging(ResultSeverity severity, string category)
        {
            return IsLogging(severity);
        }

        public static void LogEntry(string message)
        {
            LogEntry(null, null, ResultSeverity.Error, 0, message);
        }

        public static void LogEntry(ResultSeverity severity, string message)
        {
            LogEntry(null, null, severity, 0, message);
        }

        public static void LogEntry(string source, ResultSeverity severity, long code, string message)
        {
            LogEntry(source, null, severity, code, message);
        }

        public static void LogEntry(string source, string category, ResultSeverity severity, long code, string message)
        {
            if (!IsLogging(severity)) return;
            if (!string.IsNullOrEmpty(category)) source = string.IsNullOrEmpty(source) ? category : source + "/" + category;
            CoreLogger.Log(new Result(source, code, severity, message));
        }

        #endregion

        #region User warnings of the current request

        /// <summary>The warnings collected for the current request, or null when there are none.</summary>
        public static List<Result> UserWarnings
        {
            get
            {
                HttpContext context = HttpContext.Current;
                return context == null ? null : context.Items[UserWarningsKey] as List<Result>;
            }
        }

        public static void AddUserWarningToWebContext(Result warning)
        {
            HttpContext context = HttpContext.Current;
            if (context == null || warning == null) return;
            List<Result> warnings = UserWarnings;
            if (warnings == null) context.Items[UserWarningsKey] = warnings = new List<Result>();
            warnings.Add(warning);
        }

        public static void ClearUserWarningsFromContext()
        {
            HttpContext context = HttpContext.Current;
            if (context != null) context.Items.Remove(UserWarningsKey);
        }

        #endregion

        #region Types by name

        /// <summary>The type of that full name among the application's assemblies.</summary>
        public static Result GetType(string name, out Type type)
        {
            type = null;
            if (string.IsNullOrEmpty(name))
                return new Result(typeof(ServerApplication), ResultEvent.INVALID_ARGUMENT, ResultSeverity.Error, "No type name given");
            if (!s_Types.TryGetValue(name, out type))
            {
                type = Type.GetType(name, false) ?? Assemblies().Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null);
                if (type != null) s_Types[name] = type;
            }
            return type != null ? Result.Success
                : new Result(typeof(ServerApplication), ResultEvent.INVALID_ARGUMENT, ResultSeverity.Error, "Type " + name + " not found");
        }

        /// <summary>A new object of the application's class that implements T (default when there is none).</summary>
        public static T Resolve<T>()
        {
            Type type;
            if (!s_Types.TryGetValue("resolve:" + typeof(T).AssemblyQualifiedName, out type))
            {
                type = Assemblies().SelectMany(LoadableTypes)
                    .FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
                if (type == null) return default(T);
                s_Types["resolve:" + typeof(T).AssemblyQualifiedName] = type;
            }
            return (T)Activator.CreateInstance(type);
        }

        /// <summary>The loaded assemblies; under ASP.NET those of the site's bin folder are loaded first.</summary>
        private static IEnumerable<Assembly> Assemblies()
        {
            if (HostingEnvironment.IsHosted)
            {
                try { System.Web.Compilation.BuildManager.GetReferencedAssemblies(); }
                catch (Exception) { }
            }
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic);
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        #endregion

        /// <summary>Creates the folder that a file path lies in.</summary>
        public static Result EnsurePathExists(string file)
        {
            try
            {
                string dir = System.IO.Path.GetDirectoryName(file);
                if (!string.IsNullOrEmpty(dir)) System.IO.Directory.CreateDirectory(dir);
                return Result.Success;
            }
            catch (Exception e)
            {
                return new Result(typeof(ServerApplication), ResultEvent.INVALID_PRECONDITION, ResultSeverity.Error, "Could not create the folder of " + file, e);
            }
        }
    }
}
