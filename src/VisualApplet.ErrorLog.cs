/*
 * Builds error reports for an applet and handles a few session, control-lookup and preference
 * tasks. SaveXMLErrorMessage picks a time-stamped, randomly suffixed file under the application's
 * Log folder and calls SaveXMLErrorFile, which writes one ERROR XML document holding the
 * description, client data, the result chain, the exception chain and a dump of every session
 * value. Only when that write succeeds is a CmdShowErrorMessage pointing at the file queued on the
 * page. Session values are serialized by SaveErrorObject, which dispatches on runtime type and
 * recurses under a depth cap, and the control tree is walked by SaveErrorRenderTreeChild. The
 * static helpers keep no state of their own and only append to the XmlDocument they are given.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.Logging;
using Welririx.Core.Prefs;
using Welririx.Core.Security;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Page = System.Web.UI.Page;

namespace Welririx.UI.Web
{
	public abstract partial class VisualApplet : Applet, IBusinessObjectPages
	{
		/// <summary>
		/// Clears a reserved value under both its plain key and the key produced by MakeIDString,
		/// so neither form is left behind. With no session, nothing is removed and a warning is
		/// logged.
		/// </summary>
		protected internal override void ClearReservedStateValue(string id)
		{
			if (Session != null)
			{
				Session.Remove(id);
				Session.Remove(MakeIDString(id));
			}
			else
				ServerApplication.LogEntry("VisualApplet.ClearVAStateValue", ResultSeverity.Warning, 0, "Session is NULL");
		}

		protected Result SetDatabaseSessionValue(string key, object value, bool appletScope)
		{
			return null;
		}
		protected object GetDatabaseSessionValue(string key, bool appletScope)
		{
			return null;
		}


		/// <summary>
		/// Used when searching for a control recursively
		/// </summary>
		public static object FindControlChild(Control parent, string id)
		{
			object ret = null;
			object rc;
			if (parent != null)
			{
				if (parent is TabPane)
				{
					foreach (TabPage page in ((TabPane)parent).Pages)
					{
						if (page.Content != null)
						{
							rc = FindControlChild(page.Content, id);
							if (rc != null)
							{
								ret = rc;
								break;
							}
						}
					}
				}
				else
				{
					foreach (Control child in parent.Controls)
					{
						if (child.ID == id || child.ClientID == id || child.UniqueID == id)
						{
							ret = child;
							break;
						}
						else
							if ((rc = FindControlChild(child, id)) != null)
							{
								ret = rc;
								break;
							}
					}
				}
			}
			return ret;
		}

		protected Control GetByID(string id)
		{
			// Returns null when FindControl finds nothing or finds an object that is not a
			// Control.
			return FindControl(id) as Control;
		}

		/// <summary>
		/// Registers each component under the part of its key after the first colon; for example
		/// "grid:Orders" gives "Orders", and a key with no colon is used whole, because IndexOf
		/// returns -1 and -1 + 1 is 0. It stops at the first failed registration and returns that
		/// result; otherwise it returns the last result. A null or empty list returns NoDataFound.
		/// </summary>
		private Result RegisterComponentMonikers()
		{
			Result res = Result.NoDataFound;
			if (CompList != null)
			{
				System.Collections.IDictionaryEnumerator i = CompList.GetEnumerator() as System.Collections.IDictionaryEnumerator;
				if (i != null)
				{
					while (i.MoveNext())
					{
						res = VContext.Page.RegisterComponentMoniker(((string)i.Key).Substring(((string)i.Key).IndexOf(':') + 1), ((IComponent)i.Value).MonikerName);
						if (res.HasFailed)
							break;
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Returns a BusObjPageCollection for this applet if the page requests one OR null
		/// if no collection is returned or the page does not implement this interface.
		/// </summary>
		public virtual Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
		{
			// Default supplies no collection and still reports success; overriding applets provide
			// one.
			BusObjColl = null;
			return Result.Success;
		}


		/// <summary>
		/// Retrieves a BusObjPageCollection from the PageContent catalog table
		/// </summary>
		public virtual Result GetContentLayoutColl(out BusObjPageCollection busObjColl)
		{
			return PageUtils.LoadPageContentForApplet(Context.Moniker.MonikerName, out busObjColl);
		}

		/// <summary>
		/// Only when the applet's own preference service reports NoDataFound is the same control
		/// name cleared in each child delegate's service. The children's results are not checked.
		/// </summary>
		public void ClearPreference(string controlName)
		{
			Result rslt = Result.Success;
			ControlPreferenceService preferenceService = (ControlPreferenceService)PreferenceService;
			rslt = preferenceService.ClearPreference(controlName);
			if (rslt.IsNoDataFound)
			{
				if (GetChildDelegates() != null && GetChildDelegates().Count > 0)
				{
					ControlPreferenceService childPrefService = null;
					foreach (VisualDelegate child in GetChildDelegates())
					{
						childPrefService = new ControlPreferenceService(child.Moniker);
						childPrefService.ClearPreference(controlName);
					}
				}
			}

		}
		public Result ClearAllPreference()
		{
			ControlPreferenceService preferenceService = (ControlPreferenceService)PreferenceService;
			return preferenceService.ClearAllPreference();
		}
		public void ProcessPreferences(string preferences)
		{
			ControlPreferenceService preferenceService = (ControlPreferenceService)PreferenceService;
			// PreferencesPageName is null unless a subclass overrides it.
			preferenceService.ProcessPreferences(preferences, PreferencesPageName);
			
		}
		/// <summary>
		/// Saves a single preference. This may be a preference from any scope
		/// Use with caution and be sure to include the scope parameter
		/// </summary>
		public void SaveSinglePreference(string name, string scope, string value, string valueType)
		{

			// The value arrives as text and is converted to the named type; for example "5" with
			// "System.Int32" stores the int 5. A type name that Type.GetType cannot resolve gives
			// null, and ChangeType then throws.
			IAccessUser user = UserSecurityService.CurrentUser;
			
			// The value is stored under a three-part key path ending in the scope and name, and
			// the whole preference object is saved at once.
			object val = Convert.ChangeType(value, Type.GetType(valueType));
			((ObjectPreferences)user.Preferences).Set(val, new string[] { "Welririx8", scope, name });
			((ObjectPreferences)user.Preferences).Save();
		}

		protected virtual string PreferencesPageName { get { return null; } }
		public Result FinishProcessingEvent()
		{
			// Resets the view method so that no view action is pending after the event; it always
			// returns success.
			this.ViewMethod = AppletViewMethod.None;
			return Result.Success;
		}
	
		/// <summary>
		/// Text is JavaScript-escaped because it is sent to the client inside a command. If queuing
		/// the command fails, the original error is kept by writing it to the server log together
		/// with the failure description.
		/// </summary>
		private static void OpenErrorBox(string title, string msg, string detail, IWelririxPage page)
		{
			Result rslt = page.AddCommand(new CmdShowErrorMessage(JSUtils.EscapeString(title), JSUtils.EscapeString(msg), JSUtils.EscapeString(detail), page));
			if (rslt.HasFailed)
			{
				string message = String.Format("Error attempting to report error ({0}).  The original error is:{1}({2}){3}", rslt.Description, title, msg, detail);
				ServerApplication.LogEntry("VisualApplet.OpenErrorBox", String.Empty, rslt.Severity, rslt.Code, message);
			}
		}

		/// <summary>
		/// Same as the overload above, but the command also carries the log file location. Path and
		/// file are passed unescaped.
		/// </summary>
		private static void OpenErrorBox(string path, string file, string title, string msg, string detail, IWelririxPage page)
		{

			Result rslt = page.AddCommand(new CmdShowErrorMessage(null, path, file, JSUtils.EscapeString(title), JSUtils.EscapeString(msg), JSUtils.EscapeString(detail), page));
			if (rslt.HasFailed)
			{
				string message = String.Format("Error attempting to report error ({0}).  The original error is:{1}({2}){3}", rslt.Description, title, msg, detail);
				ServerApplication.LogEntry("VisualApplet.OpenErrorBox", String.Empty, rslt.Severity, rslt.Code, message);
			}
		}


		/// <summary>
		/// Writes three table rows: an empty spacer row, then a row for the title, then a row for
		/// the message. Both are written raw with no HTML encoding.
		/// </summary>
		private static void SaveMessageItem(HtmlTextWriter html, string title, string msg)
		{
			html.WriteFullBeginTag("TR");
			html.WriteFullBeginTag("TD");
			html.Write("&nbsp;");
			html.WriteEndTag("TD");
			html.WriteEndTag("TR");
			html.WriteFullBeginTag("TR");
			html.WriteFullBeginTag("TD");
			html.Write(title);
			html.WriteEndTag("TD");
			html.WriteEndTag("TR");
			html.WriteFullBeginTag("TR");
			html.WriteFullBeginTag("TD");
			html.Write(msg);
			html.WriteEndTag("TD");
			html.WriteEndTag("TR");
		}

		/// <summary>
		/// The value goes through XmlUtils.XmlEscapeString before it is assigned.
		/// </summary>
		private static void SaveErrorAttribute(System.Xml.XmlElement dest, System.Xml.XmlDocument doc, string name, string val)
		{
			System.Xml.XmlAttribute item = doc.CreateAttribute(name);
			item.Value = XmlUtils.XmlEscapeString(val);
			dest.Attributes.Append(item);
		}
		/// <summary>
		/// Wraps a text block as a child element whose content is held in a value attribute rather
		/// than as inner text.
		/// </summary>
		private static void SaveErrorHTML(System.Xml.XmlElement parent, System.Xml.XmlDocument doc, string name, string val)
		{
			System.Xml.XmlElement child = doc.CreateElement(name);
			SaveErrorAttribute(child, doc, "value", val);
			parent.AppendChild(child);
		}
		/// <summary>
		/// Writes only the keys of the component list, not the components themselves, so it never
		/// recurses and does not count toward the depth limit.
		/// </summary>
		private static void SaveErrorComponentList(System.Xml.XmlElement dest, System.Xml.XmlDocument doc, ComponentList val)
		{
			SaveErrorAttribute(dest, doc, "type", "ComponentList");
			IDictionaryEnumerator keys = (IDictionaryEnumerator)val.GetEnumerator();
			while (keys.MoveNext())
			{
				System.Xml.XmlElement item = doc.CreateElement("ATOM");
				SaveErrorAttribute(item, doc, "key", keys.Key.ToString());
				dest.AppendChild(item);
			}
		}
		/// <summary>
		/// Each delegate becomes a DELEGATE element with its four identifying fields. Like
		/// ComponentList, this does not pass through SaveErrorObject or its depth check.
		/// </summary>
		private static void SaveErrorVisualDelegateCollection(System.Xml.XmlElement dest, System.Xml.XmlDocument doc, VisualDelegateCollection val)
		{
			SaveErrorAttribute(dest, doc, "type", "VisualDelegateCollection");
			foreach (VisualDelegate child in val)
			{
				System.Xml.XmlElement item = doc.CreateElement("DELEGATE");
				SaveErrorVisualDelegate(item, doc, child);
				dest.AppendChild(item);
			}
		}
		/// <summary>
		/// Each entry becomes an ATOM holding its key, with the value serialized recursively at the
		/// depth passed in, which the caller has already raised by one.
		/// </summary>
		private static void SaveErrorHashtable(System.Xml.XmlElement dest, System.Xml.XmlDocument doc, Hashtable val, int depth, int maxDepth)
		{
			SaveErrorAttribute(dest, doc, "type", "Hashtable");
			IDictionaryEnumerator keys = val.GetEnumerator();
			while (keys.MoveNext())
			{
				System.Xml.XmlElement item = doc.CreateElement("ATOM");
				SaveErrorAttribute(item, doc, "key", keys.Key.ToString());
				SaveErrorObject(item, doc, keys.Value, depth, maxDepth);
				dest.AppendChild(item);
			}
		}
		private static void SaveErrorStringCollection(System.Xml.XmlElement dest, System.Xml.XmlDocument doc, StringCollection val)
		{
			SaveErrorAttribute(dest, doc, "type", "StringCollection");
			foreach (string child in val)
			{
				System.Xml.XmlElement item = doc.CreateElement("ATOM");
				SaveErrorAttribute(item, doc, "value", child);
				dest.AppendChild(item);
			}
		}
		/// <summary>
		/// Items are written in the stack's enumeration order, from the top of the stack down.
		/// </summary>
		private static void SaveErrorStack(System.Xml.XmlElement dest, System.Xml.XmlDocument doc, Stack val, int depth, int maxDepth)
		{
			SaveErrorAttribute(dest, doc, "type", "Stack");
			IEnumerator kids = val.GetEnumerator();
			while (kids.MoveNext())
			{
				System.Xml.XmlElement item = doc.CreateElement("ATOM");
				SaveErrorObject(item, doc, kids.Current, depth, maxDepth);
				dest.AppendChild(item);
			}
		}
		private static void SaveErrorVisualDelegate(System.Xml.XmlElement dest, System.Xml.XmlDocument doc, VisualDelegate val)
		{
			SaveErrorAttribute(dest, doc, "type", "VisualDelegate");

			SaveErrorAttribute(dest, doc, "apid", val.AppletID);
			SaveErrorAttribute(dest, doc, "bind", val.Bind);
			SaveErrorAttribute(dest, doc, "method", val.Method);
			SaveErrorAttribute(dest, doc, "moniker", val.Moniker);
		}
		/// <summary>
		/// The type attribute records the concrete runtime type, so the dump shows which collection
		/// class was enumerated.
		/// </summary>
		private static void SaveErrorEnumerable(System.Xml.XmlElement dest, System.Xml.XmlDocument doc, IEnumerable ie, int depth, int maxDepth)
		{
			SaveErrorAttribute(dest, doc, "type", ie.GetType().FullName);
			foreach (object child in ie)
			{
				System.Xml.XmlElement item = doc.CreateElement("ATOM");
				SaveErrorObject(item, doc, child, depth, maxDepth);
				dest.AppendChild(item);
			}
		}
        /// <summary>
        /// Writes only table names and row counts, never cell data. Anything that is not a DataSet
        /// or DataTable is cast to DataView, so callers must pass only these three types.
        /// </summary>
        private static void SaveErrorDataObjects(System.Xml.XmlElement dest, System.Xml.XmlDocument doc, object val)
        {
            if (val is DataSet)
            {
                SaveErrorAttribute(dest, doc, "type", typeof(DataSet).FullName);
                foreach (DataTable table in ((DataSet)val).Tables)
                {
                    System.Xml.XmlElement item = doc.CreateElement("TABLE");
                    SaveErrorAttribute(item, doc, "name", table.TableName);
                    SaveErrorAttribute(item, doc, "rows", table.Rows.Count.ToString());
                    dest.AppendChild(item);
                }
                return;
            }
            else if (val is DataTable)
            {
                SaveErrorAttribute(dest, doc, "type", typeof(DataTable).FullName);
                SaveErrorAttribute(dest, doc, "rows", ((DataTable)val).Rows.Count.ToString());
                return;
            }
            else
            {
                SaveErrorAttribute(dest, doc, "type", typeof(DataView).FullName);
                SaveErrorAttribute(dest, doc, "rows", ((DataView)val).Count.ToString());
            }
        }

		private static void SaveErrorObject(System.Xml.XmlElement dest, System.Xml.XmlDocument doc, object val, int depth, int maxDepth)
		{
			// Limit the max depth of tree we are willing to serialize - we can't handle circular references and printing them all would be impossible
			// and produce an unwieldy amount of info.  Instead we cut off at a certain depth assuming that the deepest children aren't as interesting anyways.
			if (depth > maxDepth)
				return;

			// The order of the checks matters. String must come before IEnumerable, or each
			// character would become an ATOM. DataView and the pagers must come before
			// IEnumerable, or they would be enumerated row by row. Only Hashtable, Stack, IPager
			// and generic IEnumerable raise depth. For example, from the session dump (depth 0,
			// maxDepth 10), an eleventh level of nested Hashtables reaches depth 11 and is left as
			// an empty element.
			if (val == null)
				SaveErrorAttribute(dest, doc, "value", "NULL");
			else if (val is ComponentList)
				SaveErrorComponentList(dest, doc, val as ComponentList);
			else if (val is VisualDelegateCollection)
				SaveErrorVisualDelegateCollection(dest, doc, val as VisualDelegateCollection);
			else if (val is Hashtable)
				SaveErrorHashtable(dest, doc, val as Hashtable, depth + 1, maxDepth);
			else if (val is StringCollection)
				SaveErrorStringCollection(dest, doc, val as StringCollection);
			else if (val is Stack)
				SaveErrorStack(dest, doc, val as Stack, depth + 1, maxDepth);
			else if (val is VisualDelegate)
				SaveErrorVisualDelegate(dest, doc, val as VisualDelegate);
			// Treat the string as a primitive type so don't enumerate through the chars in it
			else if (val is string)
			{
				SaveErrorAttribute(dest, doc, "type", val.GetType().FullName);
				SaveErrorAttribute(dest, doc, "value", val.ToString());
			}
			// Store the row data for DataSet, DataTable, and DataView objects 
			else if (val is DataView || val is DataSet || val is DataTable)
				SaveErrorDataObjects(dest, doc, val);
			// Check if this is a pager object, and in that case disable auto paging so as not 
			// to get an error about the results changing, and also enumerate only through the 
			// data in the pager and not the pager metadata
			else if (val is DataViewPager || val is DataSetPager || val is DataTablePager)
			{
				// A pager dumps the data object it wraps instead of enumerating itself, so its
				// paging metadata is left out.
				if (val is DataViewPager)
					SaveErrorDataObjects(dest, doc, ((DataViewPager)val).View);
				if (val is DataSetPager)
					SaveErrorDataObjects(dest, doc, ((DataSetPager)val).DataSet);
				if (val is DataTablePager)
					SaveErrorDataObjects(dest, doc, ((DataTablePager)val).DataTable);
			}
			// Check for paged enumerations that don't have separate pagers - disable auto paging to 
			// avoid error about results changing, and only enumerate across the data
			else if (val is IPager)
			{
				IPager ie = val as IPager;
				// Auto paging is turned off only for the duration of the enumeration and turned
				// back on afterwards.
				ie.DisableAutoPage();
				SaveErrorEnumerable(dest, doc, ie, depth + 1, maxDepth);
				ie.EnableAutoPage();
			}
			// Output any other type of enumeratable object
			else if (val is IEnumerable)
				SaveErrorEnumerable(dest, doc, val as IEnumerable, depth + 1, maxDepth);
			else
			{
				// Fallback for all other types: the runtime type name and whatever ToString
				// returns.
				SaveErrorAttribute(dest, doc, "type", val.GetType().FullName);
				SaveErrorAttribute(dest, doc, "value", val.ToString());
			}
		}
		public static Result CallStatelessAppletMethod(IWelririxPage page, string moniker, string method, params object[] args)
		{
			string outMoniker = null;
			// No context data, source ID or output moniker is supplied; the moniker written back
			// by CallEventProc is discarded.
			return CallEventProc(ref outMoniker, moniker, method, null, null, page, null, false, args);
		}
		public static Result CallStatelessAppletMethod(VisualContext oVisualContext, string moniker, string method, params object[] args)
		{
			string outMoniker = null;
			// Unlike the page overload, this passes the context's data and source ID along with
			// its page.
			return CallEventProc(ref outMoniker, moniker, method, oVisualContext.Data, oVisualContext.SourceID, oVisualContext.Page, null, false, args);
		}

		protected string GetSessionDump()
		{
			// Clearing XmlResolver stops the document from resolving external resources.
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument(); doc.XmlResolver = null;
			System.Xml.XmlElement e = doc.CreateElement("DUMP");
			SaveSessionData(e, doc, VContext.Page);
			doc.AppendChild(e);
			return doc.OuterXml;
		}

		protected string GetRenderTreeDump()
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument(); doc.XmlResolver = null;
			System.Xml.XmlElement e = doc.CreateElement("DUMP");
			// Only the page's first HtmlForm is dumped; see SaveErrorRenderTree.
			SaveErrorRenderTree(e, doc, "PAGE", VContext.Page);
			doc.AppendChild(e);
			return doc.OuterXml;
		}

		/// <summary>
		/// Returns a per-session counter that goes up on each call. The first call stores 0 and
		/// returns "VID_0"; the next reads 0, stores 1 and returns "VID_1", and so on.
		/// </summary>
		public static string GetViewId(IWelririxPage page)
		{
			Page uiPage = (Page)page;
			string viewId = "VID_0";
			if (uiPage.Session["VIEW_ID_NUMBER"] != null)
			{
				int number = (int)uiPage.Session["VIEW_ID_NUMBER"];
				number++;
				viewId = "VID_" + number.ToString();
				uiPage.Session["VIEW_ID_NUMBER"] = number;
			}
			else
				uiPage.Session["VIEW_ID_NUMBER"] = 0;

			return viewId;
		}

		private static void SaveSessionData(System.Xml.XmlElement parent, System.Xml.XmlDocument doc, IWelririxPage page)
		{
			System.Xml.XmlElement session = doc.CreateElement("SESSION");
			System.Web.SessionState.HttpSessionState sess = ((System.Web.UI.Page)page).Session;
			// Each session key becomes an ITEM, and its value is serialized from depth 0 with a
			// cap of 10. A null key still gets an ITEM element, but no value is written for it.
			foreach (string child in sess.Keys)
			{
				System.Xml.XmlElement item = doc.CreateElement("ITEM");
				SaveErrorAttribute(item, doc, "name", child);
                if (child != null)
                    SaveErrorObject(item, doc, sess[child], 0, 10);
				session.AppendChild(item);
			}
			parent.AppendChild(session);
		}

		/// <summary>
		/// Inner exceptions are nested recursively as child EXCEPTION elements, so the whole chain
		/// appears outermost first. A ResultException also embeds its Result.
		/// </summary>
		private static void SaveErrorException(System.Xml.XmlElement parent, System.Xml.XmlDocument doc, Exception ex)
		{
			System.Xml.XmlElement item = doc.CreateElement("EXCEPTION");
			SaveErrorAttribute(item, doc, "type", ex.GetType().FullName);
			SaveErrorAttribute(item, doc, "source", ex.Source);
			SaveErrorAttribute(item, doc, "message", ex.Message);
			SaveErrorAttribute(item, doc, "stack", ex.StackTrace);
			if (ex is System.IO.FileNotFoundException)
				SaveErrorAttribute(item, doc, "file", ((System.IO.FileNotFoundException)ex).FileName);
			if (ex is ResultException)
				SaveErrorResult(item, doc, ((ResultException)ex).Result);
			if (ex.InnerException != null)
				SaveErrorException(item, doc, ex.InnerException);
			parent.AppendChild(item);
		}

		private static void SaveErrorResult(System.Xml.XmlElement parent, System.Xml.XmlDocument doc, Result res)
		{
			// Nothing is written when the enumerator yields no items. The first item is consumed
			// by that check, so only the items after it are written as nested RESULT elements; the
			// code, date, severity, description and exception come from res itself.
			IEnumerator i = res.GetEnumerator();

			if (i.MoveNext())
			{

				System.Xml.XmlElement item = doc.CreateElement("RESULT");
				SaveErrorAttribute(item, doc, "code", res.Code.ToString());
				SaveErrorAttribute(item, doc, "date", res.DateTime.ToString());
				SaveErrorAttribute(item, doc, "severity", res.Severity.ToString());
				SaveErrorAttribute(item, doc, "desc", res.Description);
				if (res.Exception != null)
					SaveErrorException(item, doc, res.Exception);

				while (i.MoveNext())
				{
					SaveErrorResult(item, doc, i.Current as Result);
				}
				parent.AppendChild(item);
			}
		}
		/// <summary>
		/// Element names are the control's type name in upper case. The extra attributes depend on
		/// an exact type match, so a subclass of EditBox, Grid and the like gets only ClientID and
		/// visibility. Every child is recursed into, whether visible or not.
		/// </summary>
		private static void SaveErrorRenderTreeChild(System.Xml.XmlElement parent, System.Xml.XmlDocument doc, Control ctrl)
		{
			foreach (Control child in ctrl.Controls)
			{
				Type childType = child.GetType();
				System.Xml.XmlElement childXML = doc.CreateElement(childType.Name.ToUpper());
				SaveErrorAttribute(childXML, doc, "ClientID", child.ClientID);
				if (child.Visible == false)
					SaveErrorAttribute(childXML, doc, "visible", "false");
				if (childType == typeof(EditBox))
				{
					EditBox eb = child as EditBox;
					childXML.InnerText = eb.Text;
					SaveErrorAttribute(childXML, doc, "label", eb.LabelText);
				}
				else if (childType == typeof(GroupBox))
				{
					GroupBox gb = child as GroupBox;
					SaveErrorAttribute(childXML, doc, "title", gb.GroupBoxTitle);
				}
				else if (childType == typeof(Grid))
				{
					Grid g = child as Grid;
					SaveErrorAttribute(childXML, doc, "title", g.Title);
				}
				else if (childType == typeof(GridColumn))
				{
					GridColumn gc = child as GridColumn;
					SaveErrorAttribute(childXML, doc, "title", gc.DisplayName);
					SaveErrorAttribute(childXML, doc, "type", gc.DataType.ToString());
					SaveErrorAttribute(childXML, doc, "format", gc.Format.ToString());
					// A column is marked primary when the parent grid's key column names either
					// its ID or its binding.
					if (gc.ParentGrid != null && (gc.ParentGrid.KeyColumn == gc.ID || gc.ParentGrid.KeyColumn == gc.Bind))
						SaveErrorAttribute(childXML, doc, "primary", "true");
				}
				else if (childType == typeof(Welririx.UI.Web.Controls.CheckBox))
				{
					Welririx.UI.Web.Controls.CheckBox cb = child as Welririx.UI.Web.Controls.CheckBox;
					childXML.InnerText = cb.Checked.ToString();
					SaveErrorAttribute(childXML, doc, "label", cb.Text);
				}
				else if (childType == typeof(UserControlContainer))
				{
					UserControlContainer usc = child as UserControlContainer;
					SaveErrorAttribute(childXML, doc, "apid", usc.AppletId);
					SaveErrorAttribute(childXML, doc, "monk", usc.AppletMoniker);
					SaveErrorAttribute(childXML, doc, "bind", usc.Bind);
					SaveErrorAttribute(childXML, doc, "src", usc.RemoteSource);
				}
				else if (childType == typeof(TabPage))
				{
					TabPage tp = child as TabPage;
					SaveErrorAttribute(childXML, doc, "title", tp.Title);
				}

				SaveErrorRenderTreeChild(childXML, doc, child);
				parent.AppendChild(childXML);
			}
		}
		private static void SaveErrorRenderTree(System.Xml.XmlElement parent, System.Xml.XmlDocument doc, string name, IWelririxPage page)
		{
			System.Xml.XmlElement renderRoot = doc.CreateElement(name);
			foreach (Control child in ((System.Web.UI.Page)page).Controls)
			{
				// Stops after the first HtmlForm; any later forms and all non-form controls at
				// page level are ignored.
				if (child is System.Web.UI.HtmlControls.HtmlForm)
				{
					System.Web.UI.HtmlControls.HtmlForm f = child as System.Web.UI.HtmlControls.HtmlForm;
					System.Xml.XmlElement render = doc.CreateElement("FORM");
					SaveErrorAttribute(render, doc, "apid", f.Attributes["apid"]);
					SaveErrorAttribute(render, doc, "monk", f.Attributes["monk"]);
					SaveErrorAttribute(render, doc, "vid", f.Attributes["vid"]);
					// The parent moniker, parent applet ID and parent method are written only when
					// the form carries a non-empty pmon attribute.
					if (f.Attributes["pmon"] != null && f.Attributes["pmon"].Length > 0)
					{
						SaveErrorAttribute(render, doc, "pmonk", f.Attributes["pmon"]);
						SaveErrorAttribute(render, doc, "papid", f.Attributes["paid"]);
						SaveErrorAttribute(render, doc, "pmthd", f.Attributes["pmtd"]);
					}
					SaveErrorRenderTreeChild(render, doc, f);
					renderRoot.AppendChild(render);
					break;
				}
			}
			parent.AppendChild(renderRoot);
		}

		/// <summary>
		/// Saves error message xml files to disk. Risks permissions based errors
		/// </summary>
		internal static Result SaveXMLErrorMessage(Result res, Exception ex, string cblock, string view, string title, string detail, string desc, IWelririxPage page, string announcement)
		{
			try
			{
				Result rslt = Result.Success;
				// The host address shown to the user replaces "localhost" with the server's
				// machine name, so the link names a real host.
				StringBuilder hostAddress = new StringBuilder("http://");
				HttpRequest Request = ((System.Web.UI.Page)page).Request;
				if (Request.Url.Host.ToLower() != "localhost")
				{
					hostAddress.Append(Request.Url.Host);
				}
				else
				{
					hostAddress.Append(System.Environment.MachineName);
				}

				StringBuilder temp = new StringBuilder(Request.ApplicationPath);
				temp.Append("/Log/");
				DateTime currDateTime = System.DateTime.Now;
				// The file name is the local time as four-digit year, month and day, a hyphen,
				// hour, minute, second and three-digit milliseconds, then 'e' and 32 random hex
				// characters. This gives two errors in the same millisecond different names.
				temp.AppendFormat("{0}{1}{2}-{3}{4}{5}{6}e{7}.XML",
					currDateTime.Year.ToString("d4"), currDateTime.Month.ToString("d2"), currDateTime.Day.ToString("d2"),
					currDateTime.Hour.ToString("d2"), currDateTime.Minute.ToString("d2"), currDateTime.Second.ToString("d2"), currDateTime.Millisecond.ToString("d3"),
					NewLogFileToken());
				string relativePath = temp.ToString();
				// The path relative to the application is mapped to a physical path for writing,
				// while the relative form is what the client command receives.
				string path = ((System.Web.UI.Page)page).Server.MapPath(relativePath);

				rslt = SaveXMLErrorFile(res, ex, path, cblock, view, title, detail, desc, page);
				if (rslt.IsSuccess)
				{
					// The command carries the title, description and detail unescaped, unlike
					// OpenErrorBox. The announcement is attached only when it is non-empty.
					CmdShowErrorMessage cmd = new CmdShowErrorMessage(null, hostAddress.ToString(), temp.ToString(), title, desc, detail, page);
					if (announcement != null && announcement.Length > 0)
					{
						cmd.Announcement = announcement;
					}
					rslt = page.AddCommand(cmd);
				}
				return rslt;
			}
			catch (DirectoryNotFoundException dnfex)
			{
				return new Result(30142L, ResultSeverity.Error, "Could not write error log file.  This is commonly caused by an applet running in a sub-directory that is marked as a standalone web application.  Only the root directory should be a web application in IIS.", dnfex);
			}
			catch (Exception ex2)
			{
				return new Result(30142L, ResultSeverity.Error, "Exception attempting to report error.", ex2);
			}
		}

		private static string NewLogFileToken()
		{
			// Sixteen random bytes are written as two lowercase hex digits each, giving a
			// 32-character token.
			byte[] bytes = new byte[16];
			using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
				rng.GetBytes(bytes);
			StringBuilder sb = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}

		private static Result SaveXMLErrorFile(Result res, Exception ex, string file, string cblock, string view, string title, string detail, string desc, IWelririxPage page)
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument(); doc.XmlResolver = null;

			// The declaration says UTF-16, which matches Encoding.Unicode used for the
			// StreamWriter below.
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-16", null));
			System.Xml.XmlElement error = doc.CreateElement("ERROR");
			SaveErrorAttribute(error, doc, "date", DateTime.Now.ToString());
			SaveErrorAttribute(error, doc, "title", title);
			// The version is taken from the assembly of the page's base type, not from the type of
			// the page itself.
			System.Reflection.AssemblyName uiName = page.GetType().BaseType.Assembly.GetName();
			SaveErrorAttribute(error, doc, "ver", uiName.Version.ToString(4));
			if (page != null && page.CurrentUser != null)
			{
				// Failures while reading user details are recorded in an inex attribute rather
				// than stopping the report.
				try
				{
					SaveErrorAttribute(error, doc, "user", page.CurrentUser.UserName);
					SaveErrorAttribute(error, doc, "provider", page.CurrentUser.UsersDefaultProvider.Name);
				}
				catch (Exception ex3)
				{
					SaveErrorAttribute(error, doc, "inex", "Inner exception thrown when attempting to write user information. Ex. " + ex3.ToString());
				}
				SaveErrorAttribute(error, doc, "server", ((System.Web.UI.Page)page).Server.MachineName);
				SaveErrorAttribute(error, doc, "ident", ((System.Web.UI.Page)page).User.Identity.Name);
			}

			System.Xml.XmlElement descElem = doc.CreateElement("DESC");
			descElem.InnerText = XmlUtils.XmlEscapeString(desc);
			error.AppendChild(descElem);

			if (view != null && view.Length > 0)
				SaveErrorHTML(error, doc, "VIEW", view);
			if (cblock != null && cblock.Length > 0)
				SaveErrorHTML(error, doc, "CBLOCK", cblock);
			if (detail != null && detail.Length > 0)
				SaveErrorHTML(error, doc, "SERVER", detail);
			if (page != null && page.ClientData != null && page.ClientData.Length > 0)
			{
				// Client data that looks like XML is parsed and has the first ITEM named
				// PasswordField removed before being stored. Data that is not XML is stored as a
				// value attribute.
				if (page.ClientData.StartsWith("<"))
				{
					System.Xml.XmlElement cdata = doc.CreateElement("CLIENT");
					System.Xml.XmlDocument doc2 = new System.Xml.XmlDocument();
					doc2.XmlResolver = null;
					doc2.LoadXml(page.ClientData);

					System.Xml.XmlNode passwordNode = doc2.SelectSingleNode("//ITEM[@name='PasswordField']");
					if (passwordNode != null)
					{
						passwordNode.ParentNode.RemoveChild(passwordNode);
						cdata.InnerXml = XmlUtils.XmlEscapeString(doc2.InnerXml);
					}
					else
						cdata.InnerXml = XmlUtils.XmlEscapeString(page.ClientData);

					error.AppendChild(cdata);
				}
				else
					SaveErrorHTML(error, doc, "CLIENT", page.ClientData);
			}
			if (res != null)
				SaveErrorResult(error, doc, res);
			if (ex != null)
				SaveErrorException(error, doc, ex);
			// The session dump always comes last in the ERROR element, after the result and
			// exception.
			SaveSessionData(error, doc, page);

			doc.AppendChild(error);
			// The result of EnsurePathExists is returned, and the file is written only when it
			// succeeds. The writer opens in append mode, so an existing file with the same name
			// would get a second document added to it.
			Result ret = ServerApplication.EnsurePathExists(file);
			if (ret.IsSuccess)
			{
				StreamWriter sw = new StreamWriter(file, true, System.Text.Encoding.Unicode);
				sw.Write(doc.OuterXml);
				sw.Close();
			}
			return ret;
		}
	}
}
