using System.Collections;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
	public abstract partial class VisualApplet
	{
		/// <summary>
		/// Binds the posted grid rows to components without saving them: an added row gets a new child of
		/// the collection (with the grid's foreign key), an updated row its component found by key. Each
		/// bound, editable cell is set; a value that breaks a unique column, or names an association that is
		/// not in the database, sets a validation message and clears <paramref name="bContinue"/> (a new
		/// child is then taken back out). The bound components go into <paramref name="componentList"/>.
		/// </summary>
		protected virtual Result BindGridData(GridState grid, IComponentCollection collection, IEnumerator rows, bool add, ComponentList componentList, out bool bContinue)
		{
			Result result = Result.Success;
			bContinue = true;
			int count = 0;
			while (result.IsSuccess && bContinue && rows.MoveNext())
			{
				GridState.GridRow row = (GridState.GridRow)rows.Current;
				GridState.GridCell keyCell = grid.PrimaryColumn == null ? null : row.Cells[grid.PrimaryColumn];
				object key = keyCell == null ? null : keyCell.Value;
				IComponent comp = null;
				if (add)
				{
					comp = collection.NewChild();
					comp.AutoLoad = false;
					if (!string.IsNullOrEmpty(grid.ForeignKeySource))
						result = comp.SetProperty(grid.ForeignKeyDestination, GetComponentProperty(grid.ForeignKeySource));
				}
				else
				{
					result = grid.FindSelectedComponent(key, collection, out comp);
					if (result.IsSuccess && result.IsNoDataFound)
						result = new Result(30137L, ResultSeverity.ApplicationUsageError, "Could not find existing grid row (key = " + key + ") to update");
				}

				foreach (GridState.GridCell cell in row.Cells)
				{
					if (!result.IsSuccess || !bContinue)
						break;
					if (string.IsNullOrEmpty(cell.Column.Bind) || cell.Column.ReadOnly)
						continue;
					if (!CheckRowForConstraints(cell, collection, grid, add, key))
					{
						bContinue = false;
						break;
					}
					result = comp.SetProperty(cell.Column.Bind, cell.Value);
					int idx = cell.Column.Bind.LastIndexOf('.');
					IComponent association = idx > -1 ? comp.GetProperty(cell.Column.Bind.Substring(0, idx)) as IComponent : null;
					if (result.IsSuccess && association != null && association.CheckInDatabase().HasFailed)
					{
						result = SetValidationMessage(VContext.SourceID + "!" + cell.Column.ID, "Invalid value for " + association.PrettyName + ".");
						bContinue = false;
					}
				}

				if (add && comp != null && (!bContinue || !result.IsSuccess))
					collection.Remove(comp);
				else if (result.IsSuccess && bContinue)
				{
					componentList.Add(comp, (add ? "ADD" : "UPD") + count++);
					IsClean = false;
				}
			}
			return result;
		}
	}
}
