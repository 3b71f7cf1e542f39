/*
 * Builds and caches configurations by name. A name is looked up, with case ignored, in a fixed
 * table of constructors. On the first request for a name, the system settings supply its file and
 * an optional customization file, both resolved below the application path. The configuration is
 * then built and kept for later requests.
 */
using System;
using System.Collections.Generic;
using Welririx.Core.ConfigurationNew.Derived;
using Welririx.Core.ConfigurationNew.Derived.ChoicePageMenu;
using Welririx.Core.ConfigurationNew.Derived.Dashboard;
using Welririx.Core.ConfigurationNew.Derived.GIS;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using Welririx.Core.ConfigurationNew.Derived.Menu;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;

namespace Welririx.Core.ConfigurationNew
{
    /// <summary>
    /// The configurations that the code asks for by name. Each is read from its file (named in the system settings)
    /// on first use and kept.
    /// </summary>
    public class ConfigContext
    {
        /// <summary>
        /// Names missing from this table make GetConfig return null, so a new configuration type
        /// can only be reached once it is added here.
        /// </summary>
        private static readonly Dictionary<string, Func<string, string, object>> s_Makers =
            new Dictionary<string, Func<string, string, object>>(StringComparer.OrdinalIgnoreCase)
            {
                { "Menu", (file, custom) => new MenuConfig(file, custom) },
                { "Dashboard", (file, custom) => new DashboardConfig(file, custom) },
                { "MapDrawer", (file, custom) => new MapDrawerConfig(file, custom) },
                { "MapDrawerDatasets", (file, custom) => new MapDrawerDatasetsConfig(file, custom) },
                { "MapDrawerProviders", (file, custom) => new MapDrawerProvidersConfig(file, custom) },
                { "MapDrawerSymbology", (file, custom) => new MapDrawerSymbologyConfig(file, custom) },
                { "AUTOCOMPLETE", (file, custom) => new AutoCompleteConfig(file, custom) },
                { "CONTEXTPUBLISHING", (file, custom) => new ContextPublishingConfig(file, custom) },
            };

        private readonly Welririx8Config m_SysConfig;
        /// <summary>
        /// The cache ignores case like the table does, so "menu" and "Menu" share one cached
        /// instance.
        /// </summary>
        private readonly Dictionary<string, object> m_Configs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ConfigContext(Welririx8Config sysConfig)
        {
            m_SysConfig = sysConfig;
        }

        /// <summary>The named configuration, or null when no configuration has that name.</summary>
        public object GetConfig(string name)
        {
            Func<string, string, object> make;
            if (!s_Makers.TryGetValue(name, out make)) return null;
            lock (m_Configs)
            {
                object config;
                // The configuration is built inside the lock, so a second caller for the same name
                // waits instead of building another. If the constructor throws, nothing is cached
                // and the next call tries again.
                if (!m_Configs.TryGetValue(name, out config))
                {
                    string custom = m_SysConfig.GetConfigurationCustomizationFileName(name);
                    // A null customization name stays null and is not turned into the application
                    // path.
                    config = make(FullPath(m_SysConfig.GetConfigurationFileName(name)), custom == null ? null : FullPath(custom));
                    m_Configs.Add(name, config);
                }
                return config;
            }
        }

        internal string FullPath(string fileName)
        {
            // Path.Combine returns fileName unchanged when it is already rooted, so an absolute
            // name in the settings does not get the application path.
            return System.IO.Path.Combine(m_SysConfig.ApplicationPath, fileName);
        }
    }
}
