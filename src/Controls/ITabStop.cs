namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Where a tab strip sits.
	/// </summary>
	public enum TabOrientation
	{
		/// <summary>
		/// Default value.
		/// </summary>
		Left,
		/// <summary>
		/// Tabs run across the top.
		/// </summary>
		Top
	}

	/// <summary>
	/// Defines the minimum properties for an object to control
	/// tab navigation.
	/// </summary>
	public interface ITabStop
	{
		/// <summary>
		/// Position in the tab order.
		/// </summary>
		short TabIndex {get;}
		/// <summary>
		/// True when focus should stop on this item.
		/// </summary>
		bool IsTabStop();
	}
}
