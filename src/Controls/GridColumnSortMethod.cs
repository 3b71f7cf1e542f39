namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for GridColumnSortMethod.
	/// </summary>
	public enum GridColumnSortMethod
	{
		/// <summary>
		/// Server side settings to not sort this column.
		/// </summary>
		None = 0,
		/// <summary>
		/// Loaded data will be sorted by Welririx.Data.ProviderClock. Loading data from
		/// different providers to the same client grid will result in nonsensical
		/// results.
		/// </summary>
		Provider = 1,

		/// <summary>
		/// Loaded data will be sorted after loading using the application clock.
		/// </summary>
		Application = 2
	}
}
