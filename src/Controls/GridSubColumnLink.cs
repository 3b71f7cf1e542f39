/*
 * Abstract base for a column that carries a nested set of sub-columns for a sub-grid. It also
 * holds the key column name and the sort settings used when that sub-grid is described.
 */
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    public abstract class GridSubColumnLink : GridInternalColumn, iGridColumnSource
    {
        private GridColumnCollection m_SubColumns;
        private string m_KeyColumnName;
        private string m_SortColumnName;
        private bool m_SortAscending;

        public string PrimaryColumn
        {
            get
            {
                // When no key is set, the first sub-column's ID becomes the key and is cached.
                // UseCaption is always false, so the Bind branch is not taken. With no sub-columns
                // the key stays empty and is worked out again on the next read.
                if (m_KeyColumnName == null || m_KeyColumnName.Length == 0)
                {
                    if (m_SubColumns != null && m_SubColumns.Count > 0)
                    {
                        if (UseCaption)
                            m_KeyColumnName = m_SubColumns[0].Bind;
                        else
                            m_KeyColumnName = m_SubColumns[0].ID;
                    }
                }
                return m_KeyColumnName;
            }
            set
            {
                m_KeyColumnName = value;
            }
        }

        public string SortColumn
        {
            get { return m_SortColumnName; }
            set { m_SortColumnName = value; }
        }

        public bool SortAscending
        {
            get { return m_SortAscending; }
            set { m_SortAscending = value; }
        }

        public GridColumnCollection Columns
        {
            get
            {
                // Created on first read, taking whatever ParentGrid is at that moment as the
                // parent for its columns.
                if (m_SubColumns == null)
                {
                    m_SubColumns = new GridColumnCollection(ParentGrid);
                }
                return m_SubColumns;
            }
        }

        public bool UseCaption
        {
            get { return false; }
        }

        public GridSubColumnLink(string id, string title, string bind)
            : base(id, title, bind)
        {
        }

        public GridSubColumnLink()
            : base()
        {
        }
    }
}
