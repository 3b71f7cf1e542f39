using System;
using System.Xml;
using System.IO;
using System.Web;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.Runtime.Remoting;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Security;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;
using Welririx.Core.Data;
using System.Web.UI;
using Welririx.Core.AgencyUtils;
using System.Web.Services;

namespace Welririx.UI.Web.Agency
{
	/// <summary>
	/// Class used to generate agency extension code and assemblies to be used by the framework at runtime.
	/// </summary>
	[Serializable]	
	public sealed class ComponentLinkGenerator
	{
		/// <summary>
		/// Parent component moniker 
		/// </summary>
		private string m_ParentMoniker;
		/// <summary>
		/// Child component moniker
		/// </summary>
		private string m_ChildMoniker;
		/// <summary>
		/// Extension class name.
		/// </summary>
		private string m_ClassName;
		/// <summary>
		/// Child link property 
		/// </summary>
		private string m_ChildLinkProp;

		/// <summary>
		/// Parent link property
		/// </summary>
		private string m_ParentLinkProp;

	    //agency name
        private static string m_AgencyName        =  ServerApplication.AgencyName;
        /// <summary>
        /// Set only by the first CreateEnhAgencyApplet overload. When null, GetAgencyDocToWrite
        /// passes null family and applet names to InitializeNewConfigFile, and
        /// CreateExtExtensionNode reads its family and component name from it.
        /// </summary>
        private string m_LinkedPagesApplet;
        /// <summary>
        /// When null, CreateExtClassNode writes the parent moniker's component name into
        /// "parentcomplistid" in its place.
        /// </summary>
        private string m_LinkedCompListId;
		/// <summary>
		/// Page item to be associated with this component link.
		/// </summary>
		private BusObjPageItem m_PageItem;
		/// <summary>
		/// Root file path for component link.  This is where the codebehind will reside.
		/// </summary>
		private string m_RootPath;
		/// <summary>
		/// User control generator for this page.
		/// </summary>
		private UserControlGenerator m_UserControlGen;
		/// <summary>
		/// Configuration section to be associated with this extension class.
		/// </summary>
		private string m_Title;
		/// <summary>
		/// This flag will say if a new class should be generated or not for this link generator.
		/// </summary>
		private bool m_reuseExtClass = false;
		/// <summary>
		/// Should this object reuse an existing extension class as defined in the agency personalization file.
		/// </summary>	
        public bool ReuseExtClass
		{
			get
			{
				return m_reuseExtClass;
			}
			set
			{
				m_reuseExtClass = value;	
			}
		}

		/// <summary>
		/// Gets the ParentMoniker
		/// </summary>
		public string ParentMoniker
		{
			get
			{
				return m_ParentMoniker;
			}
		}

		/// <summary>
		/// Gets the Child Moniker
		/// </summary>
		public string ChildMoniker
		{
			get
			{
				return m_ChildMoniker;
			}
		}

		/// <summary>
		/// Gets/Sets the busobj page item to be associated with this component link.
		/// </summary>
		public BusObjPageItem PageItem
		{
			get
			{
				return m_PageItem;
			}
			set
			{
				m_PageItem = value;	
			}
		}

		/// <summary>
		/// Gets/Sets the extension class name
		/// </summary>
		public string ClassName
		{
			get
			{
				return m_ClassName;
			}
			set
			{
				m_ClassName = value;
			}
		}

		/// <summary>
		/// Gets/Sets the file path for the extension class
		/// </summary>
		public string RootPath
		{
			get
			{
				return m_RootPath;
			}
			set
			{
				m_RootPath = value;	
			}
		}

		/// <summary>
		/// Gets the control generator for this link generator.
		/// </summary>
		public UserControlGenerator ControlGenerator
		{
			get
			{
				// The generator is built once from the moniker and class name in place at first
				// use, so ClassName must be set before this property is first read. Later reads
				// only refresh RootPath.
				if (m_UserControlGen == null)
                    m_UserControlGen = new UserControlGenerator(m_RootPath, Moniker.GetFamilyName(m_ChildMoniker) + "Applet", m_ClassName + "Control", m_ClassName);
				else
					m_UserControlGen.RootPath = m_RootPath;
				
				return m_UserControlGen;
			}
			set
			{
				m_UserControlGen = value;
			}
		}

