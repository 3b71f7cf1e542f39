/*
 * Keeps the content configuration XML file in step with the applets, pages, user controls and tab
 * panes that actually run, adding any element the file does not yet hold. The file is a tree of
 * APPLETS, then PRODFAMILY, APPLET and PAGE elements, with COMPONENT, UCCITEM and TABITEM entries
 * under a page, and names are matched case-insensitively. Most methods load a fresh XmlDocument
 * from ContentFilePath and look nodes up through FindProductFamily, FindApplet and FindPage. When
 * they add something, they save the whole file back. The Synchronized methods share one lock on
 * the type, so their load-edit-save cycles do not interleave. The page-based overloads resolve the
 * real page name and path, then hand off to those locked overloads.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Xml;
using System.Runtime.CompilerServices;

using Welririx.Core.Configuration;
using Welririx.Core.Business;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.ContentManager
{
	/// <summary>
	/// Class to automate the building of any missing information
	/// from Content Config file.
	/// Information about Product family, Applets, Pages and Components
	/// will be recorded and stored in the file if needed at the time
	/// of creation or define.
	/// Object moniker will allow the recording of where an applet or
	/// component is to or has been placed.
	/// </summary>
	public class LayoutAutomation
	{
		/// <summary>
		/// Path of the content config file that every load and save here uses.
		/// ServerApplication.ContentConfig must be an XMLConfigSource, or the cast throws
		/// InvalidCastException.
		/// </summary>
		public static String ContentFilePath
		{
			get { return ((XMLConfigSource)ServerApplication.ContentConfig).FileName; }
		}
        public static string ReservedPages
        {
            // Checked with IndexOf against this whole string, so a page name counts as reserved if
            // its upper-cased form appears anywhere in it, including as part of one entry. The
            // string overload of ValidatePage never writes a reserved page to the file.
            get { return "GENERICSEARCH.ASPX || CUSTOMSEARCH.ASPX || HOMEPAGE.ASPX || LOGINPAGE.ASPX || MYHANSENPAGE.ASPX || PAGEEDITOR.ASPX"; }
        }
        public static string ReservedApplets
        {
            // Matched by substring in the same way as ReservedPages. HasPage and ValidateApplet
            // leave an applet alone when its upper-cased name appears anywhere in this string.
            get { return "LOGINAPPLET || MYHANSENAPPLET || HOMEPAGEAPPLET"; }
        }
		/// <summary>
		/// Synchronized on a static method locks on the LayoutAutomation type, so this method and
		/// the other marked methods run one at a time across all requests.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static bool HasPage(string applet, IWelririxPage page, out string pageName, out string pagePath)
		{
			// Reports whether the applet named by the moniker already has a PAGE entry for the
			// page being shown, and only reads the file. It returns false with empty out values
			// for reserved applets or when the applet is not in the file. Otherwise the out values
			// carry the resolved name and folder even when no page matches.
			bool found = false;
			pageName = String.Empty;
			pagePath = string.Empty;

			// The moniker's family and component parts locate the PRODFAMILY and APPLET elements,
			// and the component part alone is what the reserved check uses.
			string productFamily = Moniker.GetFamilyName(applet);
			string appName = Moniker.GetCompName(applet);
            if (ReservedApplets.IndexOf(appName.ToUpper()) == -1)
            {
                XmlDocument pageEditDoc = new XmlDocument();
                pageEditDoc.Load(ContentFilePath);
                XmlNode appletNode = FindApplet(pageEditDoc, appName, productFamily);
                if (appletNode != null)
                {
                    pageName = page.ViewPage;
                    pagePath = ((System.Web.UI.Page)page).Request.Path;
                    // Request.Path is cut back to its folder, so '/app/forms/Edit.aspx' becomes
                    // '/app/forms'.
                    if (pagePath.IndexOf("/") > -1)
                    {
                        pagePath = pagePath.Substring(0, pagePath.LastIndexOf("/"));
                    }
                    // NEWVIEW.ASPX shows other pages, so the real page comes from the session's
                    // Redirect-page value. '/app/forms/Edit.aspx?id=7' loses its query and splits
                    // into folder '/app/forms' and name 'Edit.aspx'. That session value must exist
                    // and contain a slash, or this throws.
                    if (pageName.ToUpper() == "NEWVIEW.ASPX")
                    {
                        pageName = ((IWelririxPage)page).Session["Redirect-page"].ToString();
                        if (pageName.IndexOf("?") > -1) 
                        {
                            pageName = pageName.Substring(0, pageName.IndexOf("?"));
                        }
                        pagePath = pageName.Substring(0, pageName.LastIndexOf("/"));
                        pageName = pageName.Substring(pageName.LastIndexOf("/") + 1);
                    }
                    System.Web.UI.Page _pg = (System.Web.UI.Page)page;
                    string path = _pg.Request.Path;
                    // Custom search in the core/search folder is recorded under another page.
                    // Unless the request is for GenericSearch, a Path query value, when present,
                    // supplies the real name and folder. A GenericSearch request is recorded as
                    // GenericSearch.aspx and keeps the folder already found.
                    if (pagePath != null && pagePath.ToLower().EndsWith("core/search") && (pageName != null && pageName.ToLower() == "customsearch.aspx")) {
                        if (path.ToUpper().IndexOf("GENERICSEARCH") == -1)
                        {
                            if (_pg.Request.QueryString.Get("Path") != null)
                            {
                                string tmpPath = _pg.Request.QueryString.Get("Path");
                                pageName = tmpPath.Substring(tmpPath.LastIndexOf("/") + 1);
                                pagePath = tmpPath.Substring(0, tmpPath.LastIndexOf("/"));
                            }
                        }
                        else
                        {
                            pageName = "GenericSearch.aspx";
                        }
                    }
                    // A null or blank page name leaves the answer false without any lookup.
                    if (pagePath != null && !String.IsNullOrWhiteSpace(pageName))
                    {
                        if (FindPage(appletNode, pageName) != null)
                        {
                            found = true;
                        }
                    }
                }
            }
			return found;
		}
		/// <summary>
		/// Find or Validate applet.  If not found it 
		/// will automatically add all required elements.
		/// </summary>
		/// <param name="applet"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static Result ValidateApplet(VisualApplet applet)
		{
			// Ensures the applet's product family and APPLET element exist, adding them when
			// missing, while reserved applets return Success untouched. Any result that is not a
			// success is raised as ResultException, so callers receive either a success result or
			// an exception.
			Result result = Result.Success;
			string moniker = applet.Context.Moniker.MonikerName;
			string productFamilyName = Moniker.GetFamilyName(moniker);
			string appName = Moniker.GetCompName(moniker);
            if (ReservedApplets.IndexOf(appName.ToUpper()) == -1)
            {
                XmlTextReader reader;
                // A missing family comes back as a result that is both a success and NoDataFound.
                // When the family is found, the loop below treats reader as positioned on the
                // family element.
                result = ServerApplication.ContentConfig.FindProductFamilyNode(productFamilyName, out reader);
                if (result.IsSuccess)
                {
                    if (result.IsNoDataFound)
                    {
                        // product family not found - add new prod family and the applet
                        result = AddProductFamily(productFamilyName);
                        // AddProductFamily saves the file before AddApplet reloads it, so the new
                        // family is there for AddApplet to find; in the reverse order AddApplet
                        // would throw. AddProductFamily either succeeds or throws, so overwriting
                        // its result loses nothing.
                        result = AddApplet(productFamilyName, appName, applet);
                    }
                    else
                    {
                        // look for applet
                        bool foundApplet = false;
                        // Reads forward through everything nested under the family until the depth
                        // returns to the family's level or the file ends. An APPLET element at any
                        // depth below the family whose name matches case-insensitively counts as
                        // found.
                        int startDepth = reader.Depth;
                        reader.Read();// move from product family 
                        while (!reader.EOF && reader.Depth > startDepth)
                        {
                            if (reader.Name.ToUpper() == "APPLET" && reader.GetAttribute("name") != null && reader.GetAttribute("name").ToUpper() == appName.ToUpper())
                            {
                                foundApplet = true;
                                break;
                            }
                            reader.Read();
                        }
                        if (!foundApplet)
                        {
                            result = AddApplet(productFamilyName, appName, applet);
                        }
                    }
                }
            }
			if (!result.IsSuccess)
			{
				throw new ResultException(result);
			}
			return result;
		}
		/// <summary>
		/// Find or validate required page.  If not found
		/// it will automatically add the page element.
		/// </summary>
		/// <param name="applet"></param>
		/// <param name="page"></param>
		/// <returns></returns>
        public static Result ValidatePage(VisualApplet applet, IWelririxPage page, ComponentList list)
		{
			// Resolves the page name, folder and title to record, then passes them to the string
			// overload. It returns NoDataFound when the page is not a Welririx Controls Page or no
			// name could be resolved, for example for a search page whose Path query is missing or
			// rejected.
			if (page as Welririx.UI.Web.Controls.Page != null)
			{
                string pageName = null;
                string pagePath = null;
                string pageTitle = null;
                bool _isSearch = false;
                // Check if it is a search applet... if so then we need to handle this
                // page differently.. the page we need is GenericSearch.aspx
                if (applet.ToString().IndexOf("SearchApplet") != -1 ||
                    applet.GetType().BaseType.ToString().IndexOf("SearchApplet") != -1)
                {
                    _isSearch = true;
                }
                else if (applet.GetType().BaseType.BaseType != null &&
                    applet.GetType().BaseType.BaseType.ToString().IndexOf("SearchApplet") != -1)
                {
                    _isSearch = true;
                }
                // An applet counts as a search applet when its ToString, its base type or the base
                // type's own base type contains 'SearchApplet'. AddComponent checks only the first
                // two of these.
                if (_isSearch)
                {
                    System.Web.UI.Page _pg = (System.Web.UI.Page)page;
                    string path = _pg.Request.Path;
                    // Outside GenericSearch the page to record comes from the Path query. With
                    // ApplicationPath '/app', the Path '/app/forms/Find.aspx' gives name
                    // 'Find.aspx' and folder '/app/forms'. A GenericSearch request records
                    // GenericSearch.aspx with no folder, so no path attribute is written for it.
                    if (path.ToUpper().IndexOf("GENERICSEARCH") == -1)
                    {
                        // Only a page inside this application's folder may be written into the content layout.
                        string tmpPath = _pg.Request.QueryString.Get("Path");
                        // An ApplicationPath of '/' trims to empty, so the required prefix becomes
                        // just '/'.
                        if (tmpPath != null && tmpPath.StartsWith(_pg.Request.ApplicationPath.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase) && tmpPath.IndexOf("..") == -1)
                        {
                            pageName = tmpPath.Substring(tmpPath.LastIndexOf("/") + 1);
                            pagePath = tmpPath.Substring(0, tmpPath.LastIndexOf("/"));
                            // The title is optional; when it is absent, the string overload falls
                            // back to the page name.
                            if (_pg.Request.QueryString.Get("Title") != null)
                            {
                                pageTitle = _pg.Request.QueryString.Get("Title");
                            }
                        }
                    }
                    else
                    {
                        pageName = "GenericSearch.aspx";
                    }
                }
                else
                {
                    // Non-search pages resolve the same way HasPage does: the folder of
                    // Request.Path, the Redirect-page session value behind NEWVIEW.ASPX, and the
                    // page's HeaderTitle as the title.
                    pageName = ((Welririx.UI.Web.Controls.Page)page).ViewPage;
                    pagePath = ((Welririx.UI.Web.Controls.Page)page).Request.Path;
                    if (pagePath.IndexOf("/") > -1)
                    {
                        pagePath = pagePath.Substring(0, pagePath.LastIndexOf("/"));
                    }
                    if (pageName.ToUpper() == "NEWVIEW.ASPX")
                    {
                        pageName = ((IWelririxPage)page).Session["Redirect-page"].ToString();
                        if (pageName.IndexOf("?") > -1)
                        {
                            pageName = pageName.Substring(0, pageName.IndexOf("?"));
                        }
                        pagePath = pageName.Substring(0, pageName.LastIndexOf("/"));
                        pageName = pageName.Substring(pageName.LastIndexOf("/") + 1);
                    }
                    pageTitle = ((Welririx.UI.Web.Controls.Page)page).HeaderTitle;
                }
                if (pageName != null)
                {
                    return ValidatePage(pageName, pageTitle, pagePath, ((Welririx.UI.Web.Controls.Page)page).Form, applet, list);
                }
			}
			return Result.NoDataFound;
		}
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static Result ValidatePage(string pageName, string pageTitle, string pagePath, System.Web.UI.Control parentControl, VisualApplet vApp, ComponentList list)
		{
			// When no page of that name exists, adds a PAGE element under the applet's element,
			// with a COMPONENT entry when one can be found. An existing page or a reserved name
			// leaves the file unchanged. pageName must not be null. A missing applet element
			// raises ResultException 44105, so the applet must already be recorded, as
			// ValidateApplet does.
			Result result = Result.Success;
			// validating page information to add page if not found in config
            if (ReservedPages.IndexOf(pageName.ToUpper()) == -1)
            {
                string moniker = vApp.Context.Moniker.MonikerName;
                string productFamilyName = Moniker.GetFamilyName(moniker);
                string appName = Moniker.GetCompName(moniker);

                // get applet elements
                // if page / component exist - ignore 
                // if element does not exist - add element to applet node  

                XmlDocument pageEdit = new XmlDocument();
                pageEdit.Load(ContentFilePath);
                XmlNode applet = FindApplet(pageEdit, appName, productFamilyName);
                if (applet == null)
                {
                    throw new ResultException("Unable to locate the applet for this page", new Result(44105, ResultSeverity.Severe, "No Applet for page " + pageName));
                }
                if (FindPage(applet, pageName) == null)
                {
                    // not found, add it
                    XmlNode page = pageEdit.CreateElement("PAGE");
                    // set page attributes
                    if (pageTitle == null || pageTitle.Length == 0)
                    {
                        // An empty or missing title falls back to the page name, which then fills
                        // both the title and description attributes.
                        pageTitle = pageName;
                    }
                    XmlAttribute nameAttrib = pageEdit.CreateAttribute("name");
                    nameAttrib.Value = pageName;
                    XmlAttribute titleAttrib = pageEdit.CreateAttribute("title");
                    titleAttrib.Value = pageTitle;
                    XmlAttribute descAttrib = pageEdit.CreateAttribute("description");
                    descAttrib.Value = pageTitle;
                    page.Attributes.Append(nameAttrib);
                    page.Attributes.Append(titleAttrib);
                    page.Attributes.Append(descAttrib);

                    // The default folder is ApplicationPath plus '/' plus the moniker's PagePath.
                    // With '/app' and 'core/forms' that is '/app/core/forms', and a page there
                    // gets no path attribute.
                    string appPath = HttpContext.Current.Request.ApplicationPath;
                    string appAndPagePath = appPath;
                    appAndPagePath += "/" + vApp.Context.Moniker.PagePath;

                    // compare page.Request.Path with the concatenation of HttpContext.Current.Request.ApplicationPath
                    // and moniker.pagepath
                    // if they are equal then don't record an attrib.
                    // otherwise record the full path
                    if (pagePath != null && pagePath.ToUpper() != appAndPagePath.ToUpper())
                    {
                        XmlAttribute pathAttrib = pageEdit.CreateAttribute("path");
                        // The first occurrence of the application path is removed and a slash
                        // appended, so with ApplicationPath '/app' the folder '/app/custom' is
                        // stored as '/custom/'.
                        if (pagePath.IndexOf(appPath) != -1)
                        {
                            pagePath = pagePath.Remove(pagePath.IndexOf(appPath), appPath.Length);
                        }
                        pathAttrib.Value = pagePath + "/";
                        page.Attributes.Append(pathAttrib);
                    }
                    applet.AppendChild(page);

                    // AddComponent only appends to this in-memory document; the single Save below
                    // writes both the page and its component.
                    AddComponent(pageEdit, page, parentControl, vApp, list);
                    pageEdit.Save(ContentFilePath);
                }
            }
			return result;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static Result ValidateUCCItem(string uccId, string controlUrl, VisualContext vCon, IWelririxPage page)
		{
			// Records a user control as a UCCITEM on the current page, keyed by control id and
			// control name. Nothing is added when that pair, compared case-insensitively, is
			// already there. Nothing is written when the page has no view page or its PAGE element
			// is missing. Every path that returns gives Success.
			Result result = Result.Success;
			int pos = 0;
			// A '_ctl' prefix up to the next underscore is dropped: '_ctl0_Notes' finds the
			// underscore at index 5 and keeps 'Notes'. An id with no later underscore is left as
			// it is.
			if (uccId.StartsWith("_ctl"))
			{
				pos = uccId.IndexOf("_", 3);
				if (pos != -1)
				{
					uccId = uccId.Substring(pos + 1);
				}
			}
			if (page.ViewPage == null) 
			{
				// if the viewpage is null just return and do not do anything to it.
				// this is out of scope of the work for tabs and images anyways.
				return result;
			}

            string ViewPage = page.ViewPage;
            // As elsewhere, NEWVIEW.ASPX is replaced by the page named in the Redirect-page
            // session value with its query removed; only the file name is kept here.
            if (ViewPage.ToUpper() == "NEWVIEW.ASPX")
            {
                string pageName = page.Session["Redirect-page"].ToString();
                if (pageName.IndexOf("?") > -1)
                {
                    pageName = pageName.Substring(0, pageName.IndexOf("?"));
                }
                ViewPage = pageName.Substring(pageName.LastIndexOf("/") + 1);
            }
			string monikerName = vCon.Moniker.MonikerName;

			// The URL is cut to its folder, and that folder's last segment becomes the control
			// name, so '/app/controls/Notes/Notes.ascx' gives 'Notes'. A URL without a slash is
			// used whole as the name.
			if (controlUrl.IndexOf("/") > -1)
			{
				controlUrl = controlUrl.Substring(0, controlUrl.LastIndexOf("/"));
			}
			string controlName = controlUrl.Substring(controlUrl.LastIndexOf("/") + 1);
			XmlDocument pageEdit = new XmlDocument();
			pageEdit.Load(ContentFilePath);
			// FindPageNode looks for the PAGE under the moniker's applet; when there is no such
			// page, nothing is added and Success is returned.
			XmlNode pageNode = FindPageNode(pageEdit, monikerName, ViewPage);
			if (pageNode != null)
			{
				foreach (XmlNode child in pageNode.ChildNodes)
				{
					if (child.Name == "UCCITEM" && child.Attributes["ucc"] != null && child.Attributes["ucc"].Value.ToUpper() == uccId.ToUpper() && child.Attributes["name"] != null && child.Attributes["name"].Value.ToUpper() == controlName.ToUpper())
					{
						// found it
						return result;
					}
				}
				// add new ucc item
				XmlNode uccItem = pageEdit.CreateElement("UCCITEM");
				XmlAttribute nameAttrib = pageEdit.CreateAttribute("name");
				XmlAttribute uccAttrib = pageEdit.CreateAttribute("ucc");
				nameAttrib.Value = controlName;
				uccAttrib.Value = uccId;
				uccItem.Attributes.Append(nameAttrib);
				uccItem.Attributes.Append(uccAttrib);
				pageNode.AppendChild(uccItem);
				pageEdit.Save(ContentFilePath);
			}
			return result;
		}
        public static Result ValidateTabPaneItem(VisualApplet vApp, IWelririxPage page, string tabId, 
            string tabPageId, string tabTitle, string controlUrl)
        {
            // Resolves the page name as ValidateUCCItem does, then delegates to the locked
            // overload. The inner result is not passed back, so this returns Success unless the
            // call throws. Unlike ValidateUCCItem, ViewPage must be non-null here.
            Result result = Result.Success;
            string monikerName = vApp.Context.Moniker.MonikerName;
            string ViewPage = page.ViewPage;
            if (ViewPage.ToUpper() == "NEWVIEW.ASPX")
            {
                string pageName = page.Session["Redirect-page"].ToString();
                if (pageName.IndexOf("?") > -1)
                {
                    pageName = pageName.Substring(0, pageName.IndexOf("?"));
                }
                ViewPage = pageName.Substring(pageName.LastIndexOf("/") + 1);
            }
            ValidateTabPaneItem(monikerName, ViewPage, tabId, tabPageId, tabTitle, controlUrl);
            return result;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static Result ValidateTabPaneItem(string appletMoniker, string pageName, 
            string tabId, string tabPageId, string tabTitle, string controlUrl)
        {
            // Records or completes a TABITEM under the page, keyed by tab pane id. An item for the
            // same pane is matched first by tab page id, then by title. A matched item only gains
            // attributes it lacks, and a new item is appended when no item matches either way.
            Result result = Result.Success;
            int pos = 0;
            // '_ctl' prefixes are stripped from both ids as in ValidateUCCItem; tabPageId may be
            // null, but tabId may not.
            if (tabId.StartsWith("_ctl"))
            {
                pos = tabId.IndexOf("_", 3);
                if (pos != -1)
                {
                    tabId = tabId.Substring(pos + 1);
                }
            }
            if (tabPageId != null && tabPageId.StartsWith("_ctl"))
            {
                pos = tabPageId.IndexOf("_", 3);
                if (pos != -1)
                {
                    tabPageId = tabPageId.Substring(pos + 1);
                }
            }
            string path = null;
            string controlName = null;
            // Unlike ValidateUCCItem, the file name itself is the control name and its folder is
            // the path, so '/app/tabs/Detail.ascx' gives 'Detail.ascx' and '/app/tabs'. A non-null
            // URL must contain a slash, or Substring throws.
            if (controlUrl != null)
            {
                path = controlUrl.Substring(0, controlUrl.LastIndexOf("/"));
                controlName = controlUrl.Substring(controlUrl.LastIndexOf("/") + 1);
            }
            XmlDocument pageEdit = new XmlDocument();
            pageEdit.Load(ContentFilePath);
            XmlNode pageNode = FindPageNode(pageEdit, appletMoniker, pageName);
            // A missing PAGE element means nothing is recorded and Success is returned.
            if (pageNode != null)
            {
                foreach (XmlNode child in pageNode.ChildNodes)
                {
                    if (child.Name == "TABITEM" && child.Attributes["tabpane"] != null &&
                        child.Attributes["tabpane"].Value.ToUpper() == tabId.ToUpper())
                    {
                        // found it
                        if (tabPageId != null && child.Attributes["tabpage"] != null &&
                            child.Attributes["tabpage"].Value.ToUpper() == tabPageId.ToUpper())
                        {
                            // tab pane and page both matched
                            if (child.Attributes["title"] == null && tabTitle != null)
                            {
                                // A title is added and saved only when the item has none; an
                                // existing title is never overwritten.
                                XmlAttribute titleAttrib = pageEdit.CreateAttribute("title");
                                titleAttrib.Value = tabTitle;
                                child.Attributes.Append(titleAttrib);
                                pageEdit.Save(ContentFilePath);
                            }
                            // An empty name attribute is treated the same as a missing one, so the
                            // item gets the control name below.
                            if (child.Attributes["name"] != null && child.Attributes["name"].Value.Length>0)
                            {
                                // don't change if it's there - in case this tab is used multiple times
                                return result;
                            }
                            else
                            {
                                // Without a control URL nothing more is added, and the method
                                // returns Success.
                                if (controlName != null)
                                {
                                    XmlAttribute nameAttrib = pageEdit.CreateAttribute("name");
                                    nameAttrib.Value = controlName;
                                    child.Attributes.Append(nameAttrib);
                                    // CheckTabPath may add a path attribute. The name added above
                                    // reaches the file only if CheckTabPath succeeds.
                                    result = CheckTabPath(pageEdit, child, appletMoniker, path);
                                    if (result.IsSuccess)
                                    {
                                        pageEdit.Save(ContentFilePath);
                                    }
                                }
                                return result;
                            }
                        }
                        else if (tabTitle != null && child.Attributes["title"] != null &&
                            child.Attributes["title"].Value.ToUpper() == tabTitle.ToUpper())
                        {
                            // tab pane and title matched, but orig page differed
                            if (child.Attributes["name"] == null && controlName != null)
                            {
                                // Here the title identified the item. The name is added only when
                                // the attribute is absent altogether, and it is saved only if
                                // CheckTabPath succeeds.
                                XmlAttribute nameAttrib = pageEdit.CreateAttribute("name");
                                nameAttrib.Value = controlName;
                                child.Attributes.Append(nameAttrib);
                                result = CheckTabPath(pageEdit, child, appletMoniker, path);
                                if (result.IsSuccess)
                                {
                                    pageEdit.Save(ContentFilePath);
                                }
                            }
                            // The tab page id is added when the item has none, and this save also
                            // writes any name added above, even one whose CheckTabPath call
                            // failed.
                            if (child.Attributes["tabpage"] == null && tabPageId != null)
                            {
                                XmlAttribute tabPageIdAttrib = pageEdit.CreateAttribute("tabpage");
                                tabPageIdAttrib.Value = tabPageId;
                                child.Attributes.Append(tabPageIdAttrib);
                                pageEdit.Save(ContentFilePath);
                            }
                            return result;
                        }
                    }
                }
                // not found so need to create new node
                XmlNode tabItem = pageEdit.CreateElement("TABITEM");
                // A new item carries whichever of name, tab page and title were supplied, plus the
                // pane id, which is always set.
                if (controlName != null)
                {
                    XmlAttribute nameAttrib = pageEdit.CreateAttribute("name");
                    nameAttrib.Value = controlName;
                    tabItem.Attributes.Append(nameAttrib);
                }
                if (tabPageId != null)
                {
                    XmlAttribute tabPageIdAttrib = pageEdit.CreateAttribute("tabpage");
                    tabPageIdAttrib.Value = tabPageId;
                    tabItem.Attributes.Append(tabPageIdAttrib);
                }
                if (tabTitle != null)
                {
                    XmlAttribute titleAttrib = pageEdit.CreateAttribute("title");
                    titleAttrib.Value = tabTitle;
                    tabItem.Attributes.Append(titleAttrib);
                }

                XmlAttribute tabPaneAttrib = pageEdit.CreateAttribute("tabpane");
                tabPaneAttrib.Value = tabId;
                tabItem.Attributes.Append(tabPaneAttrib);
                // path
                if (result.IsSuccess)
                {
                    result = CheckTabPath(pageEdit, tabItem, appletMoniker, path);
                    pageNode.AppendChild(tabItem);
                    pageEdit.Save(ContentFilePath);
                }
            }
            return result;
        }
        private static Result CheckTabPath(XmlDocument doc, XmlNode tabNode, string appletMoniker, string controlPath)
        {
            // Adds a path attribute to the tab node when the control's folder differs,
            // case-insensitively, from ApplicationPath plus '/' plus the moniker's PagePath. It
            // does not save; the caller does. When GetMoniker fails, no attribute is added and its
            // failure result is returned.
            Result result = Result.Success;
            string appPath = HttpContext.Current.Request.ApplicationPath;
            string appAndPagePath = appPath;
            Moniker moniker;
            result = ServerApplication.GetMoniker(appletMoniker, true, out moniker);
            if (result.IsSuccess)
            {
                appAndPagePath += "/" + moniker.PagePath;

                // compare page.Request.Path with the concatenation of HttpContext.Current.Request.ApplicationPath
                // and moniker.pagepath
                // if they are equal then don't record an attrib.
                // otherwise record the full path
                if (controlPath != null && appAndPagePath.ToUpper() != controlPath.ToUpper())
                {
                    XmlAttribute pathAttrib = doc.CreateAttribute("path");
                    // With ApplicationPath '/app', the folder '/app/tabs' is stored as '/tabs/'. A
                    // null folder adds nothing.
                    if (controlPath.IndexOf(appPath) != -1)
                    {
                        controlPath = controlPath.Remove(controlPath.IndexOf(appPath), appPath.Length);
                    }
                    pathAttrib.Value = controlPath + "/";
                    tabNode.Attributes.Append(pathAttrib);
                }
            }
            return result;
        }
		private static Result AddProductFamily(string productFamily)
		{
			// Appends a PRODFAMILY element carrying only a name under the single APPLETS element,
			// then saves the file. It makes no check for an existing family of that name;
			// ValidateApplet calls it only after the family was not found.
			Result result = Result.Success;
			XmlDocument doc = new XmlDocument();
			doc.Load(ContentFilePath);
			XmlNodeList applets = doc.GetElementsByTagName("APPLETS");
			if (applets == null) 
			{
                throw new ResultException("No applets node found", new Result(44105, ResultSeverity.Severe, "no applet node found"));
			}
			// More than one APPLETS element raises ResultException 44105 instead of picking one.
			if (applets.Count > 1) 
			{
                throw new ResultException("More then one APPLETS node found", new Result(44105, ResultSeverity.Severe, "more then one applet node found"));
			}
			XmlNode appletsNode = applets[0];
			XmlNode productFamilyNode = doc.CreateElement("PRODFAMILY");
			XmlAttribute name = doc.CreateAttribute("name");
			name.Value = productFamily;
			productFamilyNode.Attributes.Append(name);
			appletsNode.AppendChild(productFamilyNode);
			doc.Save(ContentFilePath);
			return result;
		}
		private static Result AddApplet(string appFamily, string appName, VisualApplet applet)
		{
			// Loads the file afresh, appends an APPLET element under the named family and saves.
			// The title starts out equal to the applet name, and InfoViewerApplet instances are
			// marked infoviewer='true'. A missing family raises ResultException 44107.
			Result result = Result.Success;
			XmlDocument doc = new XmlDocument();
			doc.Load(ContentFilePath);
			XmlNode productFamilyNode = FindProductFamily(doc, appFamily);
			if (productFamilyNode == null) 
			{
				// larger issue here -  who is calling this incorrectly.
				throw new ResultException("Product family not found when attempting to add applet", new Result(44107, ResultSeverity.Severe, "Unable to locate prod fam"));
			}
			XmlNode app = doc.CreateElement("APPLET");
			XmlAttribute nameAttrib = doc.CreateAttribute("name");
			XmlAttribute titleAttrib = doc.CreateAttribute("title");
			nameAttrib.Value = appName;
			titleAttrib.Value = appName;
            if (applet is InfoViewerApplet)
            {
                XmlAttribute infoViewerAttrib = doc.CreateAttribute("infoviewer");
                infoViewerAttrib.Value = "true";
                app.Attributes.Append(infoViewerAttrib);
            }
			app.Attributes.Append(nameAttrib);
			app.Attributes.Append(titleAttrib);
			productFamilyNode.AppendChild(app);
			doc.Save(ContentFilePath);
			return result;
		}

		//Utility functions
		private static XmlNode FindProductFamily(XmlDocument doc, string familyName)
		{
			// Get the document element.  There should only be one applet element in the document first node.
			XmlNodeList nodeList = doc.GetElementsByTagName("APPLETS");

			// Only direct children of the single APPLETS element are searched, and the first
			// PRODFAMILY whose name matches case-insensitively wins; null means there is none.
			// Several APPLETS elements raise ResultException 44105.
			if (nodeList == null) 
			{
                throw new ResultException("No applets node found", new Result(44105, ResultSeverity.Severe, "no applet node found"));
			}
			if (nodeList.Count > 1) 
			{
                throw new ResultException("More then one APPLETS node found", new Result(44105, ResultSeverity.Severe, "more then one applet node found"));
			}
			XmlNode appletsNode = nodeList[0];
			XmlNode productFamilyNode = null;
			foreach (XmlNode child in appletsNode.ChildNodes) 
			{
				if (child.Name == "PRODFAMILY" && child.Attributes["name"] != null && child.Attributes["name"].Value.ToUpper() == familyName.ToUpper()) 
				{
					productFamilyNode = child;
					//found;
					break;
				}
			}
			return productFamilyNode;
		}

		private static XmlNode FindApplet(XmlDocument doc, string appName, string appProdFam)
		{
			// get document element of first node as there can be only one applet node
			XmlNode applet = null;
			// Returns null when either the family or the applet is missing. Only direct APPLET
			// children of the family are searched, compared case-insensitively, and the first
			// match wins.
			XmlNode productFamily = FindProductFamily(doc, appProdFam);
			if (productFamily != null) 
			{
				foreach (XmlNode child in productFamily.ChildNodes) 
				{
					if (child.Name == "APPLET" && child.Attributes["name"] != null && child.Attributes["name"].Value.ToUpper() == appName.ToUpper()) 
					{
						applet = child;
						//found;
						break;
					}
				}
			}
			return applet;
		}

		private static XmlNode FindPage(XmlNode appNode, string pageName)
		{
			// Looks only at direct PAGE children of the applet element, comparing names
			// case-insensitively. It returns the first match, or null when none matches.
			XmlNode page = null;
			// find page node 
			foreach (XmlNode child in appNode.ChildNodes) 
			{
				if (child.Name == "PAGE" && child.Attributes["name"] != null && child.Attributes["name"].Value.ToUpper() == pageName.ToUpper()) 
				{
					page = child;
					//found;
					break;
				}
			}
			return page;
		}
        private static Result AddComponent(XmlDocument doc, XmlNode pageNode, System.Web.UI.Control parentControl, VisualApplet applet, ComponentList list)
        {
            // Appends one COMPONENT element to the page node in memory, describing the first bound
            // control found under parentControl; the caller saves. Nothing is added when neither a
            // list id nor a moniker is found.
            Result result = Result.Success;
            bool _isSearch = false;
            // Check if it is a search applet... if so then we need to handle this
            // page differently.. the page we need is GenericSearch.aspx
            if (applet.ToString().IndexOf("SearchApplet") != -1 ||
                applet.GetType().BaseType.ToString().IndexOf("SearchApplet") != -1)
            {
                _isSearch = true;
            }
            // Search detection here checks only the applet's ToString and its direct base type.
            string compListId, moniker;
            GetListIdAndMoniker(parentControl, list, _isSearch, out compListId, out moniker);
            if (compListId != null || moniker != null)
            {
                XmlNode component = doc.CreateElement("COMPONENT");
                XmlAttribute compListIdAttrib = doc.CreateAttribute("complistid");
                XmlAttribute monikerAttrib = doc.CreateAttribute("mon");
                // Both attributes are always written; one whose value was not found is left as
                // created, with no value set here.
                if (compListId != null)
                {
                    compListIdAttrib.Value = compListId;
                }
                if (moniker != null)
                {
                    monikerAttrib.Value = moniker;
                }

                component.Attributes.Append(compListIdAttrib);
                component.Attributes.Append(monikerAttrib);
                pageNode.AppendChild(component);
            }
            return result;
        }
        private static Result GetListIdAndMoniker(System.Web.UI.Control parentCont, ComponentList list, bool isSearchApplet, out string compListId, out string moniker)
        {
            // Depth-first search of the control tree for the first EditBox, Grid, DropDownBox or
            // HtmlTextArea with a non-empty Bind property, returning its list id and moniker
            // through the out values. Both values start null on every call, including the
            // recursive ones, and stay null when nothing matches.
            Result result = Result.Success;
            compListId = null;
            moniker = null;
            foreach (System.Web.UI.Control control in parentCont.Controls)
            {
                // if control is a control that may have a componentlist attached
                if ((control as EditBox != null) || (control as Grid != null) || (control as DropDownBox != null)
                    || (control as System.Web.UI.HtmlControls.HtmlTextArea != null))
                {
                    object tmpObj = MethodSet.GetObjectProperty(control, "Bind");
                    if (tmpObj != null && tmpObj.ToString().Length > 0)
                    {
                        // The list id is the Bind text before the first dot, so 'Permit.Status'
                        // gives 'Permit'; text without a dot is used whole.
                        if (tmpObj.ToString().IndexOf(".") > -1)
                        {
                            compListId = tmpObj.ToString().Substring(0, tmpObj.ToString().IndexOf("."));
                        }
                        else
                        {
                            compListId = tmpObj.ToString();
                        }
                        // Search applets take the moniker from the control itself, a Grid from its
                        // first column. Other applets look the list id up in the ComponentList. If
                        // it is not there, the list id is still returned, with a null moniker.
                        if (isSearchApplet)
                        {
                            if (control as Grid != null)
                            {
                                moniker = ((Grid)control).Columns[0].Moniker;
                                break;
                            }
                            else
                            {
                                moniker = MethodSet.GetObjectProperty(control, "Moniker").ToString();
                                break;
                            }
                        }
                        else
                        {
                            //get moniker
                            IComponent tmpComp = list.GetByID(compListId);
                            if (tmpComp != null)
                            {
                                moniker = tmpComp.MonikerName;
                            }
                            break;
                        }
                    }
                    // A bindable control whose Bind is empty is passed over without searching its
                    // children.
                    continue;
                }
                if (control.Controls.Count > 0)
                {
                    // The recursive call reuses the same out variables. A subtree without a match
                    // leaves them null, so the search carries on with the next sibling.
                    GetListIdAndMoniker(control, list, isSearchApplet, out compListId, out moniker);
                    if (compListId != null || moniker != null)
                    {
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// function to find page node corresponding the appletMoniker and pageName
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="appletMoniker"></param>
        /// <param name="pageName"></param>
        /// <returns></returns>
        private static XmlNode FindPageNode(XmlDocument doc, string appletMoniker, string pageName)
        {
            // Combines FindApplet and FindPage for a full moniker, returning null when either the
            // applet or the page is missing.
            XmlNode retNode = null;
            XmlNode applet = FindApplet(doc, Moniker.GetCompName(appletMoniker), Moniker.GetFamilyName(appletMoniker));
            if (applet != null)
            {
                XmlNode page = FindPage(applet, pageName);
                return page;
            }
            return retNode;
        }
    }
}
