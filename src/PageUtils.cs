using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using Welririx.Core;
using Welririx.Core.ConfigurationNew.Derived.Reports;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
	/// <summary>
	/// Static helpers for Web Forms pages: single sign-on from the Windows account, content layout
	/// parsing, report and document menus, and a control tree dump.
	/// </summary>
	public class PageUtils
	{
		#region SSO
		/// <summary>
		/// Session key set to true only when AttemptAutoLogin signs a user in, so later code can
		/// tell an automatic sign-in from a form sign-in.
		/// </summary>
		private const string LOGGED_IN_USING_SSO = "LoggedInUsingSSO";

		/// <summary>
		/// This is a no-op if the windows principal is not setup.
		/// The idea is to see if there's already a Welririx user object for the windows id, and
		/// if there is, then load that user and stick it into the session, so the regular
		/// logic will not need to put up the login window.
		/// It's important for it to fall back to the legacy mode to do that, because of the OnLogout stuff.
		/// </summary>
		/// <param name="session">The session object to look at/store the user object in</param>
		/// <param name="success">Whether the attempt succeeded</param>
		/// <returns></returns>
		public static Result AttemptAutoLogin(System.Web.SessionState.HttpSessionState session, out bool success)
		{
			// success starts false and becomes true only after the user is stored in the session;
			// a failure on any step leaves it false.
			success = false;
			Result result = Result.Success;
			// With auto login turned off nothing is read and Result.Success comes back with
			// success false, so callers must check success as well as the result.
			if (ServerApplication.SysConfig.AllowAutoLogin)
			{
				Welririx.Core.Prefs.WindowsPrincipalPreferences windowsPrincipalPreferences =
					Welririx.Core.Prefs.WindowsPrincipalPreferences.CurrentPrincipalPreferences;

				string dataProviderName = windowsPrincipalPreferences.PreferredDataProvider;
				// A null preferred provider means no Windows principal preferences are set up, and
				// the method returns without touching the session.
				if (dataProviderName != null)
				{
					CDBProvider dataProvider;
					result = ServerApplication.GetProvider(dataProviderName, out dataProvider);
					if (result.IsSuccess)
					{
						Welririx.Core.AccessControl.IAccessUser user;
						ServerApplication.NewUserComponent(dataProvider, out user);
						result = user.LoadByNTUserName(Identity.CurrentUser);
						// A load can succeed but report NoDataFound when no user has this Windows
						// name; that case must not sign anyone in.
						if (result.IsSuccess && (result != Result.NoDataFound))
						{
							// The user is logged in before being stored, so the session never
							// holds a user that has not been logged in.
							user.Login(Identity.CurrentUser, session.SessionID, true);
							session[SessionConstants.CurrentUser] = user;
							success = true;
							session[LOGGED_IN_USING_SSO] = true;
						}
					}
				}
			}

			return result;
		}
		#endregion

		#region Content Layout
		/// <summary>
		/// Gets the Business Object Pages for an Applet based on the applets content layout configuration file.
		/// </summary>
		/// <param name="appletMoniker">moniker of the applet for which we want to lookup the contents</param>
		/// <param name="busObjColl">Output: The Active Business Component Page Collection</param>
		/// <returns>success of the lookup</returns>
		public static Result LoadPageContentForApplet(string appletMoniker, out BusObjPageCollection busObjColl)
		{
			// Returns the PAGE items found under the applet node, in document order; the
			// collection is never null, even on failure.
			Result result = Result.Success;
			busObjColl = new BusObjPageCollection();

			try
			{
				System.Xml.XmlTextReader reader;
				result = ServerApplication.ContentConfig.FindAppletNode(appletMoniker, out reader);

				// A missing applet comes back as a success with NoDataFound; it is turned into
				// error 44026 in the else branch below.
				if (result.IsSuccess && !result.IsNoDataFound)
				{
					// The applet node's depth marks the subtree; the loop ends as soon as the
					// reader climbs back to that depth or reaches EOF.
					int ancestorDepth = reader.Depth;
					reader.Read();
					while (reader.Depth > ancestorDepth && !reader.EOF)
					{
						// LoadPageContent moves the reader past the page itself, so this branch
						// must not call Skip as well.
						if (reader.Name == "PAGE")
						{
							BusObjPageItem item;
							result = LoadPageContent(reader, out item);
							if (!result.IsSuccess)
							{
								// The first page that fails stops the scan; pages added before it
								// stay in the collection while the error is returned.
								break;
							}

							busObjColl.Add(item);
						}
						else
						{
							reader.Skip(); // skip over any other nodes (COMPONENT - handled by LoadPageContent
						}
					}
				}
				else if (result.IsNoDataFound)
				{
					result = new Result(
						//We're making it fail with this specific number so we can find it later with a stack trace.
						44026, ResultSeverity.Exception,
						String.Format("Applet moniker {0} was not found in the content layout file", appletMoniker));
				}
			}
			catch (Exception e)
			{
				// Reader and XML exceptions are caught here and returned as error 44094 with the
				// exception attached, so callers get a Result instead of an exception.
				result = new Result(44094, ResultSeverity.Exception,
					"An unexpected error occurred while attempting to load an applets content information.", e);
			}
			return result;
		}

		/// <summary>
		/// Expects the reader on a PAGE start element and leaves it after the page. It fills name,
		/// title, description, path and sharedby, then reads COMPONENT, UCCITEM and TABITEM
		/// children.
		/// </summary>
		private static Result LoadPageContent(System.Xml.XmlTextReader reader, out BusObjPageItem item)
		{
			Result result = Result.Success;
			item = new BusObjPageItem();

			if (reader.Name == "PAGE")
			{
				// get name information
				if (reader.GetAttribute("name") != null)
				{
					item.PageName = reader.GetAttribute("name");
				}
				else
				{
					// ReadOuterXml moves the reader past the node; since result is now a failure,
					// no further reading is done on this page.
					result = new Result(44095, ResultSeverity.Exception, "Page node was found with name in the content configuration file. xml = " + HtmlUtils.EscapeText(reader.ReadOuterXml()));
				}

				if (result.IsSuccess)
				{
					//get title information
					if (reader.GetAttribute("title") != null)
					{
						item.PageTitle = reader.GetAttribute("title");
					}

					//get description information
					if (reader.GetAttribute("description") != null)
					{
						item.PageDescription = reader.GetAttribute("description");
					}

					//get path information
					if (reader.GetAttribute("path") != null)
					{
						// Paths in the layout file are relative to the application, so the
						// application path is put in front; "/Assets" in an app at "/web" gives
						// "/web/Assets".
						item.RootPath = HttpContext.Current.Request.ApplicationPath + reader.GetAttribute("path");
					}

					//get shared by pages information
					if (reader.GetAttribute("sharedby") != null)
					{
						// Spaces are removed before splitting, so "a; b" gives {"a","b"}. An empty
						// attribute still gives one empty string.
						string sharedByReplaced = reader.GetAttribute("sharedby").Replace(" ", string.Empty);
						string[] sharedByArray = sharedByReplaced.Split(';');
						item.SharedBy = sharedByArray;
					}

					int ancestorDepth = reader.Depth; // save depth of current node
					reader.Read();
					while (reader.Depth > ancestorDepth && !reader.EOF)
					{
						if (reader.IsStartElement("COMPONENT"))
						{
							string moniker = null;
							string complistID = null;
							bool canLink = true;

							// get component moniker
							if (reader.GetAttribute("mon") != null)
							{
								moniker = reader.GetAttribute("mon");
							}
							else
							{
								result = new Result(44096, ResultSeverity.Exception, "A component was found with no moniker attribute in the content layout document. xml = " + HtmlUtils.EscapeText(reader.ReadOuterXml()));
							}

							// get component list id - this is used for testing whether components 
							// of a list of checked items are of the same type in the same nav box
							if (reader.GetAttribute("complistid") != null)
							{
								complistID = reader.GetAttribute("complistid");
							}
							else
							{
								result = new Result(44097, ResultSeverity.Exception, "A component was found with no component list id attribute in the content layout document.  xml = " + HtmlUtils.EscapeText(reader.ReadOuterXml()));
							}

							// The first COMPONENT with a given complistid wins and later
							// duplicates are ignored. The same rule applies to CanLink below.
							if (!item.BusinessObjects.ContainsKey(complistID))
							{
								item.BusinessObjects.Add(complistID, moniker);
							}

							// get canlink attribute (Y or N).  if not included, then assume Y.
							if (reader.GetAttribute("canlink") != null)
							{
								// Only "N", in either case, turns linking off; any other value, or
								// no attribute, leaves it on.
								canLink = !string.Equals(reader.GetAttribute("canlink"), "N", StringComparison.OrdinalIgnoreCase);
							}

							if (!item.CanLink.ContainsKey(complistID))
							{
								item.CanLink.Add(complistID, canLink);
							}
						}
						else if (reader.IsStartElement("UCCITEM"))
						{
							string uccid = reader.GetAttribute("ucc");
							string name = reader.GetAttribute("name");
							string uccPath = reader.GetAttribute("path");
							if (uccPath != null && uccPath.Length > 0)
							{
								uccPath = HttpContext.Current.Request.ApplicationPath + uccPath;
							}

							if (uccid == null)
							{
								result = new Result(44098, ResultSeverity.Exception, "A ucc item tag was found in the content layout file without a uccid.\nPage Title: " + item.PageTitle + " Page Description: " + item.PageDescription + " Page Root Path: " + item.RootPath + "\nxml= " + HtmlUtils.EscapeText(reader.ReadOuterXml()));
							}
							else if (name == null)
							{
								result = new Result(44098, ResultSeverity.Exception, "A ucc item tag was found in the content layout file without a name.\nPage Title: " + item.PageTitle + " Page Description: " + item.PageDescription + " Page Root Path: " + item.RootPath + "\nxml= " + HtmlUtils.EscapeText(reader.ReadOuterXml()));
							}
							else
							{
								item.AddUccItem(new UserContainerPageItem(uccid, name, uccPath));
							}
						}
						else if (reader.IsStartElement("TABITEM"))
						{
							string tabpane = reader.GetAttribute("tabpane");
							string tabpage = reader.GetAttribute("tabpage");
							string title = reader.GetAttribute("title");
							string name = reader.GetAttribute("name");
							string tabPath = reader.GetAttribute("path");
							if (tabPath != null && tabPath.Length > 0)
							{
								tabPath = HttpContext.Current.Request.ApplicationPath + tabPath;
							}

							if (tabpane == null)
							{
								result = new Result(44099, ResultSeverity.Exception, "A tab pane item tag was found in the content layout file without a tab pane id.\nPage Title: " + item.PageTitle + " Page Description: " + item.PageDescription + " Page Root Path: " + item.RootPath + "\nxml= " + HtmlUtils.EscapeText(reader.ReadOuterXml()));
							}
							else if (tabpage == null)
							{
								result = new Result(44099, ResultSeverity.Exception, "A tab pane item tag was found in the content layout file without a tab page id.\nPage Title: " + item.PageTitle + " Page Description: " + item.PageDescription + " Page Root Path: " + item.RootPath + "\nxml= " + HtmlUtils.EscapeText(reader.ReadOuterXml()));
							}
							else if (name == null)
							{
								result = new Result(44099, ResultSeverity.Exception, "A tab pane item tag was found in the content layout file without a control name.\nPage Title: " + item.PageTitle + " Page Description: " + item.PageDescription + " Page Root Path: " + item.RootPath + "\nxml= " + HtmlUtils.EscapeText(reader.ReadOuterXml()));
							}
							else
							{
								item.AddTabPageItem(new TabContainerPageItem(tabpane, tabpage, title, name, tabPath));
							}
						}

						// After an error, ReadOuterXml has already moved the reader, so the loop
						// stops before Skip would move it again.
						if (!result.IsSuccess)
						{
							break;
						}

						// Each child, recognised or not, is skipped as a whole, so any nested
						// elements are never read as children of the page.
						reader.Skip(); // skip over any other nodes (PAGE) that are not attributes
					} // while (reader.Depth > ancestorDepth && !reader.EOF)

					//special processing at the end of <PAGE> tag... look ahead for other pages.  This way it allows the last <PAGE> to end properly.
					if (!reader.EOF && reader.Name == "PAGE" && !reader.IsStartElement())
					{
						reader.Read();
					}
				} // if (result.IsSuccess)
			}
			else
			{
				result = new Result(44100, ResultSeverity.Exception,
					"Reader was passed in on a node other then the page");
			}
			return result;
		}
		#endregion

		#region Report Links
		/// <summary>
		/// Adds Report and Documents buttons to the page navbar.
		/// </summary>
		/// <param name="oApplet">Applet</param>
		/// <param name="sPageName">Current page</param>
		/// <param name="oPage">Current page</param>
		/// <param name="oCompList">Component List</param>
		/// <returns>Result</returns>
		public static Result AddReportsButton(VisualApplet oApplet, string sPageName, IWelririxPage oPage, ComponentList oCompList)
		{
			Result result = Result.Success;

			// The cast means oPage must be an Welririx Page control; a page without a nav bar gets
			// no buttons and Success is returned.
			NavigationBar navBar = ((Welririx.UI.Web.Controls.Page)oPage).FindNaviBar();
			if (navBar != null)
			{
				bool bReportsExist;
				bool bDocumentsExist;
				MenuCommandCollection oReportsCommands;
				MenuCommandCollection oDocumentsCommands;
				// When the page has no reports config, both flags stay false and the command
				// collections stay null, so neither button block runs.
				result = GetPageReports(oApplet, sPageName, oCompList, out bReportsExist, out bDocumentsExist, out oReportsCommands, out oDocumentsCommands);

				if (bDocumentsExist)
				{
					var btDocuments = new Controls.Button();
					btDocuments.PredefinedType = Controls.Button.PredefinedButtons.Documents;
					btDocuments.ID = "btDocuments";
					foreach (MenuCommand menuCommand in oDocumentsCommands)
					{
						btDocuments.ContextMenu.Add(menuCommand);
					}
					// The button goes just before the last nav bar item. Reports is added after
					// Documents at the same spot, so it ends up to the right of Documents.
					navBar.Items.AddButtonAt(navBar.Items.Count - 1, btDocuments);
					// The button still shows when a shown entry exists but the user's filter
					// leaves no commands; it is then disabled rather than hidden.
					btDocuments.Enabled = (oDocumentsCommands.Count > 0);
				}

				if (bReportsExist)
				{
					var btReports = new Controls.Button();
					btReports.PredefinedType = Controls.Button.PredefinedButtons.Reports;
					btReports.ID = "btReports";
					foreach (MenuCommand menuCommand in oReportsCommands)
					{
						btReports.ContextMenu.Add(menuCommand);
					}
					navBar.Items.AddButtonAt(navBar.Items.Count - 1, btReports);
					btReports.Enabled = (oReportsCommands.Count > 0);
				}
			}

			return result;
		}

		/// <summary>
		/// Gets report commands from the configuration file.
		/// </summary>
		/// <param name="oApplet">Applet</param>
		/// <param name="sPageName">Current page name</param>
		/// <param name="oCompList">Component List</param>
		/// <param name="bReportsExist">Out: Whether the page has the Reports flag</param>
		/// <param name="bDocumentsExist">Out: Whether the page has the Documents flag</param>
		/// <param name="oReportsCommands">Out: Report Commands</param>
		/// <param name="oDocumentsCommands">Out: Document Commands</param>
		/// <returns>Result</returns>
		private static Result GetPageReports(VisualApplet oApplet, string sPageName, ComponentList oCompList, out bool bReportsExist, out bool bDocumentsExist, out MenuCommandCollection oReportsCommands, out MenuCommandCollection oDocumentsCommands)
		{
			Result result = Result.Success;

			ReportsConfig reportsConfig = ServerApplication.ReportsConfig;

			PageConfigElement pageConfigElement = reportsConfig.Config.GetPage(oApplet.Context.Moniker.MonikerName, sPageName);

			bDocumentsExist = false;
			bReportsExist = false;
			oDocumentsCommands = null;
			oReportsCommands = null;
			
			if (pageConfigElement != null)
			{
				foreach (ReportConfigElement configElement in pageConfigElement.Reports)
				{
					// The flags come from the Show setting alone, before filtering, so a button
					// can exist with an empty menu.
					if (configElement.IsDocument)
					{
						if (configElement.Show)
							bDocumentsExist = true;
					}
					else
					{
						if (configElement.Show)
							bReportsExist = true;
					}
				}

				Type componentType;
				string primaryComponentId;
				// The primary component is the one passed to FilteredReports for the per-record
				// filtering of reports.
				ServerApplication.ContentConfig.GetPrimaryComponent(oApplet.Context.Moniker.MonikerName, sPageName, out componentType, out primaryComponentId);
				
				IComponent component = oCompList.GetByID(primaryComponentId);
				IList<ReportConfigElement> filteredReports = pageConfigElement.FilteredReports(oCompList, component, oApplet.Context.CurrentUser,
					reportsConfig.Config.ArrangeInAlphaOrder);

				oDocumentsCommands = new MenuCommandCollection();
				oReportsCommands = new MenuCommandCollection();

				foreach (ReportConfigElement rce in filteredReports)
				{
					MenuCommand oNewCommand = new MenuCommand();
					oNewCommand.DisplayText = rce.DisplayText;
					oNewCommand.ServerRule = "OnReport";
					if (!string.IsNullOrEmpty(rce.CommandId))
					{
						oNewCommand.CommandId = rce.CommandId;
					}

					// The parameter has the form "page:reportId", for example "Main:12", and the
					// OnReport server rule receives it.
					oNewCommand.ServerRuleParameter = sPageName + ":" + rce.ReportId;

					if (rce.IsDocument)
					{
						oDocumentsCommands.Add(oNewCommand);
					}
					else
					{
						oReportsCommands.Add(oNewCommand);
					}
				}
			}
			
			return result;
		}

		/// <summary>
		/// Updates (if already exist) Documents and Reports buttons with commands from the configuration file.
		/// Used in Select scenarios.
		/// </summary>
		/// <param name="oApplet">Applet</param>
		/// <param name="sPageName">Current page</param>
		/// <param name="oPage">Current page</param>
		/// <param name="oCompList">Component List</param>
		/// <returns>Result</returns>
		public static Result UpdateReportsButton(VisualApplet oApplet, string sPageName, IWelririxPage oPage, ComponentList oCompList)
		{
			Result result = Result.Success;
			bool bReportsExist;
			bool bDocumentsExist;
			MenuCommandCollection oReportsCommands;
			MenuCommandCollection oDocumentsCommands;
			// Builds the same data as AddReportsButton but sends client commands, so it only
			// updates buttons already on the page rather than adding new ones.
			result = GetPageReports(oApplet, sPageName, oCompList, out bReportsExist, out bDocumentsExist, out oReportsCommands, out oDocumentsCommands);

			if (bDocumentsExist)
			{
				oPage.AddCommand(new CmdSetActionButtonMenuItems("btDocuments", true, oDocumentsCommands, true));
				oPage.AddCommand(new CmdSetInternalButtonDisabled("btDocuments", oDocumentsCommands.Count == 0));
			}
			if (bReportsExist)
			{
				oPage.AddCommand(new CmdSetActionButtonMenuItems("btReports", true, oReportsCommands, true));
				oPage.AddCommand(new CmdSetInternalButtonDisabled("btReports", oReportsCommands.Count == 0));
			}

			return result;
		}
		#endregion

		#region Debug
		/// <summary>
		/// Provides a debug printout of the whole tree of a given control.
		/// </summary>
		/// <param name="control">Starting control</param>
		/// <returns>Decorated controls</returns>
		public static string DebugControl(System.Web.UI.Control control)
		{
			StringBuilder builder = new StringBuilder();
			DebugControl(control, 0, builder);
			return builder.ToString();
		}

		private static void DebugControl(System.Web.UI.Control control, int level, StringBuilder builder)
		{
			// One line per control, indented with one tab per level, as "Type:ID"; a control
			// without an ID ends in a colon.
			builder.AppendFormat("{0}{1}:{2}\r\n", new string('\t', level), control.GetType().Name, control.ID);
			foreach (System.Web.UI.Control ct in control.Controls)
			{
				DebugControl(ct, level + 1, builder);
			}
		}
		#endregion
	}
}
