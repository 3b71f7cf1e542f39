using System;
using System.Collections.Specialized;
using System.IO;
using System.Security.Policy;
using System.Web;
using System.Web.UI;
using System.Xml;
using Welririx.Core;
using Welririx.Core.AgencyUtils;
using Welririx.ServerControls;
using Welririx.Core.Business;
using Microsoft.CSharp;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Text;
using Welririx.UI.Web;

namespace Welririx.UI.Web
{
	/// <summary>
	/// The AgencyComponentLinkManager class is used to secialize the adding, modifying, deleting
	/// and compiling of the agency component links.  The "ComponentLinks" element ancestor of the
	/// agency config file is used to store this information.  For each Welririx Family and Applet, 
	/// there is an associted node within the agency config file.  For each page linked to, a node
	/// is created under the WelririxPage node it resides under indicating which agency extended
	/// page is to be used.
	/// </summary>
	public abstract class AgencyCompLinkManager
	{

        #region Utilities

        /// <summary>
        /// Splits "a.b.c.d" into {"a", "b.c", "d"}: first segment, middle segments rejoined, last
        /// segment.
        /// </summary>
        public static string[] ParseMoniker(string moniker)
        {
            string[] monikerArray = new string[3];
            string[] m = moniker.Split('.');
            monikerArray[0] = m[0];
            // Needs at least two segments; with none, the count m.Length - 2 is -1 and Join
            // throws.
            monikerArray[1] = String.Join(".", m, 1, m.Length - 2);
            monikerArray[2] = m[m.Length - 1];

            return monikerArray;
        }

        #region Deletion

        /// <summary>
        /// Defaults to also deleting the extension class and its files.
        /// </summary>
        public static Result DeleteComponentLink(string linkMoniker, string welririxFamily,
            string welririxApplet, string welririxPage)
        {
            return DeleteComponentLink(linkMoniker, welririxFamily, welririxApplet, welririxPage, true);
        }

