using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived.Menu;
using Welririx.Core.ConfigurationNew.Derived.ChoicePageMenu;
using Welririx.UI.Web.Controls;
using TextButton=Welririx.UI.Web.Controls.TextButton;
using System.Text.RegularExpressions;

namespace Welririx.UI.Web
{
	#region ChoicePageApplet

	/// <summary>
	/// ChoicePageApplet shows Choice Pages as defined in the format Menu.config.xslt
	/// </summary>
	public class ChoicePageApplet : VisualApplet
	{
		public ChoicePageApplet() : base() 
		{
		}

		protected const string PAGEURL = "/ChoicePage.aspx";

		/// <summary>
		/// Load content for a specified tab ("submenu" item)
		/// </summary>
		/// <param name="TabName">the Case insensitive parenu MenuName obtained from the Menu.Config file. 
		/// For example Security.MainMenu.Cashiering.Tabs.Receipting</param>
		/// <param name="Content">upon return, contains the HTML code that shows the tab page</param>
		/// <returns>a non zero-error number if error occurred.</returns>
		private Result GetTabPageContent(string TabName, out string Content)
		{
			StringWriter sw = new StringWriter();
			HtmlTextWriter htw = new HtmlTextWriter(sw);

			Result res = this.WriteTabPageContent(TabName, htw);

			// Closing the writer flushes any buffered markup into sw before it is read.
			htw.Close();

			Content = sw.ToString();

			return res;
		}

		
		/// <summary>
		/// Create controls that shows the content in the HTML table for the specified tab
		/// </summary>
		/// <param name="TabName">the Case insensitive parenu MenuName obtained from the Menu.Config file. 
		/// For example Security.MainMenu.Cashiering.Tabs.Receipting</param>
		/// <param name="htw">HTML writer where the content is written to</param>
		/// <returns>a non zero-error number if error occurred.</returns>
		private Result WriteTabPageContent(string TabName, HtmlTextWriter htw)
		{
			Result res = Result.Success;

			MenuConfig cfgMenu = ServerApplication.ConfigContext.GetConfig("Menu") as MenuConfig;
			ChoicePageMenuConfigElement menuNode = cfgMenu.GetChoiceConfigMenuByName(ChoiceMenuName);

			if (menuNode != null)
			{
				SubmenuConfigElement itemNode = null;

				foreach (var submenuNode in menuNode.Submenus)
				{
					// Tab names arrive sanitized, from tab page IDs or the stored preference, so
					// each config name is sanitized the same way before the exact, case-sensitive
					// compare. Two names that sanitize to the same ID resolve to the first one.
					if (GetSanitizedID(submenuNode.Name) == TabName)
					{
						itemNode = submenuNode;
						break;
					}
				}
			
				if (itemNode == null)
				{
					/*
					 * This means the info found in state value isn't valid anymore. For example,
					 * the Auth tree has changed.
					 */
					res = new Result(46005, ResultSeverity.Severe, "SUBMENU node with name \""+TabName+"\" not found.");
				}
				else
				{
					if (res.IsSuccess)
					{
						WebControl c;
						res = GetTabPageControls(itemNode, out c);

						if (res.IsSuccess)
							c.RenderControl(htw);
					}
				}
			}
			else
			{
				/*
				 * This means the info found in state value isn't valid anymore. For example,
				 * the Auth tree has changed. VISION has given us this state value and we have
				 * stored it in a ServerApplication cache. Now we need to understand that it is
				 * no longer present and we should react accordingly.
				 */
				res = new Result(46002, ResultSeverity.Error, "Could not find matching ChoicePageMenu with name '" + ChoiceMenuName + "'");
			}

			return res;
		}


