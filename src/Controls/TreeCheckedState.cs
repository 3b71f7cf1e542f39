/*
 * Tree check states; NoChange is zero, so a default value means no change.
 */
namespace Welririx.UI.Web.Controls
{
	public enum TreeCheckedState
	{
		NoChange,
        Checked,
        Unchecked,
        PartiallyChecked
	}
}
