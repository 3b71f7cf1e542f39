/*
 * Fills summary and detail calendars from schedule blocks and moves a block when it is
 * rescheduled. Both fill methods go through LoadBlocks, which queries the blocks that overlap the
 * range for the requested employees, and optionally the unassigned ones, ordered by employee and
 * then start. The summary path counts blocks per employee and per day in sorted dictionaries
 * before adding any items, while the detail path adds one item per block. OnZoom and
 * OnRescheduleItem load a single block through LoadBlock. Every component is created for the user
 * given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.ResourcesManager.Scheduling;

namespace Welririx.Core.Calendar
{
    /// <summary>
    /// Fills calendars from the employees' schedule blocks (Welririx.ResourcesManager.Scheduling.ScheduleBlock):
    /// a detail item per block, or per employee and day a summary item that counts the blocks. Work with no
    /// employee is unassigned (employee id "").
    /// </summary>
    public class ScheduleCalendarPopulator : ICalendarPopulator
    {
        private const string Family = "Welririx.ResourcesManager.Scheduling";
        private readonly IAccessUser m_oUser;

        public ScheduleCalendarPopulator(IAccessUser oUser)
        {
            m_oUser = oUser;
        }

        public Result InitView()
        {
            return Result.Success;
        }

        public Result GetSummaryCalendarItems(ISummaryCalendarItemCollection oItems, string[] oEmployeeIds, bool showCompleted, bool showUnassigned)
        {
            IComponentCollection oBlocks;
            Result r = LoadBlocks(oItems.BeginRange, oItems.EndRange, oEmployeeIds, showCompleted, showUnassigned, out oBlocks);
            // NoDataFound is returned as it stands and no items are added.
            if (r.HasFailed || r.IsNoDataFound) return r;
            // Employees sort ordinally and days by date, so items are added by employee, then by
            // day, with unassigned ("") first.
            var oCounts = new SortedDictionary<string, SortedDictionary<DateTime, int>>(StringComparer.Ordinal);
            foreach (IComponent oBlock in oBlocks)
            {
                string sEmployee = oBlock.GetProperty<string>("EmployeeId") ?? "";
                DateTime dtBegin = oBlock.GetProperty<DateTime>("BeginDateTime"), dtEnd = oBlock.GetProperty<DateTime>("EndDateTime");
                SortedDictionary<DateTime, int> oDays;
                if (!oCounts.TryGetValue(sEmployee, out oDays)) oCounts[sEmployee] = oDays = new SortedDictionary<DateTime, int>();
                // Every day the block covers counts it; its end is exclusive unless the block is a point in time.
                for (DateTime dtDay = dtBegin.Date; dtDay < dtEnd || dtDay == dtBegin.Date; dtDay = dtDay.AddDays(1))
                {
                    int iCount;
                    oDays.TryGetValue(dtDay, out iCount);
                    // A block from Monday 09:00 to Tuesday 10:00 counts on both days. One ending
                    // at Tuesday 00:00 counts only on Monday, and a block with begin equal to end
                    // counts once on its day.
                    oDays[dtDay] = iCount + 1;
                }
            }
            // Blocks can start before the range, so days before BeginRange.Date are dropped. For
            // unassigned work, TrimStart turns " (3)" into "(3)".
            foreach (var oEmployee in oCounts)
                foreach (var oDay in oEmployee.Value)
                    if (oDay.Key >= oItems.BeginRange.Date && oDay.Key < oItems.EndRange)
                        oItems.Add(new SummaryCalendarItem(oDay.Key, (oEmployee.Key + " (" + oDay.Value + ")").TrimStart()));
            return Result.Success;
        }

        public Result GetDetailCalendarItems(IDetailCalendarItemCollection oItems, string[] oEmployeeIds, bool showCompleted, bool showUnassigned)
        {
            IComponentCollection oBlocks;
            Result r = LoadBlocks(oItems.BeginRange, oItems.EndRange, oEmployeeIds, showCompleted, showUnassigned, out oBlocks);
            if (r.HasFailed || r.IsNoDataFound) return r;
            foreach (IComponent oBlock in oBlocks)
            {
                // The item key is the block's primary key as text, and its type is the name of the
                // ScheduleSource value.
                var oItem = new DetailCalendarItem(Convert.ToString(oBlock.PrimaryKey), oBlock.GetProperty<DateTime>("BeginDateTime"),
                    oBlock.GetProperty<DateTime>("EndDateTime"), ((ScheduleSource)oBlock.GetProperty<int>("ScheduleSource")).ToString(),
                    oBlock.GetProperty<string>("EmployeeId") ?? "", oBlock.GetProperty<string>("Description"));
                oItem.AppletMoniker = oBlock.GetProperty<string>("AppletMoniker");
                oItems.Add(oItem);
            }
            return Result.Success;
        }

        /// <summary>Success when the keyed block exists; NoDataFound when it does not.</summary>
        public Result OnZoom(string sKey)
        {
            IComponent oBlock;
            return LoadBlock(sKey, out oBlock);
        }

        /// <summary>Gives the keyed block to the employee ("" for nobody) from the start date on, keeping its length.</summary>
        public Result OnRescheduleItem(string key, string empid, DateTime startDate, IDetailCalendarItemCollection item)
        {
            // The new start must fall in the calendar's range, with its begin included and its end
            // excluded.
            if (startDate < item.BeginRange || startDate >= item.EndRange)
                return new Result(this, 2301, ResultSeverity.Error, "The new start " + startDate + " is outside the calendar's range.");
            IComponent oBlock;
            Result r = LoadBlock(key, out oBlock);
            if (r.HasFailed || r.IsNoDataFound) return r;
            // The length is kept, so a two-hour block moved to 14:00 now ends at 16:00.
            TimeSpan oLength = oBlock.GetProperty<DateTime>("EndDateTime") - oBlock.GetProperty<DateTime>("BeginDateTime");
            // An empty employee id is stored as null, which is the value the unassigned filter in
            // LoadBlocks matches with Is.
            r += oBlock.SetProperty("EmployeeId", string.IsNullOrEmpty(empid) ? null : empid);
            r += oBlock.SetProperty("BeginDateTime", startDate);
            r += oBlock.SetProperty("EndDateTime", startDate + oLength);
            // Results are summed with +=, and Update runs only when no setter failed.
            return r.HasFailed ? r : oBlock.Update();
        }

        private Result LoadBlock(string sKey, out IComponent oBlock)
        {
            int iKey;
            oBlock = ServerApplication.NewComponent(Family + ".ScheduleBlock", m_oUser);
            // A key that is not an integer gives NoDataFound without a load, though oBlock is
            // still a new component.
            if (!int.TryParse(sKey, out iKey)) return Result.NoDataFound;
            oBlock.PrimaryKey = iKey;
            return oBlock.LoadByKey();
        }

        /// <summary>The blocks that overlap the range, of the employees (and unassigned ones), by employee and start.</summary>
        private Result LoadBlocks(DateTime dtBegin, DateTime dtEnd, string[] oEmployeeIds, bool showCompleted, bool showUnassigned, out IComponentCollection oBlocks)
        {
            oBlocks = (IComponentCollection)ServerApplication.NewComponent(Family + ".ScheduleBlockCollection", m_oUser);
            // A block overlaps when it begins before the range end and either ends after the range
            // begin or begins at or after it. The second test keeps a zero-length block that sits
            // on the range begin.
            var oWhere = new DBOperativeCollection { Op("BeginDateTime", ComparisonOperator.LessThan, dtEnd) };
            oWhere.Add(new IDOpNestCollection(new DBOperativeCollection
                { Op("EndDateTime", ComparisonOperator.GreaterThan, dtBegin), Op("BeginDateTime", ComparisonOperator.GreaterThanOrEqual, dtBegin) },
                Concatinator.And, Concatinator.Or));
            // Empty and null ids are dropped, and a null array is treated as empty.
            var oWho = new DBOperativeCollection { Op("EmployeeId", ComparisonOperator.In, (oEmployeeIds ?? new string[0]).Where(e => !string.IsNullOrEmpty(e)).ToArray()) };
            // Null employees join the In test as an alternative inside the same nested group.
            if (showUnassigned) oWho.Add(Op("EmployeeId", ComparisonOperator.Is, null));
            oWhere.Add(new IDOpNestCollection(oWho, Concatinator.And, Concatinator.Or));
            if (!showCompleted) oWhere.Add(Op("Completed", ComparisonOperator.EqualTo, false));
            oBlocks.SetOrderBy("EmployeeId", OrderByDirection.ASC);
            oBlocks.SetOrderBy("BeginDateTime", OrderByDirection.ASC);
            return oBlocks.Load(oWhere);
        }

        private static IDOperativeByCommonID Op(string sProperty, ComparisonOperator eOperator, object oValue)
        {
            return new IDOperativeByCommonID(Family, "ScheduleBlock." + sProperty, eOperator, oValue);
        }
    }
}
