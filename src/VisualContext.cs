/*
 * Extends the core Context with the web page, the posted control values and the XML data an applet
 * runs with, and adds serializable records of delegates to applet methods. Instance caching
 * consults the applet cache in local storage before the base context. Restoring a cached instance
 * takes control values from that storage. GetCommonValue scans the data for COMP sections whose
 * ITEM entries map a control name to a destination. GetComponentCollection applies it to every
 * control value key to gather distinct component names.
 */
using System;
using System.Web;
using System.Collections;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using static Welririx.Core.ServerApplication;
using System.Web.SessionState;
using System.Xml;

namespace Welririx.UI.Web
{
	public class VisualContext : Context
	{
		IWelririxPage m_Page;
		Hashtable m_Controls;
		string m_SrcID;
		string m_Data;
		string m_ViewID;
		string m_AppPath;
		bool m_Load = true;
		bool m_OpenAsChildApplet = true;
        string _sourceVID = null;

		/// <summary>
		/// The user comes from the page when one is given, else null; this form leaves m_Data
		/// unset, so Data reads the page's DataValues on first access.
		/// </summary>
		public VisualContext(string source, IWelririxPage page, Hashtable ctrls, string id, string moniker, string data = null):
			base(id, moniker, page != null ? page.CurrentUser : null)
		{
			m_SrcID = source;
			m_Page = page;
			if(ctrls != null)
			{
				m_Controls = ctrls;
			}
			else
			{
				m_Controls = new Hashtable();
			}
		}

		/// <summary>
		/// Here the page must be non-null because its CurrentUser is read; neither data nor a view
		/// id is kept.
		/// </summary>
		public VisualContext(string source, IWelririxPage page, Hashtable ctrls, string id, string moniker, string data, string bases) :
			base(id, moniker, page.CurrentUser)
		{
			m_SrcID = source;
			m_Page = page;
			if (ctrls != null)
			{
				m_Controls = ctrls;
			}
			else
			{
				m_Controls = new Hashtable();
			}
		}

		/// <summary>
		/// The only form that stores the passed data and takes the user explicitly; vid becomes
		/// both the current and the source view id.
		/// </summary>
		public VisualContext(string source, IWelririxPage page, Hashtable ctrls, string id, string moniker, string data, string bases, string vid, IAccessUser usr) :
			base(id, moniker, usr)
		{
			m_SrcID = source;
			m_Page = page;
			if (ctrls != null)
			{
				m_Controls = ctrls;
			}
			else
			{
				m_Controls = new Hashtable();
			}
            m_Data = data;
			m_ViewID = vid;
            _sourceVID = vid;
		}
		public VisualContext(string source, IWelririxPage page, Hashtable ctrls, string id, string moniker, string data, string bases, string vid) :
			base(id, moniker, page.CurrentUser)
		{
			m_SrcID = source;
			m_Page = page;
			if (ctrls != null)
			{
				m_Controls = ctrls;
			}
			else
			{
				m_Controls = new Hashtable();
			}
			// The view id is recorded twice: NewPagePending clears ViewID, while SourceViewID
			// keeps the value passed in.
			m_ViewID = vid;
            _sourceVID = vid;
		}

		public IWelririxPage Page
		{
			get
			{
				return m_Page;
			}
		}

		public HttpSessionState Session
		{
			get
			{
				if(Page != null)
					return Page.Session;

				return null;
			}
		}

		public Hashtable ControlValues
		{
			get
			{
				return m_Controls;
			}
			set
			{
				m_Controls = value;
			}
		}
		
		public string SourceID
		{
			get
			{
				return m_SrcID;
			}
		}

		public string Data
		{
			get
			{
				// Caches the page's DataValues on first read; a null from the page is not cached,
				// so it is retried on the next read.
				if(m_Data == null && Page != null)
				{
					// if the data field is null we need to get the data from the page
					m_Data = Page.DataValues;
				}
				return m_Data;
			}
		}

		/// <summary>
		/// Returns m_Data without the page fallback; after Data has been read once, it also holds
		/// the cached page value.
		/// </summary>
		public string DataEx
		{
			get
			{
				return m_Data;
			}
		}

		public string Bases
		{
			get
			{
				// Requires a page; a context built without one throws here.
				return Page.BaseApplets;
			}
		}

		public string ViewID
		{
			get
			{
				return m_ViewID;
			}
		}

        public string SourceViewID
        {
            get
            {
                return _sourceVID;
            }
        }

		public string AppPath
		{
			get
			{
				// A null or empty override falls back to the request's application path, which
				// needs m_Page to be a System.Web.UI.Page.
				if (m_AppPath!= null && m_AppPath.Length >0)
					return m_AppPath;
				else
					return ((System.Web.UI.Page)m_Page).Request.ApplicationPath;
			}
			set
			{
				m_AppPath = value;
			}
		}

