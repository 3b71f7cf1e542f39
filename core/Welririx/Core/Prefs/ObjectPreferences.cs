/*
 * Keeps a user's preferences in a dictionary whose keys are path names joined with "|". The
 * dictionary is filled from the XML in the user's PREFERENCES property on first use. Save writes
 * it back as XML, first to that property and then to the user's database row. UserPreferences
 * reads general settings under a fixed path. WindowsPrincipalPreferences reads its one setting
 * from the application's configuration instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core.Prefs
{
    /// <summary>
    /// Values a user keeps, each under a path of names; saved in the PREFERENCES column of the user's row as
    /// &lt;PREFERENCES&gt;&lt;P k="a|b|c" t="type"&gt;value&lt;/P&gt;...
    /// </summary>
    public class ObjectPreferences
    {
        private readonly IAccessUser m_User;
        /// <summary>
        /// Null until Values is first read, then cached, so this instance does not see later
        /// changes to the user's PREFERENCES property.
        /// </summary>
        private Dictionary<string, object> m_Values;

        public ObjectPreferences(IAccessUser user)
        {
            m_User = user;
        }

        public object this[params string[] path]
        {
            // A path ("Welririx8", "General", "Theme") becomes the key "Welririx8|General|Theme";
            // a key that is not there gives null.
            get { object v; return Values.TryGetValue(string.Join("|", path), out v) ? v : null; }
            set { Set(value, path); }
        }

        public void Set(object value, string[] path)
        {
            // A null value removes the key, so Save never writes an element for it or calls
            // GetType on null.
            if (value == null) Values.Remove(string.Join("|", path));
            else Values[string.Join("|", path)] = value;
        }

        private Dictionary<string, object> Values
        {
            get
            {
                if (m_Values != null) return m_Values;
                m_Values = new Dictionary<string, object>();
                // A null record skips the read, and the preferences start empty.
                string xml = m_User.IsNullRec ? null : m_User.GetProperty("PREFERENCES") as string;
                if (!string.IsNullOrEmpty(xml))
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(xml);
                    foreach (XmlElement p in doc.DocumentElement.SelectNodes("P"))
                    {
                        // The t attribute holds the full type name that Save writes; a name
                        // Type.GetType cannot resolve falls back to string, keeping the value as
                        // text.
                        Type type = Type.GetType(p.GetAttribute("t")) ?? typeof(string);
                        // The invariant culture on both read and write lets numbers and dates come
                        // back the same on any server culture. A repeated k overwrites the earlier
                        // value.
                        m_Values[p.GetAttribute("k")] = Convert.ChangeType(p.InnerText, type, CultureInfo.InvariantCulture);
                    }
                }
                return m_Values;
            }
        }

        /// <summary>Writes the values to the user's row.</summary>
        public Result Save()
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("PREFERENCES"));
            foreach (var v in Values)
            {
                XmlElement p = doc.CreateElement("P");
                p.SetAttribute("k", v.Key);
                p.SetAttribute("t", v.Value.GetType().FullName);
                p.InnerText = Convert.ToString(v.Value, CultureInfo.InvariantCulture);
                doc.DocumentElement.AppendChild(p);
            }
            // The database is updated only when setting the property succeeds, and SetClean is
            // reached only when both succeed.
            Result r = m_User.SetProperty("PREFERENCES", doc.OuterXml);
            if (r.IsSuccess)
                r = DataServices.ExecSQLNonSelect(m_User.GetProvider(), "UPDATE Core.USERS SET PREFERENCES = @data WHERE USERKEY = @userkey",
                    new DBParameterCollection { new DBParameter("@data", doc.OuterXml), new DBParameter("@userkey", m_User.UserKey) });
            if (r.IsSuccess) m_User.SetClean("PREFERENCES");
            return r;
        }
    }

    /// <summary>A user's preferences, with the general settings the pages read (path Welririx8/General/name).</summary>
    public class UserPreferences : ObjectPreferences
    {
        public UserPreferences(IAccessUser user) : base(user) { }

        public string Theme { get { return this["Welririx8", "General", "Theme"] as string; } }
        public bool OpenNewWindows { get { return Flag("OpenNewWindows"); } }
        public bool ShowContentManagerButton { get { return Flag("ShowContentManagerButton"); } }

        private bool Flag(string name)
        {
            object v = this["Welririx8", "General", name];
            // Only a stored true bool, "true" in any case, or exactly "Y" counts as set. For
            // example "y", "1" or a missing value give false.
            return v is bool ? (bool)v : v is string && (string.Equals((string)v, "true", StringComparison.OrdinalIgnoreCase) || (string)v == "Y");
        }
    }

    /// <summary>The preferences of the operating-system account the application runs as.</summary>
    public class WindowsPrincipalPreferences
    {
        public static WindowsPrincipalPreferences CurrentPrincipalPreferences
        {
            // Each read makes a new instance, which holds no state.
            get { return new WindowsPrincipalPreferences(); }
        }

        /// <summary>The provider to sign in through automatically (the PreferredDataProvider setting), or null when there is none.</summary>
        public string PreferredDataProvider
        {
            get
            {
                string name = System.Configuration.ConfigurationManager.AppSettings["PreferredDataProvider"];
                // An empty setting is treated the same as a missing one.
                return string.IsNullOrEmpty(name) ? null : name;
            }
        }
    }
}