		/// <summary>
		/// Get a controll highlighting the specified tab object
		/// </summary>
		/// <param name="SubMenu">a SUBMENU node in parenu MenuChoiceList.config file</param>
		/// <param name="control">upon return, will contain a WebControl to be displayed on a web form</param>
		/// <returns>non-zero if error occurred.</returns>
		private Result GetTabPageControls(SubmenuConfigElement SubMenu, out WebControl control)
		{
			Result res = Result.Success;
			control = null;

			try
			{
				// Used as the scope prefix of every link ID in this tab. QaId wins even when it is
				// empty, because only null falls back to Name.
				string moniker = SubMenu.QaId ?? SubMenu.Name;

				Hashtable htAccessStatus = new Hashtable();
				int iAccessID = 0;
				bool bIsVisible = false;

				int iNumCols;
				// iNumCols is the widest row across all sections. Title and group cells span
				// iNumCols+1 to cover the indent column as well. For example, rows of 3 and 5
				// items give a span of 6.
				res = DetermineMostItemsInRows(SubMenu, out iNumCols);

				if (res.IsSuccess)
				{
					#region Render tab

					Table t = new Table();

					t.Style["PADDING-LEFT"] = "10px";

					control = t;
					t.Attributes["CELLSPACING"] = "2";

					foreach ( var section in SubMenu.Sections )
					{
						#region Check 'Group' Visibility (draw 'Group' Tag)

						// First pass: a section is drawn only if at least one item is visible,
						// meaning it has no AccessId or the user has access. Every nonzero
						// AccessId is cached here, which the later passes rely on.
						bool groupVisible = false;

						foreach ( var row in section.Rows )
						{
							foreach ( var item in row.Items )
							{
								if ( item.AccessId != 0 )
								{
									iAccessID = item.AccessId;

									// Each AccessId is looked up once per tab, so repeated items
									// don't call HasAccess again.
									if ( htAccessStatus.Contains(iAccessID) )
										bIsVisible = ((bool)htAccessStatus[iAccessID]);
									else
									{
										bIsVisible = base.CurrentUser.HasAccess( iAccessID );
										htAccessStatus.Add(iAccessID, bIsVisible);

									}
								}
								else
									bIsVisible = true;

								if ( bIsVisible )
									groupVisible = true;

							}
						}


						if ( groupVisible )
						{

							TableRow titleRow;
							TableCell titleCell;
							Panel titleCellPanel;

							TableRow trowGroup;
							TableCell tcellGroup;
							Panel pnlGroup;

							titleRow = new TableRow();
							// control and t are the same Table, so title and group rows interleave
							// with item rows in section order.
							control.Controls.Add( titleRow );

							titleCell = new TableCell();
							titleRow.Controls.Add( titleCell );
							titleCell.ColumnSpan = iNumCols+1;

							titleCell.VerticalAlign = VerticalAlign.Bottom;

							titleCellPanel = new Panel();
							titleCellPanel.CssClass = "inforFieldSetLabel choicePageGroupTitle";
							titleCell.Controls.Add( titleCellPanel );


							
							trowGroup = new TableRow();
							control.Controls.Add( trowGroup );

							tcellGroup = new TableCell();
							trowGroup.Controls.Add( tcellGroup );
							tcellGroup.ColumnSpan = iNumCols+1;

							
							pnlGroup = new Panel();
							tcellGroup.Controls.Add( pnlGroup );

							titleCellPanel.Controls.Add( new LiteralControl( section.Title ) );

							#endregion

							#region Check 'Section' Visibility (skip base on AccessId)

							string rowMoniker = section.QaId ?? section.Title;

							foreach ( var row in section.Rows )
							{
								bool IrowVisible = false;
								
								foreach ( var item in row.Items )
								{

									if ( item.AccessId != 0 )
									{
										iAccessID = item.AccessId;
										// The cast assumes the first pass cached this id. It did,
										// because both passes walk the same section.Rows.
										bIsVisible = (bool)htAccessStatus[iAccessID];
									}
									else
										bIsVisible = true;

									if ( bIsVisible )
										IrowVisible = true;
								
								}
								

								if ( IrowVisible )
								{

									#region Row Tag for the Item row.

									TableRow trow;
									TableCell tcell;

									trow = new TableRow();

									t.Controls.Add( trow );

									/* Create a cell so that there is a blank area the length of the longest 
									 * item.  */
									tcell = new TableCell();

									/* The tables that compose the web document are indented by 30 pixels 
									 * so this row cell is indented by 30 pixels to maintain continuity. 
									 */
									tcell.Width =  Unit.Pixel( indentWidth );

									trow.Controls.Add( tcell );

									// Every item gets a cell, even hidden ones, so the columns
									// stay aligned across rows. Hidden items just leave the cell
									// empty.
									foreach ( var item in row.Items )
									{
										/*
										 * Create a cell with the item name or image.
										 */
										tcell = new TableCell();

										trow.Controls.Add( tcell );

										/* This is the id that VISION will call when clicked on.  
										 * It needs to be unique within each scope(Group).
										 */
										var itemMoniker = string.IsNullOrWhiteSpace(item.QaId) ? item.Name : item.QaId;

										if ( item.AccessId != 0 )
										{
											iAccessID = item.AccessId;
											bIsVisible = (bool)htAccessStatus[iAccessID];
										}
										else
											bIsVisible = true;

										if ( bIsVisible )
										{
											var cssClass = "inforLabel noColon choicePageLabel";
											Panel pnlItem = new Panel();
											tcell.Controls.Add(pnlItem);
											pnlItem.CssClass = cssClass;

											// An item with a Name but no Moniker shows as plain
											// text. An item with no Name shows nothing.
											if (item.Name != null && item.Name != String.Empty)
											{
												if (item.Moniker != null && item.Moniker != String.Empty)
												{

													// The ID combines tab, section and item monikers and
													// is then sanitized. If two items in the same
													// section share a moniker, they get the same control
													// ID.
													var trans = new TextButton {WelririxPage = this.Page, ID = GetSanitizedID(String.Format("_choice_{0}_{1}_{2}", moniker, rowMoniker, itemMoniker)), Text = item.Name};

													CmdZoom zoom;
													if (item.AppletInitParam != null && item.AppletInitParam != String.Empty)
													{
														zoom = new CmdZoom(item.Moniker, item.AppletInitParam, "");
														trans.ClickCommand = zoom;
													}
													else
													{
														zoom = new CmdZoom(item.Moniker, "");
														trans.ClickCommand = zoom;
													}


													pnlItem.Controls.Add(trans);
												}
												else
													pnlItem.Controls.Add(new LiteralControl(item.Name));
											}
										}
									}

									#endregion

									#region Fill up remaining blank columns.

									// Pads short rows so every row spans the same width. For
									// example, 2 items against iNumCols 5 gives one filler cell
									// spanning 3.
									if (row.ItemCount < iNumCols)
									{
										/*
										 * This adds a blank cell to fill out the table if
										 * a tab has more items in one row in comparison
										 * to other tabs in the tab row.
										 */
										tcell = new TableCell();

										trow.Controls.Add(tcell);

										tcell.ColumnSpan = iNumCols - row.ItemCount;
									}
								
									#endregion
								}

							}

							#endregion

						}
					}

					#endregion

					#region Add an empty row to provide bottom padding

					{
						// The padding row reuses the 30px indent as its height.
						var emptyRow = new TableRow { Height = Unit.Pixel(indentWidth) };
						t.Controls.Add(emptyRow);
					}

					#endregion
				}
			}
			catch (Exception e)
			{
				// Any failure while building the tab becomes a Severe result. control may already
				// hold a partly built table, but callers only use it when the result is a success.
				res = new Result(46003, ResultSeverity.Severe, "Exception generating tab page content. " + e.Message, e);
			}

			return res;
		}


