/*
 * Builds ASP.NET user control source, an .ascx markup file plus a matching .ascx.cs code-behind
 * class, either from an XML description of families, tables and columns or by rendering the markup
 * of an existing extension control. It can then hand the result to AgencyCompLinkManager for
 * compilation. GenerateUserControlCode and CreateTempUserControl first gather markup and member
 * declarations into strings, then fill placeholder templates and write them to disk. Layout and
 * naming pass between steps through instance fields: GetCodeFromXML records the running height,
 * the entry points set width and time stamp, and the writers read them back. UserContDoc or
 * CopyExtClassMoniker must be set before generating.
 */
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Threading;
using System.Xml;
using System.Windows.Forms;
using System.Text;

using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core;
using Welririx.UI.Web.ContentManager;
using Welririx.Core.AccessControl;
using Welririx.Core.AgencyUtils;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Agency
{
    /// <summary>
    /// Holds the settings for one generated control: the family, class and assembly names given to
    /// the constructor, plus the XML or moniker that drives code gathering.
    /// </summary>
    [Serializable()]
	public class UserControlGenerator
	{
		/// <summary>
		/// Base name of the temporary files and of the class declared in the temporary code-behind.
		/// </summary>
		private const string TemplateName = "MDASCXTemplate";
		/// <summary>
		/// Appended directly to ServerApplication.Path to form the folder for temporary files.
		/// </summary>
		private const string RelativeTemplatePath = @"\";
		/// <summary>
		/// Read once per type. It prefixes the generated namespace, file names, assembly name and
		/// Moniker attribute values.
		/// </summary>
		private static string m_AgencyName = ServerApplication.AgencyName;
		/// <summary>
		/// XML text with a FAMILIES/FAMILY/TABLES/TABLE/COLUMNS structure; when null,
		/// GetCodeFromXML yields empty code.
		/// </summary>
		private string m_UserControlDoc;
		/// <summary>
		/// When non-null, GenerateUserControlCode copies markup from this extension class instead
		/// of reading the XML.
		/// </summary>
		private string m_CopyExtClassMoniker;
		/// <summary>
		/// Pixel height as a string. GetCodeFromXML sets it to the final y, and the writers read it
		/// back with int.Parse.
		/// </summary>
		private string m_AscxHeight;
		private string m_AscxWidth;
		private string m_ProductFamily;
		private string m_ControlClass;
		private string m_AssemblyClass;
		/// <summary>
		/// Year, month, day, hour, minute, second and millisecond appended with no padding or
		/// separators; names both temporary files.
		/// </summary>
		private string m_TimeStamp;

        /// <summary>
        /// Optional subfolder under AgencyConfig.RelativeSourceFilePath; when empty, output goes to
        /// the configured physical path.
        /// </summary>
        private string m_RootPath;

		public string UserContDoc
		{
			get
			{
				return this.m_UserControlDoc;
			}
			set
			{
				this.m_UserControlDoc = value;
			}
		}

		public string CopyExtClassMoniker
		{
			get
			{
				return this.m_CopyExtClassMoniker;
			}
			set
			{
				this.m_CopyExtClassMoniker = value;
			}
		}

		/// <summary>
		/// Recomputed on every read, and the writers read it several times per file.
		/// </summary>
		public string PhysicalSourceDestFolder
		{
			get
			{
                string path;
                // Reading this getter can change m_RootPath by appending "/". It also needs
                // HttpContext.Current when a root path is set.
                if (m_RootPath != null && m_RootPath.Length > 0)
                {
                    //Root path from XML
                    if (!m_RootPath.EndsWith("/")) m_RootPath += "/";

                    // Example: a root of "Forms" becomes "Forms/" and is mapped as
                    // RelativeSourceFilePath + "Forms/".
                    path = AgencyConfig.RelativeSourceFilePath + m_RootPath;
                    path = HttpContext.Current.Request.MapPath(path);
                }
                else
                {
                    //Call from config file
                    path = AgencyConfig.PhysicalSourceFilePath;
                }
                
                return path;
			}
		}

        public string RootPath
        {
            get
            {
                return this.m_RootPath;
            }
            set
            {
                this.m_RootPath = value;
            }
        }
		
        /// <summary>
        /// No argument is checked. productFamily must be non-null, because the writers call Replace
        /// on it while building file names outside their try blocks.
        /// </summary>
        public UserControlGenerator(string rootPath, string productFamily, string controlClass, string assemblyClass)
		{
            this.m_RootPath = rootPath;
			this.m_ProductFamily = productFamily;
			this.m_ControlClass = controlClass;
			this.m_AssemblyClass = assemblyClass;
		}

		/// <summary>
		/// Uses LoadXML(string)
		/// 1.) Get html tags in a string by traversing the xmldocument
		/// 2.) with attributes obtained, output tags.
		/// </summary>
		/// <returns>Result</returns>
        public Result GenerateUserControlCode(IWelririxPage page, string identityNumber)
		{
			// Runs in two stages. The first gathers markup (and, on the XML path, member
			// declarations). The second writes the code-behind and then the markup, and the markup
			// is skipped when the code-behind write fails.
			Result res = Result.Success;
			string codeForASCX = "";
			string codeForASCXDotCS = "";

            // The copy path fills only codeForASCX, so the MEMBERS placeholder is replaced with an
            // empty string.
            if (this.CopyExtClassMoniker != null)
            {
                res = this.GetCodeFromExistingControl(ref codeForASCX, page);
            }
            else
            {
                res = this.GetCodeFromXML(ref codeForASCX, ref codeForASCXDotCS, page.CurrentUser);
            }

			if(res.IsSuccess)
			{
				// AddControlsToASCX adds another 10, so a final y of 135 from GetCodeFromXML
				// becomes 145 here and 155 in the markup. On the copy path the value is either
				// left from an earlier call or null, which gives "200".
				if( m_AscxHeight != null)
					m_AscxHeight = (int.Parse(m_AscxHeight) + 10).ToString();
				else
					m_AscxHeight = "200";

				// Overrides any earlier width, so generated controls always get a 250px GroupBox
				// width.
				m_AscxWidth = "250";

				res = this.AddControlsToASCXDotCS(codeForASCXDotCS);
				if(res.IsSuccess)
					res = this.AddControlsToASCX(codeForASCX, identityNumber);
			}
			return res;
		}

		/// <summary>
		/// Uses LoadXML(string)
		/// 1.) Get html tags in a string by traversing the xmldocument
		/// 2.) with attributes obtained, output tags.
		/// </summary>
		/// <returns>Result</returns>
		public Result CreateTempUserControl(out string fileName, IAccessUser currentUser)
		{
			// Builds a preview copy in the application's template folder, always from the XML, and
			// gives it a time-stamped name.
			Result res = Result.Success;
			fileName = "";
			try
			{
				// Must be set before the writers run, because both temporary file names and the
				// returned fileName are built from it.
				m_TimeStamp = DateTime.Today.Year.ToString();
				m_TimeStamp += DateTime.Today.Month;
				m_TimeStamp += DateTime.Today.Day;
				m_TimeStamp += DateTime.Now.Hour;
				m_TimeStamp += DateTime.Now.Minute;
				m_TimeStamp += DateTime.Now.Second;
				m_TimeStamp += DateTime.Now.Millisecond;

				m_AscxWidth = "700";
				string codeForASCX = "";
				string codeForASCXDotCS = "";
				// m_AscxHeight is only updated when the XML has families. When the document is
				// null or empty, any earlier value, or null, reaches int.Parse in
				// AddControlsToTempASCX, and a null there ends as error 53017.
				res = GetCodeFromXML(ref codeForASCX, ref codeForASCXDotCS, currentUser);
				if(res.IsSuccess)
				{
					// Unlike GenerateUserControlCode, the markup is written before the
					// code-behind.
					res = this.AddControlsToTempASCX(codeForASCX);
					if(res.IsSuccess)
					{
						res = this.AddControlsToTempASCXDotCS(codeForASCXDotCS);
						if(res.IsSuccess)
							fileName = "~" + TemplateName + m_TimeStamp + ".ascx";
					}
				}
			}
			catch(Exception e)
			{
				res = new Result(53023, ResultSeverity.Error, "Unexpected error while attempting to add the temporary control collection.", e);
			}
			return res;
		}

		/// <summary>
		/// Resets class instance to accept a new variable
		/// </summary>
		/// <returns>Result</returns>
		public Result Clear()
		{
			// Resets only the XML. The moniker, sizes, time stamp and constructor values are kept
			// for the next use.
			this.UserContDoc = null;//clear class instance for new usage
			return Result.Success;
		}

        public Result CompileUserControlCode(string identifier)
		{
			// Builds the component name as the control class followed by the identifier;
			// everything else is passed through unchanged.
			return AgencyCompLinkManager.CompileComponentLinkToDll(m_ControlClass + identifier, 
                m_ControlClass, null, m_ProductFamily,m_RootPath);
		}

		#region private members

		/// <summary>
		/// copies a dummy user control and changes variables inside with the desired output
		/// </summary>
		/// <param name="codeForASCX"></param>
		/// <returns></returns>
		private Result AddControlsToASCX(string codeForASCX, string identityNum)
		{
			Result res = Result.Success;

            // Example: agency "Ag", family "Sales.Orders", class "OrderForm" gives namespace
            // "Ag.Sales.Orders" and file "Ag_Sales_Orders_OrderForm.ascx".
            string namespaceString = m_AgencyName + "." + m_ProductFamily;
			string fileName = m_AgencyName + "_" + m_ProductFamily.Replace(".", "_") + "_" + m_ControlClass + ".ascx";

			TextWriter tw = null;
			try
			{
				//if the directory does not exists, create it
				if (!Directory.Exists(PhysicalSourceDestFolder))
					Directory.CreateDirectory(PhysicalSourceDestFolder);


                
				//generics setup for control style output
				tw = new StreamWriter(new FileStream( PhysicalSourceDestFolder + fileName , System.IO.FileMode.Create));
				// FileMode.Create overwrites any earlier file with the same name.
				if (tw != null)
				{
					//create user control file string
					string componentPg = this.CreateASCXFileString(false);
					// The assembly name uses m_AssemblyClass plus identityNum, and not the control
					// class.
					componentPg = componentPg.Replace("[!output ASSEMBLYNAME]", m_AgencyName + "_" + m_ProductFamily.Replace(".", "_") + "_" + m_AssemblyClass + identityNum);
					// The template's Codebehind attribute appends ".cs" to this, which matches the
					// file AddControlsToASCXDotCS writes.
					componentPg = componentPg.Replace("[!output FILENAME]", fileName);
					componentPg = componentPg.Replace("[!output FULLCLASSNAME]", namespaceString + "." + m_ControlClass);
					// CODE must be replaced first: the HEIGHTPOS, WIDTHPOS and GPBTITLE
					// placeholders live inside the inserted code (the GroupBox tag from
					// GetCodeFromXML), not in the template itself.
					componentPg = componentPg.Replace("[!output CODE]", codeForASCX);

					//Set up stylesheet size
					if(m_AscxWidth == null)
						 m_AscxWidth = "100";
					if( m_AscxHeight == null)
						m_AscxHeight = "100";

					// Copied markup from GetCodeFromExistingControl has these placeholders only if
					// that markup contains them.
					componentPg = componentPg.Replace("[!output HEIGHTPOS]", (int.Parse(m_AscxHeight) + 10).ToString());
					componentPg = componentPg.Replace("[!output WIDTHPOS]", m_AscxWidth);
					componentPg = componentPg.Replace("[!output GPBTITLE]", m_ControlClass);
					tw.Write(componentPg);
					tw.Close();
				}
				else
				{
					res = new Result(53014, ResultSeverity.Error, "Unable to open stream writer for control file");
				}
			}
			catch(Exception e)
			{
				if (tw != null)
					tw.Close();
                res = new Result(53017, ResultSeverity.Error, "Unexpected error occurred while attempting to add controls to ascx user control file", e);
			}
			return res;
		}

		/// <summary>
		/// Returns the .ascx template with placeholders. With forDummy false, it carries the
		/// Assembly and Control directives. With forDummy true, it keeps only the Register
		/// directive for the "hwc" prefix, so the ASSEMBLYNAME, FILENAME and FULLCLASSNAME
		/// placeholders are absent.
		/// </summary>
		private string CreateASCXFileString(bool forDummy)
		{
			string componentPg = "";
			string nl = "\n";

			if(!forDummy)
			{
				componentPg += @"<%@ Assembly name=""[!output ASSEMBLYNAME]"" %>" + nl;
				componentPg += @"<%@ Register TagPrefix=""hwc"" Namespace=""Welririx.UI.Web.Controls"" Assembly=""ServerControls"" %>" + nl;
				componentPg += @"<%@ Control language=""c#"" Codebehind=""[!output FILENAME].cs"" AutoEventWireup=""false"" Inherits=""[!output FULLCLASSNAME]""%>" + nl;
				componentPg += @"<%@ Assembly name=""[!output ASSEMBLYNAME]"" %>" + nl;
			}
			else
			{
				componentPg += @"<%@ Register TagPrefix=""hwc"" Namespace=""Welririx.UI.Web.Controls"" Assembly=""ServerControls"" %>" + nl;
			}

			componentPg += @"<!DOCTYPE HTML>" + nl;
			// The gathered markup is placed after the directives and the doctype.
			componentPg += "[!output CODE]" + nl;
				
			return componentPg;
		}
		/// <summary>
		/// copies a dummy user control and changes variables inside with the desired output
		/// </summary>
		/// <param name="codeForASCXDotCS"></param>
		/// <returns></returns>
		private Result AddControlsToASCXDotCS(string codeForASCXDotCS)
		{
			Result res = Result.Success;

			// Must produce the same namespace and class that AddControlsToASCX puts in Inherits,
			// or the markup will not bind to this class.
			string namespaceString = m_AgencyName + "." + m_ProductFamily;
			string fileName = m_AgencyName + "_" + m_ProductFamily.Replace(".", "_") + "_" + m_ControlClass + ".ascx.cs";

			TextWriter tw = null;
			try
			{
				//if the directory does not exists, create it
				if (!Directory.Exists(PhysicalSourceDestFolder))
					Directory.CreateDirectory(PhysicalSourceDestFolder);

				tw = new StreamWriter(new FileStream(PhysicalSourceDestFolder + fileName, FileMode.Create));
				if (tw != null)
				{
					// The template declares an abstract UserControl subclass. The member lines go
					// at the top of the class body, and Page_Load is wired through
					// InitializeComponent, which OnInit calls.
					string componentPg = this.CreateASCXDotCSFileString();
					componentPg = componentPg.Replace("[!output NAMESPACE]", namespaceString);
					componentPg = componentPg.Replace("[!output CLASS]", m_ControlClass);
					componentPg = componentPg.Replace("[!output MEMBERS]", codeForASCXDotCS);
					tw.Write(componentPg);
					tw.Close();
				}
				else
					res = new Result(53015, ResultSeverity.Error, "Unable to output text writer for ascx page class file.");
			}
			catch(Exception e )
			{
				if(tw != null)
					tw.Close();

				res = new Result(53018, ResultSeverity.Error, "Unexpected error while attempting to write output page class for ascx file.", e);
			}
			return res;
		}

		/// <summary>
		/// Placeholders NAMESPACE, CLASS and MEMBERS are filled by the callers. MEMBERS lines come
		/// from GetCodeForASCXDotCS already indented by two tabs.
		/// </summary>
		private string CreateASCXDotCSFileString()
		{
			string componentPg = "";
			string ts = "\t";
			string nl = "\n";

			componentPg += "namespace [!output NAMESPACE]" + nl;
			componentPg += "{" + nl;
			componentPg += nl;
			componentPg += ts + "using System;" + nl; 
			componentPg += ts + "using System.Data;" + nl;
			componentPg += ts + "using System.Drawing;" + nl;  
			componentPg += ts + "using System.Web;" + nl; 
			componentPg += ts + "using System.Web.UI.WebControls;" + nl; 
			componentPg += ts + "using System.Web.UI.HtmlControls;" + nl;
			componentPg += nl;
			componentPg += ts + "/// <summary>" + nl;
			componentPg += ts + "///\t\tSummary description for the class" + nl;
			componentPg += ts + "/// </summary>" + nl;
			componentPg += nl;
			componentPg += ts + "public abstract class [!output CLASS]: System.Web.UI.UserControl" + nl;
			componentPg += ts + "{" + nl;

			// Members are not indented here, because each generated declaration carries its own
			// tabs.
			componentPg += "[!output MEMBERS]" + nl;
			componentPg += nl;
			componentPg += ts + ts  + "private void Page_Load(object sender, System.EventArgs e)" + nl;
			componentPg += ts + ts  + "{" + nl;
			componentPg += ts + ts + ts  + "// Put user code to initialize the page here" + nl;
			componentPg += ts + ts  + "}" + nl;
			componentPg += nl;
			componentPg += ts + ts  + "#region Web Form Designer generated code" + nl;
			componentPg += ts + ts  + "override protected void OnInit(EventArgs e)" + nl;
			componentPg += ts + ts  + "{" + nl;
			componentPg += ts + ts + ts + "//" + nl;
			componentPg += ts + ts + ts + "// CODEGEN: This call is required by the ASP.NET Web Form Designer." + nl;
			componentPg += ts + ts + ts + "//" + nl;
			componentPg += ts + ts + ts + "InitializeComponent();" + nl;
			componentPg += ts + ts + ts + "base.OnInit(e);" + nl;
			componentPg += ts + ts  + "}" + nl;
			componentPg += ts + ts  + "private void InitializeComponent()" + nl;
			componentPg += ts + ts  + "{" + nl;			
			componentPg += ts + ts + ts + "this.Load += new System.EventHandler(this.Page_Load);" + nl;
			componentPg += ts + ts  + "}" + nl;
			componentPg += ts + ts  + "#endregion" + nl;
			componentPg += nl;
			componentPg += ts + "}" + nl;
			componentPg += "}";
			
			return componentPg;
		}

		/// <summary>
		/// copies a dummy user control and changes variables inside with the desired output
		/// </summary>
		/// <param name="codeForASCX"></param>
		/// <returns></returns>
		private Result AddControlsToTempASCX(string codeForASCX)
		{
			Result res = Result.Success;
			
			TextWriter tw = null;
			try
			{
				//if the directory does not exists, create it
                if (!Directory.Exists(ServerApplication.Path + RelativeTemplatePath))
                    Directory.CreateDirectory(ServerApplication.Path + RelativeTemplatePath);

				// Example file name: ServerApplication.Path + "\~MDASCXTemplate" + time stamp +
				// ".ascx".
				tw = new StreamWriter(new FileStream(ServerApplication.Path + RelativeTemplatePath + "~" + TemplateName + m_TimeStamp + ".ascx" , FileMode.Create));
				if (tw != null)
				{
					// The dummy template has no Assembly or Control directive, so the three
					// directive replacements below only matter if the gathered code contains those
					// placeholders.
					string componentPg = this.CreateASCXFileString(true);
					componentPg = componentPg.Replace("[!output ASSEMBLYNAME]", "HandleEventApplet");
					componentPg = componentPg.Replace("[!output FILENAME]", "~" + TemplateName + m_TimeStamp + ".ascx");

					// Names the same class that AddControlsToTempASCXDotCS declares in namespace
					// Welririx.MetaData.
					componentPg = componentPg.Replace("[!output FULLCLASSNAME]", "Welririx.MetaData." + TemplateName);
					componentPg = componentPg.Replace("[!output CODE]", codeForASCX);
					componentPg = componentPg.Replace("[!output HEIGHTPOS]", (int.Parse(m_AscxHeight) + 10).ToString());
					componentPg = componentPg.Replace("[!output WIDTHPOS]", m_AscxWidth);
					// The GroupBox title is the constructor's control class, even for the
					// temporary file.
					componentPg = componentPg.Replace("[!output GPBTITLE]", m_ControlClass);

					tw.Write(componentPg);
					tw.Close();
				}
				else
					res = new Result(53016, ResultSeverity.Error, "Unable to open stream writer for temp control file");
			}
			catch(Exception e )
			{
				if(tw != null)
					tw.Close();

				res = new Result(53017, ResultSeverity.Error, "Unexpected error while attempting to add controls to the temp ascx file.", e);
			}
			return res;
		}

        private Result AddControlsToTempASCXDotCS(string codeForASCXDotCS)
        {
            Result res = Result.Success;
            
            try
            {
                //if the directory does not exists, create it
                if (!Directory.Exists(ServerApplication.Path + RelativeTemplatePath))
                    Directory.CreateDirectory(ServerApplication.Path + RelativeTemplatePath);

                // Shares the time-stamped base name with the temporary .ascx, so
                // CreateTempUserControl must set m_TimeStamp first.
                TextWriter tw = new StreamWriter(new FileStream(ServerApplication.Path + RelativeTemplatePath + "~" + TemplateName + m_TimeStamp + ".ascx.cs", FileMode.Create));
                
                if (tw != null)
                {
                    string componentPg = this.CreateASCXDotCSFileString();
                    // Fixed namespace and class, matching FULLCLASSNAME in the temporary markup.
                    componentPg = componentPg.Replace("[!output NAMESPACE]", "Welririx.MetaData");
                    componentPg = componentPg.Replace("[!output CLASS]", TemplateName);
                    componentPg = componentPg.Replace("[!output MEMBERS]", codeForASCXDotCS);
                    tw.Write(componentPg);
                    tw.Close();
                }
                else
                    res = new Result(53021, ResultSeverity.Error, "Unable to open stream writer for temp page class file.");
            }
            catch (Exception e)
            {
                res = new Result(53022, ResultSeverity.Error, "Unexpected error while attempting to add controls to the temporary page class file.", e);
            }
            return res;
        }

		/// <summary>
		/// Walks FAMILY, TABLE and COLUMNS nodes in document order and appends markup and member
		/// declarations to the two ref strings. Meanwhile x stays at 10 and y grows as the layout
		/// cursor. Any missing name attribute or COLUMNS element throws, and this becomes error
		/// 53027 with partly built strings.
		/// </summary>
		private Result GetCodeFromXML(ref string codeForASCX, ref string codeForASCXDotCS, IAccessUser currentUser)
		{
			Result res = Result.Success;
			try
			{
				//parsing starts here					
				string nl = "\n";
				string familyname = "";
				string tableCID = "";
				if(m_UserControlDoc != null)
				{
					// Opens the wrapping GroupBox. Its size and title are left as placeholders for
					// the writers to fill.
					codeForASCX += @"<hwc:GroupBox id=""GroupBox1"" style=""position:absolute;top:0px;left:0px"" ms_positioning=""GridLayout"" runat=""server"" BackColor=""#FFFEF6"" BorderColor=""#681311"" ";
					codeForASCX += @"BorderStyle=""Solid"" Width=""[!output WIDTHPOS]px"" Height=""[!output HEIGHTPOS]px"" StartMaximized=""True"" CanMinimize=""True"" FollowsRightEdge=""True"" GroupBoxTitle=""[!output GPBTITLE]"" >" + nl;
					// The GroupBox member must match the id "GroupBox1" above.
					codeForASCXDotCS += "protected Welririx.UI.Web.Controls.GroupBox GroupBox1;" + nl;

					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml(m_UserControlDoc);
					XmlNodeList xnodeListFamilies = xmlDoc.SelectNodes("FAMILIES/FAMILY");
					if( xnodeListFamilies != null && xnodeListFamilies.Count > 0)

					{
					    // y starts at 30, which leaves room for the GroupBox title; x is never
					    // changed, so every control shares the same left edge.
					    int x = 10, y = 30;
					    foreach(XmlNode xnodeFam in xnodeListFamilies)
					    {
						    familyname = xnodeFam.Attributes.GetNamedItem("name").Value;
						    XmlNodeList xnodeListTables = xnodeFam.SelectNodes("TABLES/TABLE");
						    if( xnodeListTables != null && xnodeListTables.Count > 0)
						    {
							    foreach(XmlNode xnodeTable in xnodeListTables)
							    {
								    tableCID = xnodeTable.Attributes.GetNamedItem("name").Value;
								    XmlNodeList xnodeColslist = xnodeTable.SelectSingleNode("COLUMNS").ChildNodes;
								    if( xnodeColslist != null && xnodeColslist.Count > 0)
								    {
									    foreach(XmlNode xnodeCol in xnodeColslist)
									    {
										    // Plain columns are emitted by GetCodeFromColumnNode,
										    // which also advances y by the control's height.
										    if(xnodeCol.Name == "COLUMN")
											    GetCodeFromColumnNode(xnodeCol, familyname, tableCID, ref codeForASCX, ref codeForASCXDotCS, ref x, ref y, currentUser);

										    //parsing code to get grid inside columns inside XML
										    //xml format:
										    //<column .... >
										    //<gridcolumns>
										    //		<grids .... >
										    //			<grid .... />
										    //		</grids>
										    //</gridcolumns>
										    //</column>
										    if(xnodeCol.Name == "GRIDCOLUMNS" || xnodeCol.Name == "DDBCOLUMNS")
										    {
											    string ctrlType = "";
											    if(xnodeCol.Name == "GRIDCOLUMNS")
												    ctrlType = "Grid";		
											    if(xnodeCol.Name == "DDBCOLUMNS")
												    ctrlType = "Drop Down Box";		

											    //this node represents the tag to output
											    string containerCID = y.ToString();
											    // For "Drop Down Box", neither GetCodeForASCX nor
											    // GetCodeForASCXDotCS has a matching case, so only
											    // whitespace is emitted and the child columns carry
											    // the content. For "Grid", this opens the grid tag
											    // and its Columns element.
											    codeForASCX += GetCodeForASCX(familyname, tableCID, containerCID, "", ctrlType, ref x ,ref y, currentUser);
											    codeForASCXDotCS += GetCodeForASCXDotCS(familyname, tableCID, containerCID, "", ctrlType);

											    //start on child cols
											    XmlNodeList xnodeGridCols = xnodeCol.SelectNodes("COLUMN");
											    if(xnodeGridCols != null && xnodeGridCols.Count > 0)
											    {
												    foreach(XmlNode xmlCol in xnodeGridCols)
													    GetCodeFromColumnNode(xmlCol, familyname, tableCID, ref codeForASCX, ref codeForASCXDotCS, ref x, ref y, currentUser);
											    }

											    // Closes the Columns element and the grid tag opened
											    // by GetCodeForASCX.
											    if(xnodeCol.Name == "GRIDCOLUMNS")
												    codeForASCX += "</Columns></hwc:grid>";
										    }
										    // Every child node of COLUMNS, whatever its name, adds
										    // 5px of spacing. The running y is saved each time, so
										    // the final value becomes the control height.
										    y+=5;
										    m_AscxHeight = y.ToString();
									    }
								    }
							    }
						    }
					    }
					}
					
					

					//put the last piece of code for ASCX
					codeForASCX += "</hwc:GroupBox>" + nl;
				}
				else
				{
					codeForASCX = "";
					codeForASCXDotCS = "";
				}
			}
			catch(Exception e)
			{
				res = new Result(53027, ResultSeverity.Error, "Unexpected error while trying to create code files from temporary xml file", e);
			}

			return res;
		}

		/// <summary>
		/// Renders the markup of an existing extension control into codeForASCX, overwriting it,
		/// and produces no member declarations. Errors 53029 to 53032 cover a missing page, a
		/// missing or false "cont" attribute, an unknown class, and any exception.
		/// </summary>
		private Result GetCodeFromExistingControl(ref string codeForASCX, IWelririxPage page)
		{
			Result result = Result.Success;

			try
			{
				// Separate the namespace from the class name
				string nameSpace = this.m_CopyExtClassMoniker.Substring(0, m_CopyExtClassMoniker.LastIndexOf( "."));
				string extClass = Moniker.GetCompName( this.m_CopyExtClassMoniker);

				// Get the designated extension class from the configuration file
				XmlNode extClassNode = AgencyConfig.GetExtClassNode(AgencyConfig.OpenDocToRead(), nameSpace, extClass);

				// Ensure that we found the correct extension class node
				if (extClassNode != null)
				{
					// Ensure that the extension contains controls
					if ((extClassNode.Attributes["cont"] != null) && (extClassNode.Attributes["cont"].Value.ToUpper() == "TRUE"))
					{
						System.Web.UI.Control control = new System.Web.UI.Control();

						// Ensure that we have a page manager to load the extension from
						if (page != null)
						{
							// Example: namespace "Ag.Sales" and class "Order" give
							// "Ag_Sales_OrderControl.ascx".
							string strLayoutFilename = (nameSpace + "_" + extClass).Replace(".", "_") + "Control.ascx";
							string relativeSourcePath = AgencyConfig.RelativeSourceFilePath;

							if(extClassNode.Attributes["rootpath"] != null)
								relativeSourcePath += extClassNode.Attributes["rootpath"].Value;

							// The cast assumes the IWelririxPage is a System.Web.UI.Page; any other
							// implementation throws and is reported as error 53032.
							PageManager pageManager = new PageManager((System.Web.UI.Page)page, false);
							// The layout is loaded as children of the empty Control created above,
							// which WriteOutCopiedControls then walks.
							result = pageManager.LoadAS_X(control, ((System.Web.UI.Page)page).Server.MapPath(relativeSourcePath + strLayoutFilename));
						}
						else
						{
							result = new Result(53029, ResultSeverity.Error, "No Welririx page was supplied when attempting to copy a pages html");
						}

						// Ensure that we have loaded the controls successfully
						if (result.IsSuccess)
						{
							StringBuilder strBldr = new StringBuilder();
							// The StringWriter fills strBldr, so its text is read only after the
							// using block has disposed the writer.
							using (System.Web.UI.HtmlTextWriter htmlWriter = new System.Web.UI.HtmlTextWriter(new StringWriter(strBldr, Thread.CurrentThread.CurrentCulture)))
							{
								result = this.WriteOutCopiedControls( control, htmlWriter);
							}
							codeForASCX = strBldr.ToString();
						}
					}
					else
					{
						result = new Result(53030, ResultSeverity.Error, "No cont attribute was found when attempting to copy a control");
					}
				}
				else
				{
					result = new Result(53031, ResultSeverity.Error, "Unable to locate the specified class when attempting to copy a pages controls");
				}
			}
			catch(Exception ex)
			{
				result = new Result(53032, ResultSeverity.Error, "Eror while getting existing html code", ex);
			}

			return result;
		}

		/// <summary>
		/// Reads the name, key and type attributes; a missing attribute throws a
		/// NullReferenceException that GetCodeFromXML turns into error 53027. Markup is built
		/// before the member line because GetCodeForASCX moves x and y.
		/// </summary>
		private void GetCodeFromColumnNode(XmlNode XmlColumn, string familyname, string tableCID, ref string codeForASCX, ref string codeForASCXDotCS, ref int x, ref int y, IAccessUser currentUser)
		{
			string columnCID = "";
			string columnkey = "";
			string controltype = "";

			//parse info from xml to construct code string
			columnCID = XmlColumn.Attributes.GetNamedItem("name").Value;
			columnkey = XmlColumn.Attributes.GetNamedItem("key").Value;
			controltype = XmlColumn.Attributes.GetNamedItem("type").Value;

			//construct code for html output
			string codeforASCX = GetCodeForASCX(familyname, tableCID, columnCID, columnkey, controltype, ref x, ref y, currentUser);
			string codeforASCXDotCS = GetCodeForASCXDotCS(familyname, tableCID, columnCID, columnkey, controltype);
			codeForASCX += codeforASCX;
			codeForASCXDotCS += codeforASCXDotCS;
		}


		/// <summary>
		/// Returns one protected field declaration whose name matches the id GetCodeForASCX gives
		/// the same control, so ASP.NET can bind the field to that control. An empty type returns
		/// an empty string, and an unknown type returns only indentation and a newline.
		/// </summary>
		private string GetCodeForASCXDotCS(string familyname, string tableCID, string columnCID, string columnkey, string controltype)
		{	
			string ascxString = "";
			string ts = "\t";
			string nl = "\n";

			if(controltype != "")
			{
				ascxString += ts + ts;
				// Example: table "ORD-HDR" and column "cust.id" with type "Edit Box" give
				// "EBORD_HDR_cust_id".
				tableCID = ToIdentifierPart(tableCID);
				columnCID = ToIdentifierPart(columnCID);
				string columnCIDFixed = columnCID;
				if(columnCID.Contains("."))
					columnCIDFixed = columnCID.Replace(".", "_");					
				switch(controltype)
				{
					case "Edit Box":
						ascxString += "protected Welririx.UI.Web.Controls.EditBox " + "EB" + tableCID + "_" + columnCIDFixed + ";";
						break;
					case "Check Box":
						ascxString += "protected Welririx.UI.Web.Controls.CheckBox " + "CB" + tableCID + "_" + columnCIDFixed + ";";	
						break;
					case "Drop Down Item":
						ascxString += "protected Welririx.UI.Web.Controls.DropDownBox "+ "SearchCombo_DDB" + tableCID + "_" + columnCIDFixed + ";";	
						break;
					case "Grid Column":
						ascxString += "protected Welririx.UI.Web.Controls.GridColumn " + "GD" + tableCID + "_" + columnCIDFixed + ";";	
						break;
					// Grids and grid columns use the prefix "GD" and drop-downs use
					// "SearchCombo_DDB", matching the ids in the markup.
					case "Grid":
						ascxString += "protected Welririx.UI.Web.Controls.Grid " + "GD" + tableCID + "_" + columnCIDFixed + ";";
						break;
					default:
						break;
				}
				ascxString += nl;
			}
			return ascxString;
		}

		/// <summary>
		/// Returns one positioned control tag and advances y by its height. For every type except
		/// Grid and Drop Down Box, it first looks the column up in METADATA.DBCOLUMN by its key.
		/// </summary>
		private string GetCodeForASCX(string familyname, string tableCID, string columnCID, string columnkey, string controltype, ref int x, ref int y, IAccessUser currentUser)
		{
			string ascxString = "";
			string ts = "\t";
			string nl = "\n";

			// Control widths come from the length of this string. Example: "Sales.ORDERS.CUST" has
			// 17 characters, so lblLength = 17 + 1 + 20 = 38, Width = 38 * 6 = 228, and
			// LabelOffSet = (38 - 20) * 6 = 108.
			string IDString = familyname + "." + tableCID + "." + columnCID;
			int labelWidth = 20;
			int frontLblAddOn = 1;
			int charLength = 6;//pixels per character
			int lblLength = IDString.Length + frontLblAddOn + labelWidth;

			//for all the textboxes, give it position
			if(controltype != "")
			{
				ascxString += ts;
				long columnKeyValue;
				// A key that does not parse leaves 0. Only the parsed number, formatted with the
				// invariant culture, goes into the query text, never the raw attribute.
				long.TryParse(columnkey, out columnKeyValue);
				string sqlCommand = "SELECT NAME, DISPLAYTITLE, COLUMNDESC, COMMONID, COLUMNKEY, REQUIREDFLAG, DISPLAYDESC, SQLTYPE, LENGTH, DATAPRECISION, DATASCALE ";
				sqlCommand += "FROM METADATA.DBCOLUMN WHERE COLUMNKEY = ";
				sqlCommand += columnKeyValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
				sqlCommand += " ORDER BY COMMONID";

				string commonId = "";
				string requiredFlag = "";
				string columnDesc = "";
				string ebSQLType = "";
				string sLength = "";
				string sPrecision = "";
				string sScale = "";
				string displayName = "";
				string cidValue = "";
				string columnCIDFixed = columnCID;
				// Grids and drop-down containers need no column metadata, so their labels, Bind
				// values and lengths stay empty.
				if(controltype != "Grid" && controltype != "Drop Down Box")
				{
					DataSet ds;
                    DataServices.ExecSQL(currentUser.UsersDefaultProvider, sqlCommand, null, out ds);
					// An empty Tables collection would make Tables[0] throw, and the exception
					// propagates to GetCodeFromXML. With several rows, the values from the last
					// row in COMMONID order are kept.
					if(ds != null && ds.Tables != null)
					{
						foreach(DataRow dataRow in ds.Tables[0].Rows)
						{
							dataRow["NAME"].ToString();
							commonId = dataRow["COMMONID"].ToString();
							requiredFlag = dataRow["REQUIREDFLAG"].ToString();
							columnDesc = dataRow["COLUMNDESC"].ToString();
							ebSQLType = dataRow["SQLTYPE"].ToString();
							sLength = dataRow["LENGTH"].ToString();
							sPrecision = dataRow["DATAPRECISION"].ToString();
							sScale = dataRow["DATASCALE"].ToString();
							displayName = dataRow["DISPLAYTITLE"].ToString();
							// A column name that contains "." is bound as table.column; otherwise
							// the row's COMMONID is used after the table name.
							if(columnCID.Contains("."))
								cidValue = tableCID + "." + columnCID;
							else
								cidValue = tableCID + "." + commonId;
						}
					}
				}

				// Values are attribute-encoded so that quotes or angle brackets in metadata cannot
				// break the generated tag.
				string displayDesc = HttpUtility.HtmlAttributeEncode(columnDesc);
				string tableCIDFixed = ToIdentifierPart(tableCID);
				string monikerValue = HttpUtility.HtmlAttributeEncode(m_AgencyName + "." + familyname + "." + tableCID);
				string defaultLabel = HttpUtility.HtmlAttributeEncode(familyname + "." + tableCID + "." + columnCID);
				string labelValue = HttpUtility.HtmlAttributeEncode(displayName.Trim());
				cidValue = HttpUtility.HtmlAttributeEncode(cidValue);

				columnCIDFixed = ToIdentifierPart(columnCID);
				switch(controltype)
				{
					case "Edit Box":
						ascxString += "<hwc:EditBox ";
						ascxString += " id=\"EB" + tableCIDFixed + "_" + columnCIDFixed + "\"";
						ascxString += " style=\"Z-INDEX: 101; ";
						ascxString += " LEFT: " + x + "px; POSITION: absolute; ";
						ascxString += " TOP: " + y + "px\"";
						ascxString += " runat=\"server\"";
						// When the metadata has no display title (including when no row was
						// found), the label falls back to family.table.column.
						if(displayName.Trim() != "")
							ascxString += " LabelText=\"" + labelValue + "\"";
						else
							ascxString += " LabelText=\"" + defaultLabel + "\"";
						ascxString += " Width=\"" + (lblLength * charLength) + "\"";
						ascxString += " LabelOffSet=\"" + ((lblLength - labelWidth) * charLength) + "\"";
						ascxString += " Moniker=\"" + monikerValue + "\"";
						//to handle cid's with "." in the name
						ascxString += " Bind=\"" + cidValue + "\"";
						
						if(requiredFlag == "Y")
							ascxString += " Required=\"True\"";
						else
							ascxString += " Required=\"False\"";
						ascxString += " ToolTip=\"" + displayDesc + "\"";
						// FormatType, DecimalPlaces and MaxLength come from the one-letter SQL
						// type code. An unknown code gives empty strings.
						ascxString += " FormatType=\"" + GetFormatType(ebSQLType) + "\"";
						ascxString += " DecimalPlaces=\"" + GetDecimalPlaces(ebSQLType, sScale) + "\"";
						// MaxLength is omitted when the metadata has no length.
						if(sLength != null && sLength.Length > 0)
							ascxString += " MaxLength=\"" + GetDataLength(ebSQLType, sLength, sPrecision) + "\"";						
						ascxString += "></hwc:EditBox>";
						y += 20;
						break;
					case "Check Box":
						ascxString += "<hwc:CheckBox ";
						ascxString += " id=\"CB" + tableCIDFixed + "_" + columnCIDFixed + "\"";
						ascxString += " style=\"Z-INDEX: 101; ";
						ascxString += " LEFT: " + x + "px; POSITION: absolute; ";
						ascxString += " TOP: " + y + "px\"";
						ascxString += " runat=\"server\"";
						if(displayName.Trim() != "")
							ascxString += " Text=\"" + labelValue + "\"";
						else
							ascxString += " Text=\"" + defaultLabel + "\"";
						ascxString += " Width=\"" + ((IDString.Length + frontLblAddOn + labelWidth) * charLength) + "\"";
						ascxString += " Moniker=\"" + monikerValue + "\"";
                        //to handle cid's with "." in the name
						ascxString += " Bind=\"" + cidValue + "\"";
						ascxString += "></hwc:CheckBox>";
						y += 20;
						break;
					case "Drop Down Item":
						// A drop-down gets 5px above and 30px below, so it takes 35px in total.
						y += 5;
						ascxString += "<hwc:dropdownbox ";
						ascxString += " id=\"SearchCombo_DDB" + tableCIDFixed + "_" + columnCIDFixed + "\"";
						ascxString += " style=\"Z-INDEX: 101; ";
						ascxString += " LEFT: " + x + "px; POSITION: absolute; ";
						ascxString += " TOP: " + y + "px\"";
						ascxString += " runat=\"server\"";
						ascxString += " Moniker=\"" + monikerValue + "\"";
                        ascxString += " Bind=\"" + cidValue + "\"";
						ascxString += " Width=\"" + ((IDString.Length + frontLblAddOn + labelWidth) * charLength) + "\"";
						if(displayName.Trim() != "")
							ascxString += " LabelText=\"" + labelValue + "\"";
						else
							ascxString += " LabelText=\"" + defaultLabel + "\"";
						if(requiredFlag == "Y")
							ascxString += " Required=\"True\"";
						else
							ascxString += " Required=\"False\"";

						ascxString += "><Items></items></hwc:dropdownbox>";
						y += 30;
						break;
					case "Grid":
						// A grid starts 5px lower and reserves 80px, matching its fixed Height of
						// 80px. Its Columns element is closed by GetCodeFromXML after the child
						// columns.
						y+=5;
						ascxString += "<hwc:grid ";
						ascxString += " id=\"GD" + tableCIDFixed + "_" + columnCIDFixed + "\"";
						ascxString += " style=\"Z-INDEX: 101; ";
						ascxString += " LEFT: " + x + "px; POSITION: absolute; ";
						ascxString += " TOP: " + y + "px\"";
						ascxString += " runat=\"server\"";
						ascxString += " FollowsRightEdge=\"False\"";
						ascxString += " Height=\"80px\"";
						ascxString += " CanScroll=\"True\"";
						ascxString += " Width=\"80%\"";
						ascxString += "><Columns>";
						y += 80;	//set up big area to contain header titles of Grid
						break;
					case "Grid Column":
						// Grid columns sit inside the grid's Columns element and carry no
						// position, so y is not advanced.
						ascxString += "<hwc:GridColumn ";
						ascxString += " id=\"GD" + tableCIDFixed + "_" + columnCIDFixed + "\"";
						if(displayName.Trim() != "")
							ascxString += " DisplayName=\"" + labelValue + "\"";
						else
							ascxString += " DisplayName=\"" + defaultLabel + "\"";
						ascxString += " Moniker=\"" + monikerValue + "\"";
                        //to handle cid's with "."  in the name
						ascxString += " Bind=\"" + cidValue + "\"";

						if(requiredFlag == "Y")
							ascxString += " Required=\"True\"";
						else
							ascxString += " Required=\"False\"";
						ascxString += " DecimalPlaces=\"" + GetDecimalPlaces(ebSQLType, sScale) + "\"";
                        if (sLength != null && sLength.Length > 0)
                            ascxString += " MaxLength=\"" + GetDataLength(ebSQLType, sLength, sPrecision) + "\"";
                        ascxString += "></hwc:GridColumn>";
						break;
					default:
						break;
				}
				ascxString += nl;
			}
			return ascxString;
		}

		/// <summary>
		/// Replaces each character that is not a letter, digit or underscore with "_". For example,
		/// "ORD-HDR.NO" becomes "ORD_HDR_NO". A leading digit is harmless, because callers always
		/// place the result after a prefix such as "EB" or "GD". A null name throws.
		/// </summary>
		private static string ToIdentifierPart(string name)
		{
			StringBuilder sb = new StringBuilder(name.Length);
			foreach (char c in name)
				sb.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
			return sb.ToString();
		}

		private string GetFormatType (string SQLType)
        {
			string strRetValue = "";

			if (SQLType != "")
            {
				if (SQLType == "C")
					strRetValue = "Currency";
				if (SQLType == "I")
					strRetValue = "Integer";
				if (SQLType == "S")
					strRetValue = "Integer";
				if (SQLType == "T")
					strRetValue = "Date";
				if (SQLType == "D")
					strRetValue = "Decimal";
				if (SQLType == "F")
					strRetValue = "Decimal";
				if (SQLType == "B")
					strRetValue = "General" ;
				if (SQLType == "V")
					strRetValue = "General";
				if (SQLType == "L")
					strRetValue = "General";
				if (SQLType == "Y")
					strRetValue = "General";
			}
			return strRetValue;  
		}

		private string GetDataLength(string ebSQLType, string sSavedLength, string sPrecision)
        {
			string sRetValue = "";

			if (ebSQLType != "")
            {
				if (ebSQLType == "C")	
					sRetValue = "31";

				if (ebSQLType == "T")
					sRetValue = "0";

				if (ebSQLType == "B")//clob always 0
					sRetValue = "0";//not used

				if (ebSQLType == "V")
					sRetValue = sSavedLength;

				if (ebSQLType == "L")
					sRetValue = sSavedLength;

				if (ebSQLType == "Y")
					sRetValue = sSavedLength;
				if (ebSQLType == "N")
					sRetValue = sSavedLength;

				if (ebSQLType == "I")
				{
					sRetValue = "11";
					if (sSavedLength != null && Converter.CastToInt(sSavedLength) > 0 && Converter.CastToInt(sSavedLength) <12)
						sRetValue = sSavedLength;
				}

				if (ebSQLType == "S")
				{
					sRetValue = "6";
					if (sSavedLength != null && Converter.CastToInt(sSavedLength) > 0 && Converter.CastToInt(sSavedLength) <7)
						sRetValue = sSavedLength;
				}

				if (ebSQLType == "D")
				{
					// For D, a saved length of 1 to 38 replaces 38, and a precision of 1 to 38
					// then overrides it. For example, length 22 with precision 10 gives "10".
					sRetValue = "38";
					if (sSavedLength != null)
					{
						if (Converter.CastToInt(sSavedLength) > 0 && Converter.CastToInt(sSavedLength) <39)
							sRetValue = sSavedLength;
						//check on precision
						if (sPrecision != null && Converter.CastToInt(sPrecision) > 0 && Converter.CastToInt(sPrecision) < 39)
							sRetValue = sPrecision;						
					}
				}
				
				if (ebSQLType == "F")
				{
					// For F, any positive length replaces 255, and any positive precision
					// overrides that in turn.
					sRetValue = "255";
					if (sSavedLength != null)
					{
						if (Converter.CastToInt(sSavedLength) > 0)
							sRetValue = sSavedLength;
						//check on precision
						if (sPrecision != null && Converter.CastToInt(sPrecision) > 0)
							sRetValue = sPrecision;						
					}
				}
			}
			return sRetValue;
		}
		/// <summary>
		/// Returns the number of digits after the decimal point
		/// </summary>
		/// <param name="ebSQLType">C/I/S/T</param>
		/// <param name="sSavedScale">Saved scale of the column</param>
		/// <returns>Current number of decimal places</returns>
		private string GetDecimalPlaces(string ebSQLType, string sSavedScale)
        {
			string sRetValue = "";
			string sDefaultDecimalPlaces = "0";

			// A scale above zero becomes the value used by C and D.
			if (sSavedScale != null && Converter.CastToInt(sSavedScale) > 0)
				sDefaultDecimalPlaces = sSavedScale;

			if (ebSQLType != "")
            {
				if (ebSQLType == "I")
					sRetValue = "0";
				if (ebSQLType == "S")
					sRetValue = "0";
				if (ebSQLType == "T")
					sRetValue = "0";
				if (ebSQLType == "B")
					sRetValue = "0";
				// V, L, Y and F always get 3 places, while I, S, T and B get 0.
				if (ebSQLType == "V")
					sRetValue = "3";
				if (ebSQLType == "L")
					sRetValue = "3";
				if(ebSQLType == "Y")
					sRetValue = "3";
				if (ebSQLType == "F")
					sRetValue = "3";

				// Currency keeps 2 places unless a positive scale is saved; a scale of 4 gives
				// "4". D uses the scale or "0", and unknown codes give "".
				if (ebSQLType == "C")
                {
					sRetValue = "2";
					if (sDefaultDecimalPlaces != "0")
						sRetValue = sDefaultDecimalPlaces;
				}

				if (ebSQLType == "D")
					sRetValue = sDefaultDecimalPlaces;
			}

			return sRetValue;	      
		}

		/// <summary>
		/// Walks the control tree depth first. Each proxy control writes its own markup and is not
		/// descended into. Other controls write nothing themselves but recurse into their children,
		/// and the walk stops at and returns the first failed result.
		/// </summary>
		private Result WriteOutCopiedControls( System.Web.UI.Control control, System.Web.UI.HtmlTextWriter writer)
		{
			Result result = Result.Success;

			if (control is Controls.ProxyControls.IControlProxy)
			{
                // Do not include the control from aspx_al
                if (!(control is Controls.ProxyControls.AspxElement)) 
				{
					result = ((Controls.ProxyControls.IControlProxy)control).Save(writer);
				}
			}
			else
			{
				foreach (System.Web.UI.Control innerControl in control.Controls)
				{
                    result = WriteOutCopiedControls(innerControl, writer);
					if (!result.IsSuccess)
						break;
				}
			}

			return result;
		}
		#endregion private members
	}
}
