namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for IValueControl.
	/// </summary>
	public interface IValueControl
	{
		/// <summary>
		/// Value of the control as an object; callers cast it to the type they expect.
		/// </summary>
		object Value {get; set;}
	}
}