		/// <summary>
		/// Get the number of items to display in a row
		/// </summary>
		/// <param name="SubMenu">a SUBMENU node in parenu MenuChoiceList.config file</param>
		/// <param name="MaxCols">upon return, the maximum number of items to show in a horizontal row</param>
		/// <returns>non-zero if error occurred.</returns>
		private Result DetermineMostItemsInRows(SubmenuConfigElement SubMenu, out int MaxCols)
		{
			// This always succeeds. With no rows at all MaxCols is 0, so spans become 1.
			Result res = Result.Success;
			int iMaxCols = 0;

			foreach (var section in SubMenu.Sections)
			{
				foreach (var row in section.Rows)
				{
					if (row.ItemCount > iMaxCols)
						iMaxCols = row.ItemCount;
				}
			}

			MaxCols = iMaxCols;
			return res;
		}


		/// <summary>
		/// Gets a value if the Choice Page shows the tabs (SUBMENU element) specified
		/// in the parenu menu config file.
		/// </summary>
		public bool ShowTabs
		{
			get 
			{
				if (_showTabs == null) 
				{
					// A missing state value becomes false. The null check below is therefore
					// always true.
					object objShowTabs = GetStateValue(ShowTabsStateKey) ?? false;

					if (objShowTabs != null) 
					{
						_showTabs = (bool)objShowTabs;
					}
				}

				// If the state holds something that is not a bool, the cast above throws.
				return (bool)_showTabs;
			}
			protected set 
			{
				_showTabs = value;
				SaveStateValue(ShowTabsStateKey, value);
			}
		}

