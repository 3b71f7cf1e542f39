/*
 * Reads the system settings file into typed values. Welririx8ConfigElement parses the RUNTIME,
 * EMAIL, LOG, GRID, PHONE, CULTUREINFO, RUNTIMEFLAGS, ATTACHMENTS, KNOWLEDGEBASE and CONFIGFILES
 * groups once, when it is built. Welririx8Config exposes each setting as a property that reads its
 * group through Config on every call. The one exception is the culture, which is built on first
 * use and then kept. Configuration file names come from the CONFIGFILES list, and a name that is
 * not listed falls back to a path built from the name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Welririx.Core.ConfigurationNew.SysConfig;

namespace Welririx.Core.ConfigurationNew.Derived.Welririx8
{
    /// <summary>
    /// The system settings (Config/SysConfig.config): run mode, mail, logging, grid, phone and culture settings, and
    /// the file of each named configuration.
    /// </summary>
    public class Welririx8Config : ConfigSection<Welririx8ConfigElement>
    {
        public enum RuntimeModes { Debug, Development, Production }

        /// <summary>
        /// Set on the first read of Culture and reused afterwards, so the culture's name and
        /// patterns are taken from the settings only once per Welririx8Config.
        /// </summary>
        private CultureInfo m_Culture;

        public Welririx8Config(string fileName, string applicationPath) : base(fileName, null, e => new Welririx8ConfigElement(e))
        {
            ApplicationPath = applicationPath;
        }

        /// <summary>The folder of the application; configuration file names are relative to it.</summary>
        public string ApplicationPath { get; private set; }

        /// <summary>
        /// Production is the default passed to Enum, so a missing mode attribute does not select a
        /// debug or development mode.
        /// </summary>
        public RuntimeModes RuntimeMode { get { return Config.Runtime.Enum("mode", RuntimeModes.Production); } }
        public bool AllowAutoLogin { get { return Config.Runtime.Bool("allowautologin"); } }
        public bool ClaimsAuthentication { get { return Config.Runtime.Bool("claimsauthentication"); } }
        /// <summary>
        /// The only RUNTIME flag here whose default passed to Bool is true; the other flags default
        /// to false.
        /// </summary>
        public bool KeepPreferences { get { return Config.Runtime.Bool("keeppreferences", true); } }
        public bool IsContextPublishingEnabled { get { return Config.Runtime.Bool("contextpublishing"); } }
        internal bool IsPagePathDeep { get { return Config.Runtime.Bool("pagepathdeep"); } }
        internal bool DeepPath { get { return Config.Runtime.Bool("deeppath"); } }

        public string ErrorAddress { get { return Config.Email.Attr("erroraddress"); } }
        public string EmailServer { get { return Config.Email.Attr("server"); } }
        public string EmailFromDefault { get { return Config.Email.Attr("from"); } }

        public string LogMinSeverity { get { return Config.Log.Attr("minseverity"); } }
        /// <summary>The log file, rooted at the application folder when the setting is relative.</summary>
        public string LogDestinationFile
        {
            // Path.Combine returns a rooted setting unchanged and otherwise joins it to
            // ApplicationPath. For example, with no destinationfile attribute and ApplicationPath
            // "C:\App", the result is "C:\App\Log/Welririx.log".
            get { return System.IO.Path.Combine(ApplicationPath, Config.Log.Attr("destinationfile") ?? "Log/Welririx.log"); }
        }

        public int GridPageSize { get { return Config.Grid.Int("pagesize"); } }
        public int GridPageCount { get { return Config.Grid.Int("pagecount"); } }
        public int GridMaxUnpaged { get { return Config.Grid.Int("maxunpaged"); } }
        public int GridMaxSubGridRecords { get { return Config.Grid.Int("maxsubgridrecords"); } }
        /// <summary>
        /// Only the first character of the attribute is used, so "|;" gives '|'. A missing or empty
        /// attribute gives a comma.
        /// </summary>
        public char GridExportDelimiter { get { string d = Config.Grid.Attr("exportdelimiter"); return string.IsNullOrEmpty(d) ? ',' : d[0]; } }
        public string GridExportFileName { get { return Config.Grid.Attr("exportfilename"); } }
        /// <summary>
        /// Read from RUNTIMEFLAGS rather than GRID, and it defaults to true through
        /// RuntimeFlagsElement.
        /// </summary>
        public bool TabBkgndLoad { get { return Config.RuntimeFlags.TabBackgroundLoad; } }

        public string PhoneAreaMask { get { return Config.Phone.Attr("areamask"); } }
        public string PhonePrefixMask { get { return Config.Phone.Attr("prefixmask"); } }
        public string PhoneSuffixMask { get { return Config.Phone.Attr("suffixmask"); } }
        public string PhoneExtensionMask { get { return Config.Phone.Attr("extensionmask"); } }
        public int MinimumPhoneDigits { get { return Config.Phone.Int("minimumdigits"); } }

        /// <summary>The configured culture, with its short date and time patterns taken from the settings.</summary>
        public CultureInfo Culture
        {
            get
            {
                if (m_Culture == null)
                {
                    // GetCultureInfo returns a shared read-only culture. Setting its patterns
                    // directly would throw, so a writable clone is changed instead.
                    var culture = (CultureInfo)CultureInfo.GetCultureInfo(Config.CultureInfo.Name).Clone();
                    culture.DateTimeFormat.ShortDatePattern = Config.CultureInfo.ShortDatePattern;
                    culture.DateTimeFormat.ShortTimePattern = Config.CultureInfo.ShortTimePattern;
                    m_Culture = culture;
                }
                return m_Culture;
            }
        }

        public string FormatToShortDateString(DateTime value)
        {
            // The configured pattern is passed explicitly, and Culture supplies the month names
            // and separators for that culture name.
            return value.ToString(Config.CultureInfo.ShortDatePattern, Culture);
        }

        public string FormatToShortTimeString(DateTime value)
        {
            return value.ToString(Config.CultureInfo.ShortTimePattern, Culture);
        }

        /// <summary>The file of the named configuration, relative to the application folder ("Config/&lt;name&gt;.config" unless listed).</summary>
        public string GetConfigurationFileName(string name)
        {
            var file = Config.GetConfigFile(name);
            // A name that is not listed, or a listed entry without a file attribute, falls back to
            // the default path. For example, "Reports" gives "Config/Reports.config".
            return file != null && file.File != null ? file.File : "Config/" + name + ".config";
        }

        /// <summary>The customization file of the named configuration, relative to the application folder, or null.</summary>
        public string GetConfigurationCustomizationFileName(string name)
        {
            var file = Config.GetConfigFile(name);
            // Unlike GetConfigurationFileName, there is no default path: this is null when the
            // name is not listed or its entry has no custom attribute.
            return file == null ? null : file.Custom;
        }
    }

    public class Welririx8ConfigElement : ConfigElement
    {
        private readonly List<ConfigFileElement> m_Files;

        /// <summary>
        /// A missing group is replaced by an element built over null, so readers such as
        /// Config.Runtime.Bool get their defaults instead of failing on null.
        /// </summary>
        public Welririx8ConfigElement(XmlElement element) : base(element)
        {
            Runtime = Child("RUNTIME", e => new SettingsElement(e)) ?? new SettingsElement(null);
            Email = Child("EMAIL", e => new SettingsElement(e)) ?? new SettingsElement(null);
            Log = Child("LOG", e => new SettingsElement(e)) ?? new SettingsElement(null);
            Grid = Child("GRID", e => new SettingsElement(e)) ?? new SettingsElement(null);
            Phone = Child("PHONE", e => new SettingsElement(e)) ?? new SettingsElement(null);
            CultureInfo = Child("CULTUREINFO", e => new CultureInfoElement(e)) ?? new CultureInfoElement(null);
            // KnowledgeBase is the only group with no empty fallback, so it is null when the
            // KNOWLEDGEBASE element is absent and callers must check for that.
            KnowledgeBase = Child("KNOWLEDGEBASE", e => new KnowledgeBaseElement(e));
            RuntimeFlags = Child("RUNTIMEFLAGS", e => new RuntimeFlagsElement(e)) ?? new RuntimeFlagsElement(null);
            Attachments = Child("ATTACHMENTS", e => new AttachmentsElement(e)) ?? new AttachmentsElement(null);
            // CONFIGFILES is read as a SettingsElement only so its Files list can be taken once;
            // that list is kept in m_Files for GetConfigFile.
            var files = Child("CONFIGFILES", e => new SettingsElement(e));
            m_Files = files == null ? new List<ConfigFileElement>() : files.Files;
        }

        internal SettingsElement Runtime { get; private set; }
        internal SettingsElement Email { get; private set; }
        internal SettingsElement Log { get; private set; }
        internal SettingsElement Grid { get; private set; }
        internal SettingsElement Phone { get; private set; }

        public CultureInfoElement CultureInfo { get; private set; }
        public KnowledgeBaseElement KnowledgeBase { get; private set; }
        public RuntimeFlagsElement RuntimeFlags { get; private set; }
        public AttachmentsElement Attachments { get; private set; }

        internal ConfigFileElement GetConfigFile(string name)
        {
            // Names match regardless of case, and the first entry wins when a name is listed
            // twice.
            return m_Files.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>A group of plain settings, read by name.</summary>
    internal class SettingsElement : ConfigElement
    {
        public SettingsElement(XmlElement element) : base(element) { }

        /// <summary>
        /// These re-declare the ConfigElement readers, under the same signatures, so that
        /// Welririx8Config can read any attribute of a group by name.
        /// </summary>
        public new string Attr(string name) { return base.Attr(name); }
        public new int Int(string name, int defaultValue = 0) { return base.Int(name, defaultValue); }
        public new bool Bool(string name, bool defaultValue = false) { return base.Bool(name, defaultValue); }
        public new T Enum<T>(string name, T defaultValue) where T : struct { return base.Enum(name, defaultValue); }
        /// <summary>
        /// Builds a new list from the CONFIG children on each read, so the constructor reads it
        /// once and keeps the result.
        /// </summary>
        public List<ConfigFileElement> Files { get { return Children("CONFIG", e => new ConfigFileElement(e)); } }
    }

    internal class ConfigFileElement : ConfigElement
    {
        public ConfigFileElement(XmlElement element) : base(element) { }

        public string Name { get { return Attr("name"); } }
        public string File { get { return Attr("file"); } }
        public string Custom { get { return Attr("custom"); } }
    }

    /// <summary>The knowledge base that the knowledge base rule opens in a window.</summary>
    public class KnowledgeBaseElement : ConfigElement
    {
        public KnowledgeBaseElement(XmlElement element) : base(element) { }

        public string URL { get { return Attr("url"); } }
        /// <summary>
        /// 800 by 600 are the defaults passed to Int for the knowledge base window when width or
        /// height is not set.
        /// </summary>
        public int Width { get { return Int("width", 800); } }
        public int Height { get { return Int("height", 600); } }
    }

    public class RuntimeFlagsElement : ConfigElement
    {
        public RuntimeFlagsElement(XmlElement element) : base(element)
        {
            // Like KnowledgeBase, Themes has no empty fallback and is null when RUNTIMEFLAGS has
            // no THEMES child.
            Themes = Child("THEMES", e => new ThemesElement(e));
        }

        public ThemesElement Themes { get; private set; }
        /// <summary>
        /// Defaults to true, so background loading of tabs stays on unless the attribute turns it
        /// off.
        /// </summary>
        internal bool TabBackgroundLoad { get { return Bool("tabbackgroundload", true); } }
    }

    /// <summary>The themes a page may link, and the one used when the user has chosen none.</summary>
    public class ThemesElement : ConfigElement
    {
        private readonly List<ThemeElement> m_Themes;

        public ThemesElement(XmlElement element) : base(element)
        {
            m_Themes = Children("THEME", e => new ThemeElement(e));
        }

        public string DefaultTheme { get { return Attr("default"); } }

        public ThemeElement GetDefaultTheme()
        {
            // Null when there is no default attribute or no THEME has that name. Names match
            // regardless of case, and the first match is returned.
            return m_Themes.FirstOrDefault(t => string.Equals(t.Name, DefaultTheme, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class ThemeElement : ConfigElement
    {
        public ThemeElement(XmlElement element) : base(element) { }

        public string Name { get { return Attr("name"); } }
        /// <summary>The name of the theme's .css and .js files.</summary>
        public string Package { get { return Attr("package"); } }
    }
}