		public bool LoadContents
		{
			get
			{
				return m_Load;
			}
			set
			{
				m_Load = value;
			}
		}

		public bool OpenAsChildApplet
		{
			get
			{
				return m_OpenAsChildApplet;
			}
			set
			{
				m_OpenAsChildApplet = value;
			}
		}

		public void ClearData()
		{
			// Clears the page's values, not m_Data, so data already cached by Data keeps its
			// value.
			Page.DataValues = null;
		}

		internal void SetSource(string src)
		{
			m_SrcID = src;
		}

		internal void NewPagePending()
		{
            // notification that the view id old is to be discarded
			// in terms of data cleaning up.
 
            m_ViewID = null;

			// The view id kept in local storage is cleared as well; SourceViewID is left as it
			// was.
			Welririx.UI.Web.Storage.LocalStorage.Storage.ViewId = null;
		}

		// Using Cache here
		public override Result AddToInstanceCache(MethodSet methodSet)
		{
			// Adds to the local applet cache only when that cache exists and lacks the instance
			// id, so the first entry for an id stays. The base cache is updated either way, and
			// the cast requires methodSet to be an Applet.
			if ((null != Welririx.UI.Web.Storage.LocalStorage.Storage.AppletCache) && (!Welririx.UI.Web.Storage.LocalStorage.Storage.AppletCache.ContainsKey(methodSet.Context.InstanceId)))
			{
				Welririx.UI.Web.Storage.LocalStorage.Storage.AppletCache.Add(methodSet.Context.InstanceId, (Applet)methodSet);
			}
			return base.AddToInstanceCache (methodSet);
		}


		public override Result CheckInstanceCache(string instanceIdentifier, out MethodSet methodSet)
		{
			// A hit in the local cache returns Success without consulting the base cache.
			if ((null != Welririx.UI.Web.Storage.LocalStorage.Storage.AppletCache) && (Welririx.UI.Web.Storage.LocalStorage.Storage.AppletCache.ContainsKey(instanceIdentifier)))
			{
				methodSet = Welririx.UI.Web.Storage.LocalStorage.Storage.AppletCache[instanceIdentifier];
				return Result.Success;
			}
			return base.CheckInstanceCache (instanceIdentifier, out methodSet);
		}

		public override void SetCachedInstance (MethodSet methodSet)
		{
			// The base restore runs first; control values from storage then replace this context's
			// table when present.
			base.SetCachedInstance (methodSet);

			if (null != Welririx.UI.Web.Storage.LocalStorage.Storage.ControlValues)
			{
				ControlValues = Welririx.UI.Web.Storage.LocalStorage.Storage.ControlValues;
			}
		}

		/// <summary>
		/// Looks for id as the name of an ITEM inside a non-empty COMP element. A match needs both
		/// dest and monk; the moniker becomes monk and the name becomes the text after monk's last
		/// dot, a dot and dest. Example: monk "a.b.Order" with dest "Total" gives "Order.Total".
		/// </summary>
		public Result GetCommonValue(string id, out string qualifiedName, out string moniker)
		{
			qualifiedName = null;
			moniker = null;

			// Start looking for the id in a component section in Data
			string data = this.Data;
			string dataEx = this.DataEx;

			if ((null==data || 0==data.Length) && (null == dataEx || 0==dataEx.Length))
				return Result.NoDataFound;

			if (null==data || 0==data.Length)
				data = dataEx;

			try {
				XmlTextReader xml = XmlUtils.ReadXml (data);
				while (!xml.EOF) {
					if ((xml.Name=="COMP")&&(!xml.IsEmptyElement)) {
						qualifiedName = xml.GetAttribute("id");
						moniker = xml.GetAttribute ("moniker");
						if (null != qualifiedName && !xml.EOF) {
							xml.Read();
							// Reads forward until the next element named COMP, which ends the
							// current section when sections are not nested.
							while (xml.Name != "COMP") {
								if (xml.Name == "ITEM" && xml.GetAttribute("name")!= null && xml.GetAttribute("name")==id) {
									string dest;
									dest = xml.GetAttribute("dest");
									if (null != dest && null != xml.GetAttribute("monk")) {
										moniker = xml.GetAttribute("monk");
										qualifiedName = moniker.Substring (moniker.LastIndexOf(".")+1) + "." + dest;
										return Result.Success;
									}
								}
								xml.Read();
							}
						}
						// No matching ITEM in this section, so the outputs are cleared before the
						// next section is scanned.
						qualifiedName = null;
						moniker = null;
					}
					xml.Read();
				} // end while
			}
			catch (Exception e)
			{
				string exText = "";
				Welririx.Core.ServerApplication.Strings.LoadLocalString (ref exText, null, "SearchApplet_ParseError");
				// Parse failures become an error alert with the localized SearchApplet_ParseError
				// text and the exception attached.
				return new Result (32008L, ResultSeverity.ErrorAlert, exText, e);
			}
			return Result.NoDataFound;
		}