		/// <summary>
		/// Default subcategory for this Choice Page
		/// </summary>
		protected virtual string DefaultSubMenuName
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Gets the name of the choice page menu; that is the CHOICEPAGEMENU node in the Menu.config file.
		/// </summary>
		public string ChoiceMenuName
		{
			get 
			{
				if (_choiceMenuName == null) 
				{
					object objChoiceMenuName = GetStateValue(ChoiceMenuNameStateKey);

					if (objChoiceMenuName != null) 
					{
						_choiceMenuName = objChoiceMenuName.ToString();
					}
				}

				return _choiceMenuName;
			}
			protected set 
			{
				_choiceMenuName = value;
				SaveStateValue(ChoiceMenuNameStateKey, value);
			}
		}


		private const string ChoiceMenuNameStateKey = "choiceMenuName";
		private const string ShowTabsStateKey = "showTabs";
		private const int indentWidth = 30;

		private bool? _showTabs;
		private string _choiceMenuName;
	
		/// <summary>
		/// Applet urls to load
		/// </summary>
		protected override string PageUrl
		{
			get
			{
				return Page.Request.ApplicationPath + PAGEURL;
			}
		}

		/// <summary>
		/// Initialize this applet; loading the Choice Pages form
		/// </summary>
		public override Result InitView() 
		{
			// The parameterless form is unusable; a menu name must be supplied.
			throw new System.NotSupportedException("ChoicePageApplet requires a ChoiceMenuName");
		}

		/// <summary>
		/// Initialize this applet; loading the Choice Pages form
		/// </summary>
		/// <param name="choiceMenuName">the choice page menu name to load</param>
		public Result InitView(string choiceMenuName)
		{
			// Tabs are shown by default.
			return InitView(choiceMenuName, "true");
		}

		/// <summary>
		/// Initialize this applet; loading the Choice Pages form
		/// </summary>
		/// <param name="choiceMenuName">the choice page menu name to load</param>
		/// <param name="showTabs">a value if tabs defined in the MENU.config file for the specified menu should be shown</param>
		public Result InitView(string choiceMenuName, string showTabs)
		{
			Result res = Result.Success;

			//
			// Need to set the view page to our parents.
			//
			res = SetViewPage(Page.Request.ApplicationPath + PAGEURL);

			ChoiceMenuName = choiceMenuName;
			// Throws unless showTabs is "true" or "false", ignoring case.
			ShowTabs = System.Boolean.Parse(showTabs); 

			return res;
		}

