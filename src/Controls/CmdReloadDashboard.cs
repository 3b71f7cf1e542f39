using System.Web.UI;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Implements a external javascript to push to the browser
	/// </summary>
	public class CmdReloadDashboard : Command
	{
		protected readonly string m_Name;
		protected readonly int m_RefreshRate;
		protected readonly string m_Title; 
		protected readonly bool _HasAccess;
		public CmdReloadDashboard(string name, string title, int refreshRate, bool hasAccess)
		{
			m_Name = name;
			m_RefreshRate = refreshRate;
			m_Title = title;
			_HasAccess = hasAccess;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Writes nothing when the user lacks access.
			if (_HasAccess)
				writer.Write("GetView('{3}').getControl({0}, 'ipsDashboard').reload({1},{2});",
											JSUtils.Quote( "db" + m_Name), JSUtils.Quote(m_Title), JSUtils.Quote(m_RefreshRate.ToString()), ViewId);
		}
	}

	/// <summary>
	/// Reuses the dashboard fields but targets the to-do grid, whose client id is "grid" plus the
	/// name.
	/// </summary>
	public class CmdReloadToDoList : CmdReloadDashboard
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">Unique name of Dashboard (ipsDashboard).</param>
		/// <param name="title">Display text for Dashboard (ipsDashboard).</param>
		/// <param name="refreshRate">Refresh rate for ToDoList (ipsDataGrid).</param>
		/// <param name="hasAccess">Does user have 'Access to View' to profile referenced by dashboard?</param>
		public CmdReloadToDoList(string name, string title, int refreshRate, bool hasAccess )
			: base(name, title, refreshRate, hasAccess)
		{
		}
		protected override void Render(HtmlTextWriter writer)
		{
			if ( _HasAccess )
				writer.Write("GetControl({0}, null, '{2}', 'ipsDataGrid').setRefreshRate({1});", JSUtils.Quote("grid" + m_Name), m_RefreshRate.ToString(), ViewId);

			// The title is set whether or not the user has access.
			writer.Write("GetControl({0}, null, '{2}', 'ipsDataGrid').setTitle({1});",
				JSUtils.Quote("grid" + m_Name), JSUtils.Quote(m_Title), ViewId);
		}
	}
}