		/// <summary>
		/// For each control value key, adds the family name plus the qualified name up to its last
		/// dot, skipping duplicates; e.g. family "F" with "Order.Total" adds "F.Order". The loop
		/// stops at the first result that is not a success. Otherwise the last key's result is
		/// returned, and an empty table returns Success.
		/// </summary>
		public Result GetComponentCollection(ref ArrayList componentCollection)
		{
			Result rc = Result.Success;
			IDictionaryEnumerator etor = ControlValues.GetEnumerator();
			while (etor.MoveNext())
			{
				string qualifiedName = string.Empty;
				string moniker = string.Empty;
				rc = GetCommonValue ((string)etor.Key, out qualifiedName, out moniker);

				if (rc.IsSuccess && !rc.IsNoDataFound)
				{
					string familyName = Moniker.GetFamilyName (moniker);
					// Keys whose moniker has no family name add nothing.
					if (null!=familyName)
					{
						string component = familyName + "." + qualifiedName.Substring(0, qualifiedName.LastIndexOf("."));
						
						if(componentCollection.IndexOf(component) < 0)
							componentCollection.Add(component);
					}
				}

				if (!rc.IsSuccess)
					break;
			}

			return rc;
		}
    }

	/// <summary>
	/// Serializable record of an applet method, identified by instance id, moniker and method name,
	/// with an optional bind value.
	/// </summary>
	[Serializable()]
	public class VisualDelegate
	{
		private string m_Method;
		private string m_Moniker;
		private string m_AppletID;
		private string m_Bind;

		public string Moniker
		{
			get {return m_Moniker;}
		}

		public string Method
		{
			get {return m_Method;}
		}
		
		public string AppletID
		{
			get {return m_AppletID;}
		}

		public string Bind
		{
			get {return m_Bind;}
		}

		public VisualDelegate(Delegate src)
		{
			// The delegate's target must be an Applet; Bind stays null in this form.
			m_AppletID = ((Applet)src.Target).Context.InstanceId;
			m_Moniker = ((Applet)src.Target).Context.Moniker.MonikerName;
			m_Method = src.Method.Name;
		}

		public VisualDelegate(string apid, string monk, string meth)
		{
			m_AppletID = apid;
			m_Moniker = monk;
			m_Method = meth;
		}

		public VisualDelegate(string apid, string monk, string meth, string bind)
		{
			m_AppletID = apid;
			m_Moniker = monk;
			m_Method = meth;
			m_Bind = bind;
		}	
	}

	[Serializable()]
	public class EnhancedVisualDelegate : VisualDelegate
	{
		private string m_PageName;
		private string m_UniqueName;

		public string PageName
		{
			get {return m_PageName;}
		}

		public string UniqueName
		{
			get {return m_UniqueName;}
		}

		public EnhancedVisualDelegate(string apid, string monk, string meth, string bind, string page, string viewid) : base(apid, monk, meth, bind)
		{
			m_PageName = page;
			// The unique name joins the view id, moniker, a dot and the page name; e.g. "v1", "M"
			// and "P" give "v1M.P".
			m_UniqueName = viewid + monk + "." + page;
		}
	}

	[Serializable()]
	public class ContainedVisualDelegate : VisualDelegate
	{
		private string m_UniqueName;

		public string UniqueName
		{
			get {return m_UniqueName;}
		}		

		public ContainedVisualDelegate(string apid, string monk, string meth, string bind, string viewid, string uccid) : base(apid, monk, meth, bind)
		{
			// Built like the enhanced form, with uccid in place of the page name.
			m_UniqueName = viewid + monk + "." + uccid;
		}
	}

	[Serializable()]
	public class VisualDelegateCollection : System.Collections.Generic.List<VisualDelegate>, System.Runtime.Serialization.ISerializable
	{
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// The count is stored under CT and each item under ITM plus its index; the
			// deserializing constructor reads them back in the same order.
			info.AddValue("CT", Count);
			for(int i = 0; i < Count; i++)
			{
				info.AddValue("ITM" + i.ToString(), this[i]);
			}
		}

		public VisualDelegateCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) 
		{
			int size = info.GetInt32("CT");
			for(int j = 0; j < size; j++)
			{
				Add((VisualDelegate)info.GetValue("ITM" + j.ToString(), typeof(VisualDelegate)));
			}
		}

		public VisualDelegateCollection()
		{
		}
	}
}
