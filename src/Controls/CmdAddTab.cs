using System;
using System.Text;
using System.Web;
using System.Web.UI;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Implements a external javascript to push to the browser
	/// </summary>
	public class CmdAddTab : Command
	{
		private string m_TabId;

		/// <summary>
		/// Gets or sets the control that this command adds to the tab page.
		/// 
		/// Note: 
		/// If more than one <see cref="CmdAddTab"/> object is assigned the same
		/// content control, a javascript control error will 
		/// occur on the clientside. To avoid this, clone the control for each
		/// <see cref="CmdAddTab"/> object and assign the cloned control to
		/// <see cref="CmdAddTab.Content"/>.
		/// </summary>
		public System.Web.UI.Control Content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}
		private string m_Title;
		private string m_AppId;
		private string m_Moniker;
		private string m_Method;
		private string m_PageId;
		private Control m_Content;
		private string m_ContentUrl;
		private string m_IconUrl;
		private int m_AccessID;

		/// <summary>
		/// Appication security right ID
		/// </summary>
		public int AccessID
		{
			get { return m_AccessID; }
			set { m_AccessID = value; }
		}

		/// <summary>
		/// Selection rule
		/// </summary>
		public string SelectRule { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="id">id of the Tabpane.</param>
		/// <param name="title">Display text</param>
		/// <param name="icon">url for the top left corner icon.</param>
		/// <param name="accid">access right id for this tab</param>
		/// <param name="apid">id of application.properties file.</param>
		/// <param name="monk">moniker to </param>
		/// <param name="mthd"></param>
		public CmdAddTab(string id, string title, string icon, int accid, string apid, string monk, string mthd)
		{
			m_TabId = id;
			m_Title = title;
			m_AppId = apid;
			m_Moniker = monk;
			m_Method = mthd;
			m_IconUrl = icon;
			m_AccessID = accid;
			// The page id keeps only the title's letters, e.g. "Work Order 2" gives
			// "tp_WorkOrder". Titles that differ only in digits, spaces or punctuation get the
			// same id. The title must not be null.
			m_PageId = MakePageID(title);
		}
		public CmdAddTab(string id, string title, string icon, int accid, string url)
		{
			m_TabId = id;
			m_Title = title;
			m_IconUrl = icon;
			m_AccessID = accid;
			m_ContentUrl = url;
			m_PageId = MakePageID(title);
		}
		public CmdAddTab(string id, string title, string page, string icon, int accid, string apid, string monk, string mthd )
		{
			m_TabId = id;
			m_Title = title;
			m_PageId = page;
			m_AppId = apid;
			m_Moniker = monk;
			m_Method = mthd;
			m_IconUrl = icon;
			m_AccessID = accid;
		}
		public CmdAddTab( string id, string title, string page, string icon, int accid, string url)
		{
			m_TabId = id;
			m_Title = title;
			m_PageId = page;
			m_IconUrl = icon;
			m_AccessID = accid;
			m_ContentUrl = url;
		}
		private string MakePageID(string title)
		{
			StringBuilder p_Result = new StringBuilder( "tp_" );
			foreach (char c in title)
			{
				if (char.IsLetter(c)) p_Result.Append(c);
			}
			return p_Result.ToString();
		}

		/// <summary>
		/// Try to load the control from file at specified location.
		/// </summary>
		/// <param name="url">Location of control file.</param>
		/// <returns>Success status.</returns>
		public Result LoadContent(string url)
		{
			Result res = Result.Success;
			// Content that was already assigned is kept. The url is then not loaded and Success is
			// returned.
			if (m_Content == null)
			{
				try
				{
					m_Content = Page.LoadControl(url);
					if (m_Content == null)
					{
						// The null case and the exception case share code 30410 and differ only in
						// severity.
						res = new Result(30410L, ResultSeverity.Error, "Could not load contents at " + url);
					}
				}
				catch (Exception ex)
				{
					res = new Result(30410L, ResultSeverity.Fatal, "Exception attempting to load contents at " + url, ex);
				}
			}
			return res;
		}

		/// <summary>
		/// Send javascript to display tab.
		/// </summary>
		/// <param name="writer">Tab control rendering stream.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// An AccessID of zero skips the right check.
			if (m_AccessID == 0 || AccessUtils.HasRight( this, m_AccessID ) )
			{
				//Clientside tree tabset control
				writer.WriteLine("var tab = cview.getControl('{0}', 'ipsTabset');",  HttpUtility.JavaScriptStringEncode(m_TabId));

				// A moniker or content takes precedence. The URL-only TabAddUrl path runs only
				// when neither is present.
				if ((m_Moniker != null && m_Moniker.Length > 0) || m_Content != null)
				{
					// Every value is JavaScript-encoded because it sits inside a single-quoted
					// script literal.
					writer.WriteLine("tab.TabAdd('{0}','{1}','{2}','{3}','{4}','{5}','{6}');", 
						HttpUtility.JavaScriptStringEncode(m_Title), HttpUtility.JavaScriptStringEncode(m_AppId),
						HttpUtility.JavaScriptStringEncode(m_Moniker), HttpUtility.JavaScriptStringEncode(m_Method),
						HttpUtility.JavaScriptStringEncode(m_IconUrl), HttpUtility.JavaScriptStringEncode(m_PageId),
						HttpUtility.JavaScriptStringEncode(SelectRule), HttpUtility.JavaScriptStringEncode(m_TabId));
      					
					if (m_Content != null)
					{
						// Put contents of the control in the tabpage.
						var sb = new StringBuilder();
						var tw = new System.IO.StringWriter(sb);
						var htw = new System.Web.UI.HtmlTextWriter(tw);
						// Content is rendered into a separate buffer inside the parent's init
						// context. Its markup and the collected script block are then passed to
						// FillTab together.
						var jsBlock = Parent.ControlInitWithinContext(() => m_Content.RenderControl(htw), false);
						TabPage.FillTab(writer, m_PageId, sb.ToString(), jsBlock,  m_ContentUrl);
					}
				}
				else if (m_ContentUrl != null && m_ContentUrl.Length > 0)
				{   
					// Utilize an ajax call to get the tab content. 
					writer.Write("tab.TabAddUrl(tab,'{0}','{1}','{2}','{3}');",
						HttpUtility.JavaScriptStringEncode(m_Title), HttpUtility.JavaScriptStringEncode(m_IconUrl),
						HttpUtility.JavaScriptStringEncode(m_ContentUrl), HttpUtility.JavaScriptStringEncode(m_PageId) );
				}
			}
		}
	}
}
