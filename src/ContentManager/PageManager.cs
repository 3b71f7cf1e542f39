/*
 * Turns page markup text into a tree of server controls, writes such a tree back to markup, and
 * applies XML change sets to it. LoadAS_X picks the file to read, which may be its ".temp" copy. A
 * hand-written scanner (GetNextTag, GetNextAttribute) feeds GenerateTags, which recursively
 * creates proxy or HTML controls, sets their attributes and attaches them. The scan cursor, root,
 * main form and navigation bar are kept in instance fields. ProcessXmlChanges edits the tree, Save
 * writes the markup and a ".changes" log, and the static helpers merge, discard or roll back the
 * ".temp", ".temp.changes" and ".backup" files.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Controls.ProxyControls;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.ContentManager;
using Control = System.Web.UI.Control;
using Page = System.Web.UI.Page;
using HtmlTitle = Welririx.UI.Web.Controls.ProxyControls.HtmlTitle;
using HtmlElement = Welririx.UI.Web.Controls.ProxyControls.HtmlElement;

namespace Welririx.UI.Web.ContentManager
{
	/// <summary>
	/// Holds the state of one loaded document. Save, ProcessXmlChanges and AddPageExtensionsToForm
	/// read m_Parent, m_FileSource, m_MainForm and m_ChangeLog, so LoadAS_X has to run on the same
	/// instance first.
	/// </summary>
	[Serializable()]
	public class PageManager
	{
		private const string m_PageManagerControlId = "PageManagerId_";
		
	    /// <summary>
	    /// Consulted when a closing tag arrives: if the tag name starts with the top entry, that
	    /// entry is popped and parsing of the current parent goes on instead of ending it.
	    /// </summary>
	    protected StringCollection m_TagStack = new StringCollection();
		/// <summary>
		/// Zero-based line of the scan cursor, advanced as newlines are consumed and reported only
		/// in error messages built by GetError and LoadAS_X.
		/// </summary>
		private int m_Line;
		private int m_Column;
		/// <summary>
		/// Index into m_PageSource of the next character GetNextTag will read; every scanner method
		/// advances it and LoadFromString resets it to 0.
		/// </summary>
		private int m_Position;
		private string m_PageSource;
		/// <summary>
		/// Full path actually read or written; ValidateFileName may point it at
		/// "&lt;original&gt;.temp", and the change log path is derived from it by appending
		/// ".changes".
		/// </summary>
		private string m_FileSource;
		/// <summary>
		/// Full path of the file named to LoadAS_X, never redirected to ".temp"; Save uses it to
		/// create the one-time ".backup" copy.
		/// </summary>
		private string m_OriginalFileSource;
		/// <summary>
		/// Root control of the parsed tree, set by LoadFromString; Save writes it out and
		/// GetControl searches below it.
		/// </summary>
		private System.Web.UI.Control m_Parent;
		/// <summary>
		/// Prefix put in front of every id attribute read from markup, for example decorator "P_"
		/// and id="Name" give "P_Name".
		/// </summary>
		private string m_ControlDecorator;
		/// <summary>
		/// In-memory change log whose root is CHANGES; reset on every load, replaced from disk by
		/// LoadChangeLog during Save.
		/// </summary>
		private System.Xml.XmlDocument m_ChangeLog;
		private System.Web.UI.Page m_Page;
		private string m_DocumentTitle;
		/// <summary>
		/// Set when a NavigationBar tag is parsed; LoadAS_X hands it to the NavBarHolder, and
		/// change processing never moves or reorders it.
		/// </summary>
		private NavigationBarProxy m_NavBar;
		/// <summary>
		/// Cleared once a navigation bar or an IWelririxControl has been created, after which a div
		/// can no longer be picked as the main form.
		/// </summary>
		private bool _canUseDivAsMainForm = true;

		/// <summary>
		/// Ranks the tags that can become the main form: body is 0, div 1, form 2. A candidate
		/// replaces the current main form only when its rank is equal or higher.
		/// </summary>
		private static ArrayList m_MainFormTags = new ArrayList(new string[] {"body", "div", "form"});
		
		private bool m_UseChangeLog = true;

		private BusObjPageItem m_BusObjItem;
		/// <summary>
		/// Container that receives controls whose change entry has no parent id and that hosts page
		/// extensions; when parsing finds no body, div or form, LoadFromString uses the root
		/// instead.
		/// </summary>
		private System.Web.UI.Control m_MainForm;
		/// <summary>
		/// Stored from LoadAS_X; not read elsewhere in this class.
		/// </summary>
		private string m_UserControlItemRootPath;
		/// <summary>
		/// Counter that makes the ids generated by ValidateElementId unique within one instance; it
		/// is not reset between loads.
		/// </summary>
		private int m_ControlIdentifierIndex;

		/// <summary>
		/// When true, ValidateFileName redirects reads and writes to the ".temp" copy, and
		/// sub-documents are told to do the same.
		/// </summary>
		private bool m_UseTemporaryChanges;
		/// <summary>
		/// Time of the last successful ProcessXmlChanges call; it is written as a UTC "time"
		/// attribute into change log entries and sub-document changes.
		/// </summary>
		private DateTime m_LatestChangesTime = Welririx.Core.ServerApplication.GetDateNow();
		/// <summary>
		/// The change element most recently applied by ProcessXmlChanges; Save appends only this
		/// element to the stored log.
		/// </summary>
		private XmlElement m_LatestChanges = null;

		/// <summary>
		/// Static, so the counter is shared by every PageManager in the process; it supplies ids
		/// for user control items whose own ID is empty.
		/// </summary>
		private static int m_UccCount = 0;

		public string OriginalFileSource
		{
			get { return m_OriginalFileSource; }
			set { m_OriginalFileSource = value; }
		}

		/// <summary>
		/// Filled from the text of a title tag while parsing, or set by the caller.
		/// </summary>
		public string DocumentTitle
		{
			get { return m_DocumentTitle; }
			set { m_DocumentTitle = value; }
		}

		/// <summary>
		/// When false, Save neither reads nor writes the ".changes" file, and UpdateChangeLog
		/// appends nothing.
		/// </summary>
		public bool UseChangeLog
		{
			get { return m_UseChangeLog; }
			set { m_UseChangeLog = value; }
		}

		/// <summary>
		/// Holds an empty CHANGES document after a load, and the stored log plus the latest change
		/// after a Save.
		/// </summary>
		public XmlDocument ChangeLog
		{
			get { return m_ChangeLog; }
		}

		/// <summary>
		/// Receives warnings and critical notices during parsing and merging; Initialize replaces a
		/// null handler with a DefaultMergeNotificationHandler.
		/// </summary>
		public IMergeNotificationHandler MergeNotificationHandler { get; protected set; }

		/// <summary>
		/// Every constructor goes through Initialize; overloads without a useTemporaryChanges
		/// argument turn temporary-change mode on.
		/// </summary>
		public PageManager() 
		{
			this.Initialize(null,null,null,true);
		}

		public PageManager(Page pg, bool useTemporaryChanges)
		{
			this.Initialize(null, pg, null, useTemporaryChanges);
		}

		public PageManager(Page pg, string decorator, bool useTemporaryChanges)
		{
			this.Initialize(null, pg, decorator, useTemporaryChanges);
		}

		public PageManager(IMergeNotificationHandler mergeNotificationHandler)
		{
			this.Initialize(mergeNotificationHandler, null, null, true);
		}

		public PageManager(IMergeNotificationHandler mergeNotificationHandler, Page pg, bool useTemporaryChanges)
		{
			this.Initialize(mergeNotificationHandler, pg, null, useTemporaryChanges);
		}

		public PageManager(IMergeNotificationHandler mergeNotificationHandler, Page pg, string decorator, bool useTemporaryChanges)
		{
			this.Initialize(mergeNotificationHandler, pg, decorator, useTemporaryChanges);
		}

		/// <summary>
		/// Stores the handler, page, id decorator and temporary-change flag; the page is used only
		/// to queue client script when a moved control has to be renamed.
		/// </summary>
		private void Initialize(IMergeNotificationHandler mergeNotificationHandler, Page pg, string decorator, bool useTemporaryChanges)
		{
			mergeNotificationHandler = mergeNotificationHandler ?? new DefaultMergeNotificationHandler();
			MergeNotificationHandler = mergeNotificationHandler;
			m_Page = pg;
			this.m_ControlDecorator = decorator;
			this.m_UseTemporaryChanges = useTemporaryChanges;
		}

		public Result LoadAS_X(Control parent, string file) 
		{
			return this.LoadAS_X(parent, file, null, null);
		}

		public Result LoadAS_X(Control parent, string file, BusObjPageItem busPageItem, string userControlRootPath)
		{
			return LoadAS_X(parent, null, file, busPageItem, userControlRootPath);
		}

		public Result LoadAS_X(Control parent, NavBarHolder navBarParent, string file)
		{
			return LoadAS_X(parent, navBarParent, file, null, null);
		}

		/// <summary>
		/// Resolves the file, reads all of its text and parses it into parent. It then passes any
		/// navigation bar found to navBarParent and returns the first blocking result. An empty
		/// file gives error 44001. Any exception becomes a Fatal 44024 naming the line and column
		/// the scanner had reached.
		/// </summary>
		public Result LoadAS_X(Control parent, NavBarHolder navBarParent, string file, BusObjPageItem busPageItem, string userControlRootPath)
		{
			Result result = Result.Success;
			StreamReader reader = null;
			try 
			{
				// Without a parent a new Page control from the controls library becomes the root,
				// so the parsed tree still has somewhere to live.
				if (parent == null) parent = new Welririx.UI.Web.Controls.Page();
				if (parent != null) 
				{
					// Recorded before validation so that a later Save can back up the original
					// even when reading is redirected to the ".temp" copy.
					m_OriginalFileSource = new FileInfo(file).FullName;
					result = ValidateFileName(file, false);
					if (result.IsSuccess)
					{
						// A null busPageItem leaves any previously stored item in place.
						if (busPageItem != null)
						{
							m_BusObjItem = busPageItem;
						}
						m_UserControlItemRootPath = userControlRootPath;
						// m_FileSource, not file, is opened, because ValidateFileName may have
						// switched it to the existing ".temp" copy.
						reader = File.OpenText(m_FileSource);
						string fileContents = reader.ReadToEnd();
						reader.Close();
						if (fileContents != null && fileContents.Length > 0) 
						{
							result = LoadFromString(parent, fileContents);
						}
						else 
						{
							result = new Result(44001, ResultSeverity.Error, "File " + file + " is empty");
						}
						// Only handed over when the markup contained a NavigationBar tag.
						if (navBarParent != null && m_NavBar != null)
						{
							navBarParent.NavBar = m_NavBar;
						}
					}
				}
				else 
				{
					result = new Result(44002, ResultSeverity.Error, "Parent control cannot be null");
				}
			}
			catch (Exception e) 
			{
				result = new Result(44024, ResultSeverity.Fatal, String.Format("Exception parsing file {0} line {1} column {2}: {3}", m_FileSource, m_Line, m_Column, e.Message), e);				
			}
			finally 
			{
				// Errors while disposing are swallowed so they can never replace the result
				// computed above.
				try
				{
					reader.Dispose();
				}
				catch {}
			}
			return result;
		}

		/// <summary>
		/// Splits the applet moniker into family and component names and asks the server
		/// application for that page's extensions, then adds a container for each one to the main
		/// form. When either argument is null nothing happens and Success is returned.
		/// </summary>
		public Result AddPageExtensionsToForm(string welririxApplet, string welririxPage)
		{
			Result result = Result.Success;
			try
			{
				if (welririxApplet != null && welririxPage != null)
				{
					AgencyPageExtensionColl coll;
					result = ServerApplication.GetPageExtensionCollection(Welririx.Core.Business.Moniker.GetFamilyName(welririxApplet), Welririx.Core.Business.Moniker.GetCompName(welririxApplet), welririxPage, out coll);

					if (result.IsSuccess && coll != null)
					{
						result = AddPageExtensionProxies(coll);
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44047, ResultSeverity.Error, String.Format("Unexpected error occurred while attempting to add page extensions for applet {0} and page {1}.",welririxApplet,welririxPage), e);
			}
			return result;
		}

		/// <summary>
		/// Renders the control into memory first, so a failed render leaves any existing file
		/// untouched. Only on success does it create the file with the three BOM bytes and append
		/// the text. File.AppendText writes UTF-8 without its own BOM, so the file carries exactly
		/// one.
		/// </summary>
		public static Result SaveControlToFile(string path, Control container, string decorator)
		{
			Result result = Result.Success;
			try
			{
				StringWriter sw = new StringWriter();
				using (HtmlTextWriter textWriter = new HtmlTextWriter(sw))
				{
					result = SaveControlToWriter(container, textWriter);
				}
				sw.Flush();
				sw.Close();

				if (result.IsSuccess)
				{
					//save to file with a 3 byte UTF-8 header
					FileStream fs = File.Create(path, 3);
					fs.WriteByte(239);
					fs.WriteByte(187);
					fs.WriteByte(191);
					fs.Close();

					StreamWriter fw = File.AppendText(path);

					fw.Write(sw.ToString());
					fw.Flush();
					fw.Close();
				}
			}
			catch (Exception e)
			{
				result = new Result(44048, ResultSeverity.Error, "An unexpected error occurred while attempting to save the control to path " + Welririx.UI.Web.Controls.HtmlUtils.EscapeText(path), e);
			}
			return result;
		}

		/// <summary>
		/// Only checks preconditions and writes nothing. A non-Control argument also ends in 44130,
		/// because the second check runs whenever the first one failed; otherwise the result is
		/// Success whenever a current HttpContext exists.
		/// </summary>
		public Result SaveSubDocument(IUserControlItemProxy control)
		{
			Result result = Result.Success;
			if (!(control is Control))
			{
				result = new Result(44131, ResultSeverity.Error, "Sub-Document is required to inherit from the Control class in order to save.");
			}
			if (HttpContext.Current == null || !result.IsSuccess)
			{
				result = new Result(44130, ResultSeverity.Error, "A HttpContext is needed for saving a sub document");
			}
			return result;
		}

		/// <summary>
		/// The empty name makes Save write to m_FileSource.
		/// </summary>
		public Result Save()
		{
			return Save("");
		}

		/// <summary>
		/// Writes the tree and then updates the change log. In temporary mode ValidateFileName
		/// redirects the target, so page.aspx is saved as page.aspx.temp and its log as
		/// page.aspx.temp.changes, the pair MergeTemporaryChanges expects. A non-empty fileName
		/// changes only where the markup goes; the log still follows m_FileSource.
		/// </summary>
		public Result Save(string fileName)
		{
			Result result;
			try
			{
				if (m_Parent != null)
				{
					// Make a copy of the orginal file if this is the first time the file is being modified
					if (!File.Exists(m_OriginalFileSource + ".backup") && File.Exists(m_OriginalFileSource))
					{
						File.Copy(m_OriginalFileSource, m_OriginalFileSource + ".backup");
					}

					// Fails with 44000 when the original file is gone, even if a ".temp" copy
					// exists.
					result = ValidateFileName(m_FileSource, true);
					string originalWorkFile = fileName.Length > 0 ? fileName : m_FileSource;

					if (result.IsSuccess)
					{
						result += SaveControlToFile(originalWorkFile, m_Parent, "");
                    }
					if (result.IsSuccess)
					{
                        // Load the stored change log
                        result += LoadChangeLog();

                        // Append the latest changes to the stored change log
                        if (result.IsSuccess && m_LatestChanges != null)
						{
							// Only the element from the latest successful ProcessXmlChanges call
							// is added, so after MergeChanges with several CHANGE children only
							// the last one reaches the log.
							result = UpdateChangeLog(m_LatestChanges);
						}

                        // Save the change log back to the disk
                        if (result.IsSuccess)
						{
							result += SaveChangeLog();
						}
					}
				}
				else
				{
					result = new Result(44005, ResultSeverity.Error, "Parent control cannot be null when saving the content");
				}
			}
			catch (Exception e)
			{
				result = new Result(44032, ResultSeverity.Error, "Unexpected error occurred while attempting to save the file", e);
			}
			return result;
		}

		/// <summary>
		/// Applies one change element in a fixed order. It collects the PROPERTIES entries,
		/// reparents and updates properties, fills composite controls, applies index swaps,
		/// deletes, and reorders by FollowsAfter. It then records the change and passes
		/// sub-document entries on. Each stage needs the previous one, for instance indexes refer
		/// to positions in the new parent.
		/// </summary>
		public Result ProcessXmlChanges(XmlElement change)
		{
			Result result = Result.Success;
			try
			{
				if (change != null)
				{
					// GetElementsByTagName returns PROPERTIES elements at any depth, so nested
					// entries for child controls are collected together with their parents.
					XmlNodeList properties = change.GetElementsByTagName("PROPERTIES");

					IDictionary changeList = new Hashtable();
					// Sorted by id string, so controls are reparented and reordered in key order
					// rather than in document order.
					SortedDictionary<string, Control> controlList = new SortedDictionary<string, Control>();
					IDictionary deletedList = new Hashtable();
					IDictionary deletedControls = new Hashtable();

					result = GetControlsFromXml(change, properties, changeList, controlList, deletedList, deletedControls);

					if (result.IsSuccess)
					{
						result = UpdateParentAndProps(changeList, controlList);
					}

					if (result.IsSuccess)
					{
						result = NormalizeControlsForChanges(controlList);
						// Runs after reparenting, so an index attribute is applied within the
						// control's new parent collection.
						result = HandleChildCollectionIndexes(changeList, controlList);

						if (result.IsSuccess)
						{
							// Deletions come after moves, so a control moved out of a deleted
							// container survives.
							result = DeleteControls(deletedList, deletedControls);
						}

						if (result.IsSuccess)
						{
							result = RearrangeControlOrder(changeList, controlList);
						}
					}

					if (result.IsSuccess)
					{
						m_LatestChanges = change;
						// Local time is stored here; UpdateChangeLog and UpdateSubDocuments
						// convert it to UTC when writing.
						m_LatestChangesTime = DateTime.Now;
					}

					if (result.IsSuccess)
					{
						// UpdateSubDocuments detaches the handled PROPERTIES nodes from this same
						// element, so they are also missing from what Save later logs through
						// m_LatestChanges.
						result += UpdateSubDocuments(changeList, controlList);
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44033, ResultSeverity.Error, "An unexpected error occurred while attempting to process the file changes.", e);
			}
			return result;
		}

		/// <summary>
		/// Accepts either one change element or a root named "changes" in any letter case whose
		/// child elements are each processed in turn. A failing child does not stop the rest,
		/// because results are accumulated.
		/// </summary>
		public Result MergeChanges(string chg)
		{
			Result result = Result.Success;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(chg);

				if (doc.DocumentElement.Name.ToLower() == "changes")
				{
					foreach (XmlElement el in doc.DocumentElement)
					{
						result += ProcessXmlChanges(el);
					}
				}
				else
				{
					result += ProcessXmlChanges(doc.DocumentElement);
				}
			}
			catch (Exception e)
			{
				result = new Result(44034, ResultSeverity.Error, "An unexpected error has occurred while attempt to merge file changes. Changes: " + Welririx.UI.Web.Controls.HtmlUtils.EscapeText(chg), e);
			}
			return result;
		}

		/// <summary>
		/// Deletes "&lt;path&gt;.temp" and then "&lt;path&gt;.temp.changes". When the ".temp" file
		/// is missing it reports 44119 and leaves the changes file alone. MapPath needs a current
		/// HttpContext.
		/// </summary>
		public static Result DiscardTemporaryChanges(string filePath)
		{
			Result result = Result.Success;
			try
			{
				var fileM = MapPath(filePath);

				string tempFile = fileM + ".temp";
				string tempChangesFile = fileM + ".temp.changes";

				if (File.Exists(tempFile))
				{
					File.Delete(tempFile);
				}
				else
				{
					result = new Result(44119, ResultSeverity.Error, "Could not find the temporary file version. name = " + tempFile);
				}

				if (result.IsSuccess)
				{
					if (File.Exists(tempChangesFile))
					{
						File.Delete(tempChangesFile);
					}
					else
					{
						result = new Result(44117, ResultSeverity.Error, "Could not file the temporary changes file while discarding. name = " + tempChangesFile);
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44120, ResultSeverity.Error, "An unexpected error occurred while attempting to discard temporary changes", e);
			}
			return result;
		}

		/// <summary>
		/// Folds a temporary edit into the permanent files. The entries of ".temp.changes" are
		/// appended to ".changes", which is created with an empty CHANGES root if missing. The
		/// ".temp.changes" file is then deleted, the original overwritten with ".temp", and ".temp"
		/// deleted. The ".backup" file is kept, so a rollback remains possible.
		/// </summary>
		public static Result MergeTemporaryChanges(string filePath)
		{
			Result result = Result.Success;
			try
			{
				var fileM = MapPath(filePath);
				string tempFile = fileM + ".temp";
				string changesFile = fileM + ".changes";
				string tempChangesFile = fileM + ".temp.changes";

				if (File.Exists(tempFile))
				{
					if (!File.Exists(tempChangesFile))
					{
						result = new Result(44113, ResultSeverity.Error, "Temporary changes file is missing. file = " + filePath);
					}

					if (result.IsSuccess)
					{
						//move the temp changes into the permanent application set
						XmlDocument doc = new XmlDocument();
						doc.Load(tempChangesFile);

						XmlNode rootNode = null;

						// The root must be the first child node and named exactly CHANGES;
						// SaveChangeLog writes no XML declaration, so a log it produced meets
						// this.
						if (doc.ChildNodes.Count > 0)
						{
							rootNode = doc.ChildNodes[0];
						}

						if (rootNode != null && rootNode.Name == "CHANGES")
						{
							// Captured before doc is reused to load the permanent log.
							var changesNodeInnerXml = rootNode.InnerXml;

							//validate that the changes log file exists
							if (!File.Exists(changesFile))
							{
								StreamWriter sw = File.CreateText(changesFile);
								sw.WriteLine("<CHANGES></CHANGES>");
								sw.Flush();
								sw.Close();
							}

							if (result.IsSuccess)
							{
								//write the xml to the xml file
								doc.Load(changesFile);

								//ensure we have at least one node
								XmlNode originalChangesRootNode = null;

								if (doc.ChildNodes.Count > 0)
								{
									originalChangesRootNode = doc.ChildNodes[0];
								}

								if (originalChangesRootNode != null && originalChangesRootNode.Name == "CHANGES")
								{
									//append the temp changes inner xml to the xml file
									originalChangesRootNode.InnerXml += changesNodeInnerXml;
									doc.Save(changesFile);
								}
								else
								{
									result = new Result(44115, ResultSeverity.Error, "Unable to find the CHANGES node in the xml history file");
								}
							}
						}
						else
						{
							result = new Result(44116, ResultSeverity.Error, "Unable to find the CHANGES node in the temp changes history file");
						}

						//remove the temp changes file and the temp file
						if (result.IsSuccess)
						{
							// Files are only touched after both logs were handled, so a failed
							// merge leaves the temporary pair in place for another try.
							File.Delete(tempChangesFile);

							//copy over the original file with the temp file
							File.Copy(tempFile, fileM, true);

							File.Delete(tempFile);
						}
					}
				}
				else
				{
					result = new Result(44117, ResultSeverity.Error, "Unable to locate the temp file for changes. Loc = " + tempFile);
				}
			}
			catch (Exception e)
			{
				result = new Result(44118, ResultSeverity.Error, "An unexpected error has occurred while attempting to merge the changes file", e);
			}
			return result;
		}

        /// <summary>
        /// Restores "&lt;path&gt;" from "&lt;path&gt;.backup" and removes the ".temp",
        /// ".temp.changes" and ".changes" files, so every recorded edit is gone. The backup is then
        /// deleted, letting the next Save create a new one. Without a backup nothing is deleted and
        /// 44121 is returned.
        /// </summary>
        public static Result RollbackToOriginalFile(string filePath)
        {
            Result result = Result.Success;
            try
            {
                var fileM = MapPath(filePath);
                string tempFile = fileM + ".temp";
                string changesFile = fileM + ".changes";
                string tempChangesFile = fileM + ".temp.changes";
                string originalFile = fileM + ".backup";

                if (File.Exists(originalFile))
                {
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }

                    if (File.Exists(tempChangesFile))
                    {
                        File.Delete(tempChangesFile);
                    }

                    if (File.Exists(changesFile))
                    {
                        File.Delete(changesFile);
                    }

                    //copy over the original file from the backup file
                    File.Copy(originalFile, fileM, true);
                    File.Delete(originalFile);
                }
                else
                {
                    result = new Result(44121, ResultSeverity.Error, "Backup file for rollback was not found.  name = " + originalFile);
                }
            }
            catch (Exception ex)
            {
                result = new Result(44122, ResultSeverity.Error, "Unexpected error occurred while attempting to roll back to the original file", ex);
            }
            return result;
        }

		/// <summary>
		/// Dispatches on the control's kind. Proxies other than user control items write
		/// themselves. User control items and pages write only their children, with no tag of their
		/// own. Literals write their text unchanged, and everything else goes through
		/// SaveWebOrHtmlControl. Child output stops at the first failure.
		/// </summary>
		public static Result SaveControlToWriter(Control ctrl, HtmlTextWriter writer)
		{
			Result result = Result.Success;
			try
			{
				if (ctrl is IControlProxy && ! (ctrl is IUserControlItemProxy))
				{
					result = ((IControlProxy)ctrl).Save(writer);
				}
				else if (ctrl is IUserControlItemProxy || ctrl is Page)
				{
					foreach (Control c in ctrl.Controls)
					{
						if (c is IControlProxy)
						{
							result = ((IControlProxy)c).Save(writer);
						}
						else 
						{
							result = SaveWebOrHtmlControl(c, writer);
						}

						if(result.HasFailed)
						{
							break;
						}
					}
				}
				else if (ctrl is Literal)
				{
					writer.Write(((Literal)ctrl).Text);
				}
				else 
				{
					result = SaveWebOrHtmlControl(ctrl, writer);
				}
			}
			catch (Exception e)
			{
				result = new Result(44037, ResultSeverity.Error, "Unexpected error occurred while attempting to save a control to the text writer.", e);
			}
			return result;
		}

		/// <summary>
		/// Writes an HTML control as an opening tag with its attributes, its children, and a
		/// closing tag. Images get neither children nor a closing tag. Table rows and cells are
		/// written through the Rows and Cells collections, other children through
		/// SaveControlToWriter, and the closing tag is left out when a child failed. Unknown
		/// control types produce 44005.
		/// </summary>
		private static Result SaveWebOrHtmlControl(Control ctrl, HtmlTextWriter writer)
		{
			Result result = Result.NoDataFound;
			try
			{
				bool hasCloseTag = true;
				bool shouldRenderChildren = true;
				string tagName = "";
				if (ctrl is HtmlGenericControl)
				{
					tagName = ((HtmlGenericControl)ctrl).TagName;
				}
				else if (ctrl is HtmlImage)
				{
					hasCloseTag = false;
					shouldRenderChildren = false;
					tagName = "IMG";
				}
				else if ( ctrl is HtmlTable)
				{
					tagName = "TABLE";
				}
				else if (ctrl is HtmlTableCell)
				{
					tagName = "TD";
				}
				else if (ctrl is HtmlTableRow)
				{
					tagName = "TR";
				}
				else 
				{
					result = new Result(44005, ResultSeverity.Error, "An unknown custom web control was found for saving. ctrl: " + ctrl.ClientID);
				}
				if (result.IsSuccess)
				{
					writer.Write("<{0}", tagName);

					AttributeCollection attrs;
					if (ctrl is WebControl)
					{
						attrs = ((WebControl)ctrl).Attributes;
					}
					else 
					{
						attrs = ((HtmlControl)ctrl).Attributes;
					}
					foreach (string key in attrs.Keys)
					{
						// Attribute values are written exactly as stored, inside single quotes, or
						// inside double quotes when the value holds an apostrophe and no double quote.
						string attrVal = attrs[key];
						if (attrVal != null && attrVal.IndexOf('\'') > -1 && attrVal.IndexOf('"') == -1)
						{
							writer.Write(" {0}=\"{1}\"", key, attrVal);
						}
						else
						{
							writer.Write(" {0}='{1}'", key, attrVal);
						}
					}

					writer.Write(">");

					if (shouldRenderChildren)
					{
						if (ctrl is HtmlTable)
						{
							foreach (HtmlTableRow r in ((HtmlTable)ctrl).Rows)
							{
								result = SaveWebOrHtmlControl(r, writer);
								if (result.HasFailed) break;
							}
						}
						else if (ctrl is HtmlTableRow)
						{
							foreach (HtmlTableCell cl in ((HtmlTableRow)ctrl).Cells)
							{
								result = SaveWebOrHtmlControl(cl, writer);
								if (result.HasFailed) break;
							}
						}
						else 
						{
							// Going back through SaveControlToWriter lets proxies and literals
							// nested inside plain HTML be written in their own way.
							foreach (Control c in ctrl.Controls)
							{
								result = SaveControlToWriter(c, writer);
								if (result.HasFailed) break;
							}
						}
					}	

					if (result.IsSuccess)
					{
						if (hasCloseTag)
						{
							writer.Write("</{0}>", tagName);
						}
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44038, ResultSeverity.Error, "Unexpected error while attempting to save a web control.", e);
			}
			return result;
		}

		/// <summary>
		/// Resets the scanner and the main-form choice for a new text, parses it, and starts an
		/// empty change log, so entries made before this load are dropped from memory.
		/// </summary>
		private Result LoadFromString(Control parent, string src)
		{
			m_Line = 0;
			m_Column = 0;
			m_Position = 0;
			m_PageSource = src;
			m_Parent = parent;
			_canUseDivAsMainForm = true;
			m_MainForm = null;
			Result result = GenerateTags(parent, null);
			if(m_MainForm == null)
			{
				m_MainForm = parent;
			}
			result += ResetChangeLog();
			return result;
		}

		/// <summary>
		/// Recursive descent over the token stream. It reads tokens until a closing tag ends the
		/// current parent or the text runs out, and a null token at the end simply stops the loop.
		/// Opening tags create children, which recurse unless they are single tags. A closing tag
		/// that matches neither the tag stack, the parent nor the property being filled gives 44006
		/// or 44007.
		/// </summary>
		private Result GenerateTags(Control parent, PropertyInfo pinfo)
		{
			Result result = Result.Success;
			try
			{
				string tag = GetNextTag();
				while(tag != null && result.IsSuccess) 
				{
					// Make sure we just found the end tag for the parent control
					if(tag.StartsWith("</"))
					{
						if( m_TagStack.Count > 0 && tag.Substring(2).StartsWith(m_TagStack[m_TagStack.Count - 1]))
						{
							m_TagStack.RemoveAt(m_TagStack.Count - 1);							
						}
						else 
						{
							int endNamespace = tag.IndexOf(':');					
							string parTag = GetTagName(parent);
						
							if(endNamespace > -1)
							{
								// Prefixed closing tags compare the part after the colon with the
								// parent's tag name. For "</hwc:Grid>" and parent tag "Grid",
								// "GRID>" starts with "GRID", so the loop breaks and the caller
								// continues with siblings.
								if (tag.Substring(endNamespace + 1).ToUpper().StartsWith(parTag.ToUpper()))
								{
									break;
								}
								else
								{
									result = GetError(44006,"Closing tag " + Welririx.UI.Web.Controls.HtmlUtils.EscapeText(tag) + " does not match with opening tag '" + Welririx.UI.Web.Controls.HtmlUtils.EscapeText(parTag) + "'");
								}
							}
							else
							{
								// Strips "</" and ">"; the name may also match the property
								// element being filled (pinfo), such as a child-list property of a
								// composite.
								string closingTag = tag.Substring(2, tag.Length-3).ToUpper();
								if(closingTag.StartsWith(parTag.ToUpper()) || (pinfo != null && pinfo.Name.ToUpper() == closingTag))
								{
									break;
								}
								else
								{
									result = GetError(44007,"Closing tag " + Welririx.UI.Web.Controls.HtmlUtils.EscapeText(tag) + " does not match with opening tag '" + Welririx.UI.Web.Controls.HtmlUtils.EscapeText(parTag) + "'");
								}
							}
						}
					}
					// First tag found is not the parent, so we need to process it
					else 
					{					
						System.Web.UI.Control elem = null;
						result = GenerateTag(tag, parent, pinfo, out elem);

						if(elem != null && result.IsSuccess) 
						{
							if (elem is IAscxContainerProxy)
							{
								if (result.IsSuccess)
								{
									if(!IsSingleTag(elem,tag))
									{
										result = GenerateTags(elem, null);
									}
								}
							}
							else if(!IsSingleTag(elem,tag))
							{
								// Text controls that are not containers take their inner markup as
								// raw text, and blank content leaves Text unchanged.
								ITextControl txt = elem as ITextControl;
								if (txt != null && !(elem is IContainerControl))
								{
									string txtVal = ConsumeChildElements(tag) ?? string.Empty;
									if (!String.IsNullOrEmpty(txtVal.Trim()))
									{
										txt.Text = txtVal;
									}
								}
								else 
								{
									result = GenerateTags(elem, null);
								}
							}
						}
					}
					if (result.HasFailed) break;

					tag = GetNextTag();
				}
			}
			catch (Exception e)
			{
				result = new Result(44039, ResultSeverity.Error, "Unexpected error occurred while attempting to generate a control tag.", e);
			}
			return result;
		}

		/// <summary>
		/// Gives each user control item of the container a decorator
		/// "&lt;containerId&gt;_&lt;itemId&gt;_", for example "AgencyUCC_1_UCCITEM0_". An item with
		/// an empty ID uses the next value of the shared static counter instead.
		/// </summary>
		private Result LoadChildContent(IAscxContainerProxy container)
		{
			Result result = Result.Success;
			WebControl wcon = container as WebControl;
			string parId = wcon.ID;
			if (wcon != null)
			{
				foreach (UserControlItemProxy childColItem in container.UserContItemColl)
				{
					string childId = childColItem.ID;
					if (childId == null || childId.Length == 0)
					{
						childId = (m_UccCount++).ToString();
					}
					childColItem.Decorator = parId + "_" + childId + "_"; 
				}
			}
			else 
			{
				result = new Result(44023, ResultSeverity.Error, "Error while loading user control items for container: "+parId+".  Control container proxy  must be system web control container");
			}
			return result;
		}

		/// <summary>
		/// Adds one container per page extension to the main form, with ids "AgencyUCC_1",
		/// "AgencyUCC_2" and so on; extensions without a control still use up a number. With a tab
		/// pane each extension becomes a tab page. Otherwise the containers are stacked absolutely
		/// below the lowest existing control, and that control's FollowsBottomEdge is turned off
		/// when it was true.
		/// </summary>
		private Result AddPageExtensionProxies(AgencyPageExtensionColl coll)
		{
			Result result = Result.Success;
			try
			{
				int index = 1;
				if (m_MainForm != null)
				{
					int newTop = 0;
					System.Web.UI.Control lowestControl = null;
					ControlCollection allControls = m_MainForm.Controls;
					TabPane pane = null;
					pane = ServerControlUtils.FindTabPane(allControls);
					bool hasTabPane = (pane != null);
					if (!hasTabPane)
					{
						result = ServerControlUtils.FindLowestControl(allControls, out lowestControl, out newTop);
						// The starting top is one less than the value FindLowestControl reports.
						newTop = newTop - 1;
					}

					if (result.IsSuccess)
					{
						bool fitNoControl = false; //no empty space available for controls
						foreach (AgencyPageExtension ext in coll)
						{
							result = AddPageExtensionProxy(ext, m_MainForm, "AgencyUCC_"+index, hasTabPane, pane, ref newTop, ref fitNoControl);
							index++;
							if (!result.IsSuccess)
							{
								break;
							}
						}

						if (fitNoControl && result.IsSuccess && lowestControl != null && !hasTabPane)
						{
							if (lowestControl.GetType().GetProperty("FollowsBottomEdge") != null)
							{
								object followValObj = MethodSet.GetObjectProperty(lowestControl, "FollowsBottomEdge");
								if (followValObj != null && (bool)followValObj)
								{
									MethodSet.SetObjectProperty(lowestControl, "FollowsBottomEdge", false);
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(30700, ResultSeverity.Error, "Unexpected error while adding AgencyControlContainers for page extensions", e);
			}
			return result;
		}

		/// <summary>
		/// Builds the ascx path from the applet namespace with dots turned into underscores, then
		/// "_", the applet name and "Control.ascx"; namespace "A.B" and name "C" give
		/// "A_B_CControl.ascx". Every item gets the id "UCCITEM0", and LoadChildContent's decorator
		/// tells items apart.
		/// </summary>
		private Result AddPageExtensionProxy(AgencyPageExtension pe, Control parentControl, string uniqueId, bool hasTabPane, TabPane pane, ref int top, ref bool showOne)
		{
			Result result = Result.Success;
			int extItemId = 0;
			if (pe.HasControl)
			{
				showOne = true;
				string relativeAscxPath = pe.AppletNamespace.Replace(".","_")+"_"+pe.AppletName+"Control.ascx";

				UserControlItemProxy ascxCtl = new UserControlItemProxy(Core.AgencyUtils.AgencyConfig.RelativeSourceFilePath+relativeAscxPath, "UCCITEM"+extItemId);
				if(hasTabPane)
				{
					TabPageProxy tabPage = new TabPageProxy();
					tabPage.ID = uniqueId;
					tabPage.IsTemporaryContainer = true;
					tabPage.Title = pe.AppletName;
					tabPage.Content = ascxCtl;
					tabPage.UserContItemColl.Add(ascxCtl);
					result = LoadChildContent(tabPage);
					if (result.IsSuccess)
					{
						pane.Pages.Add(tabPage);
					}
				}
				else
				{
					UserControlContainerProxy ascxCont = new UserControlContainerProxy();					
					ascxCont.IsTemporaryContainer = true;
					ascxCont.AppletMoniker = pe.AppletNamespace + "." + pe.AppletName;
					ascxCont.ID = uniqueId;
					ascxCont.Controls.Add(ascxCtl);
					ascxCont.UserContItemColl.Add(ascxCtl);
					result = LoadChildContent(ascxCont);
					if (result.IsSuccess)
					{
						// Placed at left 0 and the current top. After it is inserted, top grows by
						// the height of the content, so 399 plus a height of 120 puts the next
						// extension at 519.
						ascxCont.Style.Add("POSITION", "absolute");
						ascxCont.Style.Add("LEFT", "0px");
						ascxCont.Style.Add("TOP", ServerControlUtils.AddPixels(top.ToString()));
						// Inserted before the parent's last control rather than appended.
						parentControl.Controls.AddAt(parentControl.Controls.Count - 1, ascxCont);
						if (result.IsSuccess && ascxCont.Controls.Count > 0)
						{
							System.Web.UI.Control lowestControl;
							int l;
							ServerControlUtils.FindLowestControl(ascxCont.Controls[0].Controls, out lowestControl, out l);
							ascxCont.Height = l;
							top = top + (int)ascxCont.Height.Value;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Classifies one token. Text not starting with '&lt;' becomes a literal, and "&lt;%@ "
		/// starts an ASPX directive. The tag name runs up to the first space, or up to '&gt;' when
		/// there is none, and attribute parsing starts just after that point.
		/// </summary>
		private Result GenerateTag(string src, Control parent, PropertyInfo pinfo, out System.Web.UI.Control elem)
		{
			Result result = Result.Success;
			elem = null;
			try
			{
				if(src != null && src.Length > 0) 
				{			
					if(src[0] != '<') 
					{
						result = GenerateLiteral(src, parent);
					}
					else 
					{			
						bool isAspxTag = false;
			
						int spos = 1;
						if (src.StartsWith("<%@ ")) 
						{
							spos = "<%@ ".Length;
							isAspxTag = true;
						}
				
						int ind = src.IndexOf(' ', spos);
						if(ind == -1) 
						{
							// If we can't find the next space, take the end of the tag
							ind = src.IndexOf('>');
						}
					
						if(ind > -1)
						{
							// For "<hwc:EditBox id='x'>" this yields "hwc:EditBox", split below
							// into name "hwc" and namespc "EditBox". They are passed in that order
							// to GenerateAndStoreElement, whose first two parameters are namespc
							// then name, so inside it namespc is the prefix and name the tag name.
							// Without a colon the prefix is null.
							string namespc = src.Substring(spos, ind - spos);
							string name = null;
                            
							// Split the namespace from the tag name
							int c = namespc.IndexOf(':');
							if(c > -1)
							{
								name = namespc.Substring(0,c);
								namespc = namespc.Substring(c+1);
							}
						
							if(namespc != null && namespc.Length > 0)
							{
								c = ind + 1;
								result = GenerateAndStoreElement(name, namespc, src, parent, pinfo, isAspxTag, c, out elem);
							}
							else
							{
								result = GetError(44008, "Could not find tag name");
							}
						}
						else 
						{
							result = GetError(44009, "Expected >");
						}
					}
				}
			}	
			catch (Exception e)
			{
				result = new Result(44050, ResultSeverity.Error, "Unexpected error occurred while attempting to generate a single control tag.", e);   
			}
			return result;
		}

		/// <summary>
		/// Creates or reuses the control for a tag, sets its attributes, fixes its id, checks for
		/// the main form or navigation bar, and attaches it to parent. When the tag names a
		/// property of the parent, it is handled as a property element rather than a new control.
		/// </summary>
		private Result GenerateAndStoreElement(string namespc, string name, string src, Control parent, PropertyInfo pinfo, bool isAspxTag, int pos, out System.Web.UI.Control elem)
		{
			Result result = Result.Success;
			elem = null;
			try
			{
				bool tryAdd = true;

				// Verify the name that is found corresponds to an element
				// within the parent element. If so, this information can
				// act as a quick reference to the property when added
				// as a child element
				PropertyInfo pinfos = FindProperty(parent,name);

				// Check to see if this parent is a composite of children
				if(parent is ICompositeControlProxy && pinfos != null)
				{
					// The composite's child-list property element, such as a column list, holds
					// children rather than being one. Its content is parsed straight into the
					// parent with that property as pinfo, and no control is created.
					if(((ICompositeControlProxy)parent).ChildListPropertyName.ToUpper() == name.ToUpper()) 
					{
						result = GenerateTags(parent, pinfos);
						tryAdd = false;
					} 
					else 
					{
						// get the element so each of its properties can be
						// set by the src
						elem = pinfos.GetValue(parent, null) as Control;
					} 
				}
                
				if (result.IsSuccess)
				{
					if (tryAdd)
					{
						// create a specified or default element in case the
						// element does not exist in the parent
						if(elem == null) 
						{
							// Self-closing is detected only as " />", which works because
							// GetNextTag turns whitespace runs into single spaces.
							result = GenerateElement(out elem, namespc, name, isAspxTag, src.EndsWith(" />"));
						}

						if (result.IsSuccess)
						{
							//set the properties of the element
							if (elem is UnsupportedElement)
							{
								// Unsupported tags keep their raw source and skip attribute
								// parsing, and the handler is notified at Critical severity.
								string msg = string.Format("Unsupported element was found. src: {0}",src);
								this.MergeNotificationHandler.Notify(MergeNotificationSeverity.Critical, msg);
								((UnsupportedElement)elem).Source = src;
							}
							else
							{
								result = SetElemAttributes(src, pos, elem);

								if (result.IsSuccess)
								{
									result = ValidateElementId(elem);
								}

								if (result.IsSuccess)
								{
									result = CheckIfElementSpecial(elem);
								}
							}
						}

						if (result.IsSuccess)
						{
							result = AddToParentControl(elem, parent, pinfo, pinfos);
						}
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44053, ResultSeverity.Error, String.Format("An unexpected error occurred while attempting to generate an element. SRC: {0}",Welririx.UI.Web.Controls.HtmlUtils.EscapeText(src)), e);
			}
			return result;
		}

		/// <summary>
		/// Attaches the child by the first rule that applies. It can go into a list property being
		/// filled, be set as a single writable property (never one named Page), become a table row
		/// or cell, or be added to a proxy that accepts it or to any other parent. A control
		/// without an id first gets a unique "REMOVETHIS__" placeholder id.
		/// </summary>
		private Result AddToParentControl(System.Web.UI.Control elem, Control parent, PropertyInfo parentPropList, PropertyInfo parentPropSet)
		{
			Result result = Result.Success;
			try
			{
				if (elem.ID == null || elem.ID == "")
				{
					elem.ID = "REMOVETHIS__" + System.Guid.NewGuid().ToString();
				}
				if(parentPropList != null && typeof(IList).IsAssignableFrom(parentPropList.PropertyType))
				{
					//parent contains collection of child elements
					IList list = (IList)parentPropList.GetValue(parent, null);
					list.Add(elem);
				}
				else if ( parentPropSet != null && parentPropSet.CanWrite && parentPropSet.Name.ToUpper() != "PAGE")
				{
					parentPropSet.SetValue(parent, elem, null);
				} 
				else if (parent is HtmlTable && elem is HtmlTableRow)
				{
					((HtmlTable)parent).Rows.Add((HtmlTableRow)elem);
				}
				else if (parent is HtmlTableRow && elem is HtmlTableCell)
				{
					((HtmlTableRow)parent).Cells.Add((HtmlTableCell)elem);
				}
				else if(parent is IControlProxy)
				{
					if(((IControlProxy)parent).ShouldAddChild(elem))
					{
						parent.Controls.Add(elem);
					}
					else 
					{
						//there are strange situations where windows controls
						//such as tree and grid are added outside of their parent
						// container
						parent = parent;
					}
				}
				else if(elem != null)
				{
					parent.Controls.Add(elem);
				}

				// Links a proxy child to its proxy parent through CollectionParent.
				if (elem is IControlProxy && parent is IControlProxy)
				{
					((IControlProxy)elem).CollectionParent = (IControlProxy)parent;
					if (elem != null)
					{
						parent.Controls.Add(elem);
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44054, ResultSeverity.Error, String.Format("An unexpected error occurred while trying to add child element {0} to parent {1}.",elem.ClientID, parent.ClientID), e);
			}
			return result;
		}

		/// <summary>
		/// Tracks two special kinds of control while parsing. A navigation bar is stored and blocks
		/// divs from becoming the main form. An HtmlElement proxy named body, div or form becomes
		/// the main form when its rank in m_MainFormTags is at least that of the current one. So
		/// body then form picks form, and a later div is not taken because 1 is less than 2.
		/// </summary>
		private Result CheckIfElementSpecial(Control elem)
		{
			Result result = Result.Success;
			try
			{
				if(elem is NavigationBarProxy)
				{
					m_NavBar = elem as NavigationBarProxy;
					_canUseDivAsMainForm = false;
				}
				else if (elem is HtmlElement)
				{
                    // When no HtmlElement main form exists yet the rank is -1, so the first body,
                    // div or form qualifies.
                    int wellKnownInd = m_MainForm is HtmlElement ? m_MainFormTags.IndexOf(((HtmlElement)m_MainForm).SrcTagName.ToLower()) : -1;
					var lowercaseElemName = ((HtmlElement)elem).SrcTagName.ToLower();
					int elemInd = m_MainFormTags.IndexOf(lowercaseElemName);

					// A div can only become the main form while no navigation bar or
					// IWelririxControl has been seen earlier in the source.
					if (elemInd >= wellKnownInd && elemInd != -1 && (_canUseDivAsMainForm || lowercaseElemName != "div"))
					{
						m_MainForm = elem;
					}
				}
				else if(elem is IWelririxControl)
				{
					//can't use hansentabpane as out main form
					_canUseDivAsMainForm = false;
				}
			}
			catch (Exception e)
			{
				result = new Result(44055, ResultSeverity.Error, String.Format("Unexpected error while checking if element {0} is a special control.",elem.ClientID), e);
			}
			return result;
		}

		/// <summary>
		/// Gives the listed proxy types an id when the markup set none. The id is the short type
		/// name, an underscore and the instance counter, so the first such EditBoxProxy gets
		/// "EditBoxProxy_0". An empty-string ID is left as it is, and other types keep null until
		/// AddToParentControl assigns its placeholder.
		/// </summary>
		private Result ValidateElementId(Control elem)
		{
			Result result = Result.Success;
			try
			{
				if(elem.ID == null) 
				{
					if (elem is ButtonProxy || elem is NavigationBarProxy
						|| elem is GroupBoxProxy || elem is EditBoxProxy
						|| elem is LabelProxy || elem is HtmlAreaProxy
						|| elem is GridProxy || elem is SearchRangeProxy
						|| elem is CheckBoxProxy || elem is AssetControlProxy
						|| elem is AddressControlProxy || elem is UserControlContainerProxy
						|| elem is ContextMenuItemProxy || elem is MapProxy
						|| elem is TextTemplateProxy)
					{
						string elemType = elem.GetType().ToString();
						if (elemType.IndexOf(".") > -1)
						{
							elemType = elemType.Substring(elemType.LastIndexOf(".")+1);
						}
						elem.ID = elemType + "_" + (m_ControlIdentifierIndex++);
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44056, ResultSeverity.Error, "An unexpected error occurred while attempting to validate an elements id.  ID: "+elem.ClientID, e);
			}
			return result;
		}
		
		/// <summary>
		/// Reads attributes one by one from pos until the end of the tag text, applying each named
		/// one, and stops at the first failure.
		/// </summary>
		private Result SetElemAttributes(string src, int pos, System.Web.UI.Control elem)
		{
			Result result = Result.Success;
			try
			{
				string name = null, val = null;
				do 
				{
					result = GetNextAttribute(out name, out val, src, ref pos);

					if(result.IsSuccess && name != null && name.Length > 0) 
					{
						result = SetControlProperty(elem, name, val);
					}
				}
				while(pos < src.Length && result.IsSuccess);
			}
			catch (Exception e)
			{
				result = new Result(44057, ResultSeverity.Error, String.Format("An unexpeced error occurred while attempting to set attributes on an element. SRC: {0}",Welririx.UI.Web.Controls.HtmlUtils.EscapeText(src)), e);
			}
			return result;
		}

		/// <summary>
		/// Script text is added to the script's source and title text to the title, which also
		/// updates DocumentTitle. TrimStart with an empty array trims whitespace, so the
		/// single-space tokens from GetNextTag produce no literal, and other text becomes a Literal
		/// child.
		/// </summary>
		private Result GenerateLiteral(string src, Control parent)
		{
			Result result = Result.Success;
			if(parent is HtmlScript)
			{
				((HtmlScript)parent).Source = ((HtmlScript)parent).Source + src;
			}
			else if (parent is HtmlTitle)
			{
				((HtmlTitle)parent).Title = ((HtmlTitle)parent).Title + src;
				m_DocumentTitle = ((HtmlTitle)parent).Title;
			}
			else if(src.TrimStart(new char[]{}).Length > 0)
			{
				Literal literal = new Literal();
				literal.Text = src;
				literal.ID = Guid.NewGuid().ToString();
				parent.Controls.Add(literal);
				literal.ID = null;
			}
			return result;
		}

		/// <summary>
		/// Advances the shared cursor over whitespace; when the character reached is '\n' the line
		/// count goes up and the column starts again at 0.
		/// </summary>
		private void SkipWhitespace()
		{
			while(m_Position < m_PageSource.Length && Char.IsWhiteSpace(m_PageSource[m_Position])) 
			{
				m_Position++;
				m_Column++;
				if(m_Position < m_PageSource.Length && m_PageSource[m_Position] == '\n') 
				{
					m_Column = 0;
					m_Line++;								
				}
			}
		}

		/// <summary>
		/// Works on a tag string with a local index and, unlike SkipWhitespace, does not touch line
		/// or column.
		/// </summary>
		private int ConsumeWhitespace(string src, int position)
		{
			int pos = position;
			while(pos < src.Length && Char.IsWhiteSpace(src[pos])) 
			{
				pos++;
			}
			return pos;
		}

		/// <summary>
		/// Parses one name[=value] pair and leaves pos just past it. Tracing " id='a b' Top=5&gt;":
		/// the name "id" and quoted value "a b" are read, and pos moves past the quote. Next come
		/// "Top" and the unquoted value "5", which stops at '&gt;'. A name that ends with '&gt;' is
		/// reported as no attribute. Empty quotes leave val null.
		/// </summary>
		private Result GetNextAttribute(out string name, out string val, string src, ref int pos)
		{
			Result result = Result.Success;
			name = val = null;
			try
			{			
				pos = ConsumeWhitespace(src, pos);

				// Get namespc
				while(pos < src.Length && (src[pos] != '=' && !Char.IsWhiteSpace(src[pos])))
				{
					name += src[pos++];
				}

				if(name != null && !name.EndsWith(">"))
				{				
					// Ignore whitespaces
					pos = ConsumeWhitespace(src, pos);

					// For a name with no '=' the pos-- here cancels the pos++ below, so the next
					// call starts at the following name and val stays null.
					if(src[pos] == '=') 
					{
						// Get attribute value
						pos++;
						pos = ConsumeWhitespace(src, pos);
				
						if(pos < src.Length)
						{
							// Check for the opening apostrophe
							if(src[pos] == '\'') 
							{
								pos++;
								// Next, go until you find the closing apostrohpe
								while(pos < src.Length && src[pos] != '\'') 
								{
									val += src[pos++];
								}
								if (pos >= src.Length)
								{
									result = GetError(44010, "Expected closing apostrophe");
								}
							}
							else if(src[pos] == '"') 
							{
								pos++;
								// Next, go until you find the closing quotes
								while(pos < src.Length && src[pos] != '"') 
								{
									val += src[pos++];
								}
								if (pos >= src.Length)
								{
									result =  GetError(44011, "Expected closing quote");
								}
							}
							else 
							{
								while(pos < src.Length && !Char.IsWhiteSpace(src[pos]) && src[pos] != '>') 
								{
									val += src[pos++];
								}
								if (pos >= src.Length)
								{
									result = GetError(44012, "Expected >");
								}
							}
						}
						else 
						{
							result = GetError(44013, "Expected attribute value");
						}
					}
					else 
					{	
						pos--;	
					}
				}
				else 
				{
					name = null;
				}
				pos++;
			}
			catch (Exception e)
			{
				result = new Result(44040, ResultSeverity.Error, "Unexpected error occurred while get the next attribute. Source: "+Welririx.UI.Web.Controls.HtmlUtils.EscapeText(src), e);
			}
			return result;
		}

		/// <summary>
		/// Returns the next token from the shared cursor, or null at the end of the text. A
		/// whitespace run comes back as one space. A tag runs to the first '&gt;' outside quotes,
		/// with whitespace runs inside it collapsed to single spaces. Other text is returned
		/// unchanged up to the next '&lt;'. Failures are thrown as ResultException with 44052, so
		/// callers' catch blocks turn them into their own results.
		/// </summary>
		private string GetNextTag()
		{
			string retVal = null;
			try
			{
				if(m_Position < m_PageSource.Length) 
				{
					// Trim leading white spaces, but store just one of them
					// unless not blank
					if(MiscUtils.IsWhiteSpace(m_PageSource[m_Position]))
					{
						retVal = ' ' + "";
						SkipWhitespace();
					}
					else if (m_PageSource[m_Position] == '<')
					{
						// in the event that we're going to get an HTML comments, we must
						// not parse it as a regular tag
						if (m_PageSource.Substring(m_Position).StartsWith("<!--"))
						{
							// look for end comment
							while (m_Position < m_PageSource.Length-3)
							{
								m_Position++;
								if (m_PageSource[m_Position] == '-' 
									&& m_PageSource[m_Position+1] == '-'
									&& m_PageSource[m_Position+2] == '>')
								{
									break;
								}
							}
							// get past end comment
							m_Position+=3;
							// call this routine recursively
							return GetNextTag();
						}

						// Found the start of a tag, continue until we find a closing tag or
						// the end of the file
						bool startQuote = true;
						char prevQuote = ' ';
						while(m_Position < m_PageSource.Length) 
						{
							if(MiscUtils.IsWhiteSpace(m_PageSource[m_Position])) 
							{
								retVal = retVal + ' ';
								SkipWhitespace();
							}
							if(m_Position < m_PageSource.Length)
							{
								if(m_PageSource[m_Position] == '>' && startQuote) 
								{
									retVal = retVal + '>';
									m_Position++;
									m_Column++;
									break;
								}
								else if (m_PageSource[m_Position] == '\n') 
								{
									m_Position++;
									m_Column = 0;
									m_Line++;
								}
								else if ((m_PageSource[m_Position] == '\'' || m_PageSource[m_Position] == '"') 
									&& (m_PageSource[m_Position-1] != '\\'))
								{
									if(!startQuote)
									{
										if(m_PageSource[m_Position] != prevQuote)
										{
											retVal = retVal + m_PageSource[m_Position++];
											m_Column++;
											continue;
										}
									}
									startQuote = !startQuote;
									prevQuote = m_PageSource[m_Position];
									retVal = retVal + m_PageSource[m_Position];
									m_Position++;
									m_Column++;
								}
								else 
								{
									retVal = retVal + m_PageSource[m_Position++];
									m_Column++;
								}
							}
							else 
							{
								break;
							}
						}
					}
					else 
					{
						// Try to retrieve straight html

						// First, check if there's anything else! (maybe the end of the file follows)
						while(m_Position < m_PageSource.Length && m_PageSource[m_Position] != '<')
						{
							retVal = retVal + m_PageSource[m_Position++];
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new ResultException(new Result(44052, ResultSeverity.Error, "Unexpected error occurred while attempting to get the next tag.", e));
			}
			return retVal;
		}

		/// <summary>
		/// Creates an instance of the child server control and assigns it to an out parameter.
		/// </summary>
		/// <param name="elem">Set to the new system web control instance.</param>
		/// <param name="space">The prefix before the colon of the start tag.  If the start tag appears as "PREFIX:NAME" then this is PREFIX.</param>
		/// <param name="name">The tag name.  If the start tag appears as "PREFIX:NAME" then this is NAME.</param>
		/// <param name="aspx">Set to true if the tag is an ASPX directive starting with "&lt;%@ ".</param>
		/// <param name="selfClosing">Set to true if the start tag is self-closing.</param>
		/// <returns>A result object indicating success or failure.</returns>
		private Result GenerateElement(out System.Web.UI.Control elem, string space, string name,  bool aspx, bool selfClosing)
		{
			// ASPX directives accept only the four names below, and any other gives 44014.
			// Ordinary tags are matched ignoring letter case. Unknown names become a generic
			// HtmlElement with the upper-cased name, so unfamiliar HTML never stops parsing, while
			// the listed unsupported names become UnsupportedElement.
			Result result = Result.Success;
			elem = null;
			if (aspx)
			{
				switch (name.ToUpper())
				{
					case "PAGE":
						elem = new Welririx.UI.Web.Controls.ProxyControls.AspxPage();
						break;
					case "ASSEMBLY":
						elem = new Welririx.UI.Web.Controls.ProxyControls.AspxAssembly();
						break;
					case "REGISTER":
						elem = new Welririx.UI.Web.Controls.ProxyControls.AspxRegister();
						break;
					case "CONTROL":
						elem = new Welririx.UI.Web.Controls.ProxyControls.AspxControl();
						break;
					default:
						result = GetError(44014, "Tag " + name + " is not a recognized ASPX tag");
						break;
				}
			}
			else 
			{
				switch (name.ToUpper())
				{
					case "EDITBOX":
						elem = new EditBoxProxy();
						break;
					case "GRID":
						elem = new GridProxy();
						break;
					case "GRIDCOLUMN":
						elem = new GridColumnProxy();
						break;
					case "NAVIGATIONBAR":
						elem = new NavigationBarProxy();
						break;
					case "TABPANE":
						elem = new TabPaneProxy();
						break;
					case "USERCONTROLCONTAINER":
						elem = new UserControlContainerProxy();
						break;
					case "GROUPBOX":
						elem = new GroupBoxProxy();
						break;
					case "GROUPAREA":
						elem = new GroupAreaProxy();
						break;
					case "CHECKBOX":
						elem = new CheckBoxProxy();
						break;
					case "ASSETCONTROL":
						elem = new AssetControlProxy();
						break;
					case "ADDRESSCONTROLBASE":
						elem = new AddressControlProxy();
						break;
					case "ADDRESSCONTROL":
					case "ADDRESSCRITERIACONTROL":
						elem = new AddressControlProxy(name.ToUpper());
						break;
					case "TREE":
						elem = new TreeProxy();
						break;
					case "TREENODEWEB":
						elem = new TreeNodeWebProxy();
						break;
					case "ROOTNODE":
						elem = new TreeRootNodeProxy();
						break;
					case "DROPDOWNBOX":
						elem = new DropDownBoxProxy();
						break;
					case "BUTTON":
						elem = new ButtonProxy();
						break;
					case "TABPAGE":
						elem = new TabPageProxy();
						break;
					case "DROPDOWNITEM":
						elem = new DropDownItemProxy();
						break;
					case "HTMLCOMMENTS":
						elem = new HtmlAreaProxy();
						break;
					case "SEARCHRANGE":
						elem = new SearchRangeProxy();
						break;
					case "LABEL":
						elem = new LabelProxy();
						break;
					case "SPLITTER":
						elem = new SplitterProxy();
						break;
					case "SEARCHGRIDLAYOUT":
						elem = new SearchGridLayoutProxy();
						break;
					case "GRIDMAPCOORDINATORCONTROL":
						elem = new GridMapCoordinatorControlProxy();
						break;
					case "MENUCOMMAND":
						elem = new ContextMenuItemProxy();
						break;
					case "MAP":
						elem = new MapProxy();
						break;
					case "TEXTTEMPLATE":
						elem = new TextTemplateProxy();
						break;
					case "SUBPROCESSBOX":
					case "ATTACHMENTSCTL":
					case "OVERRIDES":
					case "UCCBINDOVERRIDE":
						elem = new UnsupportedElement(name);
						break;
					case "SCRIPT":
						elem = new ScriptProxy();
						break;
					case "META":
						elem = new HtmlMetaTag();
						break;
					case "LINK":
						elem = new HtmlLinkTag();
						break;
					case "!DOCTYPE":
						elem = new HtmlDocType();
						break;
					case "TITLE":
						elem = new HtmlTitle();
						break;
					case "FORM":
						elem = new HtmlFormTag();
						break;
					case "BODY":
						elem = new HtmlBodyTag();
						break;
					case "DIV":
						elem = new HtmlElement("DIV");
						break;
					case "IMG":
						elem = new HtmlImage();
						break;
					case "TABLE":
						elem = new HtmlTable();
						break;
					case "TD":
						elem = new HtmlTableCell();
						break;
					case "TR":
						elem = new HtmlTableRow();
						break;
					default:
						elem = new HtmlElement(name.ToUpper());
						break;
				}
			}

			// Namespace for proxy controls is optional
			if (elem != null && elem is IControlProxy)
			{
				// The prefix before the colon is stored on the proxy only when one was written.
				if (space != null && space.Length > 0)
				{
					((IControlProxy)elem).Namespace = space;
				}
			}

			return result;
		}

		/// <summary>
		/// Adds a change to the in-memory log. A root not named CHANGE is copied as its inner XML
		/// into a new CHANGE element, losing its own attributes, while a CHANGE element is imported
		/// whole. Without a time attribute it gets the latest change time in UTC, as short date
		/// plus long time in the current culture.
		/// </summary>
		private Result UpdateChangeLog(XmlElement elem)
		{
			Result result = Result.Success;
			try
			{
				XmlElement newChange = null;
				if (elem != null && this.UseChangeLog)
				{
					if (elem.Name.ToUpper() != "CHANGE")
					{
						newChange = m_ChangeLog.CreateElement("CHANGE");
						newChange.InnerXml = elem.InnerXml;
					}
					else
					{
						newChange = (XmlElement)m_ChangeLog.ImportNode(elem, true);
					}
					if (newChange.HasAttribute("time") == false)
					{
						newChange.SetAttribute("time", m_LatestChangesTime.ToUniversalTime().ToShortDateString() + " " + m_LatestChangesTime.ToUniversalTime().ToLongTimeString());
					}
					m_ChangeLog.DocumentElement.AppendChild(newChange);
				}
			}
			catch (Exception e)
			{
				result = new Result(44051, ResultSeverity.Error, "Unexpected error occurred while attempting to update the change log.", e);
			}
			return result;
		}

		/// <summary>
		/// Removes each deleted control both from the child collection that ProxyUtils reports for
		/// its parent, which may be a proxy's own list, and from the parent's Controls, so neither
		/// view keeps it. Entries whose control could not be found never reach this list.
		/// </summary>
		private Result DeleteControls(IDictionary deletedList, IDictionary deletedControls)
		{
			Result result = Result.Success;
			try
			{
				foreach (DictionaryEntry val in deletedList)
				{
					string key = val.Key as string;
					Control control = deletedControls[key] as Control;
					if (control != null)
					{
						object collection;
						string collectionName;
						ProxyUtils.GetChildCollection(control.Parent, out collection, out collectionName);

						if (collection is ControlCollection)
						{
							((ControlCollection)collection).Remove(control);
						}
						else if (collection is IList)
						{
							((IList)collection).Remove(control);
						}

						if (control.Parent != null)
						{
							control.Parent.Controls.Remove(control);
						}
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44046, ResultSeverity.Error, "Unexpected error occurred while attempting to delete the requested controls.", e);
			}
			return result;
		}

		/// <summary>
		/// For each changed control with an index attribute, the control changes place with the
		/// item at that index in its parent's child collection. int.Parse throws on a non-numeric
		/// index, and ProcessXmlChanges reports that as 44033.
		/// </summary>
		private Result HandleChildCollectionIndexes(IDictionary changeList, IDictionary controlList)
		{
			Result result = Result.Success;
			foreach (DictionaryEntry val in changeList)
			{
				string key = val.Key as string;
				XmlElement xmlChange = val.Value as XmlElement;

				if (xmlChange.HasAttribute("index"))
				{
					Control control = controlList[key] as Control;
					int collIndex = int.Parse(xmlChange.GetAttribute("index"));

					string collectionName;
					object collection;
					ProxyUtils.GetChildCollection(control.Parent, out collection, out collectionName);
					UpdateCollectionIndex(control, collection, collIndex);
				}
			}
			return result;
		}

		/// <summary>
		/// Renames each changed control to its key first, so children in the same change set find
		/// their parent under the new id. It then moves the control under the parent named by the
		/// enclosing PROPERTIES element and applies the remaining attributes as properties.
		/// </summary>
		private Result UpdateParentAndProps(IDictionary changeList, IDictionary controlList)
		{
			Result result = Result.Success;
			try
			{
				foreach (DictionaryEntry val in controlList)
				{
					string key = val.Key as string;
					Control control = val.Value as Control;
					XmlElement xmlChange = changeList[key] as XmlElement;

					// Start by changing the id of the control to allow for
					// new children to be added with the expected path
					result += UpdateControlProperty(control, "ID", key);

					if (control != m_NavBar)
					{
						XmlElement xmlParent = xmlChange.ParentNode as XmlElement;

						// Get the id of the new parent
						string newParId = "";
						// The parent id comes from the enclosing entry's newId, else its oldId,
						// prefixed by its idDecorator; newId "Grp1" with idDecorator "Tab_" is
						// looked up as "Tab_Grp1". A top-level entry has no such parent and goes
						// to the main form.
						if (xmlParent != null && xmlParent.Name == "PROPERTIES")
						{
							if (xmlParent.HasAttribute("newId"))
							{
								newParId = xmlParent.Attributes["newId"].Value;
							}
							else if (xmlParent.HasAttribute("oldId"))
							{
								newParId = xmlParent.Attributes["oldId"].Value;
							}

							if ( xmlParent.HasAttribute("idDecorator") )
							{
								string decorator = xmlParent.Attributes["idDecorator"].Value;
								newParId = decorator + newParId;
							}
						}

						Control newParent; 

						if ( newParId.Length > 0  )
						{
							// The parent is looked up only among controls in this change set. A
							// new control whose parent is not there goes to the main form, while
							// an existing one is left where it is because UpdateStructure ignores
							// a null parent.
							newParent = controlList[newParId] as Control;
							if (newParent == null && control.Parent == null)
								newParent = m_MainForm;
						}
						else 
						{
							newParent = m_MainForm;
						}

						result = UpdateStructure(control, newParent, changeList);

						if (result.HasFailed) break;
					}

					if (result.IsSuccess)
					{
						// Marker attributes such as isGrid are passed on too; they have no effect
						// unless the control has a property with that name.
						foreach (XmlAttribute attr in xmlChange.Attributes)
						{
							string name = attr.Name;
							if (name != "id" && name != "newId"
								&& name != "oldId" && name != "index"
								&& name != "deleted")
							{
								string val1 = attr.Value;
								result += UpdateControlProperty(control, name, val1);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44045, ResultSeverity.Error, "Unexpected error occurred while attempting to update a controls parent and properties.", e);
			}
			return result;
		}

		/// <summary>
		/// Adds to a composite's Controls every child held in its child collection but not yet in
		/// Controls, so newly created items become part of the rendered tree before indexes and
		/// deletions are applied.
		/// </summary>
		private Result NormalizeControlsForChanges(IDictionary controlList)
		{
			Result result = Result.Success;
			foreach (DictionaryEntry val in controlList)
			{
				Control value = val.Value as Control;

				if (value is ICompositeControlProxy)
				{
					ArrayList additionalChildren = new ArrayList();
					object colList;
					string colName;
					ProxyUtils.GetChildCollection(value, out colList, out colName);

					foreach (Control child in colList as IEnumerable)
					{
						if (!value.Controls.Contains(child))
						{
							// Child elements held in the composite's collection that were not rendered
							// into its controls are collected here and added afterwards, since adding
							// them while enumerating the collection would throw an error
							additionalChildren.Add(child);
						}
					}

					foreach (Control child in additionalChildren)
					{
						value.Controls.Add(child);
						if (value is IControlProxy && child is IControlProxy)
						{
							((IControlProxy)child).CollectionParent = (IControlProxy)value;
							value.Controls.Add(child);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Moves each control whose FollowsAfter property is set to just after the named control,
		/// inside that control's parent. With children [X, Y, Z] and Y following "Z", Y is removed,
		/// Z's index is found again as 1, and Y is inserted at 2. Finding the index again matters
		/// because removing Y can shift Z.
		/// </summary>
		private Result RearrangeControlOrder(IDictionary changeList, IDictionary controlList)
		{
			Result result = Result.Success;
			try
			{
				int i = 0;
				string key = "";
				string followsAfter = "";
				foreach (DictionaryEntry val in controlList)
				{
					key = val.Key as string;
					Control control = val.Value as Control;
					XmlElement xmlChange = changeList[key] as XmlElement;

					if (control != m_NavBar)
					{
						// Check to see if follows after has changed
						PropertyInfo followsAfterProp = FindProperty(control, "FollowsAfter");

						if (followsAfterProp != null)
						{
							if (followsAfterProp.GetValue(control) != null)
							{
								followsAfter = followsAfterProp.GetValue(control).ToString();
								Control prevControl = GetControl(followsAfter);
								Control curControl = GetControl(control.ID);

								if (prevControl != null && curControl != null)
								{									
									Control prevParent = prevControl.Parent;										
									i = prevParent.Controls.IndexOf(prevControl);

									if (i >= 0)
									{								
										curControl.Parent.Controls.Remove(curControl);
										i = prevParent.Controls.IndexOf(prevControl);
										prevParent.Controls.AddAt(i+1,curControl);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44045, ResultSeverity.Error, "Unexpected error occurred while attempting to update a controls parent and properties.", e);
			}
			return result;
		}

		/// <summary>
		/// Maps each PROPERTIES entry to a control. oldId finds an existing control and newId, when
		/// present, becomes the key. An entry marked deleted with no id is ignored. A missing
		/// control is created from its marker attribute. An entry still without a control is
		/// skipped with a warning when it has no newId, and otherwise ends the whole scan with a
		/// warning while success is still returned.
		/// </summary>
		private Result GetControlsFromXml(XmlElement changes, XmlNodeList controlChanges, IDictionary changeList, SortedDictionary<string, Control> controlList, IDictionary deletedList,IDictionary deletedControls)
		{
			Result result = Result.Success;
			try
			{
				foreach (XmlElement xmlChange in controlChanges)
				{
					string oldId = "";
					Control control = null;
					string curId = null;
					if (xmlChange.HasAttribute("oldId"))
					{
						oldId = xmlChange.Attributes["oldId"].Value;
						curId = oldId;
						if (oldId.Length > 0)
							control = GetControl(oldId);
					}

					if (xmlChange.HasAttribute("newId"))
					{
						curId = xmlChange.Attributes["newId"].Value;
					}

					if (((curId == null || curId.Length == 0) && xmlChange.HasAttribute("deleted")) == false)
					{
						if (control == null)
						{
							if (xmlChange.HasAttribute("isGroupBox"))
							{
								control = new GroupBoxProxy();
							}
							else if (xmlChange.HasAttribute("isGroupArea"))
							{
								control = new GroupAreaProxy();
							}
							else if (xmlChange.HasAttribute("isLabel"))
							{
								control = new LabelProxy();
								((WebControl)control).Style["POSITION"] = "absolute";
							}
							else if (xmlChange.HasAttribute("isEditBox"))
							{
								control = new EditBoxProxy();
							}
							else if (xmlChange.HasAttribute("isGrid"))
							{
								control = new GridProxy();
							}
							else if (xmlChange.HasAttribute("isGridColumn"))
							{
								// A new grid column is created only when VerifyParentGrid accepts
								// its enclosing entry; otherwise a warning is sent and the entry
								// is skipped.
								if(VerifyParentGrid(xmlChange))
								{
									control = new GridColumnProxy();
								}
								else
								{
									string msg1 = string.Format("Grid column is skipped due to parent grid control no longer exist on page, id: {0}, oldId: {1}", curId, oldId);
									this.MergeNotificationHandler.Notify(MergeNotificationSeverity.Warning, msg1, m_OriginalFileSource, changes.OuterXml, xmlChange.OuterXml, oldId, curId);
									result = Result.Success;
									continue;
								}
							}
							else if (xmlChange.HasAttribute("isDropDownBox"))
							{
								control = new DropDownBoxProxy();
							}
							else if (xmlChange.HasAttribute("isDropDownItem"))
							{
								control = new DropDownItemProxy();
							}
							else if (xmlChange.HasAttribute("isCheckBox"))
							{
								control = new CheckBoxProxy();
							}
							else if (xmlChange.HasAttribute("isButton"))
							{
								control = new ButtonProxy();
							}
							else if (xmlChange.HasAttribute("isHtmlArea"))
							{
								control = new HtmlAreaProxy();
							}
							else if (xmlChange.HasAttribute("isSearchRange"))
							{
								control = new SearchRangeProxy(true);
							}
							else if (xmlChange.HasAttribute("isTabPane"))
							{
								control = new TabPaneProxy();
							}
							else if (xmlChange.HasAttribute("isTabPage"))
							{
								control = new TabPageProxy();
							}
							else if (xmlChange.HasAttribute("isScriptArea"))
							{
								control = new ScriptProxy();
							}
							else if (xmlChange.HasAttribute("isContextMenuItem"))
							{
								control = new ContextMenuItemProxy();
							}
							else if (xmlChange.HasAttribute("isTextTemplate"))
							{
								control = new TextTemplateProxy();
							}
							else if (xmlChange.HasAttribute("isGridMapCoordinatorControl"))
							{
								control = new GridMapCoordinatorControlProxy();
							}
							else if (xmlChange.HasAttribute("isMap"))
							{
								control = new MapProxy();
							}
							else if (xmlChange.HasAttribute("isAddressControl"))
							{
								control = new AddressControlProxy();
							}
							else if (xmlChange.HasAttribute("isUccProxy"))
							{
								control = new UserControlContainerProxy();
							}
						}
						if (control == null)
						{
							if (xmlChange.HasAttribute("newId") == false)
							{
								string msg = string.Format("Could not find control in source file.  Control no longer exist on page, id: {0}, oldId: {1}", curId, oldId);
								this.MergeNotificationHandler.Notify(MergeNotificationSeverity.Warning, msg, m_OriginalFileSource, changes.OuterXml, xmlChange.OuterXml, oldId, curId);
								result = Result.Success;
								continue;
							}
							else 
							{
								const string msg = "Invalid property tag found.";
								this.MergeNotificationHandler.Notify(MergeNotificationSeverity.Warning, msg, m_OriginalFileSource, changes.OuterXml, xmlChange.OuterXml, oldId, curId);
								result = Result.Success;
								break;
							}
						}
						// Keys are the current ids, so a later entry with the same id replaces an
						// earlier one.
						if (xmlChange.HasAttribute("deleted"))
						{
							deletedList[curId] = xmlChange;
							deletedControls[curId] = control;
						}
						else 
						{
							changeList[curId] = xmlChange;
							controlList[curId] = control;
						}
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44044, ResultSeverity.Error, "Unexpected error occurred while attempting to get the controls from xml changes.", e);
			}
			return result;
		}

		/// <summary>
		/// Judges the entry that encloses a grid column entry. It is rejected when marked deleted
		/// with no id, or when it names no existing control and is neither marked isGrid nor given
		/// a newId.
		/// </summary>
		private bool VerifyParentGrid(XmlElement gridElement)
		{
			bool retVal = true;
			XmlElement par = (XmlElement)gridElement.ParentNode;
			string oldId = "";
			Control control = null;
			string curId = null;
			if (par.HasAttribute("oldId"))
			{
				oldId = par.Attributes["oldId"].Value;
				curId = oldId;
				if (oldId.Length > 0)
					control = GetControl(oldId);
			}

			if (par.HasAttribute("newId"))
			{
				curId = par.Attributes["newId"].Value;
			}

			if (((curId == null || curId.Length == 0) && par.HasAttribute("deleted")))
			{
				retVal = false;
			} else if (control == null && !par.HasAttribute("isGrid")&& !par.HasAttribute("newId"))	
			{
				retVal = false;
			}

			return retVal;
		}

		/// <summary>
		/// Starts an empty log whose only node is the CHANGES root.
		/// </summary>
		private Result ResetChangeLog()
		{
			m_ChangeLog = new XmlDocument();
			m_ChangeLog.AppendChild(m_ChangeLog.CreateElement("CHANGES"));
			return Result.Success;
		}

		/// <summary>
		/// Replaces the in-memory log with "&lt;m_FileSource&gt;.changes", so in temporary mode the
		/// ".temp.changes" file is read. The file is opened with read and write sharing. When the
		/// log is switched off or the file is missing, an empty log is used instead.
		/// </summary>
		private Result LoadChangeLog()
		{
			Result result = Result.Success;
			if (this.UseChangeLog && File.Exists(m_FileSource + ".changes"))
			{
				FileStream f = new FileStream(m_FileSource + ".changes", FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
				if (m_ChangeLog == null)
				{
					m_ChangeLog = new XmlDocument();
				}
				m_ChangeLog.Load(f);
				f.Close();
			}
			else
			{
				ResetChangeLog();
			}
			return result;
		}

		/// <summary>
		/// FileMode.Create truncates, so the file always holds the whole current log; no sharing is
		/// allowed while it is written.
		/// </summary>
		private Result SaveChangeLog()
		{
			Result result = Result.Success;
			if (this.UseChangeLog)
			{
				FileStream f = new FileStream(m_FileSource + ".changes", FileMode.Create, FileAccess.Write, FileShare.None);
				TextWriter w = new StreamWriter(f);
				XmlTextWriter writer = new XmlTextWriter(w);
				m_ChangeLog.WriteTo(writer);
				writer.Flush();
				w.Flush();
				f.Close();
			}
			return result;
		}

		/// <summary>
		/// Swaps the control with the item at newIndex instead of shifting the others. For
		/// [A,B,C,D] with A moving to 2, removing A and C and inserting C at 0 and A at 2 gives
		/// [C,B,A,D]. A newIndex at or past the end, or equal to the current index, changes
		/// nothing.
		/// </summary>
		private Result UpdateCollectionIndex(Control ctrl, object collection, int newIndex)
		{
			Result result = Result.Success;
			try
			{
				if (collection is ControlCollection)
				{
					int curIndex = ((ControlCollection)collection).IndexOf(ctrl);
					if (curIndex != newIndex && newIndex < ((ControlCollection)collection).Count)
					{
						int lowIndex = (curIndex > newIndex) ? newIndex : curIndex;
						int highIndex = (curIndex < newIndex) ? newIndex : curIndex;

						Control loControl = ((ControlCollection)collection)[lowIndex];
						Control hiControl = ((ControlCollection)collection)[highIndex];
						((ControlCollection)collection).Remove(loControl);
						((ControlCollection)collection).Remove(hiControl);
						((ControlCollection)collection).AddAt(lowIndex, hiControl);
						((ControlCollection)collection).AddAt(highIndex, loControl);
					}
				}
				else if (collection is IList)
				{
					int curIndex = ((IList)collection).IndexOf(ctrl);
					if (curIndex != newIndex && newIndex < ((IList)collection).Count)
					{
						int lowIndex = (curIndex > newIndex) ? newIndex : curIndex;
						int highIndex = (curIndex < newIndex) ? newIndex : curIndex;

						Control loControl = ((IList)collection)[lowIndex] as Control;
						Control hiControl = ((IList)collection)[highIndex] as Control;
						((IList)collection).Remove(loControl);
						((IList)collection).Remove(hiControl);
						((IList)collection).Insert(lowIndex, hiControl);
						((IList)collection).Insert(highIndex, loControl);
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44043, ResultSeverity.Error, "Unexpected error occurred while attempting to update collection item indexes.", e);
			}
			return result;
		}

		/// <summary>
		/// Moves a control under newParent when the parent really differs by ClientID, or when the
		/// control has no parent yet. ShouldRemoveFromParent decides for existing controls, while
		/// parentless ones are always added. Removal and addition go through the child collections
		/// ProxyUtils reports, and a null newParent leaves the control alone.
		/// </summary>
		private Result UpdateStructure(Control control, Control newParent, IDictionary changeList)
		{
			Result result = Result.Success;
			try
			{
				Control formerParent = control.Parent;

				//if the parent control hasn't changed then no action is necessary
				if (newParent != null)
				{
					if (formerParent == null || newParent.ClientID != formerParent.ClientID)
					{
						// Verify if we really need to move the control to its old parent
						bool removeFromParent = ShouldRemoveFromParent(newParent, formerParent, control);

						if (removeFromParent || formerParent == null)
						{
							if (formerParent != null && result.IsSuccess)
							{
								object collection;
								string collectionName;
								ProxyUtils.GetChildCollection(formerParent, out collection, out collectionName);

								if (collection is ControlCollection)
								{
									((ControlCollection)collection).Remove(control);
								}
								else if (collection is IList)
								{
									((IList)collection).Remove(control);
									if (control.Parent != null)
									{
										control.Parent.Controls.Remove(control);
									}
								}
							}
							if (result.IsSuccess)
							{
								object collection;
								string collectionName;
								ProxyUtils.GetChildCollection(newParent, out collection, out collectionName);

								string oldId = control.ID;
								// May append "_CM" to the id. The change entry is then looked up
								// by the id used before the rename, which UpdateParentAndProps had
								// set to the entry's key, so the lookup succeeds.
								result = CheckForControlConflicts(newParent, control);

								// Tell the client view when the control had to be renamed
								if (control.ID != oldId && result.IsSuccess)
								{
									XmlElement xmlChange = changeList[oldId] as XmlElement;
									// Queues client script that tells the view to swap the entry's
									// "id" value for the new id, both JavaScript-encoded, but only
									// when the page is an IWelririxPage.
									if (xmlChange != null && xmlChange.GetAttribute("id") != null && m_Page != null && m_Page is IWelririxPage)
									{
										((IWelririxPage)m_Page).Commands.Add(new CmdRenderScript("GetView().changeControlIdOnServer( '" + HttpUtility.JavaScriptStringEncode(xmlChange.GetAttribute("id")) + "' , '" + HttpUtility.JavaScriptStringEncode(control.ID) + "');"), true, "");
									}
								}

								if (result.IsSuccess)
								{
									if (collection is ControlCollection)
									{
										((ControlCollection)collection).Add(control);
									}
									else if (collection is IList)
									{
										((IList)collection).Add(control);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44042, ResultSeverity.Error, "Unexpected error occurred while attempting to update a control's parent structure.", e);
			}
			return result;
		}
		/// <summary>
		/// Searches direct children only; when several share the id, the last one wins.
		/// </summary>
		private Control FindControlCustom(Control Control, string id)
		{
			Control retVal = null;
			foreach (Control c in Control.Controls)
			{
				if (c != null)
				{
					if (c.ID == id)
					{
						retVal = c;
					}
				}
			}
			return retVal;
		}
		/// <summary>
		/// Appends "_CM" until the id is free, so "Name" becomes "Name_CM" and then "Name_CM_CM" if
		/// needed. An id counts as taken when newParent has a direct child with it, or when the
		/// nearest proxy at or above newParent has a direct child named decorator plus id.
		/// </summary>
		private Result CheckForControlConflicts(Control newParent, Control insertingControl)
		{
			Result result = Result.Success;
			try
			{
				string extString = "_CM";
				Control old;
				old = FindControlCustom(newParent, insertingControl.ID);

				if (old != null)
				{
					insertingControl.ID = insertingControl.ID + extString;
					result = CheckForControlConflicts(newParent, insertingControl);
				}
				else
				{
					Control ctrl = newParent;
					while (ctrl != null)
					{
						if (ctrl is IControlProxy)
						{
							break;
						}
						ctrl = ctrl.Parent;
					}
					if (ctrl != null)
					{
						string decorator = null;
						if (ctrl is UserControlItemProxy)
						{
							decorator = ((UserControlItemProxy)ctrl).Decorator;
						}
						else
						{
							decorator = ProxyUtils.GetIdDecorator((IControlProxy)ctrl);
						}

						if (decorator != null && decorator.Length > 0)
						{
							old = FindControlCustom(ctrl, decorator + insertingControl.ID);
							if (old != null)
							{
								insertingControl.ID = insertingControl.ID + extString;
								result = CheckForControlConflicts(newParent, insertingControl);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44041, ResultSeverity.Error, "Unexpected error occurred while attempting to check for control name conflicts.", e);
			}
			return result;
		}

		/// <summary>
		/// Converts the string to the property's type and writes it only when it differs from the
		/// current value. Strings are compared by text. Other values are compared by reference, so
		/// a newly converted value is always written. A read-only property gives 44016. A
		/// WebControl with no such property still maps Top and Left onto its style.
		/// </summary>
		private Result UpdateControlProperty(Control elem, string name, string val)
		{
			Result result = Result.Success;
			if (elem != null)
			{
				PropertyInfo property = FindProperty(elem, name);

				if (property != null)
				{
					if (property.CanWrite)
					{
						object valObj = Converter.StringToObject(val, property.PropertyType);

						if (property.PropertyType.IsAssignableFrom(valObj.GetType()))
						{
							if (property.CanRead)
							{
								object oldVal = property.GetValue(elem, null);

								if (valObj is string)
								{
									string oldString = Converter.CastToString(oldVal == null ? "" : oldVal);
									string newString = Converter.CastToString(valObj == null ? "" : valObj);

									if (oldString != newString)
									{
										property.SetValue(elem, newString, null);
									}
								}
								else if (oldVal != valObj)
								{
									property.SetValue(elem, valObj, null);
								}
							}
							else
							{
								property.SetValue(elem, valObj, null);
							}
						}
					}
					else
					{
						result = GetError(44016,"Property '"+property.Name+"' on control '"+elem.GetType().FullName+"' has no set accessor.");
					}
				}
				else if (elem is WebControl)
				{
					switch (name)
					{
						case "Top" :
							((WebControl)elem).Style["TOP"] = val;
							break;
						case "Left" :
							((WebControl)elem).Style["LEFT"] = val;
							break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Updates each of the page's subdocuments.  The subdocument must be a control item and inherit from <see cref="IUserControlItemProxy">IUserControlItemProxy</see>.
		/// </summary>
		/// <param name="changeList">The dictionary containing the changes as xml, keyed by the 'id' of the subdocument.</param>
		/// <param name="controlList">The dictionary containing the controls to update, keyed by the 'id' of the subdocument.</param>
		/// <returns>A <see cref="Result">Result</see> object indicating success or failure.</returns>
		private Result UpdateSubDocuments(IDictionary changeList, IDictionary controlList)
		{
			Result result = Result.Success;
			try
			{
				XmlDocument doc = new XmlDocument();
				foreach (DictionaryEntry control in controlList)
				{
					if (control.Value is IUserControlItemProxy)
					{
						XmlElement changes = doc.CreateElement("CHANGE");
						XmlElement origChanges = ((XmlElement)changeList[control.Key]);
						if (origChanges != null)
						{
							changes.InnerXml = origChanges.OuterXml;
							((IUserControlItemProxy)control.Value).SubDocumentChanges = changes;
							((IUserControlItemProxy)control.Value).UseTemporaryChanges = this.m_UseTemporaryChanges;
						}
						else
						{
							result = new Result(44126, ResultSeverity.Error, "Unable to locate the changes xml element for the subdocument " + ((Control)control.Value).ID);
						}

						if (control.Value is Control)
						{
							XmlNode parent = origChanges.ParentNode;
							if (parent != null)
							{
								if (parent.Attributes["id"] != null)
								{
									XmlAttribute parentId = doc.CreateAttribute("parent");
									parentId.Value = parent.Attributes["id"].Value;
									changes.Attributes.Append(parentId);
									parent.RemoveChild(origChanges);
								}
								else
								{
									result = new Result(44125, ResultSeverity.Error, "Parent xml element has no identification tag for sub-document " + ((Control)control.Value).ID);
								}
							}
							else
							{
								result = new Result(44125, ResultSeverity.Error, "A subdocument was encountered with no parent element.  SubDoc: " + ((Control)control.Value).ID);
							}
						}
						else
						{
							result = new Result(44127, ResultSeverity.Error, "Subdocument encountered that is not a valid control object");
						}

						if (result.IsSuccess)
						{
							XmlAttribute time = doc.CreateAttribute("time");
							time.Value = m_LatestChangesTime.ToUniversalTime().ToShortDateString() + " " + m_LatestChangesTime.ToUniversalTime().ToLongTimeString();
							changes.Attributes.Append(time);

							XmlAttribute isSubDoc = doc.CreateAttribute("isSubDoc");
							isSubDoc.Value = "true";
							changes.Attributes.Append(isSubDoc);
						}
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44128, ResultSeverity.Error, "An unexpected error occurred while attempting to update a page's subdocuments.", e);
			}
			return result;
		}

		private Result GetError(long code, string msg)
		{
			return GetError(code, msg, ResultSeverity.Error);
		}

		/// <summary>
		/// Builds "AS_X Parsing Error (file F, line L, col C): msg" using the scanner's current
		/// position; line and column count from 0.
		/// </summary>
		private Result GetError(long code, string msg, ResultSeverity sev)
		{
			return new Result(code, sev, String.Format("AS_X Parsing Error (file {3}, line {0}, col {1}): {2}", m_Line, m_Column, msg, m_FileSource));
		}

		/// <summary>
		/// Checks the root's direct children first, then searches the whole tree depth-first.
		/// </summary>
		private Control GetControl(string id)
		{
			Control c = this.FindControlCustom(m_Parent, id);
			if (c != null) return c;
			return FindChildControl(id, m_Parent);
		}

		/// <summary>
		/// Walks the child collections that ProxyUtils reports, which may be a proxy's own lists,
		/// and stops at the first match. A child matches by plain id, or as a proxy whose decorator
		/// plus id equals its ID, so decorator "Tab1_" and id "Name" match "Tab1_Name".
		/// </summary>
		private Control FindChildControl(string id, Control parent)
		{
			Control result = null;
			string collectionName;
			object collection;
			ProxyUtils.GetChildCollection(parent, out collection, out collectionName);
			IEnumerator e = ((IEnumerable)collection).GetEnumerator();
			while (result == null && e.MoveNext())
			{
				Control child = (Control)e.Current;
				if (child.ID == id)
				{
					result = child;
				}
				else if (child is IControlProxy && ProxyUtils.GetIdDecorator((IControlProxy)child) + id == child.ID)
				{
					result = child;
				}
				else
				{
					result = FindChildControl(id, child);
				}
			}
			return result;
		}

		/// <summary>
		/// Decides whether an existing control must leave its current parent. From an HTML or
		/// panel-like parent it moves when the two parents are unrelated. When one contains the
		/// other, it moves only if a real proxy lies between them or if it goes into a proxy from a
		/// body, form or top-level panel. From other parents it moves to or from the main form only
		/// with a proxy on the other side. Children of a SearchGridLayoutProxy never move to the
		/// main form.
		/// </summary>
		private bool ShouldRemoveFromParent(Control newParent, Control formerParent, Control child)
		{
			bool retVal = false;
			if (formerParent != null && newParent != null)
			{
				if (IsSpecialParent(formerParent))
				{ 
					if (IsParentCont(newParent, formerParent) || IsParentCont(formerParent, newParent))
					{
						Control parcont;
						Control otherCont;
						if (IsParentCont(newParent, formerParent))
						{
							parcont = newParent;
							otherCont = formerParent;
						}
						else
						{
							parcont = formerParent;
							otherCont = newParent;
						}
						bool hasChildProxy = HasChildProxy(parcont, otherCont);
						if (hasChildProxy)
						{
							retVal = true;
						}
						else
						{
							if (newParent is IControlProxy)
							{
								if(formerParent is Panel && formerParent.Parent == m_MainForm)
								{
									// if the form is within a panel that was added for a page extension then return true
									retVal = true;
								}
								else if (formerParent is HtmlBodyTag || formerParent is HtmlFormTag)
								{
									retVal = true;
								}
							}
						}
					}
					else
					{
						retVal = true;
					}
				}
				else 
				{
					if (newParent == m_MainForm && !(formerParent is SearchGridLayoutProxy))
					{
						if (formerParent is IControlProxy)
						{
							retVal = true;
						}
					}
					else if (formerParent == m_MainForm)
					{
						if (newParent is IControlProxy)
						{
							retVal = true;
						}
					}
					else if (newParent is IControlProxy && formerParent is IControlProxy)
					{
						if (newParent != m_MainForm || (!(formerParent is SearchGridLayoutProxy)))
						{
							retVal = true;
						}
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// HTML controls, unsupported elements, body and form tags, and panels other than the main
		/// form, search grid layouts and group boxes count as special.
		/// </summary>
		private bool IsSpecialParent(Control parent)
		{
			bool retVal = false;
			if (parent is UnsupportedElement || parent is HtmlControl)
			{
				retVal = true;
			}
			else if (parent is Panel && parent != m_MainForm && !(parent is SearchGridLayoutProxy) && !(parent is GroupBoxProxy))
			{
				retVal = true;
			}
			else if (parent is HtmlBodyTag || parent is HtmlFormTag)
			{
				retVal = true;
			}
			return retVal;
		}

		/// <summary>
		/// Collects the tokens after a text control's opening tag up to the closing tag whose name,
		/// with spaces removed and lower-cased, starts with "&lt;/" plus the opening name. For
		/// "&lt;hwc:Label id='x'&gt;" that is "&lt;/hwc:label". Whitespace comes back as single
		/// spaces, and a tag ending in " /&gt;" yields "".
		/// </summary>
		private string ConsumeChildElements(string src)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(src, @"<(?'tag'(hwc:)?[^\s]+)");
			string endTag = "</" + m.Groups["tag"].Value.ToLower();
			bool hasChildren = true;
			if (!src.EndsWith(" />"))
			{
				while (hasChildren)
				{
					string nextTag = GetNextTag();
					// if end tag found && endtag equals something like: '</hwc:family'
					if (nextTag.StartsWith("</") && nextTag.Replace(" ","").ToLower().StartsWith(endTag))
					{
						hasChildren = false;
					}
					else
					{
						sb.Append(nextTag);
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Walks from the child's parent upward and stops before the given ancestor; an
		/// UnsupportedElement does not count as a proxy here.
		/// </summary>
		private bool HasChildProxy(Control parent, Control child)
		{
			for (Control cur = child.Parent; cur != parent && cur != null; cur = cur.Parent)
			{
				if (cur is IControlProxy && !(cur is UnsupportedElement))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True only when parent is a strict ancestor of child.
		/// </summary>
		private bool IsParentCont(Control parent, Control child)
		{
			if (child != null)
			{
				for (Control cur = child.Parent; cur != null; cur = cur.Parent)
				{
					if (cur == parent)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Inserts "[AgencyName]" before the last ".as" extension, checking by default that the
		/// decorated page file exists.
		/// </summary>
		public static string DecorateUrl(string url, IAccessUser usr, Page page)
		{
			return DecorateUrl(url, usr, page, true);
		}

		/// <summary>
		/// Searches backward for ".as" before the query string, or before the last three
		/// characters. So "/a/B.aspx" with name N becomes "/a/B[N].aspx", and a query string is
		/// kept. When test is true, the new URL is used only if its path, with any query removed,
		/// an http host stripped and the application path mapped to disk, names an existing file.
		/// </summary>
		public static string DecorateUrl(string url, IAccessUser usr, Page page, bool test)
		{
			if (url != null)
			{
				int pos = url.LastIndexOf('?');
				if (pos == -1)
				{
					pos = url.Length - 3; //look slightly before the end of the string
				}
				int aspLoc = url.ToLower().LastIndexOf(".as", pos, pos - 1);
				if (aspLoc > -1)
				{
					string newUrl = string.Format("{0}[{1}]{2}", url.Substring(0, aspLoc), ServerApplication.AgencyName, url.Substring(aspLoc));
					string testUrl = newUrl;
					int p = newUrl.LastIndexOf('?');
					if (p > -1)
					{
						testUrl = newUrl.Substring(0, p);
					}
					if (testUrl.ToLower().StartsWith("http://"))
					{
						testUrl = HttpUtility.UrlDecode(new Uri(testUrl).AbsolutePath);
					}
					if (testUrl.ToLower().StartsWith(page.Request.ApplicationPath.ToLower()))
					{
						testUrl = page.Server.MapPath(testUrl);
					}
					if (!test || File.Exists(testUrl))
					{
						url = newUrl;
					}
				}
			}
			return url;
		}

		/// <summary>
		/// Gives the tag name a closing tag is compared with: a proxy's source tag name, IMG,
		/// TABLE, TD or TR for those HTML controls, or else the upper-cased class name.
		/// </summary>
		private string GetTagName(Control ctrl)
		{
			string retVal = string.Empty;
			if (ctrl is IControlProxy)
			{
				retVal = ((IControlProxy)ctrl).SrcTagName;
			}
			else 
			{
				string classType = ctrl.GetType().Name;
				switch (classType)
				{
					case "HtmlImage":
						retVal = "IMG";
						break;
					case "HtmlTable":
						retVal = "TABLE";
						break;
					case "HtmlTableCell":
						retVal = "TD";
						break;
					case "HtmlTableRow":
						retVal = "TR";
						break;
					default:
						retVal = classType.ToUpper();
						break;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Single tags get no children and no closing tag. HtmlElement proxies decide through
		/// IsSingle, other proxies when the tag ends in "/&gt;", and images always; everything else
		/// waits for a closing tag.
		/// </summary>
		private bool IsSingleTag(Control ctrl, string tag)
		{
			bool retVal = false;
			if (ctrl is HtmlElement)
			{
				retVal = ((HtmlElement)ctrl).IsSingle;
			}
			else if (ctrl is IControlProxy)
			{
				if (tag.EndsWith("/>"))
				{
					retVal = true;
				}
            }
            else if (ctrl is HtmlImage)
            {
                retVal = true;
            }
			return retVal;
		}

		/// <summary>
		/// Tries an exact match and then a case-insensitive one, returning the first property whose
		/// name matches.
		/// </summary>
		private PropertyInfo FindProperty(object obj, string name)
		{
			PropertyInfo retVal = null;
			if (obj != null)
			{
				Type classType = obj.GetType();

				// Verify the name that is found corresponds to an element
				// within the parent element.
				// Check first if an exact match is possible.
				retVal = classType.GetProperty(name);

				// To avoid case sensitive issues, we'll need to loop 
				// through all the classes properties and test
				// each of them

				if (retVal == null)
				{
					string uppName = name.ToUpper();
					PropertyInfo[] properties = classType.GetProperties();
					foreach (PropertyInfo prop in properties)
					{
						if (prop.Name.ToUpper() == uppName)
						{
							retVal = prop;
							break;
						}
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Applies one attribute. A style is split into name:value pairs, so "top: 10px; left:5px"
		/// adds top=10px and left=5px. An id gets the decorator prefix. Height and width are parsed
		/// as int or Unit, with a trailing % giving a percentage. Other names go to a matching
		/// property, or for a proxy without one to its attributes.
		/// </summary>
		private Result SetControlProperty(Control elem, string aname, string aval)
		{
			Result result = Result.Success;
			try
			{
				if (aname.ToLower() == "style")
				{
					if (elem is HtmlControl)
					{
						HtmlControl htmlCont = (HtmlControl)elem;
						int vpos = aval.IndexOf(':');
						int ppos = 0;
						while (vpos > -1)
						{
							string property = aval.Substring(ppos, vpos - ppos).Trim();
							if (property.Length > 0)
							{
								int spos = aval.IndexOf(';', vpos);
								if (spos == -1) spos = aval.Length;
								string val = aval.Substring(vpos + 1, spos - vpos - 1).Trim();

								htmlCont.Style.Add(property, val);

								// Move on past the semi colon
								ppos = spos + 1;
								// Get the next property
								vpos = aval.IndexOf(':', spos);

								// Skip all unvalid / empty properties until we hit one with a colon
								if (ppos < aval.Length)
								{
									int nextspos = aval.IndexOf(';', ppos);
									if (nextspos > -1 && nextspos < vpos) 
									{
										ppos = nextspos + 1;
									}
								}
							}
							else
							{
								int spos = aval.IndexOf(';', vpos);
								if (spos == -1) spos = aval.Length;
								ppos = spos + 1;
								vpos = aval.IndexOf(':', spos);
							}
						}
					}
					else if (elem is WebControl)
					{
						WebControl webCont = (WebControl)elem;
						int vpos = aval.IndexOf(':');
						int ppos = 0;
						while (vpos > -1)
						{
							string property = aval.Substring(ppos, vpos - ppos).Trim();
							if (property.Length > 0)
							{
								int spos = aval.IndexOf(';', vpos);
								if (spos == -1) spos = aval.Length;
								string val = aval.Substring(vpos + 1, spos - vpos - 1).Trim();

								webCont.Style.Add(property, val);

								// Move on past the semi colon
								ppos = spos + 1;
								// Get the next property
								vpos = aval.IndexOf(':', spos);

								// Skip all unvalid / empty properties until we hit one with a colon
								if (ppos < aval.Length)
								{
									int nextspos = aval.IndexOf(';', ppos);
									if (nextspos > -1 && nextspos < vpos) 
									{
										ppos = nextspos + 1;
									}
								}
							}
							else
							{
								int spos = aval.IndexOf(';', vpos);
								if (spos == -1) spos = aval.Length;
								ppos = spos + 1;
								vpos = aval.IndexOf(':', spos);
							}
						}
					}
					else if (elem is HtmlElement)
					{
						HtmlElement htmlElem = (HtmlElement)elem;
						htmlElem.Attributes.Add(aname, aval);
					}
				}
				else if(aname.ToLower() == "id")
				{
					elem.ID = m_ControlDecorator + aval;
				}
				else if(aname.ToLower() == "enableviewstate")
				{
					elem.EnableViewState = Boolean.Parse(aval);
				}
				else if (aname.ToLower() == "height" || aname.ToLower() == "width")
				{
					PropertyInfo property = FindProperty(elem, aname);
					if (property != null && aval != null && aval.Length > 0)
					{
						if (property.PropertyType == 0.GetType())
						{
							property.SetValue(elem, ProxyUtils.ParseUnit(aval), null);
						}
						else if (property.PropertyType.FullName == "System.Web.UI.WebControls.Unit")
						{
							Unit unit;
							if (aval.EndsWith("%"))
							{
								unit = Unit.Percentage(ProxyUtils.ParseUnit(aval));
							}
							else
							{
								unit = Unit.Pixel(ProxyUtils.ParseUnit(aval));
							}
							property.SetValue(elem, unit, null);
						}
						else if (property.PropertyType == Type.GetType("System.String"))
						{
							property.SetValue(elem, aval, null);
						}
					}
				}
				else 
				{
					PropertyInfo property = FindProperty(elem, aname);
					
					if (property != null)
					{
						bool set = true;
						// A missing value becomes "" for string properties and skips all other
						// types; a read-only property is left unchanged without an error.
						if (aval == null)
						{
							if (property.PropertyType == typeof(String))
								aval = "";
							else
								set = false;
						}

						if (set)
						{
							if (property.CanWrite)
							{
								property.SetValue(elem, Converter.StringToObject(aval, property.PropertyType), null);
							}
						}
					}
					else if (elem is IControlProxy)
					{
						((WebControl)elem).Attributes.Add(aname, aval);
					}
				}
			}
			catch (Exception e)
			{
				result = new Result(44124, ResultSeverity.Error, String.Format("Unexpected error while attempting to set a control value. control = {0} , att name = {1} , att value = {2}", elem.ID, aname, aval), e);
			}
			return result;
		}

        /// <summary>
        /// Get the correct file source locations for temporary change control
        /// </summary>
		private Result ValidateFileName(string filePath, bool forSaving)
		{
			// Sets m_FileSource to the full path and requires the original file to exist, or
			// returns Critical 44000. In temporary mode, a path not already ending in ".temp"
			// becomes "<dir>\<name>.temp": always when saving, and when loading only if that copy
			// exists. So C:\site\a.aspx is read from C:\site\a.aspx.temp only after a save has
			// created it.
			Result result = Result.Success;
			try
			{
				FileInfo file = new FileInfo(filePath);
				m_FileSource = file.FullName;

				if (File.Exists(m_FileSource))
				{
					if (m_UseTemporaryChanges && !m_FileSource.ToUpper().EndsWith(".TEMP"))
					{
						// Changes are kept in a ".temp" copy beside the original file, so the original
						// stays untouched and the changes can later be merged or discarded
						string fileName = file.Name;
						string tempFile = file.DirectoryName + "\\" + fileName + ".temp";

						if (forSaving)
						{
							m_FileSource = tempFile;
						}
						else
						{
							if (File.Exists(tempFile))
							{
								m_FileSource = tempFile;
							}
						}
					}
				}
				else
				{
                    result = new Result(44000, ResultSeverity.Critical, "Cannot find file " + filePath);
				}
			}
			catch (Exception e)
			{
				result = new Result(44109, ResultSeverity.Error, "An unexpected error has occurred while attempting to locate the correct file name", e);
			}
			return result;
		}

		/// <summary>
		/// Needs HttpContext.Current. With no application path, the virtual path has its slashes
		/// turned into backslashes and is joined to the directory of the request's physical path,
		/// so "/pages/a.aspx" with "C:\t\run.aspx" gives "C:\t\pages\a.aspx". Otherwise
		/// Server.MapPath is used.
		/// </summary>
		private static string MapPath(string virtualPath)
		{            
            string tmpPath = "";

		    if (HttpContext.Current.Request.ApplicationPath == null)
		    {
		        // this case handles unit testing
		        FileInfo cgiInfo = new FileInfo(HttpContext.Current.Request.PhysicalPath);

		        tmpPath = System.IO.Path.Combine(cgiInfo.DirectoryName, (virtualPath.Replace("/", "\\").TrimStart('\\')));
		    }
		    else
		    {
		        tmpPath = HttpContext.Current.Server.MapPath(virtualPath);
		    }

			return tmpPath;
		}
	}
}
