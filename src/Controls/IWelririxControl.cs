namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for IWelririxControl.
	/// </summary>
	public interface IWelririxControl
	{
		/// <summary>
		/// Whether the control accepts input.
		/// </summary>
		bool Enabled {get; set;}
		/// <summary>
		/// View the control belongs to.
		/// </summary>
		string ViewId {get;}
    }
}
