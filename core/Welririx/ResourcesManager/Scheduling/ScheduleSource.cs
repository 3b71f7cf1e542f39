namespace Welririx.ResourcesManager.Scheduling
{
    /// <summary>Where a block of a resource's schedule comes from.</summary>
    public enum ScheduleSource
    {
        None = 0,
        WorkOrder = 1,
        Inspection = 2,
        Appointment = 3,
        Vacation = 4,
        SickLeave = 5
    }
}
