/*
 * Holds a tab strip's saved tabs as an ordered list of id and title pairs. Both constructors parse
 * the same '|'-separated string of 'id!title' entries through SetTabPrefs, and ToXML writes that
 * format back inside a PREF element. UniqueID is derived from all tab ids in order.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml;
using Welririx.Core.Prefs;

namespace Welririx.UI.Web.Controls
{
    public class TabPreferences : PreferenceSet
    {

        List<TabPreference> _tabPreference = new List<TabPreference>();
        public TabPreference[] Tabs
        {
            get { return this._tabPreference.ToArray(); }
            set
            {
                this._tabPreference.Clear();
                this._tabPreference.AddRange(value);
            }
        }
        public override string UniqueID
        {
            get
            {
                string uniqueID = string.Empty;
                if (Tabs != null)
                    return ControlPreferenceService.GetUniqueID(Tabs.Select(tab=> tab.id));
                return uniqueID;
            }
        }

        public TabPreferences(string columnPrefs)
        {            
            SetTabPrefs(columnPrefs);
        }

        /// <summary>
        /// Reads id and tabPrefs from the reader's current element; a missing tabPrefs leaves the
        /// list empty.
        /// </summary>
        public TabPreferences(XmlTextReader pref)
        {
            ID = pref.GetAttribute("id");
            string tabPrefs = pref.GetAttribute("tabPrefs");
            SetTabPrefs(tabPrefs);
        }

        /// <summary>
        /// Example: '|t1!Summary||t2!Detail|' yields two tabs. An entry that does not split into
        /// exactly two non-empty parts, such as one with no '!', is skipped.
        /// </summary>
        private void SetTabPrefs(string tabPrefs)
        {
            if (!String.IsNullOrEmpty(tabPrefs))
            {
                string[] columns = tabPrefs.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string column in columns)
                {
                    TabPreference prefs = new TabPreference();
                    string[] colData = column.Split(new char[] { '!' }, StringSplitOptions.RemoveEmptyEntries);
                    if (colData.Length == 2)
                    {
                        prefs.id = colData[0];
                        prefs.title = colData[1];
                        this._tabPreference.Add(prefs);
                    }
                }
            }
        }

        public override string ToXML()
        {
            StringBuilder colPref = new StringBuilder();
            foreach (var column in this._tabPreference)
            {
                // Pipe-wrapped entries mirror the parser's format; id and title go in unescaped
                // here and are escaped only as part of the whole attribute below.
                colPref.AppendFormat(@"|{0}!{1}|", column.id, column.title);
            }
            return String.Format("<PREF type='tabs' id='{0}' uniqueid='{1}' tabPrefs=\"{2}\" />", SecurityElement.Escape(ID), SecurityElement.Escape(UniqueID), SecurityElement.Escape(colPref.ToString()));
        }
    }
}