		/// <summary>
		/// DeleteComponentLink deletes the node indicating the Welririx page and Welririx
		/// applet whose family link is to be deleted.  If it's the last one child of any 
		/// of it's parents parents, those nodes are deleted too.
		/// </summary>
		/// <returns>Indicates whether the operation was successful or not.</returns>
		/// <param name="linkMoniker">Moniker of the component being deleted.</param>
		/// <param name="welririxFamily">Welririx family of the component to be deleted.</param>
		/// <param name="welririxApplet">Welririx applet of the component to be deleted.</param>
		/// <param name="welririxPage">Welririx page of the component to be deleted.</param>
        public static Result DeleteComponentLink(string linkMoniker, string welririxFamily,
            string welririxApplet, string welririxPage, bool deleteAgencyClassAndFiles)
        {
            //Need to remove the Welririx Family from the agency doc.

            Result res = Result.Success;
            // OpenDocToWrite is expected to take a file lock; every exit path below either saves
            // the document or calls ReleaseFileLock.
            XmlDocument doc = null;

            // Open config file:
            doc = AgencyConfig.OpenDocToWrite();

            try
            {
                if (doc != null)
                {
                    string compName = Moniker.GetCompName(linkMoniker);
                    // The namespace is everything before the last dot; a moniker without a dot
                    // makes Substring throw before any lock-protected work.
                    string nameSpace = linkMoniker.Substring(0, linkMoniker.LastIndexOf("."));
                    XmlNode linksNode = AgencyConfig.GetPageLinksNode(doc, false);
                    if (linksNode != null)
                    {
                        XmlNode familyNode = AgencyConfig.GetWelririxFamilyNode(doc, welririxFamily, false, linksNode);
                        
                        if (familyNode != null)
                        {
                            XmlNode appletNode = AgencyConfig.GetWelririxAppletNode(doc, welririxApplet, false, familyNode);
                            if (appletNode != null)
                            {
                                XmlNode welririxPageNode = AgencyConfig.GetWelririxPageNode(doc, welririxPage, false, appletNode);
                                if (welririxPageNode != null)
                                {
                                    bool foundIt = false;
                                    foreach (XmlNode pageLink in welririxPageNode.ChildNodes)
                                    {
                                        // Class and namespace are compared case-insensitively, and
                                        // only elements with both attributes qualify.
                                        if (pageLink.NodeType == XmlNodeType.Element &&
                                            pageLink.Attributes["class"] != null && pageLink.Attributes["namespace"] != null &&
                                            pageLink.Attributes["class"].Value.ToUpper() == compName.ToUpper() &&
                                            pageLink.Attributes["namespace"].Value.ToUpper() == nameSpace.ToUpper())
                                        {
                                            //Let's delete this link and we're done. We need to leave the
                                            //other item nodes.
                                            foundIt = true;
                                            pageLink.ParentNode.RemoveChild(pageLink);
                                            // Stops after the first match, which also avoids
                                            // changing ChildNodes while it is being enumerated.
                                            break;
                                        }
                                    }
                                    // When class and files are kept, a missing link is not an
                                    // error and the document is saved anyway.
                                    if (deleteAgencyClassAndFiles)
                                    {
                                        if (foundIt)
                                        {
                                            //Attempt to delete the linked agency applet and it's dll.
                                            res = DeleteAgencyClassAndFiles(doc, nameSpace, compName);
                                        }
                                        else
                                        {
                                            res = new Result(44076, ResultSeverity.Error,
                                                "Unable to find the page link to delete in the agency configuration file.");
                                        }
                                    }
                                }
                                else
                                {
                                    res = new Result(44081, ResultSeverity.Error,
                                        "Unable to find the Welririx page in the agency configuration file");
                                }
                            }
                            else
                            {
                                res = new Result(44077, ResultSeverity.Error,
                                    "Unable to find the Welririx applet in the agency configuration file.");
                            }
                        }
                        else
                        {
                            res = new Result(44078, ResultSeverity.Error,
                                "Unable to find the Welririx family node in the agency configuration file.");
                        }
                    }
                    else
                    {
                        res = new Result(44079, ResultSeverity.Error,
                            "Unable to find the page links node in the agency configuration file.");
                    }
                }
                else
                {
                    res = new Result(44080, ResultSeverity.Error,
                        "Unable to open the agency configuration file for deleting component link.");
                }


                //Save this file before we do anything, only if no error.

                if (res.IsSuccess)
                {
                    // Success saves and returns without ReleaseFileLock, so SaveDocument is relied
                    // on to end the lock; failures fall through to the release below.
                    AgencyConfig.SaveDocument(doc);
                    return res;
                }
            }
            catch (Exception e)
            {
                AgencyConfig.ReleaseFileLock();
                // The lock is released before rethrowing so a failed delete does not leave the
                // configuration file locked.
                throw e;
            }

            AgencyConfig.ReleaseFileLock();
            return res;
        }

		/// <summary>
		/// DeleteAgencyClassAndFiles deletes the cs and ascx as well as the corresponding
		/// .dll or .dll.mod MSIL assembly from the bin for the enhanced applet.
		/// </summary>
		/// <param name="classNamespace">The namespace of the enhanced applet.</param>
		/// <param name="className">The class name of the enhanced applet.</param>
        public static Result DeleteAgencyClassAndFiles(XmlDocument agencyDoc, 
            string classNamespace, string className)
        {
            Result res = Result.Success;
            string assemblyName = "";
            // Reads rootpath and dll before removing the node, because they are needed to locate
            // the files afterwards.
            XmlNode node = AgencyConfig.GetExtClassNode(agencyDoc, classNamespace, className);
            if (node != null)
            {
                string rootPath = null;
                if (node.Attributes["rootpath"] != null)
                    rootPath = node.Attributes["rootpath"].Value;
                if (node.Attributes["dll"] != null)
                    assemblyName = node.Attributes["dll"].Value;

                //Delete the entire node and child element
                node.ParentNode.RemoveChild(node);

                // The node is already removed from the in-memory document; callers save only on
                // success, so a file failure leaves the saved configuration unchanged.
                res = DeleteAllLinkFiles(agencyDoc, classNamespace + "." + className, 
                    assemblyName, rootPath);
            }
            else
            {
                res = new Result(44075, ResultSeverity.Error,
                    "Unable to find the linked class in the agency configuration file.");
            }

            return res;
        }

