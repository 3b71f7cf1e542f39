using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Implements a external javascript to push to the browser
	/// </summary>
	public class CmdRemoveDashboard : Command
	{
		private string m_DashboardInstanceID;
		public CmdRemoveDashboard(string dashboardInstanceID)
		{
            m_DashboardInstanceID = dashboardInstanceID;
		}

		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
			// Disposes the dashboard control ("db"+id) and its container ("welririxItem"+id) in
			// one call. Both client ids must derive from the same instance id.
			writer.Write("cview.disposeControls([cview.getControl({0}, 'ipsDashboard'), cview.getControl({1})]);",
											JSUtils.Quote("db" + m_DashboardInstanceID), JSUtils.Quote("welririxItem" + m_DashboardInstanceID));
		}
	}

	/// <summary>
	/// Implements a external javascript to remove ToDoList
	/// </summary>
	public class CmdRemoveToDoList : Command
	{
		private string m_ToDoListId;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="ToDoListId">Id of ToDoList to remove.</param>
		public CmdRemoveToDoList(string ToDoListId)
		{
			this.m_ToDoListId = ToDoListId;
		}

		/// <summary>
		/// Send javascript to remove a ToDoList.
		/// </summary>
		/// <param name="writer">Textwriter object to which script goes.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Same pattern as the dashboard: the grid ("grid"+id) and its container
			// ("welririxItem"+id) are disposed together.
			writer.Write("cview.disposeControls([cview.getControl({0}, 'ipsDataGrid'), cview.getControl({1})]);",
											JSUtils.Quote("grid" + m_ToDoListId), JSUtils.Quote("welririxItem" + m_ToDoListId));
		}
	}


	/// <summary>
	/// Implements a external javascript to remove CustomBox
	/// </summary>
	public class CmdRemoveCustomBox : Command
	{
		private string m_CustomBoxId;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="customBoxId">Id of CustomBox to remove.</param>
		public CmdRemoveCustomBox(string customBoxId)
		{
			this.m_CustomBoxId = customBoxId;
		}

		/// <summary>
		/// Send javascript to remove a CustomBox.
		/// </summary>
		/// <param name="writer">Textwriter object to which script goes.</param>
		protected override void Render(HtmlTextWriter writer)
		{
            // The "#" prefix makes these id selectors. Both elements are removed, e.g. id 7
            // removes "#welririxItem7" and "#welririxItem7_main". Unlike the classes above, no
            // client control is disposed.
            writer.Write("GetView('{1}').$('{0}').remove();", HttpUtility.JavaScriptStringEncode("#welririxItem" + m_CustomBoxId), ViewId);
            writer.Write("GetView('{1}').$('{0}').remove();", HttpUtility.JavaScriptStringEncode("#welririxItem" + m_CustomBoxId + "_main"), ViewId);
		}
	}	
}
