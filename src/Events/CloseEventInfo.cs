namespace Welririx.UI.Web.Events
{
	/// <summary>
	/// Summary description for CloseEventInfo.
	/// </summary>
	public class CloseEventInfo : SelectionEventInfo
	{
		/// <summary>
		/// Carries the selection keys for a close event.
		/// </summary>
		public CloseEventInfo(params object[] keys):base(keys)
        {
        }
	}
}
