/*
 * Gives TimeLineViewer a resource vocabulary: each public method forwards its arguments unchanged
 * to a line-based base method, so a resource ID is used directly as a line ID and a schedule block
 * is attached to the line with that ID. The ruler header text is looked up as a localized string
 * instead of being fixed in code.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Welririx.Core;
using static Welririx.Core.ServerApplication;
using Welririx.ResourcesManager.Scheduling;

using Welririx.UI.Web.Controls.TimeViewer;
using Welririx.UI.Web.Controls.LinearAsset;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Time line viewer that shows the schedules of resources.
	/// </summary>
	public class ScheduleViewer : TimeLineViewer
	{
		public void AddMenuCommandToResource (
			string sResourceId, bool bScheduledBlocksOnly, string sDisplayName, 
			string sRuleId, int iAccessId, int iSortOrder)
		{
			AddMenuCommandToLine (
				sResourceId, bScheduledBlocksOnly, sDisplayName, 
				sRuleId, iAccessId, iSortOrder);
		}

		public void AddMenuCommandToAllResources (
			bool bScheduledBlocksOnly, string sDisplayName, 
			string sRuleId, int iAccessId, int iSortOrder)
		{
			AddMenuCommandToAllLines (
				bScheduledBlocksOnly, sDisplayName, 
				sRuleId, iAccessId, iSortOrder);
		}

		public void AddResource (string sResourceId, string sDisplayName, FeatureRowType featType, int iSortOrder)
		{
			AddLine (sResourceId, sDisplayName, featType, iSortOrder);
		}

		public void AddScheduleBlock (
			string sResourceId,
			string sScheduleBlockId,
			DateTime dtBegin,
			DateTime dtEnd,
			string sDisplayName,
			ScheduleSource iType
			)
		{
			// The short overload passes false for completeDays, so it behaves the same as the
			// seven-argument overload called with false.
			base.AddScheduleBlock	(sResourceId, sScheduleBlockId, dtBegin, dtEnd, sDisplayName, iType, false);
		}

		public void AddScheduleBlock (
			string sResourceId,
			string sScheduleBlockId,
			DateTime dtBegin,
			DateTime dtEnd,
			string sDisplayName,
			ScheduleSource iType,
			bool completeDays
			)
		{
			base.AddScheduleBlock	(
				sResourceId,
				sScheduleBlockId,
				dtBegin,
				dtEnd,
				sDisplayName,
				iType,
				completeDays);
		}

		protected override string GetRulerHeaderString()
		{
			// Starts empty, and LoadLocalString fills it by reference from the
			// "ResourceScheduleViewer_RulerHeaderText" entry. Whatever value the call leaves in it
			// is what the ruler header shows.
			string tempString = "";

			Welririx.Core.ServerApplication.Strings.LoadLocalString(
				ref tempString,
				null,
				"ResourceScheduleViewer_RulerHeaderText"
				);

			return tempString;
		}

	}
}
