using System;
using System.Collections;
using System.Collections.Generic;

namespace Welririx.Core.Calendar
{
    /// <summary>
    /// Provides a signature for performing all of the actions required to initialize, populate 
    /// and manage interaction with a Calendar server control.  The result is that CalendarImp 
    /// components  will use a common interface for interaction with Calendars of any functional 
    /// type.
    ///
    /// Other Welririx components may attempt to cast to this interface for the purpose of acquiring 
    /// information to populate schedulers.  Implementations of this interface are encouraged to 
    /// not change their functionality based upon being invoked through this interface versus being 
    /// invoked directly through the Calendar's uses of the population methods defined in the 
    /// ICalendarPopulator.  This will ensure that your schedule and availability calculations 
    /// are consistent with how they are displayed in the Calendar.
    /// </summary>
    public interface ICalendarPopulator
    {
        /// <summary>
        /// Asks the Calendar to collect summary items for all employees between the specified date 
        /// ranges and to return those summary items grouped by employee.
        /// </summary>
        Result GetSummaryCalendarItems(ISummaryCalendarItemCollection oItems, string[] oEmployeeIds, bool showCompleted, bool showUnassigned);

        /// <summary>
        /// Asks the Calendar to collect detail items for the specified employees between the specified date ranges.
        /// </summary>
        /// <param name="oItems">IDetailCalendarItemCollection</param>
        /// <param name="oEmployeeIds">string[] of EmployeeIDs</param>
        /// <param name="showCompleted">bool</param>
        /// <param name="showUnassigned">bool</param>
        /// <returns>Result</returns>
        Result GetDetailCalendarItems(IDetailCalendarItemCollection oItems, string[] oEmployeeIds, bool showCompleted, bool showUnassigned);

        /// <summary>
        /// Called with the key of the item being zoomed into; the result reports whether the
        /// calendar could act on it.
        /// </summary>
        Result OnZoom(string sKey);

        /// <summary>
        /// Moves the keyed item to the given employee and start date; the collection supplies the
        /// range the move is checked against.
        /// </summary>
        Result OnRescheduleItem(string key, string empid, DateTime startDate, IDetailCalendarItemCollection item);

        /// <summary>
        /// This call is made once when the view is initialized.
        /// </summary>
        Result InitView();
    }

    /// <summary>
    /// Declares the capabilities of a given ICalendarPopulator collection of detail calendar 
    /// items for the specified date ranges.
    /// </summary>
    public interface IDetailCalendarItemCollection : IEnumerable
    {
        /// <summary>
        /// Adds a detail item to the collection.
        /// </summary>
        void Add(DetailCalendarItem oItem);

        /// <summary>
        /// Returns the Begin Range to be used when filtering returned items.
        /// </summary>
        DateTime BeginRange { get; }

        /// <summary>
        /// Returns the End Range to be used when filtering returned items.
        /// </summary>
        DateTime EndRange { get; }

        /// <summary>
        /// Sets whether items in this collection may be dragged to a new slot.
        /// </summary>
        void SetCanReschedule(bool value);
        /// <summary>
        /// Same as the single-argument form but limited to items of the given type.
        /// </summary>
        void SetCanReschedule(bool value, string type);
    }

    /// <summary>
    /// Summary counterpart of IDetailCalendarItemCollection; it is not enumerable, so callers can
    /// only add to it.
    /// </summary>
    public interface ISummaryCalendarItemCollection
    {
        /// <summary>
        /// Items falling outside BeginRange to EndRange should not be added.
        /// </summary>
        void Add(SummaryCalendarItem oItem);

        /// <summary>
        /// Returns the Begin Range to be used when filtering returned items.
        /// </summary>
        DateTime BeginRange { get; }

        /// <summary>
        /// Returns the End Range to be used when filtering returned items.
        /// </summary>
        DateTime EndRange { get; }
    }

}
