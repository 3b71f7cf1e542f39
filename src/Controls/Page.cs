/*
 * Base web page for application views. During OnLoad it finds the view, applet and moniker
 * identifiers, writes them as attributes on the first HtmlForm, and runs the applet's
 * "ToPageWindow" event procedure. It keeps a page-wide m_Proceed flag that turns false on failure.
 * Commands are queued through AddCommand, AddInitCommand and AddSetupCommand into
 * CommandContainers. OnPreRender then adds style and script links to the head literal, queues menu
 * and header scripts, adds help and content-manager buttons to the navigation bar, and attaches
 * the containers to the form. Render either renders the page normally or, when m_Proceed is false,
 * writes a minimal document holding only the command container; in both cases it then closes the
 * user's provider connection.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Text;
using System.Resources;
using System.Xml;
using Welririx.Core;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.DocumentManagement;
using Welririx.UI.Web.Storage;
using Welririx.UI.Web.ContentManager;

namespace Welririx.UI.Web.Controls
{
	public class Page : System.Web.UI.Page, IWelririxPage
	{
		/// <summary>
		/// Shown by OnLoad when the applet's "ToPageWindow" event procedure fails, just before the
		/// view is closed.
		/// </summary>
		public const string NewViewErrorAnnouncement = "An error has occurred in the Welririx8 system.  This view will close.  Contact technical support.";
		/// <summary>
		/// Session key under which UserSessionDefaultPath caches the computed client base path.
		/// </summary>
		public const string ApplicationPathCache = "APP_BASE_PATH";

		// AppletViewPages supply these attrs to the Form that is automatically added
		// This is the cleanest way to get the information through the architecture
		private const string ATTR_APPID					= "apid";
		/// <summary>
		/// Also used by RegisterComponentMoniker as the attribute name that carries each moniker on
		/// its hidden panel.
		/// </summary>
		private const string ATTR_APPMONK				= "monk";
		private const string ATTR_VIEWID				= "vid";
		private const string ATTR_PARENTVID				= "parentVid";

		protected bool m_HasMenu							= true;
		protected bool m_HasHeader							= true;
		/// <summary>
		/// Passed unchanged as the third argument of the client ShowHeader call in OnPreRender.
		/// </summary>
		protected int m_HeaderSize							= 63;
		protected string m_HeaderTitle						= "";

		/// <summary>
		/// Created in the constructor; OnPreRender forwards its event to it before any header or
		/// menu commands are queued.
		/// </summary>
		private ScriptManager m_ScriptMgr					= null;

		/// <summary>
		/// Created lazily by the Commands property. The finally block of OnPreRender appends it as
		/// the last control of the form.
		/// </summary>
		private CommandContainer m_Commands					= null;
		/// <summary>
		/// Separate container that the finally block of OnPreRender inserts at the front of the
		/// form. Commands added to it later still render, because the container object is already
		/// in the control tree.
		/// </summary>
		private CommandContainer m_SetupCommands			= null;
		private string m_Applet;
		private bool m_AttemptAddHelpButton					= true;

		private int m_ViewWidth;
		private int m_ViewHeight;
		private int m_WindowWidth;
		private int m_WindowHeight;

		/// <summary>
		/// Set to false by OnLoad on any failure; Load handlers may also clear it through Proceed.
		/// When false, OnPreRender skips most of its work and Render writes a minimal document.
		/// </summary>
		private bool m_Proceed								= true;

		/// <summary>
		/// One shared container for tree commands. It is added to Commands once, on first use, and
		/// every later tree command goes into it, so they stay together in a single entry.
		/// </summary>
		private CmdMultipleTreeCommands m_TreeCommands		= null;
		private string _parentVid							= string.Empty;

		/// <summary>
		/// Non-null only while OnLoad runs the "ToPageWindow" event procedure, so ViewId and
		/// SourceViewId read the rule context during that call.
		/// </summary>
		private VisualContext m_RuleContext					= null;
		/// <summary>
		/// Filled from the applet's FirstControlID after a successful "ToPageWindow"; passed to
		/// viewReadyStateWithHeaderTitle in the finish script.
		/// </summary>
		private string m_FocusId							= null;
		private string m_HelpMoniker						= null;

		private string m_ClientValues						= null;

		/// <summary>
		/// Cached result of the recursive search. m_NaviBarSearched records that a search ran and
		/// found nothing, so a failed search is not repeated; a bar added after that first null
		/// result is never seen.
		/// </summary>
		private NavigationBar m_NaviBar						= null;
		private bool m_NaviBarSearched						= false;

		/// <summary>
		/// The URL of the page that is actually being served.  This will include things like
		/// user theme.
		/// </summary>
		public string ActualPageUrl { get; set; }

		[System.ComponentModel.Browsable( true )]
		public string HeaderTitle
		{
			get { return m_HeaderTitle; }
			set { m_HeaderTitle = value; }
		}

		[System.ComponentModel.Browsable( true )]
		public bool HasHeader
		{
			get { return m_HasHeader; }
			set { m_HasHeader = value; }
		}

		public int HeaderSize
		{
			get { return m_HeaderSize; }
			set { m_HeaderSize = value; }
		}

		[System.ComponentModel.Browsable( true )]
		public bool HasMenu
		{
			get { return m_HasMenu; }
			set { m_HasMenu = value; }
		}

		[System.ComponentModel.Browsable( false )]
		public bool AttemptAddHelpButton
		{
			get { return m_AttemptAddHelpButton; }
			set { m_AttemptAddHelpButton = value; }
		}

		[System.ComponentModel.Browsable( false )]
		public IAccessUser CurrentUser
		{
			get
			{
				// Checks the page's Context but reads the user from HttpContext.Current's session.
				// Yields null when there is no session or no stored user.
				if( Context != null && HttpContext.Current.Session != null )
					return (IAccessUser)HttpContext.Current.Session[SessionConstants.CurrentUser];
				else
					return null;
			}
		}

		[System.ComponentModel.Browsable( false )]
		public ScriptManager ScriptMgr
		{
			get { return m_ScriptMgr; }
		}

		[System.ComponentModel.Browsable( false )]
		public HtmlForm Form
		{
			get
			{
				// Scans only the page's direct children on every access and returns the first
				// HtmlForm. A form nested deeper, or a call made without a Context, yields null.
				HtmlForm form = null;
				if( Context != null )
				{
					foreach( Object ctl in this.Controls )
					{
						form = ctl as HtmlForm;
						if( form != null )
							break;
					}
				}
				return form;
			}
		}

		public string Applet
		{
			get { return m_Applet; }
			set { m_Applet = value; }
		}

		[System.ComponentModel.Browsable( false )]
		public string PrimaryAppletID
		{
			// Reads the attribute that OnLoad copies from the "apid" query value; null if OnLoad
			// never added it.
			get
			{
				if( Form != null )
					return Form.Attributes[ATTR_APPID];
				else
					return String.Empty;
			}
		}

		[System.ComponentModel.Browsable( false )]
		public string PrimaryAppletMoniker
		{
			get
			{
				if( Form != null )
					return Form.Attributes[ATTR_APPMONK];
				else
					return String.Empty;
			}
		}

		[System.ComponentModel.Browsable( false )]
		public string ImagePath
		{
			// For example, a base path of "/App/Client/" gives "/App/Client/images/".
			get { return BasePath + "images/"; }
		}

		[System.ComponentModel.Browsable( false )]
		public string BasePath
		{
			get
			{
				// With a session, the path comes from the session cache, filled on first use by
				// UserSessionDefaultPath; otherwise a fixed path is returned.
				if( this.Session != null )
					return UserSessionDefaultPath( this.Session, this.Context );
				else
				{
					string result = @"/Nextgen/Client/";
					return result;
				}
			}
		}

		internal void SetHelpMoniker( string helpMoniker )
		{
			m_HelpMoniker = helpMoniker;
		}

		[System.ComponentModel.Browsable( false )]
		public virtual string HelpUrl
		{
			get
			{
				// Builds the help link from a family and component name parsed from the moniker.
				// The moniker is the value from SetHelpMoniker, or the full name of the base type
				// of the page's runtime type. The link is looked up in a table built from
				// HelpLookup.config. The result is null outside an HTTP context or when no entry
				// matches.
				string url = null;

				if( Context != null )
				{	// HTTP
					string myMoniker = m_HelpMoniker;
					if( myMoniker == null )
						myMoniker = this.GetType().BaseType.FullName;

					string family = Moniker.GetFamilyName( myMoniker );
					string myName = Moniker.GetCompName( myMoniker );

					// Determine our path.
					string path = VirtualPathUtility.GetDirectory( this.Page.AppRelativeVirtualPath ).Replace("~","");

					// Hack for Custom Search pages, where the page is naturally identical.
					if( myName.ToLower() == "customsearch" )
					{
						string controlPath = this.Context.Request.QueryString["Path"];
						path = VirtualPathUtility.GetDirectory( VirtualPathUtility.ToAppRelative(controlPath).Replace("~","") );
						myName = VirtualPathUtility.GetFileName( controlPath ).Replace( ".ascx", String.Empty );
					}

					// This should probably be cached somewhere super-global.
					Hashtable helpPages = Application[ "_HELP_PAGES_" ] as Hashtable;
					if( helpPages == null )
					{
						// Otherwise read and parse our config file.
						string xml = null;
						String fName = ServerApplication.Path + @"\HelpLookup.config";
						StreamReader xmlFile = new StreamReader( fName );
						if( xmlFile != null )
						{
							xml = xmlFile.ReadToEnd();
							xmlFile.Close();
						}

						if( xml != null && xml.Length > 0 )
						{
							// Read the file.
							string baseUrl = null;
							XmlTextReader reader = XmlUtils.ReadXml( xml );
							string curFamily = String.Empty;
							helpPages = new Hashtable();
							// FAMILIES sets the base URL to the application path plus "/Help/";
							// FAMILY sets the current family. Each PAGE maps "family.name", or
							// "family.combinedPath" when a path attribute is present, to base URL
							// plus url attribute. For example, family "Sales", path "/Views/",
							// name "Edit", url "e.htm" gives key "Sales./Views/Edit" with value
							// "/App/Help/e.htm".
							while( ! reader.EOF )
							{
								if( reader.IsStartElement() )
								{
									switch( reader.Name.ToUpper() )
									{
									case "FAMILIES":
										baseUrl = Request.ApplicationPath + "/Help/";
										break;

									case "FAMILY":
										curFamily = reader.GetAttribute( "name" );
										break;

									case "PAGE":
										String subPath = reader.GetAttribute( "path" );
										String subName = reader.GetAttribute( "name" );
										if( subPath != null )
											subName = VirtualPathUtility.Combine( subPath, subName );
										helpPages[ String.Format( "{0}.{1}", curFamily, subName ) ] 
											= baseUrl + reader.GetAttribute( "url" );
										break;
									}
								}
								// Advances after every node, whether or not it was a start
								// element, so the loop always moves toward EOF.
								reader.Read();
							}
							Application[ "_HELP_PAGES_" ] = helpPages;
						}
							// Failing above, error out.
						else
							throw new ResultException( new Result( this, 30401, ResultSeverity.Error,
								String.Format( "Missing or empty help config at {0}", fName ) ) );
					}

					// First try for a family/path/name match.
					string myFpn = String.Format( "{0}.{1}", family, VirtualPathUtility.Combine( path, myName ).Replace( "~", string.Empty ) );
					string myFn = String.Format( "{0}.{1}", family, myName );

					if( helpPages != null && helpPages.Contains( myFpn ) )
						url = (string)helpPages[ myFpn ];
					else if( helpPages != null && helpPages.Contains( myFn ) )
						url = (string)helpPages[ myFn ];

					if( url == null || url.Length == 0 )
						ServerApplication.LogEntry( "Page.HelpUrl", ResultSeverity.Acknowledgement, 0,
							String.Format( "Failed to find a help link for family \"{0}\" and page \"{1}\"", family, myName ) );
				}

				return url;
			}
		}

		[System.ComponentModel.Browsable( false )]
		private NavigationBar NaviBar
		{
			get
			{
				// Runs FindNaviBarChild from the page root at most once while nothing has been
				// found.
				if( m_NaviBar != null )
					return m_NaviBar;
				else if( ! m_NaviBarSearched )
				{	// HTTP
					m_NaviBar = FindNaviBarChild( this );
					m_NaviBarSearched = true;
				}

				return m_NaviBar;
			}
		}
		
		[System.ComponentModel.Browsable( false )]
		public bool IsClean
		{
			get
			{
				// Stored on the form as lowercase "true"/"false" so client script can read it.
				// With no form, the getter reports true and the setter does nothing.
				if( Form != null )
					return Boolean.Parse( Form.Attributes[ "isClean" ] );
				else
					return true;
			}
			set
			{
				if( Form != null )
					Form.Attributes["isClean"] = value.ToString().ToLower();
			}
		}

		[System.ComponentModel.Browsable( false )]
		public bool IsPageStateValidated
		{
			get
			{
				// Same storage scheme as IsClean, under the "chkClean" form attribute.
				if( Form != null )
					return Boolean.Parse( Form.Attributes[ "chkClean" ] );
				else
					return true;
			}
			set
			{
				if( Form != null )
					Form.Attributes["chkClean"] = value.ToString().ToLower();
			}
		}

		[System.ComponentModel.Browsable( false )]
		public int ViewWidth
		{
			get { return m_ViewWidth; }
			set { m_ViewWidth = value; }
		}

		[System.ComponentModel.Browsable( false )]
		public int ViewHeight
		{
			get { return m_ViewHeight; }
			set { m_ViewHeight = value; }
		}

		[System.ComponentModel.Browsable( false )]
		public int WindowWidth
		{
			get { return m_WindowWidth; }
			set { m_WindowWidth = value; }
		}

		[System.ComponentModel.Browsable( false )]
		public int WindowHeight
		{
			get { return m_WindowHeight; }
			set { m_WindowHeight = value; }
		}
		
		public string VID
		{
			get
			{
				// URL-encoded copy of the view id that OnLoad writes to the form.
				if( Form != null )
					return HttpUtility.UrlEncode( Form.Attributes[ ATTR_VIEWID ] );
				else
					return String.Empty;
			}
		}
		
		[System.ComponentModel.Browsable( false )]
		public CommandContainer Commands
		{
			get
			{
				// The first access creates the container and seeds it with "AllowArrange(false);".
				// After ClearAllCommands the next access creates a fresh, seeded container.
				if( m_Commands == null )
				{
					m_Commands = new CommandContainer();
					m_Commands.OnPostback = false;
					m_Commands.Add( new CmdRenderScript( "AllowArrange(false);" ), false, "" );
				}
				return m_Commands;
			}
		}

		public string ClientData
		{
			get
			{
				// The absolute request URI during a request; the type name otherwise.
				if( Context != null )
					return this.Request.Url.AbsoluteUri;
				else
					return this.GetType().FullName;
			}
		}

		public Welririx8Config.RuntimeModes RunMode
		{
			get { return ServerApplication.SysConfig.RuntimeMode; }
		}
		
		[System.ComponentModel.Browsable( false )]
		public string ViewId
		{
			get
			{
				// While the "ToPageWindow" call in OnLoad runs, this is the rule context's view
				// id; at all other times it is VID. The setter discards its value.
				string viewid = null;
				if ( m_RuleContext != null )
				{
					viewid = m_RuleContext.ViewID;
				}
				else
				{
					viewid = this.VID;
				}
				return viewid;
			}
			set{}
		}

		[System.ComponentModel.Browsable( false )]
		public string SourceViewId
		{
			get
			{
				string viewid = null;
				if ( m_RuleContext != null )
				{
					viewid = m_RuleContext.SourceViewID;
				}
				return viewid;
			}
		}

		[System.ComponentModel.Browsable( false )]
		public string ParentViewId{ get { return _parentVid; } }

		public bool Proceed
		{
			get{ return m_Proceed; }
			set{ m_Proceed = value; }
		}
		
		[System.ComponentModel.Browsable( false )]
		public String ViewPage
		{
			// Text after the last "/" of the request path, e.g. "/App/Views/Edit.aspx" gives
			// "Edit.aspx".
			get { return this.Request.Url.AbsolutePath.Substring( this.Request.Url.AbsolutePath.LastIndexOf("/") + 1 ); }
		}
		
		public string DataValues
		{
			get { return m_ClientValues; }
			set { m_ClientValues = value; }
		}

		/// <summary>
		/// Deprecated.
		/// </summary>
		public string BaseApplets
		{
			get
			{ 
				// Always null.
				return null;
			}
		}

		public Page()
		{
			// The ScriptManager receives this page's ViewState and Context at construction. View
			// state is then disabled for the whole page.
			this.IsClean = true;
			m_ScriptMgr = new ScriptManager( this, this.ViewState, this.Context );
			m_ScriptMgr.ServerDirectory = typeof(Page).Name;
			this.EnableViewState = false;
		}

		/// <summary>
		/// Gets whether or not this page contains swappable items on the navigation bar.
		/// This can be used to aid the client in decided whether or not hidden navigation
		/// bar buttons need remain hidden.  It is the responsibility of the page writer
		/// to set this value correctly.  Defaults to false.
		/// </summary>
		public bool ContainsSwappableItems
		{
			get { return m_containsSwappedItems; }
			set { m_containsSwappedItems = value; }
		}
		private bool m_containsSwappedItems = false;

		/**********************************************************************************\
		* function NaviBar                                                                 *
		\**********************************************************************************/
		public NavigationBar FindNaviBar()
		{ return NaviBar; }
		
		/**********************************************************************************\
		* function IsDebug                                                                 *
		\**********************************************************************************/
		public bool IsDebug()
		{
			// Debug when the configured runtime mode is Debug, or when the URL contains
			// "dframe=true" anywhere (a case-sensitive substring test). OnPreRender uses this to
			// choose between plain and ".min" assets.
			bool isDebug = ServerApplication.SysConfig.RuntimeMode == Welririx8Config.RuntimeModes.Debug;
			
			//in message
			if( System.Web.HttpContext.Current.Request.Url.ToString().Contains( "dframe=true" ) )
			{
				isDebug = true;
			}

			return isDebug;
		}

		/**********************************************************************************\
		* function FindNaviBarChild                                                        *
		\**********************************************************************************/
		private NavigationBar FindNaviBarChild( Control parent )
		{
			// Checks all direct children first, then recurses into each child in order, so a bar
			// near the top of the tree wins over one nested deeper in an earlier sibling. Returns
			// null for a null parent or when none exists.
			NavigationBar childBar = null;
			if( parent != null )
			{
				foreach( Control ctrl in parent.Controls )
				{
					if( ctrl is NavigationBar )
					{
						childBar = ctrl as NavigationBar;
						break;
					}
				}

				if( childBar == null )
				{
					foreach( Control ctrl in parent.Controls )
					{
						childBar = FindNaviBarChild( ctrl );
						if( childBar != null )
							break;
					}
				}
			}
			
			return childBar;
		}

		/**********************************************************************************\
		* function RegisterComponentMoniker                                                *
		\**********************************************************************************/
		public Result RegisterComponentMoniker( string name, string moniker )
		{ return RegisterComponentMoniker( Form, name, moniker ); }
		
		/**********************************************************************************\
		* function RegisterComponentMoniker .                                              *
		\**********************************************************************************/
		/// <summary>
		/// Decorate an HTML Form with name/moniker mappings to cut down on download requests
		/// of WSDL from the server.
		/// </summary>
		public static Result RegisterComponentMoniker( HtmlForm form, string name, string moniker )
		{
			// Finds the hidden "__MONK_LIST__" panel among the form's direct children, or inserts
			// one at index 0. It then appends a hidden child panel carrying the name and moniker
			// attributes. Each call appends a new child, even for a name already registered.
			Result result = Result.Success;
			
			Panel pal = null;
			foreach( Control ctrl in form.Controls )
			{
				if( ctrl is Panel && ctrl.ClientID == "__MONK_LIST__" )
				{
					pal = ctrl as Panel;
					break;
				}
			}

			if( pal == null )
			{
				pal = new Panel();
				pal.Style.Add( "display", "none" );
				pal.ID = "__MONK_LIST__";
				form.Controls.AddAt( 0, pal );
			}

			if( pal != null )
			{
				Panel mon = new Panel();
				mon.Attributes.Add( "name", name );
				mon.Attributes.Add( ATTR_APPMONK, moniker );
				mon.Style.Add( "display", "none" );
				pal.Controls.Add( mon );
			}
			else
				result = new Result( 30400, ResultSeverity.Failure, "Could not find or create client moniker list" );

			return result;
		}
		
		protected override void OnPreRender( EventArgs e )
		{
			try
			{
				// The infix is "min." outside debug, so "inforControlsCombined.{1}css" becomes
				// "inforControlsCombined.min.css"; in debug it becomes
				// "inforControlsCombined.css".
				bool isDebug = this.IsDebug();
				string min = "min.";
				if( isDebug )
					min = "";
				
				// The first page control must be the LiteralControl holding the head markup. Any
				// exception from here on goes to the catch block, which closes the view.
				LiteralControl scriptHeader = this.Controls[0] as LiteralControl;
				String styleLinks = string.Empty;
				String scriptTags = string.Empty;

				styleLinks = string.Format( 
								"<link type='text/css' href='{0}inforControlsCombined.{1}css' rel='stylesheet' />\r\n" +
								"<link type='text/css' href='{0}{2}' rel='stylesheet' />", 
								BasePath, 
								min,
								ScriptSourceLocator.Path( "CONTROLS_CSS", isDebug ) );

				scriptTags =  string.Format( 
								"<script type='text/javascript' src='{0}jquery.js'></script>\r\n" +
								"<script type='text/javascript' src='{0}jquery-ui.custom.js'></script>\r\n" +
								"<script type='text/javascript' src='{0}inforControlsCombined.{1}js'></script>\r\n" +
								"<script type='text/javascript' src='{0}{2}'></SCRIPT>",
								BasePath, 
								min,
								ScriptSourceLocator.Path( "CONTROLS", isDebug ) );

                // Theme selection order: the user's Theme preference first. If that is blank, the
                // package of the configured default theme is used, but only when a default theme
                // name is set. A non-blank result adds "<package>.css" and "<package>.js" under
                // BasePath.
                string cmName = string.Empty;
                if ( CurrentUser != null )
                    cmName = CurrentUser.Preferences.Theme;

                if ( String.IsNullOrWhiteSpace( cmName ) )
                {
                    var theme = ServerApplication.SysConfig.Config.RuntimeFlags.Themes;
                    if ( theme != null )
                    {
                        string defaultThemeName = theme.DefaultTheme;
                        if ( !String.IsNullOrWhiteSpace( defaultThemeName ) )
                        {
                            cmName = theme.GetDefaultTheme().Package;
                        }
                    }
                }

                if ( !String.IsNullOrWhiteSpace( cmName ) )
                {
                    styleLinks += string.Format(
                                    "<link type='text/css' href='{0}{1}.css' rel='stylesheet' />",
                                    BasePath,
                                    cmName );

                    scriptTags += string.Format(
                                    "<script type='text/javascript' src='{0}{1}.js'></SCRIPT>",
                                    BasePath,
                                    cmName );
                }
                
                // Update HEAD
                scriptHeader.Text = scriptHeader.Text + styleLinks + scriptTags + 
                    string.Format( "<script>_currentViewId = '{0}';instance.AddToCache('{0}', this);</script>", this.ViewId );

				m_ScriptMgr.PreRenderEvent( this, e );
				
				// Menu, header, navigation-bar and finish-script work happens only when OnLoad
				// succeeded.
				if( m_Proceed )
				{
					// The menu is shown only when HasMenu is set and the user is not an
					// IContentManagerUser. The navigation bar's menu buttons are suppressed
					// whenever the menu is hidden.
					IContentManagerUser user = CurrentUser as IContentManagerUser;
					if( m_HasMenu && user == null )
					{
						AddCommand( new CmdRenderScript( "ShowMenu();" ) );
						if( NaviBar != null )
							NaviBar.SuppressMenuButtons = false;
					}
					else
					{
						AddCommand( new CmdRenderScript( "HideMenu();" ) );
						if( NaviBar != null )
							NaviBar.SuppressMenuButtons = true;
					}
					
					if( m_HasHeader )
					{
						// NOTE: We are guarded from setting non-safe characters in headers
						// by the VisualApplet::HeaderTitle setter, so we don't need to escape
						// this string.  If this ever changes we need to do it here.
						if( CurrentUser != null )
						{
							string userName = CurrentUser.UserName;
							string usersName = CurrentUser.Employee.Contact.Identity.FullName;
							// Backslashes are doubled before quotes are escaped, so the
							// backslashes added for quotes are not doubled again. For example,
							// "user1 (A'B)" becomes "user1 (A\'B)" inside the single-quoted
							// argument.
							string hadString = string.Format( @"{0}{1}", userName, String.IsNullOrEmpty( usersName ) ? "" : " (" + usersName + ")" );
							hadString = hadString.Replace( @"\", @"\\" );
							hadString = hadString.Replace( "'", @"\'" );

							// With no current user, neither ShowHeader nor HideHeader is queued.
							AddCommand( new CmdRenderScript( string.Format( "ShowHeader('{0}',{1}, {2}, '{3}');", VID, JSUtils.Quote( HeaderTitle ), m_HeaderSize.ToString(), hadString ) ) );
						}
					}
					else
						AddCommand( new CmdRenderScript( "HideHeader();" ) );

					if( NaviBar != null )
					{
						int idx = NaviBar.Items.Count - 1;
						for( ; idx >= 0; idx-- )
						{
							if( NaviBar.Items[idx].PredefinedType != Button.PredefinedButtons.Close
								&& NaviBar.Items[idx].PredefinedType != Button.PredefinedButtons.LogOff
								&& NaviBar.Items[idx].PredefinedType != Button.PredefinedButtons.Cancel )
								break;
						}
						if( idx == -1 )
							idx = NaviBar.Items.Count;
						else
							idx++;
						
						if( Form != null )
						{
							// These need to be added in reverse order
							// Add ViewBar
							Form.Controls.AddAt( 0, new LiteralControl( "<div id='ViewBar' isnavbar='true'></div>" ) );
							
							// Add Help
							string helpUrl = this.HelpUrl;
							if( helpUrl != null && helpUrl.Length > 0 && m_AttemptAddHelpButton )
							{	// HTTP
								Button helpBtn = new Button();
								helpBtn.PredefinedType = Button.PredefinedButtons.Help;
								helpBtn.ID = "system_button_help";
								helpBtn.ClickRuleId = String.Format(
									"C:window.open('{0}','_blank','resizable=yes,menubar=no,location=no,directories=no,status=yes');",
									helpUrl );
								helpBtn.TooltipText = ServerApplication.Strings.LoadLocalString( "Help" );
								NaviBar.Items.Add( helpBtn );
							}

							// Add Content Manager
							if ( CurrentUser != null && CurrentUser.HasAccess( 17469 ) &&
								CurrentUser.Preferences.ShowContentManagerButton )
							{
								string tabName, tabCaption;
								bool hasPage = LayoutAutomation.HasPage( PrimaryAppletMoniker, this, out tabName, out tabCaption );
								if ( hasPage )
								{
									Button cmBtn = new Button();
									cmBtn.PredefinedType = Button.PredefinedButtons.NotAPredefinedButton;
									cmBtn.ButtonText = ServerApplication.Strings.LoadLocalString( "ContentManager" );
									cmBtn.ClickRuleId = "LaunchContentManager(" + PrimaryAppletMoniker + "," + tabCaption + "," + tabName + ")";
									cmBtn.ID = "system_button_launch";
									NaviBar.Items.Add( cmBtn );
								}
							}
						}
					}
					
					// m_Commands is non-null here because the ShowMenu or HideMenu AddCommand
					// above always goes through Commands, which creates it.
					base.OnPreRender( e );
					
					// Create Automatic Commands!
					m_Commands.FinishScript = string.Format( "viewReadyStateWithHeaderTitle(window,'{0}','','{1}', '{2}', true);",
						m_FocusId, XmlUtils.XmlEscapeString( this.HeaderTitle ), VID );

					// Start of Transmission!
					if ( Form != null )
						Form.Attributes["onsubmit"] = "return false;";
				}
			}
			catch( Exception ex )
			{
				// Errors during pre-render show an error box and queue a command that closes the
				// task view.
				VisualApplet.OpenErrorBox( ex, this );
				Result r = AddCommand( new CmdCloseTaskView() );
				if( r.HasFailed )
					VisualApplet.OpenErrorBox( r, this );
			}
			finally
			{
				// Runs after success and after errors alike, so the command containers and form
				// attributes are always present. Commands go last in the form, setup commands
				// first, and CmdShowUserWarnings becomes the first command item.
				if( this.Form != null )
				{
					if( m_Commands != null )
						this.Form.Controls.Add( m_Commands );

					// The commandContainer is already loading it's control array.
					// Therefore any commands added after the render phase will not be visible
					// on the page.  To adjust for this, we build a command container to act as
					// a placeholder? and insert it at the end.
					this.AddSetupCommands();

					this.m_Commands.Items.Insert( 0,  new CmdShowUserWarnings() );

					string url = this.Request.CurrentExecutionFilePath;
					// For a request ending in "customsearch.aspx" (matched case-insensitively),
					// the container URL is the request's "PATH" parameter instead of the executing
					// file path.
					if ( url != null && url.ToLower().Contains( "customsearch.aspx" ) )
					{
						url = this.Request.Params["PATH"];
					}
					this.Form.Attributes.Add( "containerUrl", url );
					Form.Attributes.Add( "class", "focusContainer printContainer" );
					Form.Attributes.Add( "tabindex", "-1" );
				}
			}
		}

		protected override void Render( HtmlTextWriter writer )
		{
			// Normal rendering when proceeding. Otherwise a bare document with the non-minified
			// assets and only the command container, which carries the error and close-view
			// commands queued by OnLoad.
			if( m_Proceed )
				base.Render(writer);
			else
			{
				writer.Write( "<HTML><BODY class='focusContainer'>" );
				writer.Write( 
					string.Format( 
					@"<script type='text/javascript' src='{0}jquery.js'></script>
		            <script type='text/javascript' src='{0}jquery-ui.custom.js'></script>
		            <script type='text/javascript' src='{0}inforControlsCombined.js'></script>
		            <link type='text/css' href='{0}inforControlsCombined.css' rel='stylesheet' />", BasePath ) );

				writer.Write( String.Format(
					@"<link type='text/css' href='{0}{1}' rel='stylesheet' />
                        <link type='text/css' href='{0}agency.css' rel='stylesheet' />
                        <script type='text/javascript' src='{0}{2}'></SCRIPT>",
					BasePath, 
					ScriptSourceLocator.Path( "CONTROLS_CSS" ),
					ScriptSourceLocator.Path( "CONTROLS" ) ) );
				
				this.m_Commands.RenderControl(writer);
				writer.Write( "</BODY></HTML>" );
			}

			// Close connections.
			if( CurrentUser != null )
			{
				Result r = this.CurrentUser.UsersDefaultProvider.CloseConnection();
				if( r.HasFailed )
				{	// HTTP
					// Wipe out all previous processing so we can print an error.
					m_Commands.Items.Clear();

					// Error message.
					VisualApplet.OpenErrorBox( r, this );

					// Script
					writer.Write( "<SCRIPT>" );
					foreach( WebControl ctrl in m_Commands.Items )
						ctrl.RenderControl( writer );
					writer.Write( "</SCRIPT>" );
				}
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			try
			{
				// The base call raises the Load event first, so Load handlers run before the
				// identifiers below are read and can stop processing by clearing Proceed.
				base.OnLoad( e );
				
				this.Context.Response.Charset = "utf-8";
				this.Context.Response.ContentEncoding = System.Text.Encoding.UTF8;
				
				if( m_Proceed )
				{
					// We have to get Query Strings each time because they only exist on the first page load.
					string monk = Request.QueryString[ATTR_APPMONK];
					string apid = Request.QueryString[ATTR_APPID];
					string viewId = Request.QueryString["tabid"];
					_parentVid = Request.QueryString[ATTR_PARENTVID];

					// Set session variables if we just did a cross-redirect.
					if( monk == null )
					{
						monk = this.Page.Session["Redirect-monk"] as String;
						this.Page.Session.Remove( "Redirect-monk" );
					}
					if( apid == null )
					{
						apid = this.Page.Session["Redirect-apid"] as string;
						this.Page.Session.Remove( "Redirect-apid" );
					}
					if( viewId == null )
					{
						viewId = Request.QueryString[ATTR_VIEWID];
						if( viewId == null )
						{
							viewId = this.Page.Session["Redirect-vid"] as string;
							this.Page.Session.Remove( "Redirect-vid" );
							if( viewId == null )
								viewId = VisualApplet.GetViewId( this );
						}
					}

					LocalStorage.Storage.ViewId = viewId;

					// Needs a form on the page; without one the exception is handled by the catch
					// block, which stops processing.
					Form.Style["overflow"] = "visible";
					System.Web.UI.AttributeCollection attr = Form.Attributes;
					attr.Add( ATTR_VIEWID, viewId );					// Always required
					if( !String.IsNullOrWhiteSpace( monk ) )			// Required for navigation
						attr.Add( ATTR_APPMONK, monk );
					if( !String.IsNullOrWhiteSpace( apid ) )			// Required for navigation
						attr.Add( ATTR_APPID, apid );
					if( !String.IsNullOrWhiteSpace( _parentVid ) )		// Optional, potentially required
						attr.Add( ATTR_PARENTVID, _parentVid );

					if( !String.IsNullOrWhiteSpace( monk ) && !String.IsNullOrWhiteSpace( apid ) )
					{
						// Root applets can be represented by the Name of the Applet instead of the MONK
						int semiColon = monk.IndexOf( ';' );
						if( semiColon >= 0 )
							monk = monk.Substring( 0, semiColon );

						// The rule context is set only for the duration of the event procedure, so
						// ViewId reads its view id during the call. It is reset to null
						// afterwards, whatever the result.
						m_RuleContext = new VisualContext( null, this, null, apid, monk, null, null, viewId );
						Result r = VisualApplet.CallEventProc( m_RuleContext, "ToPageWindow" );
						if( r.IsSuccess )
						{
							// When the applet has a parent delegate, its moniker, applet id and
							// method go on the form as "pmon", "paid" and "pmtd".
							VisualApplet valet = (VisualApplet)m_RuleContext.Instance;
							m_FocusId = valet.FirstControlID;
							if( valet.ParentDelegate != null )
							{
								if( ServerApplication.IsLogging( ResultSeverity.Information ) )
									ServerApplication.LogEntry( "Page.OnLoad", ResultSeverity.Information, 0,
										String.Format( "Registering {0}[{1}].{2}() as a callback delegate for {3}[{4}]({5})",
											valet.ParentDelegate.AppletID, valet.ParentDelegate.Moniker, valet.ParentDelegate.Method,
											apid, monk, viewId ) );
								attr.Add( "pmon", valet.ParentDelegate.Moniker );
								attr.Add( "paid", valet.ParentDelegate.AppletID );
								attr.Add( "pmtd", valet.ParentDelegate.Method );
							}
						}

						m_RuleContext = null;

						// On failure: show the announcement, stop processing, and queue a
						// close-view command. "CleanUp" runs on the applet only if that command
						// was queued successfully; any later failure opens another error box.
						if( r.HasFailed )
						{	// HTTP
							string message = NewViewErrorAnnouncement;
							VisualApplet.OpenErrorBox( r, message, this );
							m_Proceed = false;
							r = AddCommand( new CmdCloseTaskView() );
							if( r.IsSuccess )
								r = VisualApplet.CallEventProc( apid, monk, "CleanUp", null, null, this, null );
							if( r.HasFailed )
								VisualApplet.OpenErrorBox( r, this );
						}
					}
				}
			}
			catch( Exception ex )
			{
				// ThreadAbortException is raised by Response.Redirect and Response.End, so a
				// redirect here does not show an error or close the view.
				if( !( ex is System.Threading.ThreadAbortException ) )
				{
					VisualApplet.OpenErrorBox( ex, this );
					m_Proceed = false;
					Result r = AddCommand( new CmdCloseTaskView() );
					if( r.HasFailed )
						VisualApplet.OpenErrorBox( r, this );
				}
			}

			// Added even when processing stopped, and inserted at index 0 ahead of the controls
			// that OnPreRender places at the front later.
			if ( this.Form != null )
			{
				// Create Affector Panel
				Panel pan = new Panel();
				pan.ID = "ClickBarrier";
				Form.Controls.AddAt( 0, pan );
			}

			// Everything up to here added to containers in OnPreRender()
			Response.AddHeader( "Cache-Control", "no-cache" );
		}

		/// <summary>
		/// Every command is marked non-postback and bound to this page if it depends on one.
		/// CmdAddModuleSettingsCommands is added directly with the view id. Other tree commands
		/// join the single shared tree container, which is added to Commands once with an empty id.
		/// Error messages pass false as Add's second argument; all other commands pass true.
		/// </summary>
		public Result AddCommand( Command cmd )
		{
			Result r = Result.Success;
			IPageDependantCommand deps = cmd as IPageDependantCommand;
			cmd.OnPostBack = false;
			if( deps != null )
				deps.DependentPage = this;

			// Add Command
			if( cmd is CmdTreeCommand )
			{
				if( cmd is CmdAddModuleSettingsCommands )
					r = Commands.Add( cmd, true, ViewId );	// Order Sensitive
				else
				{
					if( m_TreeCommands == null )
						r = Commands.Add( m_TreeCommands = new CmdMultipleTreeCommands(), true, "" );

					// Guarantee that any tree refresh are placed at the end AND on the same Tree
					m_TreeCommands.Add( cmd as CmdTreeCommand );
				}
			}
			else if( cmd is CmdShowErrorMessage )
				r = Commands.Add( cmd, false, ViewId );
			else
				r = Commands.Add( cmd, true, ViewId );

			return r;
		}

		/// <summary>
		/// Like AddCommand, but non-tree commands pass false as Add's second argument.
		/// CmdAddModuleSettingsCommands gets no special case here. If AddCommand created the tree
		/// container first, init tree commands share it.
		/// </summary>
		public Result AddInitCommand( Command cmd )
		{
			Result r = Result.Success;
			cmd.OnPostBack = false;
			IPageDependantCommand deps = cmd as IPageDependantCommand;
			if( deps != null )
				deps.DependentPage = this;

			if( cmd is CmdTreeCommand )
			{
				if( m_TreeCommands == null )
					r = Commands.Add( m_TreeCommands = new CmdMultipleTreeCommands(), false, "" );
				m_TreeCommands.Add( cmd as CmdTreeCommand );
			}
			else
				r = Commands.Add( cmd, false, ViewId );

			return r;
		}

		public Result AddSetupCommand( Command cmd )
		{
			// Delegates with false for end, and the other overload sets OnPostBack again.
			cmd.OnPostBack = false;
			return AddSetupCommand( cmd, false );
		}

		public Result AddSetupCommand( Command cmd, bool end )
		{
			Result r = Result.Success;
			cmd.OnPostBack = false;
			if( m_SetupCommands == null )
				m_SetupCommands = new CommandContainer();
			r = m_SetupCommands.Add( cmd, end, "" );

			return r;
		}

		private void AddSetupCommands()
		{
			// Creates an empty container if none was queued, so the front of the form always gets
			// "SetupCommandContainer".
			if( m_SetupCommands == null )
				m_SetupCommands = new CommandContainer();
			m_SetupCommands.ID = "SetupCommandContainer";
			Form.Controls.AddAt( 0, m_SetupCommands );
		}

		public void ClearAllCommands()
		{
			// Drops only the references. Containers already added to the form stay there, and the
			// next Commands access creates a new seeded container.
			m_Commands = null;
			m_SetupCommands = null;
			m_TreeCommands = null;
		}

		public static String UserSessionDefaultPath( System.Web.SessionState.HttpSessionState session, System.Web.HttpContext context )
		{
			// Returns the session-cached path. On a miss it computes the path from the current
			// request, logs it, throws if the result is still empty, and caches it for later
			// calls.
			String result = (String)session[ApplicationPathCache];
			if( result == null || result.Length == 0  )
			{
				result = GetSystemDefaultBasePath( context );
				ServerApplication.LogEntry( "CBlock.BasePath", ResultSeverity.Acknowledgement, 0, "BasePath is empty, using default: " + result );
				if( result == null || result.Length == 0 )
					throw new ResultException( new Result( 35007, ResultSeverity.Error, "Empty Base Path" ) );
				session[ApplicationPathCache] = result;
			}

			return result;
		}

		public static string GetSystemDefaultBasePath( HttpContext ctxt )
		{
			String path = null;
			if( HttpContext.Current != null && HttpContext.Current.Request != null )
			{
				HttpRequest req = HttpContext.Current.Request;
				// For example, an application path "/App" gives "/App/Client/".
				path = req.ApplicationPath + "/Client/";
			}
			return path;
		}

		public string CreateRelativeUri( params string[] path )
		{
			// Converts backslashes to slashes and joins the parts with "/". No separator is added
			// before a part that is exactly "/" or after text already ending in "/". For example,
			// ("~/Views", "Orders\\Edit.aspx") becomes "~/Views/Orders/Edit.aspx" before
			// ResolveUrl.
			StringBuilder buff = new StringBuilder();
			for( int i = 0; i < path.Length; ++i )
			{
				String pathPart = path[ i ].Replace( '\\', '/' );
				if( pathPart != "/" && i > 0 && buff[ buff.Length - 1 ] != '/' )
					buff.Append( '/' );
				buff.Append( pathPart );
			}

			return this.ResolveUrl( buff.ToString() );
		}

		public HttpContext GetContext()
		{
			return this.Context;
		}

		/// <summary>
		/// On request, retrieve a renderer to insert controls on to the form.
		/// </summary>
		public Renderer Renderer
		{
			get { return _render; }
		}
		/// <summary>
		/// One Renderer instance is created with the page and returned on every access.
		/// </summary>
		private Renderer _render = new Renderer();
	}
}
