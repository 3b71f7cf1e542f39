namespace Welririx.UI.Web
{
	/// <summary>
	/// Session constants.
	/// </summary>
	public class SessionConstants
	{
		#region Constants
		/// <summary>
		/// Current user
		/// </summary>
		public static readonly string CurrentUser = "HITS_CURRENT_USER";

		/// <summary>
		/// Temporary user's dashboard configs
		/// </summary>
		public static readonly string TempUserDashboardConfigs = "TempUserDashboardConfigs";

		/// <summary>
		/// ImageMap Management
		/// </summary>
		public static readonly string ImageMapManager = "ImageMapManager";

		/// <summary>
		/// SessionInitResult
		/// </summary>
		public static readonly string SessionInitResult = "SessionInitResult";

		/// <summary>
		/// RestoredSessionFlag
		/// </summary>
		public static readonly string RestoredSessionFlag = "RestoredSessionFlag";

		/// <summary>
		/// Last Request Window ID
		/// </summary>
		public static readonly string LastRequestWindowID = "LastRequestWindowID";

		/// <summary>
		/// Last Request Date and Time
		/// </summary>
		public static readonly string LastRequestDateTime = "LastRequestDateTime";

		/// <summary>
		/// Last Ping Window ID
		/// </summary>
		public static readonly string LastPingWindowID = "LastPingWindowID";

		/// <summary>
		/// Last Ping Date and Time
		/// </summary>
		public static readonly string LastPingDateTime = "LastPingDateTime";
    
		/// <summary>
		/// Crystal parameters info.
		/// </summary>
    public static readonly string ReportInfo = "CrystalReportParameters";
		#endregion
	} // class SessionConstants
}
