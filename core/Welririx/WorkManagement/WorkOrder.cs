/*
 * Exposes a work order row's key as its number and its LINEARFROMFEET and LINEARTOFEET columns as
 * doubles, reading a null value as zero, and names the block kinds of its project schedule.
 */
using System;
using Welririx.Core.Business;

namespace Welririx.WorkManagement
{
    /// <summary>A row of WORKMANAGEMENT.WORKORDER.</summary>
    public class WorkOrder : Component, IWorkOrder
    {
        public int WorkOrderNumber
        {
            // A null primary key reads as 0.
            get { return Convert.ToInt32(PrimaryKey ?? 0); }
            set { PrimaryKey = value; }
        }

        public double LinearFromFeet { get { return Convert.ToDouble(Value("LINEARFROMFEET") ?? 0.0); } }
        public double LinearToFeet { get { return Convert.ToDouble(Value("LINEARTOFEET") ?? 0.0); } }
    }

    /// <summary>The kinds of blocks on a work order's project schedule.</summary>
    public enum WorkOrderProjectSchedule
    {
        None = 0,
        Estimated = 1,
        Scheduled = 2,
        Actual = 3
    }
}
