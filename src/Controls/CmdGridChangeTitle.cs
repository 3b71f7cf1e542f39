/*
 * Writes one line of client script that calls setTitle with the quoted title on the client object
 * named by the alias; SetClientAlias must run before Render, since Render writes the alias
 * unchanged.
 */
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.Controls
{
	public class CmdGridChangeTitle : Command, IControlCommand
	{
		private string m_ControlId;
		private string m_Title;
		private string m_ClientAlias;

		public CmdGridChangeTitle(string controlId, string title)
		{
			this.m_ControlId = controlId;
			this.m_Title = title;
		}

		public string ControlClientId
		{
			get { return this.m_ControlId; }
		}

		public void SetClientAlias(string alias)
		{
			this.m_ClientAlias = alias;
		}

		public bool IsInNavigationBar
		{
			get { return false; }
		}

		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
			writer.WriteLine("{0}.setTitle({1});", m_ClientAlias, JSUtils.Quote(m_Title));
		}
	}
}
