namespace Welririx.UI.Web.Events
{
	/// <summary>
	/// Summary description for EventInfo.
	/// </summary>
	public class EventInfo
	{
		/// <summary>
		/// Empty base class for navigation event data.
		/// </summary>
		public EventInfo()
		{
		}
    }

}
