namespace Welririx.UI.Web.Events
{
	/// <summary>
	/// Summary description for NextEventInfo.
	/// </summary>
	public class NextEventInfo : SelectionEventInfo
	{
		/// <summary>
		/// Carries the selection keys for a next event.
		/// </summary>
		public NextEventInfo(params object[] keys) : base(keys)
        {
        }
	}
}
