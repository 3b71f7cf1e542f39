namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for TabPreference.
	/// </summary>
	public struct TabPreference
	{
		/// <summary>
		/// Tab id.
		/// </summary>
		public string id;
		/// <summary>
		/// Text shown on the tab.
		/// </summary>
		public string title;
	}
}
