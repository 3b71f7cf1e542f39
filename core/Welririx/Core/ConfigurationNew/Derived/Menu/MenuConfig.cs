using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Welririx.Core.ConfigurationNew.Derived.ChoicePageMenu;

namespace Welririx.Core.ConfigurationNew.Derived.Menu
{
    /// <summary>
    /// The application menu and the choice pages (Config/Menu.config): MENU holds SUBMENU/SECTION/ITEM entries and
    /// CHOICEPAGEMENU pages.
    /// </summary>
    public class MenuConfig : ConfigSection<MenuConfigElement>
    {
        public MenuConfig(string fileName, string customFileName) : base(fileName, customFileName, e => new MenuConfigElement(e)) { }

        /// <summary>
        /// The menu less what the user may not see: an entry with an access id is kept when <paramref name="hasRight"/>
        /// grants it, and one that names a required or excluded licence when <paramref name="hasLicense"/> accepts the
        /// pair. Sections and submenus left empty are dropped.
        /// </summary>
        public MenuView GetAccessFilteredMenu(Func<int, bool> hasRight, Func<string, string, bool> hasLicense)
        {
            Func<MenuEntryElement, bool> visible = entry =>
                (entry.AccessId == 0 || hasRight(entry.AccessId)) &&
                ((string.IsNullOrEmpty(entry.RequiredLicense) && string.IsNullOrEmpty(entry.ExcludedLicense)) ||
                 hasLicense(entry.RequiredLicense, entry.ExcludedLicense));

            var submenus = new List<SubmenuView>();
            foreach (var submenu in Config.Submenus.Where(s => visible(s)))
            {
                var sections = new List<SectionView>();
                foreach (var section in submenu.Sections.Where(s => visible(s)))
                {
                    var items = section.Items.Where(i => visible(i)).ToList();
                    if (items.Count > 0) sections.Add(new SectionView(section.DisplayText, items));
                }
                if (sections.Count > 0) submenus.Add(new SubmenuView(submenu.DisplayText, sections));
            }
            return new MenuView(submenus);
        }

        /// <summary>The choice page of that name (case ignored), or null.</summary>
        public ChoicePageMenuConfigElement GetChoiceConfigMenuByName(string name)
        {
            return Config.GetChoicePageMenu(name);
        }
    }

    public class MenuConfigElement : ConfigElement
    {
        private readonly List<ChoicePageMenuConfigElement> m_ChoicePages;

        public MenuConfigElement(XmlElement element) : base(element)
        {
            m_ChoicePages = Children("CHOICEPAGEMENU", e => new ChoicePageMenuConfigElement(e));
            Submenus = Children("SUBMENU", e => new MenuSubmenuElement(e, this));
        }

        internal List<MenuSubmenuElement> Submenus { get; private set; }

        internal ChoicePageMenuConfigElement GetChoicePageMenu(string name)
        {
            return m_ChoicePages.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>What every menu entry may carry: its text, the right it needs and the licences it needs or excludes.</summary>
    public abstract class MenuEntryElement : ConfigElement
    {
        protected MenuEntryElement(XmlElement element) : base(element) { }

        public string DisplayText { get { return Attr("text"); } }
        internal int AccessId { get { return Int("accessid"); } }
        internal string RequiredLicense { get { return Attr("license"); } }
        internal string ExcludedLicense { get { return Attr("excludedlicense"); } }
    }

    internal class MenuSubmenuElement : MenuEntryElement
    {
        public MenuSubmenuElement(XmlElement element, MenuConfigElement menu) : base(element)
        {
            Sections = Children("SECTION", e => new MenuSectionElement(e, menu));
        }

        public List<MenuSectionElement> Sections { get; private set; }
    }

    internal class MenuSectionElement : MenuEntryElement
    {
        public MenuSectionElement(XmlElement element, MenuConfigElement menu) : base(element)
        {
            Items = Children("ITEM", e => new ItemConfigElement(e, menu));
        }

        public List<ItemConfigElement> Items { get; private set; }
    }

    /// <summary>
    /// An entry of the application menu: it navigates to a URL (perhaps in a window), fires a home page rule, opens an
    /// applet, or lists the items of a choice page.
    /// </summary>
    public class ItemConfigElement : MenuEntryElement
    {
        private readonly MenuConfigElement m_Menu;

        public ItemConfigElement(XmlElement element, MenuConfigElement menu) : base(element)
        {
            m_Menu = menu;
        }

        public string NavigateUrl { get { return Attr("url"); } }
        public bool NavigateWindow { get { return Bool("window"); } }
        public int WindowWidth { get { return Int("windowwidth"); } }
        public int WindowHeight { get { return Int("windowheight"); } }
        public string HomePageRule { get { return Attr("homepagerule"); } }
        public string AppletMoniker { get { return Attr("moniker"); } }
        public string AppletInitParam { get { return Attr("param"); } }
        public string FormCode { get { return Attr("formcode"); } }
        /// <summary>The choice page the item names (attribute choicepagemenu), or null.</summary>
        public ChoicePageMenuConfigElement ChoicePageMenu
        {
            get { string name = Attr("choicepagemenu"); return string.IsNullOrEmpty(name) ? null : m_Menu.GetChoicePageMenu(name); }
        }
    }

    public class MenuView
    {
        internal MenuView(IEnumerable<SubmenuView> submenus) { Submenus = submenus; }
        public IEnumerable<SubmenuView> Submenus { get; private set; }
    }

    public class SubmenuView
    {
        internal SubmenuView(string displayText, IEnumerable<SectionView> sections) { DisplayText = displayText; Sections = sections; }
        public string DisplayText { get; private set; }
        public IEnumerable<SectionView> Sections { get; private set; }
    }

    public class SectionView
    {
        internal SectionView(string displayText, IEnumerable<ItemConfigElement> items) { DisplayText = displayText; Items = items; }
        public string DisplayText { get; private set; }
        public IEnumerable<ItemConfigElement> Items { get; private set; }
    }
}
