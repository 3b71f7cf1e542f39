/*
 * Collects script file references, inline snippets and array declarations for a host control, then
 * registers them with the ASP.NET page during pre-render under one script key. PreRenderScripts
 * registers the client script block (include tags plus client snippets), then array declarations,
 * then the startup snippets. The key, server directory and namespace prefix come from the host's
 * type or from a given type. Instances that share a key register their blocks once per page.
 * GetUrlPrefix separately builds the URL prefix for client files from the webControls
 * configuration.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Reflection;
using System.Text;
using System.Resources;
using static Welririx.Core.ServerApplication;
using Microsoft.Win32;

namespace Welririx.UI.Web.Controls
{
	public class ScriptManager
	{
		private const string m_CommonUtilityPath		= "Welririx_UI_Web";

		/// <summary>
		/// Cached result of GetUrlPrefix for requests that are not common utility requests; null
		/// until first computed.
		/// </summary>
		private string m_ClientFilesUrlPrefix;

		private Control m_Host;
		private StateBag m_State;
		private HttpContext m_Context;

		/// <summary>
		/// Registration key for both the client block and the startup script; an empty key results
		/// when neither a host nor a type is given.
		/// </summary>
		private string m_strScriptKey					= string.Empty;
		
		private ScriptSnippetCollection m_Snippets		= new ScriptSnippetCollection();
		private ScriptArrayCollection m_Arrays			= new ScriptArrayCollection();
		private ScriptFieldCollection m_Fields			= new ScriptFieldCollection();
		private ScriptFileCollection m_References		= new ScriptFileCollection();
		
		private string m_strNamespacePrefix				= string.Empty;
		private string m_strVirtualDir					= string.Empty;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public ScriptManager(Control host)
		{
			// Without a host, the key, server directory and namespace prefix all stay empty; state
			// and context stay null in this form.
			m_Host				= host;

			if(host!= null)
			{
				m_strVirtualDir 		= host.GetType().Name;
				m_strScriptKey 			= host.GetType().FullName;
				m_strNamespacePrefix 	= host.GetType().Name;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ScriptManager(Control host, StateBag state, HttpContext context)
		{
			m_Host		= host;
			m_State		= state;
			m_Context 	= context;
			if(host!=null)
			{
				m_strVirtualDir		= host.GetType().Name;
				m_strScriptKey		= host.GetType().FullName;
				m_strNamespacePrefix	= host.GetType().Name;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ScriptManager(Control host, StateBag state, HttpContext context, Type typeKey)
		{
			m_Host		= host;
			m_State		= state;
			m_Context 	= context;

			// Naming comes from typeKey rather than from the host, so hosts of different types can
			// share one registration key.
			if(typeKey!= null)
			{
				m_strVirtualDir 		= typeKey.Name;
				m_strScriptKey 			= typeKey.FullName;
				m_strNamespacePrefix 	= typeKey.Name;
			}
		}

		#region Properties
		public string NamespacePrefix
		{
			get
			{
				return m_strNamespacePrefix;
			}
			set
			{
				m_strNamespacePrefix = value;
			}
		}

		public string ServerDirectory
		{
			get
			{
				return m_strVirtualDir;
			}
			set
			{
				m_strVirtualDir = value;
			}
		}
	
		public string ScriptKey
		{
			get
			{
				return m_strScriptKey;
			}
			set
			{
				m_strScriptKey = value;
			}
		}

		public ScriptFileCollection Includes
		{
			get
			{
				return m_References;
			}
		}

		public ScriptSnippetCollection ScriptSnippets
		{
			get
			{
				return m_Snippets;
			}
		}

		public ScriptArrayCollection ScriptArrays
		{
			get
			{
				return m_Arrays;
			}
		}

		public ScriptFieldCollection Fields
		{
			get
			{
				return m_Fields;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Reads the page from the host, so the host must be non-null and already placed on a page
		/// when this runs.
		/// </summary>
		public void PreRenderEvent(object sender, EventArgs e)
		{
			PreRenderScripts(m_State, m_Host.Page, m_Context);
		}

		/// <summary>
		/// A missing entry means enabled; a stored value that is not a bool would throw on the
		/// cast.
		/// </summary>
		public bool GetEnableClientScript(StateBag state)
		{
			object o = state["EnableClientScript"];
			if (null==o)
				return true; // Default is enabled
			return ((bool)o);
		}

		/// <summary>
		/// The three registrations run in this order: the client block, then the array
		/// declarations, then the startup script.
		/// </summary>
		public void PreRenderScripts(StateBag ViewState, System.Web.UI.Page Page, HttpContext Context)
		{
			// Registrations last one request, so they are made on postbacks too.
			// Create client script block and add to collection
			RegisterClientScriptBlocks(Page, Context);

			// Array declarations and values
			RegisterArrayDeclarations(Page, Context);

			// RegisterStartupScripts
			RegisterStartupScripts(Page);
		}

		public bool SetEnableClientScript(StateBag state, bool bEnable)
		{
			// Stores bEnable, then reads the setting back through GetEnableClientScript.
			state["EnableClientScript"] = bEnable;
			return GetEnableClientScript(state);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Builds one block from include tags, in collection order, followed by all Client snippets
		/// joined into a single SCRIPT element. If the key is already registered, the whole step is
		/// skipped, so a second instance with the same ScriptKey adds nothing even when its
		/// collections differ.
		/// </summary>
		private void RegisterClientScriptBlocks(System.Web.UI.Page Page, HttpContext Context)
		{
			string sText = string.Empty;

			if(!Page.IsClientScriptBlockRegistered(ScriptKey))
			{
				// Ensure that all the includes for the scripts have been added
				foreach(ScriptFileReference sr in Includes)
				{
					// The page must implement IWelririxPage, otherwise this cast throws.
					string location = ((IWelririxPage)Page).BasePath ;

					// JavaScript, VBScript and Class references are prefixed with the page's
					// BasePath.
					if(sr.Type == FileReferenceType.JavaScript)
					{
						sText += string.Format("<script type='text/javascript' src='{0}'></script>", location + sr.ScriptName);
					}
					else if (sr.Type == FileReferenceType.VBScript)
					{
						sText += string.Format("<script language=\"VBScript\" src=\"{0}\"></script>", location + sr.ScriptName);
					}
					else if (sr.Type == FileReferenceType.StyleSheet)
					{
						// Style sheets take BasePath from the host's page instead of from the Page
						// argument.
						sText += string.Format("<link type='text/css' href='{0}' rel='stylesheet'>", (((IWelririxPage)m_Host.Page).BasePath + sr.ScriptName));
					}	
					else if (sr.Type == FileReferenceType.Class)
					{
						// The reference's Namespace serves as both the XML prefix and the imported
						// namespace, with the prefixed file as its implementation.
						sText += string.Format("<?xml:namespace prefix=\"{0}\"/>" +
												"<?import namespace=\"{1}\" implementation=\"{2}\"/>",
												sr.Namespace, sr.Namespace, location + sr.ScriptName);
					}
					else if (sr.Type == FileReferenceType.SinglePageScript)
					{
						// The name is used unprefixed, so it must already be a usable URL.
						sText += string.Format("<script src=\"{0}\"></script>\r\n",
							sr.ScriptName);
					}
				}
				
				// Add in any script for this file
				StringBuilder s = new StringBuilder();
				foreach(ScriptSnippetReference sr in ScriptSnippets)
				{
					// Get the script and add to collection
					if(sr.Type == SnippetReferenceType.Client)
					{
						s.Append(sr.Script);
					}
				}

				// The SCRIPT wrapper is added only when the Client snippets produce some text; the
				// block is registered either way, even when it is empty.
				if(s.ToString().Length > 0)
				{
					sText += string.Format("<SCRIPT>{0}</SCRIPT>", s.ToString());
				}

				Page.RegisterClientScriptBlock(ScriptKey, sText);
			}
		}
			
		/// <summary>
		/// Each entry is passed straight through; ASP.NET appends the values of entries that share
		/// an array name into one array.
		/// </summary>
		private void RegisterArrayDeclarations(System.Web.UI.Page Page, HttpContext Context)
		{
			foreach(ScriptArrayReference sr in ScriptArrays)
			{
				Page.RegisterArrayDeclaration(sr.ArrayName, sr.ArrayValue);
			}
		}

		private void RegisterStartupScripts(System.Web.UI.Page Page)
		{
			// Startup script is registered only when Startup snippets produce text, so an empty
			// set leaves the key free for a later instance with the same key.
			if(!Page.IsStartupScriptRegistered(ScriptKey))
			{
				// Add in any script for this file
				StringBuilder s = new StringBuilder();
				foreach(ScriptSnippetReference sr in ScriptSnippets)
				{
					// Get the script and add to collection
					if(sr.Type	== SnippetReferenceType.Startup)
					{
						s.Append(sr.Script);
					}
				}

				if(s.ToString().Length > 0)
				{
					Page.RegisterStartupScript(ScriptKey, 
						string.Format("<SCRIPT>{0}</SCRIPT>", s.ToString()));
				}
			}
		}

		private void RegisterHiddenFields	(Page Page)
		{
			foreach(FieldReference fr in Fields)
			{
				if(fr.Type == FieldReferenceType.Hidden)
					Page.RegisterHiddenField(fr.Name, fr.InitialValue);
			}
		}
		#endregion

		#region Support of CommonUtility.js and rootBase.js "mesh" routines
		/// <summary>
		/// Returns the URL prefix for client script files; the result is cached, except that a
		/// common utility request always recomputes it and leaves the cache alone.
		/// </summary>
		public string GetUrlPrefix(HttpContext Context, bool IsCommonUtility)
		{
			string prefix = m_ClientFilesUrlPrefix;
			if (prefix == null || IsCommonUtility)
			{
				string clientScriptsLocation = null;

				// With a context, the location comes from the clientScriptsLocation setting in
				// system.web/webControls; without a context, a default pattern is used.
				if (Context != null)
				{
					IDictionary config = (IDictionary)Context.GetConfig("system.web/webControls");
					if (config != null)
					{
						clientScriptsLocation = (string)config["clientScriptsLocation"];
					}
				}
				else
				{
					clientScriptsLocation = "/aspnet_client/{0}/{1}/";	//This is the default value
				}

				// When no location is found, prefix keeps its earlier value, which is null unless
				// a prefix was cached.
				if (clientScriptsLocation == null)
				{
					clientScriptsLocation = string.Empty;
				}
				else if (clientScriptsLocation.IndexOf("{0}") >= 0) 
				{
					AssemblyName assemblyName = GetType().Assembly.GetName();
					string versionString = assemblyName.Version.ToString().Replace('.', '_');
					versionString = versionString.Substring(0, versionString.LastIndexOf('_'));
					prefix = string.Format(clientScriptsLocation, "Welririx", versionString);
				
					// Requests that are not common utility requests get ServerDirectory appended
					// as a subfolder, e.g. ".../2_1_3/" plus the host type name and "/".
					if (!IsCommonUtility &&
						m_strVirtualDir != null && m_strVirtualDir.Length > 0)
					{
						prefix = prefix + m_strVirtualDir + "/";
					}		
				}
				else
				{
					// A location without placeholders is the prefix as it stands.
					prefix = clientScriptsLocation;
				}
				// Common utility prefixes are never cached, so they never overwrite the
				// per-directory prefix.
				if (!IsCommonUtility)
				{
					m_ClientFilesUrlPrefix = prefix;
				}
			}
			return prefix;
		}
		#endregion
	}
}
