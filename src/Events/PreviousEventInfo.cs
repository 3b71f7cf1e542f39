namespace Welririx.UI.Web.Events
{
	/// <summary>
	/// Summary description for PreviousEventInfo.
	/// </summary>
	public class PreviousEventInfo : SelectionEventInfo
	{
		/// <summary>
		/// Carries the selection keys for a previous event.
		/// </summary>
		public PreviousEventInfo(params object[] keys) : base(keys)
        {
        }
	}
}
