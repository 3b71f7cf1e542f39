/*
 * Legend variant that lists the WorkOrderProjectSchedule values, set as its enumeration type on
 * construction.
 */
using Welririx.UI.Web.Controls.TimeViewer;

namespace Welririx.UI.Web.Controls
{
	public class WorkOrderScheduleViewerLegend : TimeLineViewerLegend
	{	
		public WorkOrderScheduleViewerLegend()
		{
			this.EnumerationType = typeof (Welririx.WorkManagement.WorkOrderProjectSchedule);
		}
	}
}
