/*
 * Reads a choice page as a tree from its XML element: the page holds tabs, each tab holds
 * sections, each section holds rows and each row holds items. Each constructor builds its child
 * list once, from direct child elements with exactly that tag, in document order. The other
 * properties read their attributes on each access.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Welririx.Core.ConfigurationNew.Derived.ChoicePageMenu
{
    /// <summary>
    /// A choice page (CHOICEPAGEMENU of the menu file): tabs (SUBMENU) of sections, each a table of rows of items
    /// that open an applet.
    /// </summary>
    public class ChoicePageMenuConfigElement : ConfigElement
    {
        /// <summary>
        /// Holds every SUBMENU, hidden ones included; Submenus, SubmenuCount and GetSubmenu all
        /// work on this full list.
        /// </summary>
        private readonly List<SubmenuConfigElement> m_Submenus;

        public ChoicePageMenuConfigElement(XmlElement element) : base(element)
        {
            m_Submenus = Children("SUBMENU", e => new SubmenuConfigElement(e));
        }

        public string Name { get { return Attr("name"); } }
        /// <summary>Whether the application menu lists this page's items under the item that names it.</summary>
        public bool DisplayInMenu { get { return Bool("displayinmenu"); } }
        public string RequiredLicense { get { return Attr("license"); } }

        public IEnumerable<SubmenuConfigElement> Submenus { get { return m_Submenus; } }
        /// <summary>The tabs not hidden by the configuration.</summary>
        public IEnumerable<SubmenuConfigElement> VisibleSubmenus { get { return m_Submenus.Where(s => s.Visible); } }
        public int SubmenuCount { get { return m_Submenus.Count; } }

        /// <summary>
        /// The index counts hidden tabs too, so it matches SubmenuCount, not a position in
        /// VisibleSubmenus. An index outside 0 to SubmenuCount - 1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public SubmenuConfigElement GetSubmenu(int index)
        {
            return m_Submenus[index];
        }
    }

    public class SubmenuConfigElement : ConfigElement
    {
        private readonly List<SectionConfigElement> m_Sections;

        public SubmenuConfigElement(XmlElement element) : base(element)
        {
            m_Sections = Children("SECTION", e => new SectionConfigElement(e));
        }

        public string Name { get { return Attr("name"); } }
        public string QaId { get { return Attr("qaid"); } }
        public string License { get { return Attr("license"); } }
        /// <summary>
        /// A missing or unparsable visible attribute counts as true. Only a value that
        /// bool.TryParse reads as false, such as "false" or "False", hides a tab.
        /// </summary>
        internal bool Visible { get { return Bool("visible", true); } }
        public IEnumerable<SectionConfigElement> Sections { get { return m_Sections; } }
    }

    public class SectionConfigElement : ConfigElement
    {
        private readonly List<RowConfigElement> m_Rows;

        public SectionConfigElement(XmlElement element) : base(element)
        {
            m_Rows = Children("ROW", e => new RowConfigElement(e));
        }

        public string Title { get { return Attr("title"); } }
        public string QaId { get { return Attr("qaid"); } }
        public IEnumerable<RowConfigElement> Rows { get { return m_Rows; } }
    }

    public class RowConfigElement : ConfigElement
    {
        private readonly List<ItemConfigElement> m_Items;

        public RowConfigElement(XmlElement element) : base(element)
        {
            m_Items = Children("ITEM", e => new ItemConfigElement(e));
        }

        public IEnumerable<ItemConfigElement> Items { get { return m_Items; } }
        /// <summary>
        /// Counts only ITEM children; any other element inside a row is ignored.
        /// </summary>
        public int ItemCount { get { return m_Items.Count; } }
    }

    public class ItemConfigElement : ConfigElement
    {
        public ItemConfigElement(XmlElement element) : base(element) { }

        public string Name { get { return Attr("name"); } }
        public string Moniker { get { return Attr("moniker"); } }
        public string QaId { get { return Attr("qaid"); } }
        /// <summary>The right needed to see the item; 0 for none.</summary>
        public int AccessId { get { return Int("accessid"); } }
        /// <summary>
        /// Null when the param attribute is absent; an attribute present but empty gives an empty
        /// string, not null.
        /// </summary>
        public string AppletInitParam { get { return Attr("param"); } }
        public string FormCode { get { return Attr("formcode"); } }
    }
}
