/*
 * Makes the timeline viewer concrete for work orders. Each public method forwards to a protected
 * TimeLineViewer method, treating lines as work orders and limiting schedule-block types to
 * WorkOrderProjectSchedule. The ruler header comes from a localised string resource.
 */
using System;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Controls.TimeViewer;
using Welririx.UI.Web.Controls.LinearAsset;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// The server-side code-behind for the WorkOrderScheduleViewer usercontrol,
    /// an ASP.NET implementation of a timeline viewer.
    /// </summary>
    public class WorkOrderScheduleViewer : TimeLineViewer 
	{
		public void AddMenuCommandToWorkOrder(string sWorkOrderId, bool bScheduledBlocksOnly, 
			string sDisplayName, string sRuleId, int iAccessId, int iSortOrder)
		{
			AddMenuCommandToLine(sWorkOrderId, bScheduledBlocksOnly, sDisplayName, 
				sRuleId, iAccessId, iSortOrder);
		}

		public void AddMenuCommandToAllWorkOrders(bool bScheduledBlocksOnly, 
			string sDisplayName, string sRuleId, int iAccessId, int iSortOrder)
		{
			AddMenuCommandToAllLines(bScheduledBlocksOnly, sDisplayName, sRuleId, 
				iAccessId, iSortOrder);
		}
		
		public void AddWorkOrder(string sWorkOrderId, string sDisplayName, 
			FeatureRowType featType, int iSortOrder)
		{
			AddLine(sWorkOrderId, sDisplayName, featType, iSortOrder);
		}

		/// <summary>
		/// Without completeDays the block keeps its exact begin and end times; the overload below
		/// passes the flag through.
		/// </summary>
		public void AddScheduleBlock(string sWorkOrderId, string sScheduleBlockId, 
			DateTime dtBegin, DateTime dtEnd, string sDisplayName, 
			Welririx.WorkManagement.WorkOrderProjectSchedule iType)
		{
			base.AddScheduleBlock(sWorkOrderId, sScheduleBlockId, dtBegin, dtEnd, 
				sDisplayName, iType, false);
		}

		public void AddScheduleBlock(string sWorkOrderId, string sScheduleBlockId, 
			DateTime dtBegin, DateTime dtEnd, string sDisplayName, 
			Welririx.WorkManagement.WorkOrderProjectSchedule iType, bool completeDays)
		{
			base.AddScheduleBlock(sWorkOrderId, sScheduleBlockId, dtBegin, dtEnd, 
				sDisplayName, iType, completeDays);
		}

		protected override string GetRulerHeaderString()
		{
				// LoadLocalString fills this variable by reference from the
				// WorkOrderScheduleViewer_RulerHeaderText entry, and its content is returned
				// unchanged.
				string l_sUserText = "";
                Welririx.Core.ServerApplication.Strings.LoadLocalString(ref l_sUserText, null, "WorkOrderScheduleViewer_RulerHeaderText");
				return l_sUserText;
		}
	}

}
