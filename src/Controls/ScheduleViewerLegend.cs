/*
 * Legend for schedule viewers; its constructor makes the base legend list the ScheduleSource
 * values.
 */
using Welririx.Core.Configuration;
using static Welririx.Core.ServerApplication;
using Welririx.UI.Web.Controls.TimeViewer;
using Welririx.ResourcesManager.Scheduling;

namespace Welririx.UI.Web.Controls
{
	public class ScheduleViewerLegend : TimeLineViewerLegend
	{	
		
		public ScheduleViewerLegend()
		{
			this.EnumerationType = typeof (Welririx.ResourcesManager.Scheduling.ScheduleSource);
		}

	}
}