		/// <summary>
		/// Gets/sets the config section that the extension class will serve.
		/// </summary>
		public string Title
		{
			get
			{
                return m_Title;
			}
			set
			{
				m_Title = value;
			}
		}

		/// <summary>
		/// The reuse flag starts false, so an extension class node is added and compiled unless a
		/// caller sets ReuseExtClass.
		/// </summary>
		public ComponentLinkGenerator( string parentMoniker, string childMoniker, 
                                        string childLinkProp, string parentLinkProp)
		{
			m_ParentMoniker = parentMoniker;
			m_ChildMoniker = childMoniker;
			m_ChildLinkProp = childLinkProp;
            m_ParentLinkProp = parentLinkProp;
			m_reuseExtClass = false;
		}

		

		/// <summary>
		/// Create an enhanced applet that will link two components.
		/// </summary>
		/// <param name="className">The name of the extension class</param>
		/// <param name="item">BusObjPageItem to associate extension class with.</param>
		/// <returns>Returns a result object indicating the results.</returns>
        public Result CreateEnhAgencyApplet(string className, string title, string linkedApplet, string linkedCompListId, BusObjPageItem item, IWelririxPage page)
		{
			Result res = Result.Success;

			try
			{
				// Spaces become underscores so the name can be used as a class name, a file name
				// and an XML attribute value. For example, "My Link" becomes "My_Link".
				ClassName = className.Trim().Replace(" ", "_");   //convert all the sapces to undersores for code generation
                m_LinkedPagesApplet = linkedApplet;
                m_LinkedCompListId = linkedCompListId;
				m_Title = title;						//set the configuration section
				m_PageItem = item;

				// This call creates the EXTAUTO page-link node, so m_PageItem, m_Title and
				// m_LinkedPagesApplet must be set before it.
				res = CreateEnhAgencyApplet(true, page);
			}
			catch(Exception ex)
			{
				res = new Result(53011L, ResultSeverity.Error, "An unexpected error has occurred while attempting to create the enhanced applet and page link.",  ex);   
			}

			return res;
		}

		/// <summary>
		/// Create an enhanced applet that will link two components.
		/// </summary>
		/// <param name="className">The name of the extension class</param>
		/// <returns>Returns a result object indicating the results.</returns>
		public Result CreateEnhAgencyApplet(string className)
		{
			Result res = Result.Success;

			try
			{
				ClassName = className.Trim().Replace(" ", "_");   //convert all the sapces to undersores for code generation

                // No page link is written, and the page item, title and linked applet stay as they
                // were.
                res = CreateEnhAgencyApplet(false, null);	
			}
			catch(Exception ex)
			{
				res = new Result(53011L, ResultSeverity.Error, "An unexpected error has occurred for detail applet page creation.",  ex);   
			}

			return res;
		}
        
        

