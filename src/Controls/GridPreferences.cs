/*
 * Holds a grid's saved layout: a minimized flag, a render mode, a session id and an ordered list
 * of per-column settings. Column settings travel as one string of '|'-separated entries, and each
 * entry splits on '-' into id, width, hidden flag and exclude flag. Both constructors parse that
 * string through SetColumnPrefs, and ToXML writes the same format back inside a PREF element.
 * UniqueID is derived from the column ids, and OnSave passes the instance to GridState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security;
using System.Xml;
using Welririx.Core.Prefs;

namespace Welririx.UI.Web.Controls

{
    public class GridPreferences : PreferenceSet
    {
        bool m_IsMinimized;
        GridRenderMode m_Mode;
        /// <summary>
        /// True only when the object is built from a bare column string; the XML constructor leaves
        /// it false.
        /// </summary>
        private readonly bool _onlyColumnsSet;

        public bool OnlyColumnsSet
        {
            get { return _onlyColumnsSet; }
        }

        public bool IsMinimized
        {
            get { return m_IsMinimized; }
            set { m_IsMinimized = value; }
        }

        public GridRenderMode RenderMode
        {
            get { return m_Mode; }
            set { m_Mode = value; }
        }

        public string SessionId { get; set; }

        /// <summary>
        /// Backing list kept in parse order; the ColumnPreference getter returns a copy array, and
        /// its setter replaces the list's contents.
        /// </summary>
        List<GridColumnPreference> _columnPreference = new List<GridColumnPreference>();
        public GridColumnPreference[] ColumnPreference
        {
            get { return this._columnPreference.ToArray(); }
            set
            {
                this._columnPreference.Clear();
                this._columnPreference.AddRange(value);
            }
        }

        /// <summary>
        /// Built only from the ids of columns whose exclude flag is false, in list order, so
        /// reordering or excluding columns changes the result.
        /// </summary>
        public override string UniqueID
        {
            get
            {
                string uniqueID = string.Empty;
                if (ColumnPreference != null)
                    return ControlPreferenceService.GetUniqueID(ColumnPreference.Where(col => !col.excludeFromUniqueId).Select(col => col.id));
                
                return uniqueID;
            }
        }

        public GridPreferences(string columnPrefs)
        {
            SetColumnPrefs(columnPrefs);
            _onlyColumnsSet = true;
        }

        /// <summary>
        /// Reads attributes from the reader's current element. A missing or empty min or mode keeps
        /// the defaults, false and the enum's default; min is true only for Y or y. Mode is parsed
        /// case-insensitively, and Enum.Parse throws on a name it does not know.
        /// </summary>
        public GridPreferences(XmlTextReader pref)
        {
            ID = pref.GetAttribute("id");
            string isMinimized = pref.GetAttribute("min");
            if (isMinimized != null && isMinimized.Length > 0)
            {
                m_IsMinimized = isMinimized.ToUpper() == "Y"; 
            }
            string renderMode = pref.GetAttribute("mode");
            if (renderMode != null && renderMode.Length > 0)
            {
                m_Mode = (GridRenderMode)Enum.Parse(typeof(GridRenderMode), renderMode, true);
            }
            string colPrefs = pref.GetAttribute("colPrefs");
            SetColumnPrefs(colPrefs);

            SessionId = pref.GetAttribute("sessionId");
        }

        /// <summary>
        /// Appends to the existing list rather than replacing it. Example: '|Name-120-True-False|'
        /// yields id Name, width 120, hide true and exclude false.
        /// </summary>
        private void SetColumnPrefs(string columnPrefs)
        {
            if (!String.IsNullOrEmpty(columnPrefs))
            {
                string[] columns = columnPrefs.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string column in columns)
                {
                    GridColumnPreference prefs = new GridColumnPreference();
                    string[] colData = column.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    // Entries without exactly four segments are dropped silently; because empty
                    // segments are removed, a segment left blank also drops the entry.
                    if (colData.Length == 4)
                    {
                        prefs.id = colData[0];
                        int width = 0;
                        // A non-numeric width falls back to 0.
                        if (!int.TryParse(colData[1], out width))
                            width = 0;
                        // Hide stays null unless the text parses as a bool, so the 'undefined'
                        // that ToXML writes reads back as null.
                        prefs.hide = null;
                        bool hide = false;
                        if (bool.TryParse(colData[2], out hide))
                            prefs.hide = hide;
                        prefs.width = width;
                        prefs.excludeFromUniqueId = false;
                        bool exclude = false;
                        if (bool.TryParse(colData[3], out exclude))
                            prefs.excludeFromUniqueId = exclude;
                        this._columnPreference.Add(prefs);
                    }
                }
            }
        }

        public override string ToXML()
        {
            StringBuilder colPref = new StringBuilder();
            foreach (var column in this._columnPreference)
            {
                // Each entry is wrapped in its own pipes, so neighbouring entries produce '||';
                // the parser's RemoveEmptyEntries absorbs the empty pieces.
                colPref.AppendFormat(@"|{0}-{1}-{2}-{3}|", column.id, column.width, column.hide.HasValue ? column.hide.Value.ToString() : "undefined", column.excludeFromUniqueId);
            }
            // Every value is escaped for the attribute; uniqueid is written out, but the XML
            // constructor does not read it back.
            return String.Format("<PREF type='grid' id='{0}' uniqueid='{1}' min='{2}' mode='{3}' colPrefs=\"{4}\" />", SecurityElement.Escape(ID), SecurityElement.Escape(UniqueID), m_IsMinimized?"Y":"N", SecurityElement.Escape(m_Mode.ToString()), SecurityElement.Escape(colPref.ToString()));
        }

        public override void OnSave()
        {
            GridState.AppendGridPreferenceToSession(this);
        }
    }
}
