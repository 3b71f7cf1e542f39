using System.Globalization;
using System.Xml.Schema;

namespace Welririx.Core.Calendar
{
	/// <summary>
	/// A collection of calendar items.
	/// </summary>
	public interface ICalendarItemCollection : ISummaryCalendarItemCollection
	{
		/// <summary>
		/// Adds a day to the list as a holiday.
		/// </summary>
		void AddHoliday( SummaryCalendarItem oItem );
	}
}