        /// <summary>
        /// Order matters. The .cs file is written first, then the personalization file is locked,
        /// then nodes are added, then the assembly is compiled, and the document is saved only when
        /// every step succeeded. On failure the XML changes are discarded with the in-memory
        /// document, but the generated .cs file stays on disk.
        /// </summary>
        private Result CreateEnhAgencyApplet(bool createPageLink, IWelririxPage page)
		{
			Result res = Result.Success;

			//create physical code...
            EnhAppletGenerator gen = new EnhAppletGenerator(m_RootPath, Moniker.GetFamilyName(m_ChildMoniker) + "Applet", m_ClassName);
			res = gen.GenerateAppletDotCS();

			if(res.IsSuccess)
			{
				string appletIDString = "";
                XmlDocument xmlConfig;

				// From here on, every path out must release the file lock. Success paths release
				// it through SaveDocument, failures through the ReleaseFileLock calls below.
				res = GetAgencyDocToWrite(out xmlConfig); //lock file at this step

                if(res.IsSuccess)
				{
					try
					{
						if(createPageLink)
							res = CreateExtExtensionNode(xmlConfig);

						//add ext class node
						if(res.IsSuccess)
						{
							// When reusing, the existing EXTCLASS node and assembly are kept, and
							// only the page link and the regenerated .cs file change.
							if(!m_reuseExtClass)
							{
								// This yields the number appended to the assembly name. The base
								// name here matches GetBaseFilename, and it must stay in step with
								// the "dll" attribute built in CreateExtClassNode.
								res = AgencyConfig.GetIdentityNumberString(
                                    gen.PhysicalSourceDestFolder  + "bin\\",
                                    m_AgencyName + "_" + Moniker.GetFamilyName(m_ChildMoniker).Replace(".", "_") + "Applet_" + m_ClassName, 
									m_ClassName + ".dll" , out appletIDString);

								if(res.IsSuccess)
								{
									res = CreateExtClassNode(xmlConfig, appletIDString, false);
								}
								else
									AgencyConfig.ReleaseFileLock();
								
								if(res.IsSuccess)
								{
									// Null is passed for the control name because this path
									// generates no user control.
									res = AgencyCompLinkManager.CompileComponentLinkToDll(m_ClassName + appletIDString, null, m_ClassName,                                     Moniker.GetFamilyName(m_ChildMoniker) + "Applet", m_RootPath);
								}
							}
							
							if(res.IsSuccess)
							{
								AgencyConfig.SaveDocument(xmlConfig); //save the file...
								xmlConfig = null;

								return res;
							}
						}
					}
					catch(Exception ex)
					{
						AgencyConfig.ReleaseFileLock();	//release locked file in case of an error...
						// This rethrows into the public overload, which turns the exception into
						// result 53011.
						throw ex;
					}
				}
                
				// This is reached on every failed step, including after the earlier release at the
				// identity-number failure, so ReleaseFileLock must tolerate being called twice.
				AgencyConfig.ReleaseFileLock();		//might be releasing twice here, but we need if it comes here.
			}

			return res;
		}
        /// <summary>
        /// This adds or replaces the user control on an EXTCLASS node that already exists. It fails
        /// with 53019 if the node is missing, and never creates one.
        /// </summary>
        public Result SaveUserContExtension(IWelririxPage page)
        {
            Result res = Result.Success;

            try
            {
                string appletIDString = "";
                XmlDocument xmlConfig;
                res = GetAgencyDocToWrite(out xmlConfig);

                if (res.IsSuccess)
                {

                    XmlNode extClassNode = null;
                    string fullFileName = AgencyConfig.PhysicalConfigPath + AgencyConfig.AgencyConfigFile;
                    try
                    {
                        if (xmlConfig != null)
                        {
                            //find control ext class node
                            extClassNode = AgencyConfig.GetExtClassNode(xmlConfig, m_AgencyName, Moniker.GetFamilyName(m_ChildMoniker) + "Applet", m_ClassName);

                            //save control.
                            if (extClassNode != null)
                            {
                                //if this is the firt control, create the node
                                if (extClassNode.Attributes["dll"] == null)
                                    extClassNode.Attributes.Append(xmlConfig.CreateAttribute("dll"));

                                if (extClassNode.Attributes["cont"] == null)
                                    extClassNode.Attributes.Append(xmlConfig.CreateAttribute("cont"));

                                string fileName = GetBaseFilename();
                                
								string oldDllName = extClassNode.Attributes.GetNamedItem("dll").Value;
                                res = AgencyConfig.GetIdentityNumberString(
                                    ControlGenerator.PhysicalSourceDestFolder + "bin\\",
                                    fileName, oldDllName, out appletIDString);

                                if (res.IsSuccess)
                                {
									string newDllName = m_AgencyName + "_" + Moniker.GetFamilyName(m_ChildMoniker).Replace(".", "_") + "Applet_" + m_ClassName + appletIDString + ".dll";
									// A new identity number gives a new assembly name. The old
									// assembly is recorded as locked, since it may still be
									// loaded, and the node is pointed at the new one. The
									// comparison ignores case, as file names do.
									if(oldDllName.ToUpper() != newDllName.ToUpper())
									{
										AgencyConfig.AddLockedAssembly(xmlConfig, m_RootPath, oldDllName);
										extClassNode.Attributes["dll"].Value = newDllName;
									}

                                    extClassNode.Attributes["cont"].Value = "true";	//if control exists, make sure this flag is true
                                    
                                    // Generate control code.
                                    res = ControlGenerator.GenerateUserControlCode(page, appletIDString);
                                    if (res.IsSuccess)
                                    {
                                        res = CreateAppletCode();
                                        if (res.IsSuccess)
                                        {
                                            res = AgencyCompLinkManager.CompileComponentLinkToDll(m_ClassName + appletIDString, m_ClassName + "Control", m_ClassName, Moniker.GetFamilyName(m_ChildMoniker) + "Applet", m_RootPath);

                                            if (res.IsSuccess)
                                            {
                                                AgencyConfig.SaveDocument(xmlConfig); //save the file...
                                                xmlConfig = null;
                                                ControlGenerator.Clear();
                                                
                                                return res;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                                res = new Result( 53019L, ResultSeverity.Error, "Control can only be added to already existing extension class. Unable to find class in configuration file" );
                        }
                        else
                        {
                            res = new Result(53003L, ResultSeverity.Error, "Unable to open agency configuration file.");
                        }
                    }
                    catch (Exception e)
                    {
                        AgencyConfig.ReleaseFileLock();
                        throw e; //throw the error up to the main exception handler
                    }
                    // This is reached only on failure paths. Success returns after SaveDocument.
                    AgencyConfig.ReleaseFileLock();	//most likely more than no-op, but it needs to be here :)
                }
            }
            catch (Exception e)
            {
                // This also catches the rethrow above, so callers always get a Result and never an
                // exception.
                res = new Result(53020L, ResultSeverity.Error, "Unexpected error occurred while attempting to save the agency control collection.", e);  
            }
            return res;
        }
        /// <summary>
        /// This is the shared stem for the assembly, control and identity names. For agency "Ag"
        /// and child family "A.B" with class "X" it gives "Ag_A_BAppletX".
        /// </summary>
        public string GetBaseFilename()
        {
            return m_AgencyName + "_" + Moniker.GetFamilyName(m_ChildMoniker).Replace(".", "_") + "Applet_" + m_ClassName;
        }
        public Result CreateAppletCode()
        {
            EnhAppletGenerator appletGen = new EnhAppletGenerator( m_RootPath, Moniker.GetFamilyName( m_ChildMoniker ) + "Applet", m_ClassName );
            string fileName = GetBaseFilename();
            // The applet's PageUrl then points at "<stem>Control.ascx", and this must match the
            // file name the control generator writes.
            return appletGen.GenerateAppletDotCS(fileName + "Control.ascx");
        }
		/// <summary>
		/// Create the agency applets and the xml configuration file that ties it all together for UI session manager.
		/// </summary>
		/// <param name="className">The name of the class.</param>
		/// <returns>Returns a result object indicating the results.</returns>
		public Result CreateAgencyAppletAndControl(string className, string rootPath, BusObjPageItem item, IWelririxPage page)
		{
			m_PageItem = item;

			return  CreateAgencyAppletAndControl(className, rootPath, true, page);
		}

		/// <summary>
		/// Create the agency applets and the xml configuration file that ties it all together for UI session manager.
		/// </summary>
		/// <param name="className">The name of the class.</param>
		/// <returns>Returns a result object indicating the results.</returns>
		public Result CreateAgencyAppletAndControl(string className, IWelririxPage page)
		{
			return CreateAgencyAppletAndControl(className, null, page);
		}

		/// <summary>
		/// Create the agency applets and the xml configuration file that ties it all together for UI session manager.
		/// </summary>
		/// <returns>Returns a result object indicating the results.</returns>
		public Result CreateAgencyAppletAndControl(IWelririxPage page)
		{
			return CreateAgencyAppletAndControl(m_ClassName, m_RootPath, false, null, page);
		}
		
		/// <summary>
		/// Create the agency applets and xml configuration file
		/// </summary>
		/// <returns>Returns a result object indicating the results.</returns>
		public Result CreateAgencyAppletAndControl(string className, string rootPath, IWelririxPage page)
		{
			return CreateAgencyAppletAndControl(className, rootPath, false, page);
		}

		/// <summary>
		/// Method will create the agency applets.
		/// </summary>
		/// <returns>Returns a result object indicating the results.</returns>
		public Result CreateAgencyAppletAndControl(string className, string rootPath, bool createPageLink, IWelririxPage page)
		{
			return CreateAgencyAppletAndControl( className, rootPath, createPageLink, null, page );
		}

		/// <summary>
		/// Method will create the agency applets.
		/// </summary>
		/// <param name="copyLinkMoniker">If not empty, and createPageLink is true this
		/// gets passed into the CreateExtExtensionNode function as the name of the ExtClass
		/// to take the settings from</param>
		/// <returns>Returns a result object indicating the results.</returns>
		public Result CreateAgencyAppletAndControl(string className, string rootPath, 
			bool createPageLink, string copyLinkMoniker, IWelririxPage page)
		{
			Result res = Result.Success;

			m_RootPath = rootPath;

			m_ClassName = className.Trim().Replace(" ", "_");   //convert all the sapces to undersores for code generation

			//make sure it is a valid language independent identifier
			if(!CodeGenerator.IsValidLanguageIndependentIdentifier( m_ClassName ))
			{
				string format = NullDefault.StringDefault;
				// Only the localized format string is needed. The next line overwrites res, so any
				// load failure is discarded.
				res += ServerApplication.Strings.LoadLocalString( ref format, null, "ComponentLinkGenerator_InvalidIdentifier" );
				res = new Result( 0, ResultSeverity.Information, String.Format( format, m_ClassName ) );
				return res;
			}

			m_Title = "";

			// Set control generator reference to this page link.
			ControlGenerator.CopyExtClassMoniker = copyLinkMoniker;

			//create physical code...
			string appletIDString = "";
			XmlDocument xmlConfig;
			res = GetAgencyDocToWrite(out xmlConfig); //lock file at this step

			if(res.IsSuccess)
			{
				try
				{
					//add the ext extension
					if(createPageLink)
						res = CreateExtExtensionNode(xmlConfig);

					if(res.IsSuccess)
					{
						string baseFileName = m_AgencyName + "_" + Welririx.Core.Business.Moniker.GetFamilyName(m_ChildMoniker).Replace(".", "_") + "Applet_" + m_ClassName;
						// The existing-name argument is m_ClassName + ".dll", which never matches
						// the stored "dll" value, a full agency-prefixed name.
						res = AgencyConfig.GetIdentityNumberString( ControlGenerator.PhysicalSourceDestFolder + "bin\\", 
							 						baseFileName , m_ClassName + ".dll" , out appletIDString);

						if(res.IsSuccess)
						{
							EnhAppletGenerator appletGen = new EnhAppletGenerator( m_RootPath, Moniker.GetFamilyName( m_ChildMoniker ) + "Applet", m_ClassName );
							res = appletGen.GenerateAppletDotCS( baseFileName + "Control.ascx" );

							if(res.IsSuccess)
							{
								//Create the control code.
								res = ControlGenerator.GenerateUserControlCode(page, appletIDString);
								
								if(res.IsSuccess)
								{
									//Create extension.
									res = CreateExtClassNode( xmlConfig, appletIDString, true);
								}
							}
						}

						if(res.IsSuccess)
						{
							res = AgencyCompLinkManager.CompileComponentLinkToDll( m_ClassName + appletIDString, 
								m_ClassName + "Control", m_ClassName, Moniker.GetFamilyName( m_ChildMoniker ) + "Applet", m_RootPath );
						}
						

						if(res.IsSuccess)
						{
							// This path never calls ControlGenerator.Clear, unlike
							// SaveUserContExtension.
							AgencyConfig.SaveDocument(xmlConfig); //save the file...
							xmlConfig = null;

							return res;
						}
					}
				}
				catch(Exception ex)
				{
					AgencyConfig.ReleaseFileLock();	//release locked file in case of an error...
					throw ex;
				}
			}

			AgencyConfig.ReleaseFileLock();	//most likely more than no-op, but it needs to be here :)

			return res;
		}

		/// <summary>
		/// This adds one EXTCLASS under the child family's namespace node, creating the parent
		/// nodes if needed. A class name already present gives 53001, so class names must be unique
		/// within a family.
		/// </summary>
		private Result CreateExtClassNode(XmlDocument configDoc, string appletIdentityNumberString, bool hasControl)
		{
			Result res = Result.Success;

			try
			{
				if(configDoc != null)
				{
					XmlNode classesNode = AgencyConfig.GetExtensionClassesNode(configDoc, true);

					if(classesNode != null)
					{
						//check for family and linked applet
						XmlNode familyNode = AgencyConfig.GetExtensionNamespaceNode(configDoc, m_AgencyName, Welririx.Core.Business.Moniker.GetFamilyName(ChildMoniker) + "Applet",
							true, classesNode);

						if(familyNode != null)
						{
							// The class name is placed into XPath as written. Spaces were already
							// replaced, but an apostrophe would break the query.
							XmlNode extClassNode = familyNode.SelectSingleNode("EXTCLASS[@name='" + m_ClassName + "']");

							if(extClassNode != null)
								res = new Result(53001L, ResultSeverity.Error, "Page link with class name " + m_ClassName + " already has an extension node");

							if(res.IsSuccess)
							{
								extClassNode = configDoc.CreateElement("EXTCLASS");

								// Create class attribute
								extClassNode.Attributes.Append(configDoc.CreateAttribute("name"));
								extClassNode.Attributes["name"].Value = m_ClassName;

								// Create dll attribute
								extClassNode.Attributes.Append(configDoc.CreateAttribute("dll"));
								// This must equal the assembly name that CompileComponentLinkToDll
								// produces from class name plus identity number, or the runtime
								// will not find it.
								extClassNode.Attributes["dll"].Value = m_AgencyName + "_" + Moniker.GetFamilyName(ChildMoniker).Replace(".", "_") + "Applet_" + m_ClassName  + appletIdentityNumberString + ".dll";
							    
								//add parent moniker
								extClassNode.Attributes.Append(configDoc.CreateAttribute("parmonk"));
								extClassNode.Attributes["parmonk"].Value = ParentMoniker;

								//add child moniker
								extClassNode.Attributes.Append(configDoc.CreateAttribute("childmonk"));
								extClassNode.Attributes["childmonk"].Value = ChildMoniker;

                                // Create parent link prop 
                                extClassNode.Attributes.Append(configDoc.CreateAttribute("plinkprop"));
                                extClassNode.Attributes["plinkprop"].Value = m_ParentLinkProp;

                                // Create child link prop attribute
                                extClassNode.Attributes.Append(configDoc.CreateAttribute("clinkprop"));
                                extClassNode.Attributes["clinkprop"].Value = m_ChildLinkProp;

                                // Create parent comp list id 
                                extClassNode.Attributes.Append(configDoc.CreateAttribute("parentcomplistid"));

                                //Checking to see if you want to insert the specified linked applet or the applet of the child moniker of the extension class
                                if (m_LinkedCompListId != null)
                                {
                                    extClassNode.Attributes["parentcomplistid"].Value = m_LinkedCompListId;
                                }
                                else
                                {
                                    extClassNode.Attributes["parentcomplistid"].Value = Moniker.GetCompName(m_ParentMoniker);
                                }
                                
                                extClassNode.Attributes.Append(configDoc.CreateAttribute("cont"));
								// Boolean.ToString gives "True" or "False", while
								// SaveUserContExtension writes "true". Readers must compare
								// without regard to case.
								extClassNode.Attributes["cont"].Value = hasControl.ToString();

								// This is written only when set. A missing attribute means the
								// default source path.
								if(RootPath != null && RootPath.Length > 0)
								{
									extClassNode.Attributes.Append(configDoc.CreateAttribute("rootpath"));
									extClassNode.Attributes["rootpath"].Value = m_RootPath;
								}

								familyNode.AppendChild(extClassNode);
							}
						}
						else
							res = new Result(53009L, ResultSeverity.Error, "Unable to create or find namespace node in agency configuration file");
					}
					else
						res = new Result(53010L, ResultSeverity.Error, "Unable to create or find ExtClasses node in agency configuration file");
				}
				else
					res = new Result(53003L, ResultSeverity.Error, "Configuration file was null when attempting to add the ext class node");
			}
			catch(Exception ex)
			{
				res = new Result(53008L, ResultSeverity.Error,"Unexpected error occurred while adding the extension class to the agency config file", ex);
			}

			return res;
		}

		/// <summary>
		/// This links the page to the extension class under pagelinks/family/applet/page, creating
		/// each level when missing. A second link of the same class to one page gives 53001.
		/// </summary>
		private Result CreateExtExtensionNode(XmlDocument configDoc)
		{
			Result res = Result.Success;

			try
			{
				if(configDoc != null)
				{
					//family node
					string pageLinksFamilyName = Moniker.GetFamilyName(m_LinkedPagesApplet);
					
					XmlNode pageLinksNode = AgencyConfig.GetPageLinksNode(configDoc, true);

					if(pageLinksNode != null)
					{
						XmlNode familyNode = AgencyConfig.GetWelririxFamilyNode(configDoc, 
							pageLinksFamilyName,
							true, pageLinksNode);
						
						if(familyNode != null)
						{
							XmlNode appletNode = AgencyConfig.GetWelririxAppletNode(configDoc, Moniker.GetCompName(m_LinkedPagesApplet),
								true, familyNode);

							if(appletNode != null)
							{
								//find a specific page in the config file, create it if it doesn't exist.
								XmlNode pageNode = AgencyConfig.GetWelririxPageNode(configDoc, m_PageItem.PageName, true, appletNode);

								if(pageNode != null)
								{
									// try to find appropriate extension node
									XmlNode extNode = pageNode.SelectSingleNode("EXTAUTO[@class='" + m_ClassName + "']");	//ext element will be based on config section and class name.

									//check if the page is already linked to the config file.
									if(extNode != null)
										res = new Result(53001L, ResultSeverity.Error, "Page link with class name " + m_ClassName + " is already linked to this page in the configuration file");

									if(res.IsSuccess)
									{
										extNode = configDoc.CreateElement("EXTAUTO");

										XmlAttribute classNameAttribute =  configDoc.CreateAttribute("class");
										classNameAttribute.Value = m_ClassName;

										XmlAttribute namespaceAttribute =  configDoc.CreateAttribute("namespace");
										// The namespace must match the one EnhAppletGenerator
										// writes into the generated code,
										// "<agency>.<family>Applet", so the runtime can resolve
										// the class.
										namespaceAttribute.Value =  m_AgencyName + "." + Moniker.GetFamilyName( m_ChildMoniker ) + "Applet";

										XmlAttribute titleAttribute = configDoc.CreateAttribute("title");
										titleAttribute.Value = m_Title;


										extNode.Attributes.Append(classNameAttribute);
										extNode.Attributes.Append(namespaceAttribute);
										extNode.Attributes.Append(titleAttribute);

										pageNode.AppendChild(extNode);		//add extension node to page node
									}
								}
								else
									res = new Result(53004L, ResultSeverity.Error, "Unable to create or find page node in agency configuration file");
							}
							else
								res = new Result(53005L, ResultSeverity.Error, "Unable to create or find applet node in agency configuration file");
						}
						else
							res = new Result(53006L, ResultSeverity.Error, "Unable to create or find family node in agency configuration file");
					}								
					else
						res = new Result(53007L, ResultSeverity.Error, "Unable to create or find pagelinks node in agency configuration file");
				}
				else
					res = new Result(53003L, ResultSeverity.Error, "Configuration file was null when attempting to add the extension node");

			}
			catch(Exception ex)
			{
				res = new Result(53002L, ResultSeverity.Error,"Unexpected error occurred while adding the extension node to the agency config file", ex);
			}

			return res;
		}

		/// <summary>
		/// On success the file is locked and open, so the caller owns releasing it. On an exception
		/// agencyDoc stays null and the lock state depends on where it failed.
		/// </summary>
		private Result GetAgencyDocToWrite(out XmlDocument agencyDoc)
		{
			Result res = Result.Success;
			agencyDoc = null;

			try
			{
				// Pull up the current implementation on disk for this family / applet combination...
				string productFamily = m_LinkedPagesApplet == null ? null : Moniker.GetFamilyName( m_LinkedPagesApplet ) ;
				string appletName = m_LinkedPagesApplet == null ? null : Moniker.GetCompName( m_LinkedPagesApplet ) ;
				string fullFileName = AgencyConfig.PhysicalConfigPath + AgencyConfig.AgencyConfigFile;

				if(!Directory.Exists(AgencyConfig.PhysicalConfigPath))
				{
					Directory.CreateDirectory(AgencyConfig.PhysicalConfigPath);
				}

				// Open and initialize file...
				if(!System.IO.File.Exists(fullFileName))
				{
					// A failed initialize result is overwritten by the open below only if that
					// throws. Otherwise res keeps the failure while a document may still be
					// returned and locked.
					res = AgencyConfig.InitializeNewConfigFile(productFamily, appletName);
				}

                agencyDoc = AgencyConfig.OpenDocToWrite();		//lock file and open document...
			}
			catch(Exception ex)
			{
				res = new Result(53028L, ResultSeverity.Error, "An unexpected error occurred while attempting to open the agency personalization file for writing", ex);
			}

			return res;
		}

	}
}
