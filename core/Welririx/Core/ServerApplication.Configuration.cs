using System;
using Welririx.Core.Business;
using Welririx.Core.Configuration;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.ConfigurationNew.Derived.DocumentProviders;
using Welririx.Core.ConfigurationNew.Derived.Reports;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;

namespace Welririx.Core
{
    /// <summary>
    /// The configuration: the system settings (Config/SysConfig.config under <see cref="Path"/>) name the file of every
    /// other configuration. Each is read on first use, and read again when <see cref="Path"/> changes.
    /// </summary>
    public static partial class ServerApplication
    {
        private static readonly object s_ConfigLock = new object();
        private static string s_ConfigPath;
        private static Welririx8Config s_SysConfig;
        private static ConfigContext s_ConfigContext;
        private static ContentConfig s_ContentConfig;
        private static ReportsConfig s_ReportsConfig;
        private static EnumerationsConfig s_EnumerationsConfig;
        private static DocumentProvidersConfig s_DocumentProviders;
        private static MonikersConfig s_Monikers;

        private static T Configured<T>(ref T config, Func<string, T> make) where T : class
        {
            lock (s_ConfigLock)
            {
                if (s_ConfigPath != Path)
                {
                    s_SysConfig = null; s_ConfigContext = null; s_ContentConfig = null; s_ReportsConfig = null;
                    s_EnumerationsConfig = null; s_DocumentProviders = null; s_Monikers = null;
                    s_ConfigPath = Path;
                }
                if (config == null)
                {
                    if (s_SysConfig == null)
                        s_SysConfig = new Welririx8Config(System.IO.Path.Combine(Path, "Config", "SysConfig.config"), Path);
                    config = make(s_ConfigPath);
                }
                return config;
            }
        }

        private static string ConfigFile(string name)
        {
            return System.IO.Path.Combine(Path, SysConfig.GetConfigurationFileName(name));
        }

        public static Welririx8Config SysConfig { get { return Configured(ref s_SysConfig, path => s_SysConfig); } }
        public static ConfigContext ConfigContext { get { return Configured(ref s_ConfigContext, path => new ConfigContext(s_SysConfig)); } }
        public static ContentConfig ContentConfig { get { return Configured(ref s_ContentConfig, path => new ContentConfig(ConfigFile("ContentLayout"))); } }
        public static ReportsConfig ReportsConfig { get { return Configured(ref s_ReportsConfig, path => new ReportsConfig(ConfigFile("Reports"))); } }
        public static EnumerationsConfig EnumerationsConfig { get { return Configured(ref s_EnumerationsConfig, path => new EnumerationsConfig(ConfigFile("Enumerations"))); } }
        public static DocumentProvidersConfig DocumentProviders { get { return Configured(ref s_DocumentProviders, path => new DocumentProvidersConfig(ConfigFile("DocumentProviders"), path)); } }

        /// <summary>Whether pages lie below their moniker's page path, in the folder its "pad" association names.</summary>
        public static bool IsPagePathDeep { get { return SysConfig.IsPagePathDeep; } }
        /// <summary>Whether an applet's pages lie in the folder of its moniker's page path.</summary>
        public static bool DeepPath { get { return SysConfig.DeepPath; } }

        /// <summary>The moniker of that name (see the monikers file); <paramref name="create"/> makes one for a name not listed.</summary>
        public static Result GetMoniker(string name, bool create, out Moniker moniker)
        {
            return Configured(ref s_Monikers, path => new MonikersConfig(ConfigFile("Monikers"))).GetMoniker(name, create, out moniker);
        }

        /// <summary>The data the moniker is associated with for the association, or null (NoDataFound) when it has none.</summary>
        public static Result GetMonikerAssociatedData(out object data, string moniker, Association association)
        {
            data = null;
            Moniker found;
            Result result = GetMoniker(moniker, false, out found);
            if (result.IsSuccess && found != null)
                data = found.Associations[association.ToString()];
            return data == null && result.IsSuccess ? Result.NoDataFound : result;
        }
    }
}