        /// <summary>
        /// Opens, locks and saves the configuration itself; use the other overload when the caller
        /// already holds the document.
        /// </summary>
        public static Result DeleteAgencyClassAndFiles(string classNamespace, string className)
        {
            Result res = Result.Success;
            XmlDocument doc = AgencyConfig.OpenDocToWrite();

            try
            {
                res = DeleteAgencyClassAndFiles(doc, classNamespace, className);

                //Save this file before we do anything, only if no error.
                if (res.IsSuccess)
                {
                    AgencyConfig.SaveDocument(doc);
                }
                else
                {
                    AgencyConfig.ReleaseFileLock();
                }
            }
            catch (Exception e)
            {
                AgencyConfig.ReleaseFileLock();
                // Unlike DeleteComponentLink, exceptions become an error Result instead of
                // propagating.
                res = new Result(44093, ResultSeverity.Error, "Unexpected error while attempting to delete the agency class.", e);
            }

            return res;
        }

		/// <summary>
		/// DeleteControlCollection deletes the generated user control as well as
		/// the agency .cs file if it still exists.  It also compiles the just
		/// generated agency enhanced applet.  It then updates the agency application's
		/// configuration file and saves it.
		/// </summary>
		/// <param name="linkMoniker">The link moniker for the component whose control collection 
		/// is to be deleted.</param>
		public static Result DeleteControlCollection(string linkMoniker)
		{
            Result res = Result.Success;

            //Need to get the assembly name first
            string compName = Moniker.GetCompName(linkMoniker);
            string nameSpace = linkMoniker.Substring(0, linkMoniker.LastIndexOf("."));

            // Open doc to read/write
            XmlDocument agencyDoc = AgencyConfig.OpenDocToWrite();

            try
            {
                if (agencyDoc != null)
                {
                    XmlNode node = AgencyConfig.GetExtClassNode(agencyDoc, nameSpace, compName);
                    if (node != null)
                    {
                        // Nothing happens without a "cont" attribute: the lock is released and
                        // success is returned.
                        if (node.Attributes["cont"] != null)
                        {
                            string rootPath = null;
                            if (node.Attributes["rootpath"] != null)
                                rootPath = node.Attributes["rootpath"].Value;

                            //Need to remove the attribute, because it indicates that there
                            //is a control collection for this component.
                            node.Attributes.Remove(node.Attributes["cont"]);

                            // Assumes the node has a "dll" attribute; if it is missing this
                            // throws, and the catch rethrows after releasing the lock.
                            string oldAssembly = node.Attributes["dll"].Value;

                            //Get the path to the virtual root folder where the control and page reside.
                            string strFolderNameTemp = AgencyConfig.RelativeSourceFilePath;
                            // rootPath is appended without adding a slash, so it must already end
                            // with one.
                            if (rootPath != null && rootPath.Length > 0)
                                strFolderNameTemp += rootPath;

                            strFolderNameTemp =
                                HttpContext.Current.Request.MapPath(strFolderNameTemp);


                            //Delete the corresponding .cs file for the linked component - 
                            //if it exists, for some reason it may not exist in some circumstances.
                            string agencyCSFileToDelete = strFolderNameTemp
                                + nameSpace.Replace(".", "_") + "_" + compName + ".cs";

                            // A missing .cs file skips recompilation but still deletes the control
                            // files and saves.
                            if (File.Exists(agencyCSFileToDelete))
                            {
                                #region Remove compiled code

                                //Now remove the compiled code from the .cs
                                StreamReader agencyAppletReader = null;
                                string csData = null;

                                try
                                {
                                    agencyAppletReader = File.OpenText(agencyCSFileToDelete);
                                    csData = agencyAppletReader.ReadToEnd();
                                    agencyAppletReader.Close();
                                }
                                catch (Exception ex)
                                {
                                    res = new Result(44082, ResultSeverity.Error,
                                        "Unexpected error while attempting to read in the agency applet.", ex);
                                }

                                if (res.IsSuccess)
                                {
                                    // Cuts from "#region Properties" through the first
                                    // "#endregion" after it. The +10 is the length of
                                    // "#ENDREGION", so the text resumes right after that keyword.
                                    if (csData.ToUpper().IndexOf("#REGION PROPERTIES") != -1)
                                    {
                                        int index = csData.ToUpper().IndexOf("#REGION PROPERTIES");

                                        //Get the second half beginning with the precompile block.
                                        string endOfCSFile = csData.Substring(index);

                                        //Get only the region containning properties - without overrides.
                                        string propertyRegion = endOfCSFile.Substring(endOfCSFile.ToUpper().IndexOf("#ENDREGION") + 10);

                                        //Now get the portion of the file before.
                                        string beginningOfCSFile = csData.Substring(0, index - 0);

                                        //Concat the two pieces together.
                                        csData = beginningOfCSFile + propertyRegion;

                                        //Now write out the file.
                                        StreamWriter swToRefParent = null;

                                        try
                                        {
                                            // FileMode.Create truncates the existing file, so the
                                            // trimmed source replaces it completely.
                                            swToRefParent = new StreamWriter(new FileStream(agencyCSFileToDelete,
                                                FileMode.Create));

                                            if (swToRefParent != null)
                                            {
                                                swToRefParent.Write(csData);
                                                swToRefParent.Close();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            res = new Result(44083, ResultSeverity.Error,
                                                "Unexpected error while attempting to write out the agency applet.", ex);
                                        }
                                    }
                                    #endregion

                                    if (res.IsSuccess)
                                    {
                                        // The filename for the .cs and usercontrol .ascx,
                                        // is the component moniker with "_" replacing the periods.

                                        // Now it is necessary to remove the assembly file from the bin folder.
                                        // This file was created when the link was created (must have a
                                        // "linkmoniker_tableField_identity.dll" i.e.
                                        // "Agency2App_HandymanApplets_WrkrLicStsXref_Handyman_Business_WrkrLicenseStatus_ActionProgress_123.dll"
                                        // , but now must be deleted
                                        // and replaced by "linkmoniker_tableField.dll", i.e.
                                        // "Agency2App_HandymanApplets_WrkrLicStsXref_Handyman_Business_WrkrLicenseStatus_ActionProgress.dll".
                                        // To do this, we must first change the file's identity number to 0.


                                        // First, we need the identity number appended to the assembly we want to remove.
                                        // This string will not have an extension; it can have either ".dll" or ".dll.mod"
                                        string identityString;
                                        // identityString receives the number suffix of the
                                        // existing assembly and is appended to the new assembly
                                        // name.
                                        AgencyConfig.GetIdentityNumberString(strFolderNameTemp + "bin\\",
                                            linkMoniker.Replace(".", "_"),
                                            oldAssembly, out identityString);

                                        // Now compile the component link to dll (remove cs)
                                        // Compile linked component into assembly, .dll
                                        res = AgencyCompLinkManager.CompileComponentLinkToDll(
                                            compName + identityString, null, compName,
                                                nameSpace.Substring(nameSpace.IndexOf(".") + 1), rootPath);

                                        // Only when the new file name differs is the old assembly
                                        // queued as locked and the "dll" attribute repointed; the
                                        // same name means the build overwrote it in place.
                                        if (res.IsSuccess &&
                                            (linkMoniker.Replace(".", "_") + identityString + ".dll").ToUpper() != oldAssembly.ToUpper())
                                        {
                                            // delete the old dll (or leave if locked):
                                            AgencyConfig.AddLockedAssembly(agencyDoc, rootPath, oldAssembly);

                                            // set to the assembly without identity # extension:
                                            if (node.Attributes["dll"] == null)
                                                node.Attributes.Append(agencyDoc.CreateAttribute("dll"));
                                            node.Attributes["dll"].Value = linkMoniker.Replace(".", "_") + identityString + ".dll";
                                        }
                                    }
                                }
                            }

                            if (res.IsSuccess)
                            {
                                //Delete the ascx and ascx.cs files from the file system.
                                res = DeleteControlLinkFiles(linkMoniker, rootPath);

                                if (res.IsSuccess)
                                {
                                    // Saves only when recompiling and deleting the files both
                                    // succeed; otherwise the removed "cont" attribute is discarded
                                    // with the unsaved document.
                                    AgencyConfig.SaveDocument(agencyDoc);
                                    return res;
                                }
                            }
                        }
                    }
                    else
                    {
                        res = new Result(44075, ResultSeverity.Error,
                            "Unable to find the linked agency class when attempting to delete the control collection.");
                    }
                }
                else
                {
                    res = new Result(44080, ResultSeverity.Error,
                        "Unable to open the agency configuration file for deleting control collection.");
                }
                AgencyConfig.ReleaseFileLock();
                return res;
            }
            catch (Exception e)
            {
                AgencyConfig.ReleaseFileLock();
                throw e;
            }
		}

		/// <summary>
		/// DeleteAllLinkFiles deletes all the source and compiled code created
		/// for the component.
		/// </summary>
		/// <param name="linkMoniker">The moniker for the link being deleted.</param>
		/// <param name="assemblyName">The name of the assembly the class is contained in
		/// that is being deleted</param>
		/// <param name="rootPath">The root path to the agency extended 
		/// XML configuration file.</param>
        private static Result DeleteAllLinkFiles(XmlDocument doc, string linkMoniker,
            string assemblyName, string rootPath)
        {
            Result res = Result.Success;

            //Get the path to the virtual root folder where the agency enhanced applet,
            //user control and page reside.
            string virtualFolderPath = AgencyConfig.RelativeSourceFilePath;

            if (rootPath != null && rootPath.Length > 0)
                virtualFolderPath += rootPath;

            virtualFolderPath = HttpContext.Current.Request.MapPath(virtualFolderPath);

            string filename = virtualFolderPath + linkMoniker.Replace(".", "_");

            try
            {
                //Attempt to delete the cs file.
                BackupAndDelete(filename + ".cs");
            }
            catch (Exception e)
            {
                res = new Result(44073, ResultSeverity.Error,
                    "An unexpected error has occurred while attempting to delete the linked enhanced applet.", e);
            }

            if (res.IsSuccess)
            {
                //Delete the ascx and ascx.cs files from the file system.
                res = DeleteControlLinkFiles(linkMoniker, rootPath);

                if (res.IsSuccess)
                {
                    //Attempt to delete the assembly from the bin.
                    try
                    {
                        // Unlike the other paths, a separator is inserted before "bin", so
                        // rootPath may or may not end with one.
                        BackupAndDelete(virtualFolderPath + @"\bin\" + assemblyName);
                    }
                    catch (Exception)
                    {
                        //The file might be locked.  If so we'll schedule it for later deletion.
                        AgencyConfig.AddLockedAssembly(doc, rootPath, assemblyName);
                    }
                    
                }
            }


            return res;
        }

        /// <summary>
        /// The "delete" is a rename to name_backup.ext that replaces any earlier backup, so one
        /// previous copy always remains. Example: X.cs becomes X_backup.cs.
        /// </summary>
        private static void BackupAndDelete(string file)
        {
            if (File.Exists(file))
            {
                string backupFile = Path.GetFileNameWithoutExtension(file) + "_backup" +
                    Path.GetExtension(file);
                string backupPath = Path.Combine(Path.GetDirectoryName(file), backupFile);

                if (File.Exists(backupPath))
                {
                    File.Delete(backupPath);
                }

                File.Move(file, backupPath);
            }
        }
        #endregion

		/// <summary>
		/// Deletes the specified user control and associated files comprising the generated
		/// enhanced user control collection.
		/// </summary>
		/// <param name="linkMoniker">The link moniker for the component whose control collection 
		/// is to be deleted.</param>
		/// <param name="rootPath">The root path to the agency enhanced applet and control.</param>
		/// <returns>Indicates whether the deletion was successful or not.</returns>
		private static Result DeleteControlLinkFiles(string linkMoniker, string rootPath)
		{
            Result res = Result.Success;

            // Need to get the physical path to the agency enhanced applet.  From that, this method
			// can find the agency page and control to be deleted.

            //Get the path to the virtual root folder where the agency enhanced applet,
			//user control and page reside.
			string virtualFolderPath = AgencyConfig.RelativeSourceFilePath;
			if(rootPath != null && rootPath.Length > 0)
				virtualFolderPath += rootPath;

            virtualFolderPath =
                HttpContext.Current.Request.MapPath(virtualFolderPath);

			string filename = virtualFolderPath + linkMoniker.Replace(".", "_");

            try
            {
                // Backs up the .ascx before its code-behind; if the first fails, the later files
                // are left in place and error 44074 is returned.
                BackupAndDelete(filename + "Control.ascx");
                BackupAndDelete(filename + "Control.ascx.cs");


                //Also delete the corresponding file in the thumbnails directory.
                string thumbFile = virtualFolderPath + "ThumbNails\\" + linkMoniker.Replace(".", "_") + "Control.jpg";
                BackupAndDelete(thumbFile);
            }
            catch (Exception e)
            {
                res = new Result(44074, ResultSeverity.Error,
                    "An unexpected error occurred while attempting to delete the user control collection files.", e);
            }
            return res;
		}

		#endregion

        #region Search Wizard Forms

		public static Result DeleteSearchForm(IWelririxPage page, string rootPath, string moniker)
        {
            Result res = Result.Success;

			// rootPath is normalised to end with "/" so the mapped folder can be joined directly
			// with file names.
			if(rootPath != null && !rootPath.EndsWith("/"))
				rootPath += "/";

			//Get the path to the virtual root folder where the agency enhanced applet,
			//user control and page reside.
			//	<ComponentLinks rootPath="Agency/Av2App/HandymanApplets/">
			string strFolderNameTemp = AgencyConfig.RelativeSourceFilePath;

			if(rootPath != null)
				strFolderNameTemp += rootPath;

			strFolderNameTemp =
				((Page)page).Server.MapPath(strFolderNameTemp);

			//Now get the name of this page, i.e. "SearchPage_DriverSearch.aspx"
			string mon = moniker.Replace(".", "_");
			//Should be "Agency2App_HandymanApplets_WrkrLicStsXref_Handyman_Business_WrkrLicenseStatus_ProcessDescription"

			if(File.Exists(strFolderNameTemp + mon + ".ascx"))
			{
				File.Delete(strFolderNameTemp + mon + ".ascx");
			}

			if(File.Exists(strFolderNameTemp + mon + ".ascx.cs"))
			{
				File.Delete(strFolderNameTemp + mon + ".ascx.cs");
			}

			if(File.Exists(strFolderNameTemp + mon + ".ascx.backup"))
			{
				File.Delete(strFolderNameTemp + mon + ".ascx.backup");
			}

			if(File.Exists(strFolderNameTemp + mon + ".ascx.changes"))
			{
				File.Delete(strFolderNameTemp + mon + ".ascx.changes");
			}

			if(File.Exists(strFolderNameTemp + mon + ".ascx.temp"))
			{
				File.Delete(strFolderNameTemp + mon + ".ascx.temp");
			}

			if(File.Exists(strFolderNameTemp + mon + ".ascx.temp.changes"))
			{
				File.Delete(strFolderNameTemp + mon + ".ascx.temp.changes");
			}

			//Also need to remove the DLL if exists.
			//Firstly, add all the file names to an array and delete them.
			StringCollection files = new StringCollection();
			
			// Throws if the bin folder does not exist. Files named by the moniker, with or without an
			// identity number after it, are removed; other components' files are kept.
			DirectoryInfo selectedDirInfo = new DirectoryInfo(strFolderNameTemp + "\\bin");
			foreach(FileInfo fi in selectedDirInfo.GetFiles())
			{
				string rest = fi.Name.StartsWith(mon) ? fi.Name.Substring(mon.Length) : null;
				if(rest != null && System.Text.RegularExpressions.Regex.IsMatch(rest, @"^(_?\d+)?\."))
				{
					files.Add(fi.FullName);
				}
			}

			// File names are collected first and deleted afterwards, so the directory listing is
			// not changed while it is read.
			foreach(string file in files)
			{
				try
				{
					File.Delete(file);
				}
				catch
				{
					//It might be locked
					res = AgencyConfig.AddLockedAssembly(file.Substring(file.LastIndexOf("\\") + 1), rootPath);
				}
			}
            return res;
        }

		/// <summary>
		/// Builds a virtual path only; nothing is checked on disk.
		/// </summary>
		public static string GetSearchFormVirtualPath(string rootPath, string moniker)
		{
			string strFolderNameTemp = AgencyConfig.RelativeSourceFilePath;

			if(rootPath != null && !rootPath.EndsWith("/"))
				rootPath += "/";

			if(rootPath != null)
				strFolderNameTemp += rootPath;


			return (strFolderNameTemp + moniker + ".ascx");

		}

        #endregion
        #region Compilation

        /// <summary>
        /// CompileComponentLinkToDll compiles an agency enhanced applet into a .dll assembly
        /// </summary>
        /// <param name="assemblyName">The name for the assembly to create.</param>
        /// <param name="controlName">The name for the .ascx and .ascx.cs to compile or null.</param>
        /// <param name="appletName">The name for the .cs file to compile or null.</param>
        /// <param name="tableFamily">The table family the enhanced applet resides in for decoding
        /// inheritance from the enhanced applet template.</param>
        /// <param name="rootPath">The root path to the agency extended pages and components.</param>
        public static Result CompileComponentLinkToDll(string assemblyName,
            string controlName, string appletName, string tableFamily,
            string rootPath)
        {
            Result res = Result.Success;
            try
            {
                ICodeCompiler compiler = null;
                CompilerResults results = null;
                string[] assemblies = null;
                string[] files = null;

                // Get compiler
                CSharpCodeProvider provider = new CSharpCodeProvider();
                compiler = provider.CreateCompiler();

                //Need location to look for the files.
                string rootAgencyPath = AgencyConfig.RelativeSourceFilePath;
                if (rootPath != null && rootPath.Length > 0)
                {
                    if (!rootPath.EndsWith("/"))
                        rootPath += "/";

                    rootAgencyPath += rootPath;
                }

                rootAgencyPath = HttpContext.Current.Request.MapPath(rootAgencyPath);

                string namePrefix = ServerApplication.AgencyName + "_" + 
                    tableFamily.Replace(".", "_") + "_";

                string appletFile = null;
                string controlFile = null;

                // Only the applet compiles alone, only the control compiles alone, or both compile
                // as a batch. With both null, appletFile is built from a null name.
                if (controlName != null)
                {
                    //Get the source file location and name
                    controlFile = rootAgencyPath + namePrefix + controlName + ".ascx.cs";

                    if (appletName != null)
                    {
                        //Get the source file location and name
                        appletFile = rootAgencyPath + namePrefix + appletName + ".cs";

                        files = new string[2] { appletFile, controlFile };
                    }
                    else
                        files = new string[1] { controlFile };
                }
                else
                {
                    //Get the source file location and name
                    appletFile = rootAgencyPath + namePrefix + appletName + ".cs";
				
                    files = new string[1] { appletFile };
                }

                // Get the framework directory from the location of the core library
                string frameworkPath = typeof(System.Object).Assembly.CodeBase;
                frameworkPath = new Uri(frameworkPath).LocalPath;
                frameworkPath = Directory.GetParent(frameworkPath).ToString();

                // Get references need to include in the assembly
                assemblies = new string[7] {
					ServerApplication.Path + "\\bin\\Core.dll",
					ServerApplication.Path + "\\bin\\ServerControls.dll",
                    frameworkPath + "\\System.dll",
                    frameworkPath + "\\System.Web.dll",
                    frameworkPath + "\\System.Data.dll",
                    frameworkPath + "\\System.Drawing.dll",
                    frameworkPath + "\\System.Xml.dll"
				};


				if (Directory.Exists(rootAgencyPath))
				{
					// Get path to assembly
					string assemblyPath = rootAgencyPath + @"bin\";
					
					if (!Directory.Exists(assemblyPath))
						Directory.CreateDirectory(assemblyPath);

					string fullyQualifiedAgencyAssemblyName = namePrefix + assemblyName + ".dll";

					//Get the final destination file for compilation
					string destinationFile = assemblyPath + 
						fullyQualifiedAgencyAssemblyName;

					//If the compliation was attempted with a non-valid identifier
					//the compiler will generate lengthy unreadable output.  This
					//exception will trap the error and create error handling 
					//within the application.
					if (appletName != null && !CodeGenerator.IsValidLanguageIndependentIdentifier(appletName))
					{
						string localMsg = NullDefault.StringDefault;
						
						//Mask exception file name from user.
						FileInfo fi = new FileInfo(destinationFile);
						
						// This result is immediately replaced; only the loaded localMsg is used
						// afterwards.
						res += ServerApplication.Strings.LoadLocalString(
							ref localMsg, null, "ComponentLinkGenerator_InvalidIdentifier");
					
						// The message shows only the assembly file name, not the full server path.
						res = new Result(0, ResultSeverity.Error,
								string.Format(localMsg, fi.Name));

						return res;
						
					}

					// Create compiler parameters for output
					CompilerParameters compilerParams = new CompilerParameters(
						assemblies, destinationFile, false);

					compilerParams.GenerateExecutable = false;
					compilerParams.GenerateInMemory = false;
					compilerParams.TreatWarningsAsErrors = false;
                    
                    // Create temp file directory location
                    if (!Directory.Exists(rootAgencyPath + "\\temp"))
                        Directory.CreateDirectory(rootAgencyPath + "\\temp");

                    // false keeps the compiler's temporary files from being preserved after
                    // compilation.
                    TempFileCollection tempFiles = new TempFileCollection(rootAgencyPath + "\\temp", false);
					compilerParams.TempFiles = tempFiles;
					
                    // The batch form is used only when both files exist; otherwise files holds one
                    // entry.
                    if (controlName != null && appletName != null)
                        results = compiler.CompileAssemblyFromFileBatch(compilerParams, files);
                    else
                        results = compiler.CompileAssemblyFromFile(compilerParams, files[0]);

					//Output any errors
					if(results.Errors.HasErrors) 
					{
						StringBuilder errorDesc = new StringBuilder();
						foreach (CompilerError error in results.Errors) 
						{
							if (error.IsWarning)
								continue;
							FileInfo fi = new FileInfo(error.FileName);
							errorDesc.AppendLine(
								"Compile Error: File: " + fi.Name + ", Number: " + error.ErrorNumber + ", Line: " 
								+ error.Line + ", Column: " + error.Column + ", Text: " + error.ErrorText);
						}
						res = new Result(53024, ResultSeverity.Error,
							"Unexpected compile errors while generating assembly. Errors: " + errorDesc.ToString());
					}

					if (res.IsSuccess)
						ServerApplication.LogEntry("PageLinkCompiler", ResultSeverity.Information,  0, 
							"Compiling agency extension information. Assembly = " + destinationFile +
							".  Results = " + results.NativeCompilerReturnValue + ".");
				}
				else
				{
					res = new Result(53025, ResultSeverity.Error,
						"Unable to find source directory. " + rootAgencyPath);
				}
			}
			catch (Exception e)
			{
				// Reuses code 53024 for both compile errors and unexpected exceptions, so callers
				// cannot tell them apart by code.
				res = new Result(53024, ResultSeverity.Error,
					"Unexpected error while compiling the assembly.", e);
			}

			return res;
		}
		#endregion
    }
}
