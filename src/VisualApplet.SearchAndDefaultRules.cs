/*
 * Adds error reporting, search and lookup launching, and fallback rule handlers to the
 * VisualApplet base class. SaveErrorMessage maps a request path to a server file and hands it to
 * SaveXMLErrorFile, while SendErrorMessage mails escaped user comments plus an XSLT rendering of a
 * log file. The search and lookup methods open other applets by moniker string through
 * CallChildApplet or CallEventProc, mostly wiring SystemPopupClosed as the close callback.
 * SystemPopupClosed then writes the chosen value into the control named by VContext.SourceID. The
 * Default*Rule methods are virtual fallbacks: some act (close, clear, save, print, log off), and
 * most return an error result with a fixed code until a derived applet overrides them.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Mail;
using System.Web.SessionState;
using System.Web.UI;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;
using Welririx.Core.ConfigurationNew.Derived.Reports;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.Logging;
using Welririx.Resources;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;


namespace Welririx.UI.Web
{
	/// <summary>
	/// Summary description for VisualApplet.
	/// </summary>
	public abstract partial class VisualApplet : Applet, IBusinessObjectPages
	{
		/// <summary>
		/// Builds an HTML mail body in a StringBuilder, appends a rendering of the log file when it
		/// exists, attaches that file, and sends it through SmtpMail. Only HttpException is caught
		/// and turned into result 30167; any other exception from file, XML or XSLT work reaches
		/// the caller.
		/// </summary>
		public static Result SendErrorMessage(string to, string title, string detail, string file, string comments)
		{
			Result r = Result.Success;

			try
			{
				MailMessage message = new MailMessage();
				message.BodyFormat = MailFormat.Html;
				message.From = ServerApplication.SysConfig.EmailFromDefault;
				message.Subject = title;
				message.To = to;

				// The opening markup leaves a table cell open; the comments are written into it
				// and the cell and row are closed right after, so the table and html tags are
				// closed only after the optional XSLT output.
				System.Text.StringBuilder body = new System.Text.StringBuilder(@"<html><head><style>table{font-size:x-small;}caption{font-weight:bold;}td{background-color:white;}</style></head>
<body bgcolor='#FFFFFF'><table border='1' width='100%' bgcolor='#5976A0'>
<tr><td style='background-color:#DDDDDD;'>User Comments</td></tr><tr><td>");

				// Put user comments into message                
				body.Append(Welririx.UI.Web.Controls.HtmlUtils.EscapeText(comments).Replace("\r", "<br>"));
				body.Append("</TD></TR>");

				// Transform the log file with XSLT and append it to the body
				FileInfo fi_log = new FileInfo(file);
				// When the log file is missing, the body holds only the comment row and no
				// attachment is added further down.
				if (fi_log.Exists)
				{
					XPathDocument xpd;
					XmlReaderSettings logSettings = new XmlReaderSettings();
					// DTD processing is prohibited and no resolver is set, so reading the log
					// cannot pull in external entities or documents.
					logSettings.DtdProcessing = DtdProcessing.Prohibit;
					logSettings.XmlResolver = null;
					using (XmlReader logReader = XmlReader.Create(fi_log.FullName, logSettings))
					{
						xpd = new XPathDocument(logReader);
					}
					// The stylesheet is looked up two levels above the log file: for a log in
					// C:\site\logs, Directory is logs, its Parent is site, and the path becomes
					// C:\site\ErrorLog.xslt.
					FileInfo fi_xslt = new FileInfo(fi_log.Directory.Parent.FullName + @"\ErrorLog" + ".xslt");
					XslTransform xslt = new XslTransform();
					xslt.Load(@"file://" + fi_xslt.FullName);
					// The StringWriter wraps the same StringBuilder, so the transform output lands
					// directly in the body, between the comment row and the closing tags appended
					// next.
					StringWriter outer_writer = new StringWriter(body);
					XmlTextWriter writer = new XmlTextWriter(outer_writer);
					XsltArgumentList args = new XsltArgumentList();
					xslt.Transform(xpd, args, writer);
				}
				body.Append("</table></body></html>");
				message.Body = body.ToString();

				// The attachment check repeats the existence test because FileInfo above was built
				// without checking file for null or empty.
				if (file != null && file.Length > 0 &&
					System.IO.File.Exists(file))
				{
					message.Attachments.Add(new MailAttachment(file, MailEncoding.Base64));
				}

				// The SMTP host is only replaced when one is configured; otherwise SmtpMail keeps
				// whatever server it already has.
				if (ServerApplication.SysConfig.EmailServer != null && ServerApplication.SysConfig.EmailServer.Length > 0)
				{
					SmtpMail.SmtpServer = ServerApplication.SysConfig.EmailServer;
				}

				SmtpMail.Send(message);
			}
			catch (HttpException e)
			{
				r = new Result(30167, ResultSeverity.Critical, "Unexpected error attempting to send error message", e);
			}


			return r;
		}


		/// <summary>
		/// This method does the work behind the scenes to format and save the error
		/// Note: This was moved from the ErrorMessages section of the InitView method
		/// after base server errors were refactored. This mehod gets rid of the extraneous
		/// stacktrace that was seen on the client.
		/// </summary>
		internal static Result SaveErrorMessage(String cblock, String view, String detail, String title, String desc, string fname, string path, IWelririxPage page)
		{
			// Result starts as Success and is replaced by SaveXMLErrorFile's result or by a 30142
			// error from one of the catch blocks.
			Result r = Result.Success;

			//save the error in the master, so it doesn't need to be sent to the
			//server.  In the future, it may be preferred to report the error
			//back to the server, so critical issues can be emailed

			try
			{
				//the responsepath is not a string that works in a file dialog,
				//so the server path has to be found

				// Now Paths can start with http//
				string relPath = path + fname;
				if (relPath.StartsWith("http://"))
				{
					relPath = relPath.Substring(relPath.IndexOf("/", 8));
				}

				// The page must be a System.Web.UI.Page; any other IWelririxPage makes this cast
				// throw, and the general catch below turns that into result 30142.
				string fpath = ((System.Web.UI.Page)page).Server.MapPath(relPath);
				// The first two arguments are passed as null; the mapped physical path, the error
				// texts and the page go to SaveXMLErrorFile, whose result becomes this method's
				// result.
				r = SaveXMLErrorFile(null, null, fpath, cblock, view, title, detail, desc, page);
			}
			catch (System.IO.DirectoryNotFoundException e)
			{
				// DirectoryNotFoundException is caught before the general handler so this case
				// gets its own message; both catch blocks use code 30142.
				r = new Result(30142, ResultSeverity.Critical, "Could not write error log file.  This is commonly caused by an applet " +
					"running in a sub-directory that is marked as a standalone web application.  Only the root directory should be a web application in IIS.", e);
			}
			catch (System.Exception e)
			{
				r = new Result(30142, ResultSeverity.Critical, "Exception attempting to report error.", e);
			}

			return r;
		}

		internal static string unEscape(string src)
		{
			// The order of these replacements matters. The source is XML-escaped first, so every
			// later pattern matches escaped text: "&amp;gt;" is what an already-escaped "&gt;"
			// turns into, and those replacements undo that second escaping. The "---" marker
			// becomes "<BR>" after escaping, so the break tag survives as markup.
			string ret = XmlUtils.XmlEscapeString(src).Replace("---", "<BR>");

			// Besides decoding, this step reformats: every comma gets a trailing space, an escaped
			// apostrophe and a lowercase "%2f" go back to literal characters, and escaped CR/LF
			// pairs in either order become line breaks.
			ret = ret.Replace(",", ", ").Replace("&apos;", "'")
				.Replace("%2f", "/").Replace("&#xd;&#xa;", "<BR>")
				.Replace("&#xa;&#xd;", "<BR>");
			ret = ret.Replace("&amp;gt;", "&gt;").Replace("&amp;amp;", "&amp;").Replace("&amp;quot;", "&quot;");


			ret = ret.Replace("&amp;lt;", "&lt;");
			return ret;
		}


		#region Open/Close Windows
		/// <summary>
		/// Opens a modal window at the given url.
		/// </summary>
		/// <param name="url">relative path to the window</param>
		[Obsolete("Use \"OpenModalWindow\" instead")]
		protected Result OpenModalPopupWindow(string url)
		{
			// Each obsolete overload forwards its arguments unchanged to the OpenModalWindow
			// overload with the same parameters.
			return OpenModalWindow(url);
		}

		/// <summary>
		/// Opens a modal window at the given url with the given title.
		/// </summary>
		/// <param name="url">relative path to the window</param>
		/// <param name="title">Title of the new window to display</param>
		[Obsolete("Use \"OpenModalWindow\" instead")]
		protected Result OpenModalPopupWindow(string url, string title)
		{

			return OpenModalWindow(url, title);
		}

		/// <summary>
		/// Opens a modal window at the given url with the given size.
		/// </summary>
		/// <param name="url">relative path to the window</param>
		/// <param name="width">Width of the window</param>
		/// <param name="height">Height of the window</param>
		[Obsolete("Use \"OpenModalWindow\" instead")]
		protected Result OpenModalPopupWindow(string url, int width, int height)
		{
			return OpenModalWindow(url, width, height);
		}

		/// <summary>
		/// Opens a modal window at the given url with the given size and title.
		/// </summary>
		/// <param name="url">relative path to the window</param>
		/// <param name="width">Width of the window</param>
		/// <param name="height">Height of the window</param>
		/// <param name="title">Title of the new window to display</param>
		[Obsolete("Use \"OpenModalWindow\" instead")]
		protected Result OpenModalPopupWindow(string url, int width, int height, string title)
		{
			return OpenModalWindow(url, width, height, title);
		}

		/// <summary>
		/// Opens the "Content Manager" applet, passing it the requesting applet,
		/// the path and the name.
		/// </summary>
		public Result LaunchContentManager(string applet, string path, string name)
		{
			// The requesting applet, path and name are passed on as InitView arguments of the
			// content manager, in that order.
			return OpenApplet("Welririx.Admin.ContentManager.ContentManagerApplet", applet, path, name);
		}

		/// <summary>
		/// Opens a new applet using the specified moniker 
		/// </summary>
		/// <param name="Moniker">Moniker of the new applet to open.</param>
		/// <param name="args">Arguments to pass to InitView method of applet.</param>
		/// <returns>Result object.</returns>
		public Result OpenApplet(string Moniker, params object[] args)
		{
			Result r = Result.Success;
			// The current source id becomes the source of the new context, so the opened applet is
			// tied to the control that raised the request.
			string oldsource = VContext.SourceID;

			VisualContext newContext = new VisualContext(oldsource, Page, null, null, Moniker, null);

			//set the moniker and rule in the new context
			if (newContext != null)
			{
				//ensure this applet is only opened as the active applet
				newContext.OpenAsChildApplet = false;

				// The moniker's InitView method is invoked with the caller's args in the order
				// given, and its result is returned as is.
				r = CallEventProcDelegate(newContext, InitViewMethodName, null, args);
			}
			else
			{
				r = new Result(this, 30168, ResultSeverity.Error, String.Format("Could not create visual context for {0} from {1}.", Moniker, oldsource));
			}

			return r;
		}
		#endregion

		/// <summary>
		/// Closes the current view of the applet.
		/// </summary>
		public void SystemCloseInfoViewer()
		{
			// Delegates to CloseView and discards its Result, so callers get no success or failure
			// from this wrapper.
			CloseView();
		}

		// ********************************************************************
		//  PopSearch - 01/29/2005 - 
		//
		//  		Utility function used by derived applets to get component and 
		//      attribute information for the view that is currently open
		//
		//  @param  string   id        name of the control to find
		//  @param  string   qualifiedName OUTPUT of the COMP id
		//  @param  string   moniker    OUTPUT of the COMP moniker
		//  @return   Welririx.Core.Result
		//
		protected Result GetCommonValue(string id, out string qualifiedName, out string moniker)
		{
			// Both outputs are cleared first so that every return path, including errors and
			// NoDataFound, leaves them null unless a match was found.
			qualifiedName = null;
			moniker = null;

			try
			{
				string data = VContext.Data;
				string dataEx = VContext.DataEx;

				// Data is preferred; DataEx is used only when Data is null or empty, and
				// NoDataFound is returned when both are empty.
				if (data == null || data.Length == 0)
				{
					if (dataEx == null || dataEx.Length == 0)
					{
						return Result.NoDataFound;
					}
				}

				if (data == null || data.Length == 0)
					data = dataEx;

				// APPLETS (PARENT)
				for (XmlTextReader xtr2 = XmlUtils.ReadXml(data); !xtr2.EOF; xtr2.Read())
				{
					if (xtr2.Name == "COMP" && !xtr2.IsEmptyElement)
					{
						qualifiedName = xtr2.GetAttribute("id");
						moniker = xtr2.GetAttribute("moniker");
						// COMP (PARENT)
						if (qualifiedName != null && !xtr2.EOF)
						{
							// READ TO FIRST ITEM
							xtr2.Read();
							// Scans the nodes inside the COMP until the next node named COMP,
							// which is the COMP end tag or a nested COMP element.
							while (xtr2.Name != "COMP")
							{

								// COMP (PARENT ITEM)
								if (xtr2.Name == "ITEM" && xtr2.GetAttribute("name") != null && xtr2.GetAttribute("name") == id)
								{
									string dest = xtr2.GetAttribute("dest");
									if (dest != null && xtr2.GetAttribute("monk") != null)
									{
										moniker = xtr2.GetAttribute("monk");
										// The qualified name is the last dotted segment of monk
										// plus the dest attribute: monk "A.B.Contact" with dest
										// "Name" gives "Contact.Name". With no dot, LastIndexOf
										// returns -1, so the whole moniker is used.
										qualifiedName = moniker.Substring(moniker.LastIndexOf(".") + 1) + "." + dest;
										return Result.Success;
									}
								}
								xtr2.Read();
							}
						}
						// A COMP without a matching ITEM clears the outputs before the outer loop
						// moves on, so a later COMP can still match.
						qualifiedName = null;
						moniker = null;
					}
				}

			}
			catch (Exception e)
			{
				string txt = "";
				// Any parse exception is reported with the localized SearchApplet_ParseError text
				// under code 32008.
				Welririx.Core.ServerApplication.Strings.LoadLocalString(ref txt, null, "SearchApplet_ParseError");
				return new Result(32008, ResultSeverity.Error, txt, e);
			}
			// Reached when no COMP holds an ITEM named id.
			return Result.NoDataFound;
		}

		/// <summary>
		/// Opens the next window as a popup with a standard close/reset button
		/// </summary>
		/// <returns></returns>
		public Result SystemPopupSearch()
		{
			// Each SystemPopupSearch overload resets m_ToWindow before opening the search, and
			// SystemPopupClosed resets it again when the popup returns.
			m_ToWindow = false;
			return this.SystemPopupSearch(new EventDelegate(SystemPopupClosed));
		}

		/// <summary>
		/// Opens the next window as a popup with a standard close/reset button
		/// </summary>
		/// <returns></returns>
		public Result SystemPopupSearch(string title)
		{
			m_ToWindow = false;
			EventDelegate del = new EventDelegate(SystemPopupClosed);
			// A null or empty title uses the untitled search call; otherwise the titled overload
			// passes the title on to the search applet.
			if (String.IsNullOrEmpty(title))
			{
				return OpenGenericSearchWindow(del, true, true);
			}
			else
				return OpenGenericSearchWindow(del, true, true, title);
		}

		public Result SystemPopupSearch(EventDelegate onClosePopupDelegate)
		{
			m_ToWindow = false;
			return OpenGenericSearchWindow(onClosePopupDelegate, true, true);
		}

		public Result SystemPopupSearch(string moniker, string bind)
		{
			m_ToWindow = false;
			return this.SystemPopupSearch(moniker, bind, new EventDelegate(SystemPopupClosed));
		}

		public Result SystemPopupSearch(string moniker, string bind, EventDelegate onClosePopupDelegate)
		{
			m_ToWindow = false;
			return this.OpenGenericSearchWindow(onClosePopupDelegate, true, true, moniker, bind);
		}

		/// <summary>
		/// Close callback for the popups opened in this file. It expects a GridState as info[0] and
		/// optionally a column name as info[1]; anything else returns NoDataFound and changes
		/// nothing.
		/// </summary>
		public virtual Result SystemPopupClosed(params object[] info)
		{
			Result result = Result.NoDataFound;
			m_ToWindow = false;

			//need to set the value to the last used control
			if (info != null && info.Length > 0 && info[0] is GridState)
			{
				GridState state = info[0] as GridState;
				string columnName = null;
				if (info.Length > 1)
				{
					columnName = info[1] as string;
				}

				// Nothing is written when the grid has no selected key, for example when the popup
				// was closed without a choice.
				if (state.SelectedKey != null)
				{
					//get the matching value from the column name
					if (columnName != null	//user wants to override the key column
						&& state.SelectedRows.Count > 0 && state.Columns[columnName] != null)
					{
						// Finds the position of the named column by comparing column objects,
						// because the selected row's cells are read by index. With columns Key,
						// Name, City and columnName "City", i ends at 2.
						int i = 0;
						for (i = 0; i < state.Columns.Count; i++)
						{
							if (state.Columns[i] == state.Columns[columnName])
								break;
						}

						// The value comes from the first selected row only, even when several rows
						// are selected.
						result = SetControlValue(VContext.SourceID, Core.Converter.CastToString(state.SelectedRows[0].Cells[i].Value));
					}
					else  //return the key as entered
					{
						result = SetControlValue(VContext.SourceID, Converter.CastToString(state.SelectedKey));
					}

					// Focus goes back to the source control only after its value was set
					// successfully.
					if (result.IsSuccess && !result.IsNoDataFound)
					{

						result = Page.AddCommand(new CmdSetFocus(VContext.SourceID));
					}
				}

			}


			return result;
		}

		#region Search methods

		protected Result OpenGenericSearchWindow(EventDelegate @event, bool modal, bool initialSearch, string moniker, string bind)
		{
			// Arguments are passed positionally as InitView arguments of the search applet, so
			// their order and types decide what it receives; the overloads here differ only in
			// which values they pass.
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, modal, initialSearch, moniker, bind);
		}

		protected Result OpenGenericSearchWindow(EventDelegate @event, bool modal, bool initialSearch, string moniker, string bind, string title)
		{
			// Titled variants put the title first and go through CallEventProc with the current
			// data, source id and page instead of CallChildApplet; the string passed by ref is
			// discarded.
			object[] vals = new object[] { title, modal, initialSearch, moniker, bind };

			string test = null;
			return CallEventProc(ref test, "Welririx.Search.SearchApplet", VisualApplet.InitViewMethodName, this.VContext.Data, this.VContext.SourceID, this.VContext.Page,
								 @event, true, vals);
		}

		/// <summary>
		/// The SetGenericSearchViewPage overloads pass no modal flag, only the initial-search flag
		/// and the optional values.
		/// </summary>
		protected Result SetGenericSearchViewPage(EventDelegate @event, bool initialSearch, string moniker, string bind)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, initialSearch, moniker, bind);
		}

		protected Result OpenGenericSearchWindow(EventDelegate @event, bool modal, bool initialSearch)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, modal, initialSearch);
		}

		protected Result OpenGenericSearchWindow(EventDelegate @event, bool modal, bool initialSearch, string title)
		{
			object[] vals = new object[] { title, modal, initialSearch };

			string test = null;
			return CallEventProc(ref test, "Welririx.Search.SearchApplet", VisualApplet.InitViewMethodName, this.VContext.Data, this.VContext.SourceID, this.VContext.Page,
								 @event, true, vals);
		}

		protected Result SetGenericSearchViewPage(EventDelegate @event, bool initialSearch)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, initialSearch);
		}

		protected Result OpenGenericSearchWindow(EventDelegate @event, bool modal, bool initialSearch, DataTable dt)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, modal, initialSearch, dt);
		}

		protected Result OpenGenericSearchWindow(EventDelegate @event, bool modal, bool initialSearch, DataTablePager dt)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, modal, initialSearch, dt);
		}

		protected Result OpenGenericSearchWindow(EventDelegate @event, bool modal, bool initialSearch, DataTable dt, string title)
		{
			return OpenGenericSearchWindowWithObject(@event, modal, initialSearch, dt, title);
		}

		protected Result OpenGenericSearchWindow(EventDelegate @event, bool modal, bool initialSearch, DataTablePager dt, string title)
		{
			return OpenGenericSearchWindowWithObject(@event, modal, initialSearch, dt, title);
		}
		/// <summary>
		/// Shared by the DataTable and DataTablePager titled overloads; the source is passed as
		/// object, so the search applet receives whichever type the caller used.
		/// </summary>
		private Result OpenGenericSearchWindowWithObject(EventDelegate @event, bool modal, bool initialSearch, object dt, string title)
		{
			object[] vals = new object[] { title, modal, initialSearch, dt};

			string test = null;
			return CallEventProc(ref test, "Welririx.Search.SearchApplet", VisualApplet.InitViewMethodName, this.VContext.Data, this.VContext.SourceID, this.VContext.Page, 
								 @event, true, vals);
		}

		protected Result SetGenericSearchViewPage(EventDelegate @event, bool initialSearch, DataTable dt)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, initialSearch, dt);
		}

		protected Result SetGenericSearchViewPage(EventDelegate @event, bool initialSearch, DataTablePager dt)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, initialSearch, dt);
		}
		#endregion

		#region Old Search methods
		/// <summary>
		/// The custom search overloads add a control path after the two flags and then optional
		/// expiry settings, data source and operative collection, in the order listed.
		/// </summary>
		protected Result OpenCustomSearchWindow(EventDelegate @event, bool modal, bool initialSearch, string ctrl, bool multiSelectOption, bool includeExpired, string expireFamily, string expireColumn)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, modal, initialSearch, ctrl, multiSelectOption, includeExpired, expireFamily, expireColumn);
		}

		protected Result OpenCustomSearchWindow(EventDelegate @event, bool modal, bool initialSearch, string ctrl)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, modal, initialSearch, ctrl);
		}

		protected Result OpenCustomSearchWindow(EventDelegate @event, bool modal, bool initialSearch, string ctrl, bool includeExpired, string expireFamily, string expireColumn)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, modal, initialSearch, ctrl, includeExpired, expireFamily, expireColumn);
		}

		protected Result OpenCustomSearchWindow(EventDelegate @event, bool modal, bool initialSearch, string ctrl, bool includeExpired, string expireFamily, string expireColumn, DBOperativeCollection ops)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, modal, initialSearch, ctrl, includeExpired, expireFamily, expireColumn, ops);
		}

		protected Result SetCustomSearchViewPage(EventDelegate @event, bool initialSearch, string ctrl)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, initialSearch, ctrl);
		}

		protected Result OpenCustomSearchWindow(EventDelegate @event, bool modal, bool initialSearch, string ctrl, DataTable dt)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, modal, initialSearch, ctrl, dt);
		}

		protected Result OpenCustomSearchWindow(EventDelegate @event, bool modal, bool initialSearch, string ctrl, DataTablePager dt)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, modal, initialSearch, ctrl, dt);
		}

		protected Result SetCustomSearchViewPage(EventDelegate @event, bool initialSearch, string ctrl, DataTable dt)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, initialSearch, ctrl, dt);
		}

		protected Result SetCustomSearchViewPage(EventDelegate @event, bool initialSearch, string ctrl, DataTablePager dt)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, initialSearch, ctrl, dt);
		}

		protected Result OpenCustomSearchWindow(EventDelegate @event, bool modal, bool initialSearch, string ctrl, DBOperativeCollection ops)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, modal, initialSearch, ctrl, ops);
		}

		protected Result SetCustomSearchViewPage(EventDelegate @event, bool initialSearch, string ctrl, DBOperativeCollection ops)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, initialSearch, ctrl, ops);
		}

		protected Result OpenCustomSearchWindow(EventDelegate @event, bool modal, bool initialSearch, string ctrl, DataTable dt, DBOperativeCollection ops)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, modal, initialSearch, ctrl, dt, ops);
		}

		protected Result OpenCustomSearchWindow(EventDelegate @event, bool modal, bool initialSearch, string ctrl, DataTablePager dt, DBOperativeCollection ops)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, modal, initialSearch, ctrl, dt, ops);
		}

		protected Result SetCustomSearchViewPage(EventDelegate @event, bool initialSearch, string ctrl, DataTable dt, DBOperativeCollection ops)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, initialSearch, ctrl, dt, ops);
		}

		protected Result SetCustomSearchViewPage(EventDelegate @event, bool initialSearch, string ctrl, DataTablePager dt, DBOperativeCollection ops)
		{
			return CallChildApplet("Welririx.Search.SearchApplet",
				@event, initialSearch, ctrl, dt, ops);
		}

		public Result OpenAgencyPopupSearch(string type)
		{
			// Delegates with typeFlag -1; only the ASSET lookup passes the flag on.
			return OpenAgencyPopupSearch(type, -1);
		}

		public Result OpenAgencyPopupSearch(string type, int typeFlag)
		{
			Result r = Result.Success;

			// The type is required; unknown types throw InvalidOperationException in the default
			// case below.
			if (type == null)
				throw new MissingFieldException("Search type must be given for custom search method");

			// The current value of the source control seeds each lookup, such as the address key
			// or the contact key.
			object val = this.GetControlValue(VContext.SourceID);

			// The type is upper-cased, so "address" and "Address" choose the same case.
			switch (type.ToUpper())
			{
				case "ADDRESS":
				{
					VisualContext addrcontext = new VisualContext(VContext.SourceID, this.Page, null, null, "Welririx.Property.AddressFullApplet", VContext.Data);

					VisualApplet addressApplet = null;
					// The address applet is only instantiated to read its PagePath and
					// AddressPopupOnlyPage, which form the control path of the custom search.
					r = GetAppletInstance(out addressApplet, addrcontext);
					if (!r.IsSuccess)
						break;

					string strAddressKey = null;
					if (val != null)
						strAddressKey = val.ToString();

					string maddrKey = strAddressKey;
					DBOperativeCollection ops = new DBOperativeCollection();
					// A filter on Address.AddressKey is added only when the control holds a key;
					// otherwise the search opens without it.
					if (!string.IsNullOrEmpty(maddrKey))
						ops.Add(new IDOperativeByCommonID("Property", "Address.AddressKey", maddrKey));
					// AddressPopupOnlyPage is read through reflection, so the address applet type
					// must expose that property or this line throws.
					string ctrl = addressApplet.PagePath + "/" + addressApplet.GetType().GetProperty("AddressPopupOnlyPage").GetValue(addressApplet, null);
					r = OpenCustomSearchWindow(new EventDelegate(SystemPopupClosed), true, true, ctrl, ops);
				}
				break;
				case "CONTACT":
				case "LICENSED":
				{
					// CONTACT and LICENSED share one lookup; the flag tells the lookup applet
					// which of the two was asked for.
					bool lic = type.ToUpper() == "LICENSED";

					IContact obj = (IContact)Core.ServerApplication.NewComponent("Welririx.Resources.Contact", base.CurrentUser);
					// A contact is loaded only when the control value is boxed as an int;
					// otherwise the lookup gets the key of a contact that was never loaded.
					if (val != null && val is int)
					{
						obj.ContactKey = (int)val;
						r = obj.LoadByKey();
					}

					// A failed LoadByKey stops the lookup and its result is returned.
					if (r.IsSuccess)
						r = CallChildApplet("Welririx.Resources.ContactLookUpApplet", new EventDelegate(SystemPopupClosed), obj.ContactKey, lic);
				}
				break;

				case "ASSET":

					// The asset type defaults to 1 when there is no source control or it has no
					// value; a value that is not a whole number makes int.Parse throw.
					int assetTypeKey = 1;
					if (!string.IsNullOrEmpty(VContext.SourceID) && GetControlValue(VContext.SourceID) != null)
						assetTypeKey = int.Parse(GetControlValue(VContext.SourceID).ToString());

					r = CallChildApplet("Welririx.AssetManagement.AssetControlLookupApplet", new EventDelegate(SystemPopupClosed), assetTypeKey, typeFlag);

					break;
				case "CONTRACTOR":
					r = CallChildApplet("Welririx.Resources.ContractorLookupApplet", new EventDelegate(SystemPopupClosed), val);
					break;
				case "BUDGET":
					r = CallChildApplet("Welririx.Resources.BudgetNumberPopupApplet", new EventDelegate(SystemPopupClosed), val, true);
					break;
				default:
					throw new System.InvalidOperationException("Type " + type + " is not a valid search option");
			}
			return r;
		}

		public Result OpenAgencyPopupSearch(string type, string typeFlag)
		{
			Result r = Result.Success;

			// An empty flag maps to -1, the same value the one-argument overload uses.
			int intFlag = -1;
			if (!string.IsNullOrEmpty(typeFlag))
			{
				intFlag = Converter.CastToInt(typeFlag);
			}

			// A converted value of 0 is rejected with an exception, so 0 can never reach the ASSET
			// lookup through this overload.
			if (intFlag == 0)
			{
				throw new System.InvalidOperationException(typeFlag + " is not a valid parameter");
			}

			r += OpenAgencyPopupSearch(type, intFlag);

			return r;
		}

		#endregion
		#region default rules
		/// <summary>
		/// Home, Close and Cancel have working defaults; Close and Cancel both just close the
		/// current view.
		/// </summary>
		public virtual Result DefaultHomeRule()
		{
			return this.ReturnToHomePage();
		}

		public virtual Result DefaultCloseRule()
		{
			return this.CloseView();
		}

		public virtual Result DefaultCancelRule()
		{
			return this.CloseView();
		}

		public virtual Result DefaultActionRule()
		{
			// Rules without a sensible default return an Error result with their own code (30143
			// to 30154) naming the moniker, so a missing override shows up as an error and not as
			// a silent no-op.
			return new Result(30143, ResultSeverity.Error, String.Format("No Action rule has been defined for {0}.  This is ususally caused failing to override DefaultActionRule.", Context.Moniker.MonikerName));
		}

		public virtual Result DefaultFinishRule()
		{
			return new Result(30144, ResultSeverity.Error, String.Format("No Finish rule has been defined for {0}.  This is ususally caused failing to override DefaultFinishRule.", Context.Moniker.MonikerName));
		}

		public virtual Result DefaultClearRule()
		{
			// Clear queues a page command that resets page values; the page applies it, not this
			// method.
			return Page.AddCommand(CmdResetPageValues.Clear);
		}

		public virtual Result DefaultLoadRule()
		{
			return new Result(30146, ResultSeverity.Error, String.Format("No Load rule has been defined for {0}.  This is ususally caused failing to override DefaultLoadRule.", Context.Moniker.MonikerName));
		}

		public virtual Result DefaultNextRule()
		{
			return new Result(30147, ResultSeverity.Error, String.Format("No Next rule has been defined for {0}.  This is ususally caused failing to override DefaultNextRule.", Context.Moniker.MonikerName));
		}

		public virtual Result DefaultOKRule()
		{
			return new Result(30148, ResultSeverity.Error, String.Format("No OK rule has been defined for {0}.  This is ususally caused failing to override DefaultOKRule.", Context.Moniker.MonikerName));
		}

		public virtual Result DefaultPreviousRule()
		{
			return new Result(30149, ResultSeverity.Error, String.Format("No Previous rule has been defined for {0}.  This is ususally caused failing to override DefaultPreviousRule.", Context.Moniker.MonikerName));
		}

		public virtual Result DefaultSearchRule()
		{
			return new Result(30150, ResultSeverity.Error, String.Format("No Search rule has been defined for {0}.  This is ususally caused failing to override DefaultSearchRule.", Context.Moniker.MonikerName));
		}

		public virtual Result DefaultSelectRule()
		{
			return new Result(30151, ResultSeverity.Error, String.Format("No Select rule has been defined for {0}.  This is ususally caused failing to override DefaultSelectRule.", Context.Moniker.MonikerName));
		}

		/// <summary>
		/// When a knowledge base URL is configured, the first value's text is appended to it
		/// verbatim and the result is opened in a non-Welririx window with the configured size;
		/// otherwise the built-in knowledge base search applet is opened.
		/// </summary>
		public Result DefaultKnowledgeBaseRule(object[] vals)
		{
			Result r = Result.Success;
			KnowledgeBaseElement el = ServerApplication.SysConfig.Config.KnowledgeBase;
			if ((el != null) && (!String.IsNullOrWhiteSpace(el.URL)))
			{
				string url = el.URL;
				if ((vals != null) && (vals.Length > 0) && (!String.IsNullOrWhiteSpace(vals[0].ToString())))
				{
					url = url + vals[0].ToString();
				}

				r += Page.AddCommand(new CmdOpenNonWelririxWindow(url, el.Width, el.Height, false));
			}
			else
			{
				r = CallChildApplet("Welririx.CRM.SearchKnowledgeBaseApplet");
			}
			return r;
		}

		public virtual Result DefaultSaveRule()
		{
			Result r = Result.Success;

			// Marks each child applet clean and saves its state settings. The loop stops at the
			// first child that fails to load or is missing, and that result is returned; children
			// after it are left as they were.
			foreach (VisualDelegate d in this.ChildDelegates)
			{
				VisualApplet vaChild = null;
				r = GetChildApplet(d.Moniker, out vaChild);
				if (!r.IsSuccess || vaChild == null) // failure or no child found
					break;
				vaChild.IsClean = true;
				vaChild.SaveStateSettings();
			}

			return r;
		}

		public virtual Result DefaultCompleteRule()
		{
			return new Result(30153, ResultSeverity.Error, String.Format("No Complete rule has been defined for {0}.  This is ususally caused failing to override DefaultCompleteRule.", Context.Moniker.MonikerName));
		}

		public virtual Result DefaultSkipRule()
		{
			return new Result(30154, ResultSeverity.Error, String.Format("No Skip rule has been defined for {0}.  This is ususally caused failing to override DefaultSkipRule.", Context.Moniker.MonikerName));
		}

		public Result DefaultLogOffRule()
		{
			Result r = Result.Success;

			// Without a current user there is nothing to log out; Success is returned and the
			// session is left alone.
			if (this.CurrentUser == null)
				return r;
			HttpSessionState session = HttpContext.Current.Session;

			// The user is reloaded before logout; a failed load skips Logout but the session is
			// still abandoned below.
			r = this.CurrentUser.Load();

			if (r.IsSuccess)
				r = this.CurrentUser.Logout(WindowsIdentity.GetCurrent(), session.SessionID, true);

			// The session is abandoned whether or not logout succeeded, so a failed logout still
			// ends the session.
			session.Abandon();

			// The login applet is opened only after a successful logout and only when there is a
			// page to show it in.
			if (r.IsSuccess && Page != null)
				r = CallChildApplet("Welririx.Login.LoginApplet");

			return r;
		}

		public virtual Result DefaultPrintRule(string sPageName)
		{
			string moniker = Context.Moniker.MonikerName;
			PageConfigElement pElement = null;
			// The report settings for this moniker and page decide whether printing runs a
			// configured report or prints the current view.
			pElement = Core.ServerApplication.ReportsConfig.Config.GetPage(moniker, sPageName);

			ReportConfigElement defaultReportCfgElem = null;
			if (pElement != null)
			{
				// Only the first report flagged IsDefaultPrint is considered, even if several are
				// flagged.
				foreach (ReportConfigElement reportCfgElem in pElement.Reports)
				{
					if (reportCfgElem.IsDefaultPrint)
					{
						defaultReportCfgElem = reportCfgElem;
						break;
					}
				}

				if (defaultReportCfgElem != null)
				{
					Type compType;
					string itemName;
					ServerApplication.ContentConfig.GetPrimaryComponent(moniker, sPageName, out compType, out itemName);

					Welririx.Core.Business.IComponent comp = this.CompList.GetByID(itemName);

					// The default report can still be dropped when its Include check, run against
					// the page's primary component and the current user, declines it.
					if (!defaultReportCfgElem.Include(this.CompList, comp, this.CurrentUser))
					{
						defaultReportCfgElem = null;
					}
				}
			}

			if (defaultReportCfgElem == null)
			{
				// Without a usable default report the browser is told to print the view as shown.
				return Page.AddCommand(new CmdPrintView());

			}
			else
			{
				// The report is run by an id of the form page:report, for example "Main:42" for
				// report 42 on page Main.
				return OnReport(String.Format("{0}:{1}", sPageName, defaultReportCfgElem.ReportId));
			}
		}

		public virtual Result DefaultPrintRule()
		{
			// Uses the name of the current page, so overrides of the page-name overload also apply
			// here.
			return DefaultPrintRule(this.GetPageName());
		}

		public virtual Result InsertColumns(Grid grid, int index, string mode)
		{
			// The base version only removes the column at index and ignores mode; derived applets
			// override it to put their own columns in.
			grid.Columns.RemoveAt(index);
			return Result.Success;
		}
		public virtual Result DefaultUpdateRule()
		{
			// Update has no base behavior and reports success.
			return Result.Success;
		}
		#endregion
	}
}
