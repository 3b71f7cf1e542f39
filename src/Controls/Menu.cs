/*
 * Renders a navigation menu as nested HTML lists, built from a shared menu configuration filtered
 * by the current page's access rights and purchased licenses. Render asks GetFilteredMenu for the
 * filtered view, walks its submenus and hands each section to BuildSectionMarkup, which calls
 * BuildChoicePageMenuMarkup for items that carry a choice page menu. Each builder reports whether
 * it wrote any item, and its caller drops the enclosing markup when nothing was written. Leaf
 * items get an id from MakeHash and attributes such as ruleId, navigateUrl and moniker, and call
 * processClick(this) when clicked. MenuDesigner supplies a placeholder box at design time.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using static Welririx.Core.ServerApplication;
using Welririx.Core.ConfigurationNew.Derived.Menu;
using Welririx.Core.AccessControl;

namespace Welririx.UI.Web.Controls
{
	[
	ToolboxData("<{0}:Menu runat=server></{0}:Menu>")
	]
	[Designer(typeof(MenuDesigner))]
	public class Menu : WebControl
	{
		/// <summary>
		/// Shared by every Menu instance and loaded from ConfigContext only while null, so once set
		/// it is kept for the life of the process.
		/// </summary>
		private static MenuConfig _Config;
		private MenuConfig Config
		{
			get
			{
				if (_Config == null)
				{
					// Double-checked lock: the second null test stops two threads that both saw
					// null from each loading the config; the lock object is the runtime Type,
					// shared by all instances of that type.
					lock (this.GetType())
					{
						if (_Config == null)
							_Config = (MenuConfig)ConfigContext.GetConfig("Menu");
					}
				}
				return _Config;
			}
		}

		/// <summary>
		/// Builds an HTML id by dropping lowercase vowels, spaces, '-', '_' and '&amp;', and
		/// skipping any kept character equal to the last kept one; dropped characters do not reset
		/// that comparison, so "lal" yields "l". Example: "Main_Edit" keeps M, n, E, d, t, giving
		/// "MnEdt", since uppercase vowels stay.
		/// </summary>
		private static string MakeHash(string src)
		{
			StringBuilder b = new StringBuilder();
			char prev = '\0';
			foreach (char c in src)
			{
				if ("aeiou -_&".IndexOf(c) == -1 && c != prev)
				{
					b.Append(c);
					prev = c;
				}
			}
			return b.ToString();
		}

        /// <summary>
        /// Clears sectionMarkup first so the caller can reuse one buffer, writes the section's
        /// items into it, and returns true if at least one item was written.
        /// </summary>
        private bool BuildSectionMarkup(SectionView section, string submenuTitle, StringBuilder sectionMarkup)
        {
            bool itemsAdded = false;
            string navigateUrl = "";
            string appletParmsJavascript = "";
            string appletMonikerJavascript = "";
            string itemsJavascript = "";

            sectionMarkup.Clear();
            StringBuilder sectionItemsMarkup = new StringBuilder();
            StringBuilder choicePageMenuItemsMarkup = new StringBuilder();

            int sectionItemsCount = 0;
            // Used only for the license check on choice page menus; with no user in session those
            // items are left out.
            var sUser = (IAccessUser)Page.Session[SessionConstants.CurrentUser];

            foreach (ItemConfigElement item in section.Items)
            {
                // navigateUrl is not reset because every branch below assigns it; the parameter
                // and moniker strings are reset so the previous item's values do not carry over.
                appletParmsJavascript = appletMonikerJavascript = "";
                itemsJavascript = string.Format("valueTitle=\"{0}\"", submenuTitle);
                // The target is chosen by priority: an explicit URL, with window height and width
                // added only when above zero, else a home page rule id, else the generic
                // "menuclick" rule, the only branch that adds applet parameters.
                if (item.NavigateUrl != null && item.NavigateUrl.Length > 0)
                {
                    navigateUrl = string.Format("navigateUrl = \"{0}\"", item.NavigateUrl);
                    if (item.NavigateWindow == true)
                    {
                        navigateUrl += string.Format(" navigateWindow = \"{0}\"", "true");
                        if (item.WindowHeight > 0)
                            navigateUrl += string.Format(" windowHeight = \"{0}\"", item.WindowHeight.ToString());
                        if (item.WindowWidth > 0)
                            navigateUrl += string.Format(" windowWidth = \"{0}\"", item.WindowWidth.ToString());
                    }
                }
                else if (item.HomePageRule != null && item.HomePageRule.Length > 0)
                {
                    navigateUrl = string.Format("ruleId = \"{0}\"", item.HomePageRule);
                }
                else
                {
                    navigateUrl = "ruleId=\"menuclick\"";
                    if (!string.IsNullOrEmpty(item.AppletInitParam))
                        appletParmsJavascript = "appletParams=\"" + item.AppletInitParam.Replace("\"", "\\\"") + "\"";
                }
                if ((item.AppletMoniker != null) && (item.AppletMoniker.Length > 0))
                    appletMonikerJavascript = "value=\"" + item.AppletMoniker + "\" moniker=\"" + item.AppletMoniker + "\"";
                // An item with a displayed choice page menu becomes a titled nested list instead
                // of a clickable leaf; if the user is missing, unlicensed, or no choice page item
                // passes the access check, the item is left out entirely.
                if ((item.ChoicePageMenu != null) && (item.ChoicePageMenu.DisplayInMenu))
                {
                    if ((sUser != null) && (sUser.HasLicense(item.ChoicePageMenu.RequiredLicense)) && (BuildChoicePageMenuMarkup(item.ChoicePageMenu, section.DisplayText, item.DisplayText, choicePageMenuItemsMarkup)))
                        {
                            sectionItemsMarkup.AppendFormat("          <li><a href=\"#\">{0}</a> <ul> {1} </ul></li>\r\n", item.DisplayText, choicePageMenuItemsMarkup);
                            sectionItemsCount++;
                            itemsAdded = true;
                    }
                }
                else
                {
                    sectionItemsMarkup.AppendFormat("          <li formcode='{6}' id=\"{0}\" onclick=\"processClick(this)\" {1} {2} {3} {4}><a href=\"#\">{5}</a></li>\r\n"
                        , MakeHash(string.Format("{0}_{1}_{2}", submenuTitle, section.DisplayText, item.DisplayText))//Make hash to avoid duplicate ids
                        , navigateUrl
                        , appletParmsJavascript
                        , appletMonikerJavascript
                        , itemsJavascript
                        , item.DisplayText
                        , item.FormCode
                        );
                    sectionItemsCount++;
                    itemsAdded = true;
                }
                // BuildChoicePageMenuMarkup only appends, so this buffer must be emptied before
                // the next item.
                choicePageMenuItemsMarkup.Clear();
            }
            // Two or more items get their own sub-list under the section title; a single item goes
            // straight into the submenu without that title, and zero items write nothing.
            if (sectionItemsCount > 1)
            {
                sectionMarkup.AppendFormat("      <li><a href=\"#\">{0}</a>\r\n", section.DisplayText);
                sectionMarkup.AppendLine("        <ul>");
                sectionMarkup.Append(sectionItemsMarkup);
                sectionMarkup.AppendLine("        </ul>");
                sectionMarkup.AppendLine("      </li>");
            }
            else
            {
                sectionMarkup.Append(sectionItemsMarkup);
            }
            return itemsAdded;
        }

        /// <summary>
        /// Appends to sectionMarkup, without clearing it, one leaf per item across all submenus,
        /// sections and rows that passes AccessUtils.HasRight, and returns true if any was
        /// appended. Ids hash secTitle, itemTitle and the item name, while valueTitle is the choice
        /// page submenu's name.
        /// </summary>
        private bool BuildChoicePageMenuMarkup(Welririx.Core.ConfigurationNew.Derived.ChoicePageMenu.ChoicePageMenuConfigElement CPmenu, string secTitle, string itemTitle, StringBuilder sectionMarkup)
        {
            int submenuItemsCount = 0;

            string navigateUrl = "";
            string appletParmsJavascript = "";
            string appletMonikerJavascript = "";
            string itemsJavascript = "";
            StringBuilder submenuItemsMarkup = new StringBuilder();
            bool itemsAdded = false;
            var sUser = (IAccessUser)Page.Session[SessionConstants.CurrentUser];
            foreach (Welririx.Core.ConfigurationNew.Derived.ChoicePageMenu.SubmenuConfigElement submenu in CPmenu.Submenus)
            {
                // The items of all the submenu's sections are collected, then appended once.
                submenuItemsCount = 0;
                submenuItemsMarkup.Clear();
                foreach (Welririx.Core.ConfigurationNew.Derived.ChoicePageMenu.SectionConfigElement section in submenu.Sections)
                {
                    foreach (Welririx.Core.ConfigurationNew.Derived.ChoicePageMenu.RowConfigElement row in section.Rows)
                    {
                        foreach (Welririx.Core.ConfigurationNew.Derived.ChoicePageMenu.ItemConfigElement item in row.Items)
                        {
                            if (AccessUtils.HasRight(this, item.AccessId))
                            {
                                itemsJavascript = string.Format("valueTitle=\"{0}\"", submenu.Name);
                                // Choice page items always use the "menuclick" rule; no URL or
                                // home page rule applies to them.
                                navigateUrl = "ruleId=\"menuclick\"";
                                appletMonikerJavascript = "";
                                appletParmsJavascript = string.IsNullOrEmpty(item.AppletInitParam) ? "" : "appletParams=\"" + item.AppletInitParam.Replace("\"", "\\\"") + "\"";
                                if ((item.Moniker != null) && (item.Moniker.Length > 0))
                                    appletMonikerJavascript = "value=\"" + item.Moniker + "\" moniker=\"" + item.Moniker + "\"";

                                submenuItemsMarkup.AppendFormat("          <li formcode='{6}' id=\"{0}\" onclick=\"processClick(this)\" {1} {2} {3} {4}><a href=\"#\">{5}</a></li>\r\n"
                                    , MakeHash(string.Format("{0}_{1}_{2}", secTitle, itemTitle, item.Name))//Make hash to avoid duplicate ids
                                    , navigateUrl
                                    , appletParmsJavascript
                                    , appletMonikerJavascript
                                    , itemsJavascript
                                    , item.Name
                                    , item.FormCode
                                    );
                                itemsAdded = true;
                                submenuItemsCount++;
                            }
                        }
                    }
                }
                if (submenuItemsCount > 0)
                {
                    sectionMarkup.Append(submenuItemsMarkup);
                }

            }
            return itemsAdded;
        }

        /// <summary>
        /// Writes nothing unless the raw query string contains "showmenu=true" as a case-sensitive
        /// substring anywhere in it.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
		{
            bool showMenu = Page.ClientQueryString.Contains("showmenu=true");
            if (showMenu)
            {
                StringBuilder mainMarkup = new StringBuilder();
                StringBuilder submenuMarkup = new StringBuilder();
                StringBuilder sectionMarkup = new StringBuilder();
                bool itemsAdded = false;
                bool submenuItemsAdded = false;

                mainMarkup.AppendFormat("<div id=\"inforApplicationNav1\" class=\"inforApplicationNav\" htcid = {0} > \r\n", ClientID);
                mainMarkup.AppendLine("<ul>");

                MenuView menu = GetFilteredMenu();

                // Each submenu is built in its own buffer and appended only if some section
                // produced items, so submenus emptied by access or license filtering vanish from
                // the output.
                foreach (SubmenuView submenu in menu.Submenus)
                {
                    submenuItemsAdded = false;
                    submenuMarkup.Clear();
                    submenuMarkup.AppendFormat("  <li id=\"{0}\"><a href=\"#\">{1}</a> \r\n", MakeHash(submenu.DisplayText), submenu.DisplayText);
                    submenuMarkup.AppendLine("    <ul>");
                    foreach (SectionView section in submenu.Sections)
                    {
                        // sectionMarkup is reused across sections; BuildSectionMarkup clears it
                        // before writing.
                        itemsAdded = BuildSectionMarkup(section, submenu.DisplayText, sectionMarkup);

                        if (itemsAdded)
                        {
                            submenuItemsAdded = true;
                            submenuMarkup.Append(sectionMarkup);
                        }
                    }
                    submenuMarkup.AppendLine("    </ul>");
                    submenuMarkup.AppendLine("  </li>");
                    if (submenuItemsAdded)
                    {
                        mainMarkup.Append(submenuMarkup);
                    }
                }
                mainMarkup.AppendLine("</ul>");
                mainMarkup.AppendLine("</div>");
                output.Write(mainMarkup.ToString());
            }
		}
		/// <summary>
		/// Passes two callbacks to the config: one tests an access id against the page's rights,
		/// the other admits an entry when its required license is purchased and its excluded
		/// license is blank or not purchased.
		/// </summary>
		private MenuView GetFilteredMenu()
		{
			MenuView menu = Config.GetAccessFilteredMenu(
				delegate(int accid) { return AccessUtils.HasRight(this, accid); },
				delegate(string requiredLicense, string excludedLicense)
				{										
					// Example: required "A" purchased and excluded "B" purchased gives false; with
					// excluded blank it gives true.
					return AccessUtils.HasPurchasedLicense(this, requiredLicense) & (string.IsNullOrWhiteSpace(excludedLicense) ||
					!AccessUtils.HasPurchasedLicense(this, excludedLicense));
				}
			);

			return menu;
		}
	}


	/// <summary>
	/// Shows a bordered box carrying the control's height, width and position styles plus its type
	/// name and ClientID, rather than running Render in the designer.
	/// </summary>
	public class MenuDesigner : System.Web.UI.Design.ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			WebControl c = Component as WebControl;

			string s = "";										 
			s += "<DIV";											
			s += " style='";
			s += "border:solid black 1px;";			
			s += "height=" + c.Height + ";";			
			s += "width=" + c.Width + ";";			
			s += "top=" + c.Style["TOP"] + ";";		
			s += "left=" + c.Style["LEFT"] + ";";		
			s += "position=" + c.Style["POSITION"] + ";";	

			s += "'";												
			s += ">";												
			s += c.GetType().Name + "(" + c.ClientID + ")";		 
			s += "<br/>";									
			s += "</DIV>";

			return s;
		}
	}
}
