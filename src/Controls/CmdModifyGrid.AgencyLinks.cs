using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.UI.Web.Controls
{
	public partial class CmdModifyGrid
	{
		/// <summary>
		/// Marks the columns that show an agency extension of the rows: columns bound to a business object
		/// (Moniker) through a first bind part that the rows themselves do not have. Their values are read
		/// from each row's personalized component.
		/// </summary>
		private Result CheckForAgencyLinks(IComponentCollection list)
		{
			IComponent first = null;
			foreach (IComponent item in list)
			{
				first = item;
				break;
			}
			if (first == null)
				return Result.Success;

			foreach (GridColumn col in m_State.Columns)
			{
				int dot = string.IsNullOrEmpty(col.Bind) ? -1 : col.Bind.IndexOf('.');
				col.IsAgencyColumn = !string.IsNullOrEmpty(col.Moniker) && dot > 0 && !(col is GridSubColumnLink)
					&& first.GetProperty(col.Bind.Substring(0, dot)) == null;
			}
			return Result.Success;
		}
	}
}