		/// <summary>
		/// Builds the choice page form on initial load.
		/// </summary>
		/// <returns></returns>
		protected override Result InitialLoad() 
		{
			Welririx.UI.Web.Controls.Page hP = Page as Welririx.UI.Web.Controls.Page;
			hP.SetHelpMoniker(this.GetType().FullName);

			// The help moniker is set before base loading. hP must be an Welririx Page, or the call
			// above throws a NullReferenceException.
			Result res = base.InitialLoad();
			if (!res.IsSuccess)
				return res;

			MenuConfig cfgMenu = (MenuConfig)ServerApplication.ConfigContext.GetConfig("Menu");
			ChoicePageMenuConfigElement menuNode = cfgMenu.GetChoiceConfigMenuByName(ChoiceMenuName);

			if (menuNode == null) 
			{
				res += new Result(0, ResultSeverity.Error, 
					"Unable to locate the choice page menu named '"+ChoiceMenuName+"'");
			}

			if (res.IsSuccess)
			{
				/*
				 * Generate Choice Pages form.
				 */
				if (ShowTabs) 
				{
					// Only tab headers are built here. Tab content is loaded later through
					// Rule_SwapTab.
					res += AddMultipleMenus(menuNode, menuNode.VisibleSubmenus);
				}
				else if (menuNode.SubmenuCount == 1) 
				{
					res += AddSingleSubMenu(hP.Form, menuNode.GetSubmenu(0));
				}
				else if (menuNode.SubmenuCount > 1) 
				{
					SubmenuConfigElement defaultMenu =
						menuNode.GetSubmenu(0);
					
					// Without tabs, the stored preference or DefaultSubMenuName picks which
					// submenu is drawn. An unknown name falls back to the first submenu.
					string preferredMenu = (CurrentUser.Preferences["ChoicePages", this.GetType().FullName, "PreferredTab"] as string) ;
					if (preferredMenu == null || preferredMenu == string.Empty)
						preferredMenu = DefaultSubMenuName;

					if (preferredMenu != null && preferredMenu != string.Empty)
					{
						foreach (var submenu in menuNode.Submenus)
						{
							if (GetSanitizedID(submenu.Name) == preferredMenu)
							{
								defaultMenu = submenu;
								break;
							}
						}
					}

					// This assigns rather than adds, so any earlier messages in res are replaced.
					res = AddSingleSubMenu(hP.Form, defaultMenu);
				}

				NavigationBar nb = new NavigationBar();
				hP.Form.Controls.Add(nb);
				nb.ID = "NavigationBar1";

				{
					Welririx.UI.Web.Controls.Button b = new Welririx.UI.Web.Controls.Button();
					nb.Items.Add(b);
					b.PredefinedType = Welririx.UI.Web.Controls.Button.PredefinedButtons.Spacer;
				}
				{
					Welririx.UI.Web.Controls.Button b = new Welririx.UI.Web.Controls.Button();
					nb.Items.Add(b);
					b.PredefinedType = Welririx.UI.Web.Controls.Button.PredefinedButtons.Close;
				}
			}

			return res;
		}

		/// <summary>
		///  Adds a ChoicePage tab page or group to the hW.Form collection.
		/// 
		///  This call draws all items in a page.
		/// </summary>
		/// <param name="parent">web control to add the SUBMENU items to</param>
		/// <param name="itemNode"></param>
		/// <returns></returns>
		protected Result AddSingleSubMenu(Control parent, SubmenuConfigElement itemNode)
		{
			Result res = Result.Success;

			// A submenu with no License is shown to everyone. Otherwise it needs the assigned
			// server license, and if that is absent nothing is added and the result is still
			// Success.
			if (itemNode.License == null || itemNode.License == String.Empty || base.CurrentUser.HasAssignedServerLicense(itemNode.License))
			{
				WebControl c;

				res = GetTabPageControls(itemNode, out c);
				if (res.IsSuccess)
					parent.Controls.Add(c);
			}

			return res;
		}


		/// <summary>
		/// Gets the sanitized ID of the specified link.
		/// </summary>
		/// <param name="id">a potentially unsafe string to include in ID</param>
		/// <returns>an ID that is safe to be included in a response to the browser</returns>
		private string GetSanitizedID(string id)
		{
			// remove all non-word chars (non 0-9a-zA-Z_)
			return Regex.Replace(id, "[^_0-9a-zA-Z]+", "");
		}

