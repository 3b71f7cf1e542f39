
/*
 * Replaces the commands of an action-button control with the items of a map drawer. Nothing is
 * written unless a current user is set and holds a map license. The drawer's menu commands are
 * fetched and rendered through a CmdSetActionButtonMenuItems that deletes the existing commands
 * first.
 */
namespace Welririx.UI.Web.Controls
{
	public class CmdSetMapDrawerID : Command
	{
		private string m_ControlId;
		private MapDrawer m_Control;
		private string m_NewMapDrawerID;
		private bool m_bInNavigationBar;
		private Welririx.Core.AccessControl.IAccessUser m_CurrentUser;

		public CmdSetMapDrawerID(string ctrlId, string NewMapDrawerID, bool p_bInNavigationBar, Welririx.Core.AccessControl.IAccessUser CurrentUser)
		{
			m_ControlId = ctrlId;
			m_NewMapDrawerID = NewMapDrawerID;
			m_CurrentUser = CurrentUser;
			m_bInNavigationBar = p_bInNavigationBar;
		}

		/// <summary>
		/// The navigation-bar flag stays false here.
		/// </summary>
		public CmdSetMapDrawerID(string ctrlId, string NewMapDrawerID, Welririx.Core.AccessControl.IAccessUser CurrentUser)
		{
			m_ControlId = ctrlId;
			m_NewMapDrawerID = NewMapDrawerID;
			m_CurrentUser = CurrentUser;
		}

		public CmdSetMapDrawerID(MapDrawer mapDrawer, string NewMapDrawerID, Welririx.Core.AccessControl.IAccessUser CurrentUser)
		{
			m_Control = mapDrawer;
			m_NewMapDrawerID = NewMapDrawerID;
			m_CurrentUser = CurrentUser;
		}

		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
			if (m_CurrentUser != null && Map.HasLicense(m_CurrentUser))
			{
				if (m_Control != null)
				{
					// The control's ClientID, read at render time, takes the place of any stored
					// id.
					m_ControlId = m_Control.ClientID;
				}

				MenuCommandCollection p_colMenuCommands = null;
				Welririx.Core.Result r = Map.GetMapDrawerItems(m_NewMapDrawerID, out p_colMenuCommands);
				// On failure, or with no items, no script is written.
				if (r.IsSuccess && p_colMenuCommands != null && p_colMenuCommands.Count > 0)
				{
					CmdSetActionButtonMenuItems cmd = new CmdSetActionButtonMenuItems(m_ControlId, m_bInNavigationBar, p_colMenuCommands, true);
					// The nested command reads the current user from its DependentPage, so it must
					// be set before rendering.
					cmd.DependentPage = this.Page as Page;

					cmd.RenderControl(writer);
				}
			}
		}
	}
}
