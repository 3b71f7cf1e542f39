using System;
using System.IO;
using System.Xml;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.Core.Security;

namespace Welririx.Core.Prefs
{
    /// <summary>One saved set of a control's settings, written as a PREF element.</summary>
    public abstract class PreferenceSet
    {
        public string ID { get; set; }
        /// <summary>Tells apart sets of the same control made for different contents (columns, tabs).</summary>
        public abstract string UniqueID { get; }
        public abstract string ToXML();
        /// <summary>Called when the set has been put into the preferences to be saved.</summary>
        public virtual void OnSave() { }
    }

    /// <summary>
    /// The current user's preferences for one applet (<see cref="Name"/>): a row of Core.PRESENTATION(APPLET, USERKEY,
    /// DATA) whose DATA is &lt;APPLET&gt;&lt;PAGES&gt;&lt;PAGE id=".."&gt;&lt;PREFS&gt;&lt;PREF type=".." id=".." .../&gt;...
    /// </summary>
    public class PreferenceService
    {
        public PreferenceService(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        /// <summary>The DATA of the user's row, once read (null when there is none).</summary>
        public string PreferencesXML { get; protected set; }

        /// <summary>Reads the user's row for the applet; NoDataFound when there is none.</summary>
        public Result GetPreferencesRecord()
        {
            IAccessUser user = UserSecurityService.CurrentUser;
            if (user == null) return new Result(this, 2070, ResultSeverity.Error, "Preferences need a signed-in user.");
            object data;
            Result r = DataServices.ExecSQLScalar(user.GetProvider(), "SELECT DATA FROM Core.PRESENTATION WHERE USERKEY = @userkey AND APPLET = @applet",
                new DBParameterCollection { new DBParameter("@userkey", user.UserKey), new DBParameter("@applet", Name) }, out data);
            if (r.IsSuccess) PreferencesXML = data as string;
            return r;
        }

        /// <summary>Makes the set that a PREF element describes; a type this service does not know gives NoDataFound.</summary>
        public virtual Result CreatePreferenceSet(XmlTextReader node, out PreferenceSet pref)
        {
            pref = null;
            return Result.NoDataFound;
        }

        /// <summary>Puts the set into the page's preferences in place of the one of the same type and id.</summary>
        public void SavePreference(string page, PreferenceSet pref)
        {
            var doc = new XmlDocument();
            if (PreferencesXML == null) GetPreferencesRecord();
            doc.LoadXml(string.IsNullOrEmpty(PreferencesXML) ? "<APPLET><PAGES/></APPLET>" : PreferencesXML);
            XmlElement pages = (XmlElement)doc.DocumentElement.SelectSingleNode("PAGES") ?? (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("PAGES"));
            XmlElement pageNode = null;
            foreach (XmlElement p in pages.SelectNodes("PAGE"))
                if (p.GetAttribute("id") == page) pageNode = p;
            if (pageNode == null)
            {
                pageNode = (XmlElement)pages.AppendChild(doc.CreateElement("PAGE"));
                pageNode.SetAttribute("id", page);
            }
            XmlElement prefs = (XmlElement)pageNode.SelectSingleNode("PREFS") ?? (XmlElement)pageNode.AppendChild(doc.CreateElement("PREFS"));
            var fragment = doc.CreateDocumentFragment();
            fragment.InnerXml = pref.ToXML();
            var added = (XmlElement)fragment.FirstChild;
            foreach (XmlElement old in prefs.SelectNodes("PREF"))
                if (old.GetAttribute("type") == added.GetAttribute("type") && old.GetAttribute("id") == added.GetAttribute("id"))
                    prefs.RemoveChild(old);
            prefs.AppendChild(added);
            PreferencesXML = doc.OuterXml;
            pref.OnSave();
        }

        /// <summary>Writes the preferences to the user's row for the applet.</summary>
        public Result SavePreferences()
        {
            if (PreferencesXML == null) return Result.Success;
            IAccessUser user = UserSecurityService.CurrentUser;
            if (user == null) return new Result(this, 2070, ResultSeverity.Error, "Preferences need a signed-in user.");
            var p = new DBParameterCollection { new DBParameter("@userkey", user.UserKey), new DBParameter("@applet", Name), new DBParameter("@data", PreferencesXML) };
            Result r = DataServices.ExecSQLNonSelect(user.GetProvider(), "UPDATE Core.PRESENTATION SET DATA = @data WHERE USERKEY = @userkey AND APPLET = @applet", p);
            if (r.IsNoDataFound)
                r = DataServices.ExecSQLNonSelect(user.GetProvider(), "INSERT INTO Core.PRESENTATION (APPLET, USERKEY, DATA) VALUES (@applet, @userkey, @data)", p);
            return r;
        }
    }
}