		/// <summary>
		///  Adds a choicePage tab to the Page.Form collection for each items the menu nodeList collection.
		/// </summary>
		/// <param name="itemNodes">item nodes in a menu obtained parenu menu config file</param>
		/// <returns></returns>
		protected Result AddMultipleMenus(ChoicePageMenuConfigElement menuNode, IEnumerable<SubmenuConfigElement> itemNodes)
		{
			Result res = Result.Success;

			string MenuName = menuNode.Name;

			TabPane tp = new TabPane();
			((Welririx.UI.Web.Controls.Page)Page).Form.Controls.Add(tp);
			// Uses a different pattern than GetSanitizedID; \W keeps Unicode word characters.
			tp.ID = "tab_"+Regex.Replace(MenuName, "\\W", "");
			tp.Style["Z-INDEX"] = "101";
			tp.Style["LEFT"] = "0px";
			tp.Style["TOP"] = "0px";
			tp.Style["POSITION"] = "absolute";
			tp.Width = new Unit(500, UnitType.Pixel);
			tp.Height = new Unit(500, UnitType.Pixel);
			tp.FollowsRightEdge = true;
			tp.FollowsBottomEdge = true;


			((Welririx.UI.Web.Controls.Page)Page).HasHeader = true;
			((Welririx.UI.Web.Controls.Page)Page).HeaderTitle = MenuName;

			string preferredMenu = (CurrentUser.Preferences["ChoicePages", this.GetType().FullName, "PreferredTab"] as string) ;
			if (preferredMenu == null || preferredMenu == string.Empty)
				preferredMenu = DefaultSubMenuName;

			foreach (var itemNode in itemNodes)
			{
				if (itemNode.License == null || itemNode.License == String.Empty || base.CurrentUser.HasAssignedServerLicense(itemNode.License))
				{
					string zName = itemNode.Name;
					var id = GetSanitizedID(zName);

					TabPage tabPage = new TabPage();
					tabPage.ID = id;
					tabPage.Title = zName;
					// Clicking a tab calls Rule_SwapTab on this applet type and instance, passing
					// the tab ID, which is the sanitized name.
					tabPage.Method = "Rule_SwapTab";
					tabPage.Moniker = this.GetType().FullName;
					tabPage.AppletId = this.VContext.InstanceId;
					tabPage.AllowBackgroundLoad = false;

					tp.Pages.Add(tabPage);

					// The preferred tab becomes current only if it is licensed and visible.
					// Otherwise the TabPane default applies.
					if (preferredMenu == id)
						tp.Current = tabPage;
				}
			}

			return res;
		}



		/// <summary>
		/// Clean up state settings.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();

			ClearStateValue(ChoiceMenuNameStateKey);
			ClearStateValue(ShowTabsStateKey);
		}

		/// <summary>
		/// Rule_SwapTab is invoked when a tab page is clicked; this call gets the required content and replaces the existing content.
		/// </summary>
		/// <param name="keys"></param>
		/// <returns></returns>
		public Result Rule_SwapTab(params object[] keys)
		{
			Result res = Result.Success;

			// Any call without exactly one key does nothing and returns Success.
			if (keys.Length == 1)
			{
				// The preference is saved before the content loads, so even a failing tab becomes
				// the remembered one.
				CurrentUser.Preferences["ChoicePages", this.GetType().FullName, "PreferredTab"] = keys[0];
				CurrentUser.Preferences.Save();
				
				string MenuName = (string) keys[0];
				string TabPageContent = null;
				// Content must be built inside the control context that ControlInitWithinContext
				// sets up. q carries that context's script and is sent along with the content.
				string q = Page.Commands.ControlInitWithinContext(new Action(delegate()
																															{
																																res = this.GetTabPageContent(MenuName, out TabPageContent);		//execute code to obtain tab content within context; create controls and render them
																															}), false);
				if (res.IsSuccess)
				{
					res = FillTab(this.VContext.SourceID, (string) keys[0], new LiteralControl(TabPageContent), q);
				}
			}

			return res;
		}
	}


	#endregion
}
