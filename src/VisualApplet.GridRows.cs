/*
 * Saves edits from a grid into the component collection found at the grid's Bind path, and
 * supports grid reordering and applet session state. The Add, Update and Delete grid-row methods
 * run inside a transaction. They push changes to the store through each component's Add, Update or
 * Delete, then commit or roll back. The Bind variants change only the in-memory collection, and
 * SaveGridData chains them in the order added, updated, deleted, stopping on a failure or when
 * bContinue comes back false. State methods keep per-instance session values under
 * VContext.InstanceId and guard reserved ids. CleanUpApplet and CleanUpStateSettings share the
 * m_InCleanUpApplet and m_BaseCalled flags to enforce the cleanup order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Web.SessionState;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
    #region VisualApplet

    /// <summary>
	/// Represents an Applet which can be controlled directly by the user.
	/// </summary>
	public  abstract partial class VisualApplet : Applet, IBusinessObjectPages
	{
        /// <summary>
        /// Detaches the child applet that belongs to a page extension. It looks for the first child
        /// delegate that is an EnhancedVisualDelegate whose Moniker equals ext.AppletMoniker. If
        /// there is no match, nothing happens and Success is returned. If there is a match, the
        /// child's OnCleanup event runs first, and the child is removed only when that succeeds. A
        /// failed OnCleanup result is returned and the child stays registered.
        /// </summary>
        protected Result RemoveExtensionChild(AgencyPageExtension ext, bool removeComponent)
        {
            Result result = Result.Success;
            VisualDelegate removeDelegate = null;
            foreach(VisualDelegate del in ChildDelegates)
            {
                // Both tests must hold, and the break keeps the first match, so any later
                // delegates with the same moniker are left alone.
                if(del is EnhancedVisualDelegate && del.Moniker == ext.AppletMoniker)
                {
                    removeDelegate = del;
                    break;
                }
            }
            if(removeDelegate != null)
            {
                result = CallEventProc(removeDelegate.AppletID, removeDelegate.Moniker, "OnCleanup", VContext.Data, null, VContext.Page, null);
                if(result.IsSuccess)
                {
                    RemoveChild(removeDelegate.AppletID);
                    // The component link is cut only when the caller asks for it and both ends are
                    // set. The child is removed from the parent's Children under the name that
                    // Moniker.GetCompName derives from ext.ChildMoniker.
                    if(removeComponent && ext.ParentComponent != null && ext.ChildComponent != null)
                    {
                        ((Component)ext.ParentComponent).Children.Remove(ext.ChildComponent, Moniker.GetCompName(ext.ChildMoniker));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The three obsolete overloads ignore name and forward to the single-argument versions, so
        /// overriding the newer methods also changes what these do.
        /// </summary>
        [Obsolete("Deprecated in favor of AddGridRows(GridState) name is never used")]
        protected virtual Result AddGridRows(GridState grid, string name)
        {
            return this.AddGridRows(grid);
        }

        [Obsolete("Deprecated in favor of UpdateGridRows(GridState) name is never used")]
        protected virtual Result UpdateGridRows(GridState grid, string name)
        {
            return this.UpdateGridRows(grid);
        }

        [Obsolete("Deprecated in favor of DeleteGridRows(GridState) name is never used")]
        protected virtual Result DeleteGridRows(GridState grid, string name)
        {
            return this.DeleteGridRows(grid);
        }

        /// <summary>
        /// Persists the grid's added rows in one transaction. BindGridData is given the AddedRows
        /// enumerator with the add flag true and an empty componentList. Add is then called on each
        /// component it left in that list. The collection is committed only if binding allowed
        /// continuing and every Add succeeded; otherwise it is rolled back.
        /// </summary>
        protected virtual Result AddGridRows(GridState grid)
        {
            Result result;
            IComponentCollection collection = (IComponentCollection)this.GetComponentProperty(grid.Bind);
            // Records the parent's IsLoaded flag before anything is bound, so the rollback branch
            // can put it back if the attempt changed it.
            bool initialLoad = false;
            if(collection != null && collection.Parent != null)
            {
                initialLoad = collection.Parent.IsLoaded;
            }
            bool bContinue = true;

            if(collection != null)
            {
                result = this.BeginTransaction(collection);
                if(result.IsSuccess)
                {
                    try
                    {
                        ComponentList componentList = new ComponentList(VContext.CurrentUser);
                        // bContinue comes back from the binding step; when it is false, the Add
                        // loop is skipped and the rollback branch runs, even if result is a
                        // success.
                        result = BindGridData(grid, collection, grid.AddedRows.GetEnumerator(), true, componentList, out bContinue);

                        if(bContinue == true)
                        {
                            if(result.IsSuccess)
                            {
                                IDictionaryEnumerator iter = (IDictionaryEnumerator)componentList.GetEnumerator();
                                // The loop stops at the first failed Add. That component is taken
                                // back out of the collection, and a failed removal is merged into
                                // the error with += so both problems are reported.
                                while(result.IsSuccess && iter.MoveNext())
                                {
                                    IComponent addedComponent = (IComponent)iter.Value;
                                    result = addedComponent.Add();
                                    if(!result.IsSuccess)
                                    {
                                        Result removeResult = collection.Remove(addedComponent);
                                        if(!removeResult.IsSuccess)
                                        {
                                            result += removeResult;
                                        }
                                    }
                                }
                            }
                        }

                        // Commit happens before AcceptEdits and Refresh, so the grid marks its
                        // edits accepted only after the data store has them.
                        if(bContinue == true && result.IsSuccess)
                        {
                            this.Commit(collection);
                            grid.AcceptEdits();

                            if((this is EnhContainedVisualApplet) && (this is EnhContainedVisualApplet))
                            {
                                // This result replaces the commit outcome. A failure in pushing
                                // the collection to the holder applet is returned, but the rows
                                // are already committed and are not rolled back.
                                result = this.UpdateGridDataSource(grid, collection);
                            }

                            grid.Refresh(true);
                            // Refresh(true) rebuilds the grid from the saved collection, and
                            // IsClean tells the applet nothing is left unsaved.
                            this.IsClean = true;
                        }
                        else
                        {
                            this.Rollback(collection);
                            // Restores IsLoaded only when it differs from the value recorded
                            // before binding. Example: false before, true now, so it is set back
                            // to false.
                            if(collection.Parent != null && initialLoad != collection.Parent.IsLoaded)
                            {
                                collection.Parent.IsLoaded = initialLoad;
                            }
                        }
                    }
                    catch(Exception exc)
                    {
                        // Any exception becomes error 30138 wrapping the original exception, and
                        // the transaction is rolled back.
                        result = new Result(30138L, ResultSeverity.Error, "Exception adding grid data", exc);
                        this.Rollback(collection);
                    }
                }
            }
            else
            {
                // With no collection at grid.Bind, no transaction is started and the caller gets
                // usage error 30104.
                result = new Result(30104L, ResultSeverity.ApplicationUsageError, "No component collection at " + grid.Bind);
            }
            return result;
        }

        /// <summary>
        /// Convenience overload for callers that don't need to know whether later save steps may
        /// continue.
        /// </summary>
        protected virtual Result BindAddedGridRows(GridState grid)
        {
            bool bContinue = true;
            return this.BindAddedGridRows(grid, out bContinue);
        }
        /// <summary>
        /// Binds added rows into the in-memory collection without a transaction or Add calls. Each
        /// row gets a new child of the collection, an optional foreign key, and its editable cell
        /// values. The cells are checked for uniqueness, and any association components they reach
        /// are checked against the database. bContinue turns false only when an association check
        /// fails and its validation message is stored. bSuccess false suppresses the final
        /// AcceptEdits and Refresh.
        /// </summary>
        protected virtual Result BindAddedGridRows(GridState grid, out bool bContinue)
        {
            Result result = Result.Success;
            bool bSuccess = true;
            bContinue = true;
            if(grid != null)
            {
                IComponentCollection collection = this.GetComponentProperty(grid.Bind) as IComponentCollection;
                if(collection != null)
                {
                    IEnumerator iter = grid.AddedRows.GetEnumerator();
                    while(result.IsSuccess && iter.MoveNext())
                    {
                        GridState.GridRow row = (GridState.GridRow)iter.Current;
                        IComponent newComponent = collection.NewChild();
                        newComponent.AutoLoad = false;
                        // The foreign key is read from this applet's property path and copied to
                        // ForeignKeyDestination on the new child. It is set even when the lookup
                        // yields null.
                        if(grid.ForeignKeySource != null && grid.ForeignKeySource.Length > 0)
                        {
                            object newForeign = GetComponentProperty(grid.ForeignKeySource);
                            // A contained applet may not hold the source itself, so the path is
                            // split at the first dot and asked of the parent. Example: "Order.ID"
                            // becomes GetComponentPropertyFromParent("Order", "ID"). A path with
                            // no dot leaves the value null.
                            if(newForeign == null && this is EnhContainedVisualApplet)
                            {
                                string path = grid.ForeignKeySource;
                                int idx = path.IndexOf('.');
                                if(idx > -1)
                                {
                                    newForeign = GetComponentPropertyFromParent(path.Substring(0, idx), path.Substring(idx + 1));
                                }
                            }
                            result = newComponent.SetProperty(grid.ForeignKeyDestination, newForeign);
                        }
                        if(result.IsSuccess)
                        {
                            IEnumerator cellIter = row.Cells.GetEnumerator();
                            Dictionary<string, IComponent> compLookup = new Dictionary<string, IComponent>();
                            while(result.IsSuccess && cellIter.MoveNext())
                            {
                                GridState.GridCell cell = (GridState.GridCell)cellIter.Current;
                                // Only cells with a Bind are applied. Editable cells must pass the
                                // uniqueness check. A read-only cell is written only when it is
                                // the primary column, so the key value reaches the new component.
                                if(cell.Column.Bind != null && cell.Column.Bind.Length > 0)
                                {
                                    if(!cell.Column.ReadOnly)
                                    {
                                        // The row's primary-column value is passed, but with add
                                        // set to true the check compares against every existing
                                        // item.
                                        if(CheckRowForConstraints(cell, collection, grid, true, row.Cells[grid.PrimaryColumn].Value))
                                        {
                                            result = newComponent.SetProperty(cell.Column.Bind, cell.Value);
                                            this.IsClean = false;
                                            // A Bind with a dot, such as "Customer.Name", names an
                                            // association. The text before the last dot
                                            // ("Customer") is read back, and if it is a component
                                            // it is remembered under the column ID for the
                                            // database check below.
                                            int idx = cell.Column.Bind.LastIndexOf('.');
                                            if(idx > -1)
                                            {
                                                string associationName = cell.Column.Bind.Substring(0, idx);
                                                object assocObject = newComponent.GetProperty(associationName);
                                                IComponent associationComponent = assocObject as IComponent;
                                                if(associationComponent != null)
                                                {
													compLookup.Add(cell.Column.ID, associationComponent);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // On a uniqueness conflict, the new child is dropped
                                            // from the collection and bSuccess is cleared. The
                                            // loop still carries on with the remaining cells and
                                            // rows while result succeeds.
                                            collection.Remove(newComponent);
                                            bSuccess = false;
                                        }
                                    }
                                    else if(grid.PrimaryColumn.Equals(cell.Column.ID))
                                    {
                                        // The key value is set on the read-only primary column.
                                        // For a dotted Bind such as "Key.ID", the last segment
                                        // "ID" is then marked clean, so the value doesn't count as
                                        // a pending change. Without a dot, nothing is marked
                                        // clean.
                                        result = newComponent.SetProperty(cell.Column.Bind, cell.Value);
                                        int idx = cell.Column.Bind.LastIndexOf('.');
                                        if(idx > -1)
                                        {
                                            string cleanColumn = cell.Column.Bind.Substring(idx + 1);
                                            newComponent.SetClean(cleanColumn);
                                        }
                                    }
                                }
                            }

                            // Each remembered association must exist in the database. On a
                            // failure, a validation message is set for the cell id
                            // SourceID!ColumnID. If storing the message succeeded, the new child
                            // is removed, bContinue is cleared and this check loop ends. Later
                            // rows are still bound while result succeeds.
                            foreach(KeyValuePair<string, IComponent> keyvalue in compLookup)
                            {
								Result cachedResult = keyvalue.Value.CheckInDatabase();
								if(cachedResult.HasFailed)
								{
									result = this.SetValidationMessage(this.VContext.SourceID + "!" + keyvalue.Key, "Invalid value for " + keyvalue.Value.PrettyName + ".");
									bSuccess = false;
									if(result.IsSuccess)
									{
										result = collection.Remove(newComponent);
										bContinue = false;
										break;
									}
								}
							}
                        }
                    }
                }
                else
                {
                    result = new Result(30136L, ResultSeverity.ApplicationUsageError, "Could not find component collection " + grid.Bind);
                }
            }
            else
            {
                result = new Result(30135L, ResultSeverity.ApplicationUsageError, "Could not find grid " + VContext.SourceID);
            }

            // The grid accepts and redraws only when every row bound without a constraint or
            // association failure. Otherwise the edits stay pending so the user can correct them.
            if(result.IsSuccess)
            {
                if(bSuccess)
                {
                    grid.AcceptEdits();
                    grid.Refresh(true);
                }
            }
            return result;
        }

        /// <summary>
        /// Hands the saved collection to the applet that owns the grid. That applet is identified
        /// by the grid's AppletID and Moniker. In both halves of the first condition, the second
        /// check on AppletID and Moniker decides whether anything happens, so a grid without both
        /// returns Success untouched. The owner is located through a VisualContext built from the
        /// grid's ids and is used only if it is a different instance than this applet.
        /// </summary>
        private Result UpdateGridDataSource(GridState gs, IComponentCollection collection)
        {
            Result result = Result.Success;
            if(gs.DataSource == null || (gs.DataSource != null && gs.AppletID != null && gs.Moniker != null && gs.AppletID.Length > 0 && gs.Moniker.Length > 0))
            {
                if(gs.AppletID != null && gs.AppletID.Length > 0 && gs.Moniker != null && gs.Moniker.Length > 0)
                {
                    VisualApplet holderApp = null;
                    VisualContext gridContext = new VisualContext(gs.ID, this.Page, null, gs.AppletID, gs.Moniker, null);
                    result = GetAppletInstance(out holderApp, gridContext, false);
                    if(result.IsSuccess && holderApp != null && holderApp != this)
                    {
                        try
                        {
                            // A ResultException thrown while setting the property is turned back
                            // into a Result so the code check below can inspect it.
                            result = holderApp.SetBindProperty(gs.Bind, collection);
                        }
                        catch(ResultException exc)
                        {
                            result = exc.Result;
                        }
                        // If the owner rejects the bind with code 11016, the collection is set at
                        // the same Bind path on this applet instead.
                        if(result.HasFailed && result.Code == 11016L)
                        {
                            result = SetBindProperty(gs.Bind, collection);
                        }
                    }
                }
            }
            return result;
        }
    	/// <summary>
    	/// Persists updated rows the same way AddGridRows persists added ones. The binding step
    	/// runs with the UpdatedRows enumerator and the add flag false, then Update is called on
    	/// each collected component. A failed Update just ends the loop; nothing is removed, and
    	/// the rollback branch undoes the transaction.
    	/// </summary>
    	protected virtual Result UpdateGridRows(GridState gs)
        {
            Result result;
            IComponentCollection collection = (IComponentCollection)this.GetComponentProperty(gs.Bind);
            bool bContinue = true;
            if(collection != null)
            {
                result = this.BeginTransaction(collection);
                if(result.IsSuccess)
                {
                    try
                    {
                        ComponentList componentList = new ComponentList(VContext.CurrentUser);
                        result = BindGridData(gs, collection, gs.UpdatedRows.GetEnumerator(), false, componentList, out bContinue);

                        if(bContinue == true)
                        {
                            if(result.IsSuccess)
                            {
                                IDictionaryEnumerator iter = (IDictionaryEnumerator)componentList.GetEnumerator();
                                while(result.IsSuccess && iter.MoveNext())
                                {
                                    IComponent updatedComponent = (IComponent)iter.Value;
                                    result = updatedComponent.Update();
                                }
                            }
                        }

                        if(bContinue == true && result.IsSuccess)
                        {
                            this.Commit(collection);
                            gs.AcceptEdits();

                            if(this is EnhContainedVisualApplet)
                            {
                                // Runs only for contained applets, after commit. Its failure
                                // replaces the result without undoing the commit.
                                result = this.UpdateGridDataSource(gs, collection);
                            }

                            gs.Refresh(true);
                            this.IsClean = true;
                        }
                        else
                        {
                            // Covers both a binding step that said stop and a failed Update.
                            this.Rollback(collection);
                        }
                    }
                    catch(Exception exc)
                    {
                        // Exceptions become error 30139, and the transaction is rolled back.
                        result = new Result(30139L, ResultSeverity.Error, "Exception updating grid data", exc);
                        this.Rollback(collection);
                    }
                }
            }
            else
            {
                result = new Result(30105L, ResultSeverity.ApplicationUsageError, "No component collection at " + gs.Bind);
            }
            return result;
        }

        protected virtual Result BindUpdatedGridRows(GridState grid)
        {
            bool bContinue = true;
            return BindUpdatedGridRows(grid, out bContinue);
        }
        /// <summary>
        /// Applies updated rows to the in-memory collection in two passes. Each row's existing
        /// component is found by its primary-column value. A scratch component of the same moniker
        /// is then filled with CopyFrom and receives the new cell values, so the uniqueness and
        /// association checks run without touching the real component. Only when every cell passes
        /// does a second pass write the same values onto the existing component.
        /// </summary>
        protected virtual Result BindUpdatedGridRows(GridState grid, out bool bContinue)
        {
            Result result = Result.Success;
            bool bSuccess = true;
            bContinue = true;
            if(grid != null)
            {
                IComponentCollection collection = this.GetComponentProperty(grid.Bind) as IComponentCollection;
                if(collection != null)
                {
                    IEnumerator iter = grid.UpdatedRows.GetEnumerator();
                    while(result.IsSuccess && iter.MoveNext())
                    {
                        GridState.GridRow row = (GridState.GridRow)iter.Current;
                        GridState.GridCell primaryCell = row.Cells[grid.PrimaryColumn];
                        IComponent existingComponent = null;
                        // A missing key is not a failure here: the lookup succeeds with
                        // IsNoDataFound set, and that case is turned into error 30137 below.
                        result = grid.FindSelectedComponent(row.Cells[grid.PrimaryColumn].Value, collection, out existingComponent);
                        if(result.IsSuccess)
                        {
                            if(!result.IsNoDataFound)
                            {
                                IComponent updatedComponent = NewComponent(((Welririx.Core.Business.IReadOnlyComponent)existingComponent).MonikerName);
                                updatedComponent.CopyFrom(existingComponent);
                                IEnumerator cellIter = row.Cells.GetEnumerator();
                                // The cell loop ends as soon as bContinue turns false. bContinue
                                // is not reset per row, so once one row fails a check, later rows
                                // skip both passes.
                                while(result.IsSuccess && cellIter.MoveNext() && bContinue != false)
                                {
                                    GridState.GridCell cell = (GridState.GridCell)cellIter.Current;
                                    if(cell.Column.Bind != null && cell.Column.Bind.Length > 0 && !cell.Column.ReadOnly)
                                    {
                                        // With add false, the uniqueness check skips the item
                                        // whose primary-key property matches this row's key, so a
                                        // row is not flagged as duplicating itself.
                                        if(CheckRowForConstraints(cell, collection, grid, false, primaryCell.Value))
                                        {
                                            result = updatedComponent.SetProperty(cell.Column.Bind, cell.Value);
                                            int idx = cell.Column.Bind.LastIndexOf('.');
                                            if(idx > -1)
                                            {
                                                string cacheProp = cell.Column.Bind.Substring(0, idx);
                                                object prop = updatedComponent.GetProperty(cacheProp);
                                                if(prop is IComponent)
                                                {
                                                    IComponent comp = prop as IComponent;
                                                    // For a dotted Bind, the association reached by the
                                                    // text before the last dot must exist in the
                                                    // database. Otherwise a validation message is set
                                                    // for SourceID!ColumnID and the update of this row
                                                    // stops.
                                                    Result checkResult = comp.CheckInDatabase();
                                                    if(checkResult.HasFailed)
                                                    {
                                                        bSuccess = false;
                                                        result = this.SetValidationMessage(VContext.SourceID + "!" + cell.Column.ID, "Invalid value for " + comp.PrettyName + ".");
                                                        bContinue = false;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            bSuccess = false;
                                            bContinue = false;
                                        }
                                    }
                                }
                                if(result.IsSuccess)
                                {
                                    if(bContinue)
                                    {
                                        // Second pass: the same editable bound cells are written
                                        // onto the real component in the collection, and the
                                        // applet is marked as having unsaved changes.
                                        cellIter = row.Cells.GetEnumerator();
                                        while(result.IsSuccess && cellIter.MoveNext())
                                        {
                                            GridState.GridCell cell = (GridState.GridCell)cellIter.Current;
                                            if(cell.Column.Bind != null && cell.Column.Bind.Length > 0 && !cell.Column.ReadOnly)
                                            {
                                                result = existingComponent.SetProperty(cell.Column.Bind, cell.Value);
                                                this.IsClean = false;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                result = new Result(30137L, ResultSeverity.ApplicationUsageError, "Could not find existing grid row (key = " + primaryCell.Value.ToString() + ") to update");
                            }
                        }
                    }
                }
                else
                {
                    result = new Result(30136L, ResultSeverity.ApplicationUsageError, "Could not find component collection " + grid.Bind);
                }
            }
            else
            {
                result = new Result(30135L, ResultSeverity.ApplicationUsageError, "Could not find grid " + VContext.SourceID);
            }

            if(result.IsSuccess)
            {
                if(bSuccess)
                {
                    grid.AcceptEdits();
                    grid.Refresh(true);
                }
            }
            return result;
        }

	    /// <summary>
	    /// Deletes the rows whose keys the grid lists in DeletedKeys, in one transaction. Each
	    /// key's component is found, deleted from the store and then removed from the collection. A
	    /// key that matches nothing becomes error 30131, which ends the loop. Commit and
	    /// Refresh(false) happen only when every key was handled; otherwise everything is rolled
	    /// back.
	    /// </summary>
	    protected virtual Result DeleteGridRows(GridState gs)
        {
            Result result;
            IComponentCollection collection = (IComponentCollection)this.GetComponentProperty(gs.Bind);
            // An empty collection is treated like a missing one and returns error 30129, even when
            // DeletedKeys is empty.
            if(collection != null && collection.Count > 0)
            {
                result = BeginTransaction(collection);
                if(result.IsSuccess)
                {
                    try
                    {
                        IEnumerator iter = gs.DeletedKeys.GetEnumerator();
                        while(result.IsSuccess && iter.MoveNext())
                        {
                            IComponent comp = null;
                            result = gs.FindSelectedComponent(iter.Current, collection, out comp);

                            // if not found, try converting to integer type
                            if (result.IsNoDataFound && iter.Current is string)
                            {
                                int id = 0;
                                // Example: the key "42" is retried as the integer 42. A string
                                // that does not parse keeps the not-found result.
                                if (int.TryParse((string)iter.Current, out id))
                                {
                                    result = gs.FindSelectedComponent(id, collection, out comp);
                                }
                            }

                            if(result.IsSuccess)
                            {
                                if(!result.IsNoDataFound)
                                {
                                    // The component is removed from the collection only after its
                                    // store delete succeeds, so a failed delete leaves it in the
                                    // collection before the rollback.
                                    result = comp.Delete();
                                    if(result.HasFailed)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        collection.Remove(comp);
                                    }
                                }
                                else
                                {    
                                    result = new Result(30131L, ResultSeverity.ApplicationUsageError, "Could not find a " + collection.GetType().FullName + " item with a key of " + iter.Current);
                                }
                            }
                        }
                    }
                    catch(Exception exc)
                    {
                        // The exception is turned into error 30140. Commit or rollback sits after
                        // the catch, so this path also reaches Rollback.
                        result = new Result(30140L, ResultSeverity.Error, "Exception deleting grid rows", exc);
                    }
                    if(result.IsSuccess)
                    {
                        this.Commit(collection);
                        gs.Refresh(false);
                    }
                    else
                    {
                        this.Rollback(collection);
                    }
                }
            }
            else
            {
                result = new Result(30129L, ResultSeverity.ApplicationUsageError, "Null or empty component collection at " + gs.Bind);
            }
            return result;
        }

        /// <summary>
        /// Removes the deleted keys' components from the in-memory collection without a transaction
        /// or store delete. Only a HasFailed lookup stops the loop. A key that is not found,
        /// reported through IsNoDataFound, does not stop it, and unlike DeleteGridRows no integer
        /// retry is made. On success the grid accepts and refreshes, including when DeletedKeys is
        /// empty.
        /// </summary>
        protected virtual Result BindDeletedGridRows(GridState grid)
        {
            Result result = Result.Success;
            if(grid != null)
            {
                IComponentCollection collection = this.GetComponentProperty(grid.Bind) as IComponentCollection;
                if(collection != null)
                {
                    foreach(object key in grid.DeletedKeys)
                    {
                        IComponent component = null;
                        result = grid.FindSelectedComponent(key, collection, out component);
                        if(result.HasFailed)
                        {
                            break;
                        }
                        else
                        {
                            collection.Remove(component);
                        }
                    }
                }
                else
                {
                    result = new Result(30136L, ResultSeverity.ApplicationUsageError, "Could not find component collection " + grid.Bind);
                }
            }
            else
            {
                result = new Result(30135L, ResultSeverity.ApplicationUsageError, "Could not find grid " + VContext.SourceID);
            }

            if(result.IsSuccess)
            {
                grid.AcceptEdits();
                grid.Refresh(true);
            }
            return result;
        }

		/// <summary>
		/// Binds all pending grid edits into memory without saving to the store. The grid comes
		/// from the control value at VContext.SourceID. Added rows are bound first, then updated
		/// rows, then deleted rows. Each step runs only if the previous one succeeded and left
		/// bContinue true. A missing grid stops at the first step with error 30135.
		/// </summary>
		public Result SaveGridData()
        {
            Result result = Result.Success;
            bool bContinue = true;
            GridState grid = GetControlValue(VContext.SourceID) as GridState;

            result = BindAddedGridRows(grid, out bContinue);
            if(result.IsSuccess)
            {
                if(bContinue)
                {
                    result = BindUpdatedGridRows(grid, out bContinue);
                }
            }
            if(result.IsSuccess)
            {
                if(bContinue)
                {
                    result = BindDeletedGridRows(grid);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false when a unique column's new value already appears in the collection.
        /// Non-unique columns pass at once. Every item is scanned, except that during an update the
        /// item with the same primary key is skipped. A similar value counts as a conflict unless
        /// the other item's stored value is null, and each conflict stores a validation message for
        /// SourceID!ColumnID.
        /// </summary>
        private bool CheckRowForConstraints(GridState.GridCell cell, IComponentCollection collection, GridState grid, bool add, object key)
        {
            bool result = true;
            if(cell.Column.IsUnique)
            {
                for(int i = 0; i < collection.Count; i++)
                {
                    IComponent component = collection[i];
                    if(add || !Component.ValuesAreSimilar(component.GetProperty(grid.Columns[grid.PrimaryColumn].Bind), key))
                    {
                        if(Component.ValuesAreSimilar(component.GetProperty(cell.Column.Bind), cell.Value, true))
                        {
                            // The Bind is looked up first as a data-store column. If that fails,
                            // it is looked up as a schema column found by common id whose name
                            // exists in the store.
                            bool binding = component.UnderlyingDataStore.ColumnExists(cell.Column.Bind);
                            bool commonId = false;
                            if(!binding)
                            {
                                SchemaColumn schemaColumn = component.GetTheSchemaTable().Columns.GetByCommonId(cell.Column.Bind);
                                if(schemaColumn != null)
                                {
                                    commonId = component.UnderlyingDataStore.ColumnExists(schemaColumn.Name);
                                }
                            }
                            // Worked cases: the column is found and the other item's value is not
                            // null, so this is a conflict. The column is found and that value is
                            // null, so there is no conflict. Neither lookup finds the column, so
                            // any similar value is a conflict.
                            if((!binding && !commonId) || (binding && !component.IsNull(cell.Column.Bind) || (commonId && !component.IsPropertyNull(cell.Column.Bind))))
                            {
                                result = false;
                                this.SetValidationMessage(this.VContext.SourceID + "!" + cell.Column.ID, cell.Column.DisplayName + " must have a unique value");
                            }
                        }
                    }
                }
            }
            return result;
        }

		/// <summary>
		/// Hook for derived applets to react to grid events; the base has nothing to do and reports
		/// Success.
		/// </summary>
		public virtual Result HandleGridEvents()
		{
			return Result.Success;
		}

		/// <summary>
		/// Redraws every grid state among the request's control values from its bound data.
		/// </summary>
		protected void UpdateGridStates()
        {
            IDictionaryEnumerator iter = VContext.ControlValues.GetEnumerator();
            if(iter != null)
            {
                while(iter.MoveNext())
                {
                    if(iter.Value is GridState)
                    {
                        GridState grid = iter.Value as GridState;
                        grid.Refresh(true);
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers the grid's order-index column from 1 upward. With a DataView, the underlying
        /// table's rows are numbered in table order, not in view sort order: three rows get 1, 2
        /// and 3. Without one, the components in the collection at Bind are numbered in enumeration
        /// order. A missing grid, collection or Bind gives a usage error with code -1.
        /// </summary>
        protected virtual Result GridUpdateSortOrder(GridState state)
        {
            Result result = Result.Success;
            if(state != null)
            {
                DataView data = state.Data;
                if(data != null)
                {
                    int ordinal = state.FindDataColumn(data.Table, state.Columns[state.OrderIndexColumn]).Ordinal;
                    int i = 0;
                    foreach(DataRow row in data.Table.Rows)
                    {
                        row[ordinal] = ++i;
                    }
                }
                else
                    if(state.Bind != null && state.Bind.Length > 0)
                    {
                        IComponentCollection collection = this.GetComponentProperty(state.Bind) as IComponentCollection;
                        if(collection != null)
                        {
                            GridColumn column = state.Columns[state.OrderIndexColumn];
                            if(result.IsSuccess && !result.IsNoDataFound)
                            {
                                int i = 0;
                                foreach(IComponent component in collection)
                                {
                                    component.SetProperty(column.Bind, ++i);
                                }
                            }
                        }
                        else
                        {
                            result = new Result(this, -1L, ResultSeverity.ApplicationUsageError, "Grid state bind " + state.Bind + " does not point to a collection");
                        }
                    }
                    else
                    {
                        result = new Result(this, -1L, ResultSeverity.ApplicationUsageError, "GridUpdateSortOrder could not find any data for processing");
                    }
            }
            else
            {
                result = new Result(this, -1L, ResultSeverity.ApplicationUsageError, "GridUpdateSortOrder did not find a grid state at " + VContext.SourceID);
            }
            return result;
        }

		/// <summary>
		/// Opens the rearrange applet for the grid at VContext.SourceID. Selections are cleared
		/// first. The grid state is handed over both as the call's argument and as the argument to
		/// GridRearrangeClosed, which is registered as the callback. The two results are combined
		/// with +=.
		/// </summary>
		public Result GridRearrange()
		{
			Result result;
			GridState state = GetControlValue(VContext.SourceID) as GridState;
			if (state != null)
			{
				result = state.ClearSelections();
				result += CallEventProc(null, "Welririx.Core.GridRearrangeApplet", InitViewMethodName, null, state.ID, VContext.Page, new EventDelegate(GridRearrangeClosed), new object[] { state });
			}
			else
				result = new Result(35002, ResultSeverity.ApplicationUsageError, "GridRearrangeMode: Could not retrieve grid state from client " + state);
			return result;
		}

		/// <summary>
		/// Finds the grid whose control value matches the id given as args[0] and refreshes it
		/// through GridRearrangeClosed. An empty args array or an unknown id gives error 35002.
		/// </summary>
		public Result GridRearrangeSaved(params object[] args)
        {
            Result result = Result.Success;
            if(args.Length > 0)
            {
                GridState state = GetControlValContaining<GridState>(args[0].ToString());
                if(state != null)
                {
                    result = GridRearrangeClosed(state);
                }
                else
                {
                    result = new Result(35002L, ResultSeverity.ApplicationUsageError, "GridRearrangeClosed: Could not retrieve grid state from arguments");
                }
            }
            else
            {
                result = new Result(35002L, ResultSeverity.ApplicationUsageError, "GridRearrangeClosed: Could not retrieve grid id from arguments");
            }
            return result;
        }

        public virtual Result GridRearrangeClosed(params object[] args)
        {
            Result result;
            if(args.Length > 0)
            {
                GridState state = args[0] as GridState;
                if(state != null)
                {
                    // The state is pointed at this request's page before Refresh(true) redraws it.
                    state.Page = VContext.Page;
                    result = state.Refresh(true);
                }
                else
                {
                    result = new Result(35002L, ResultSeverity.ApplicationUsageError, "GridRearrangeClosed: Could not retrieve grid state from arguments");
                }
            }
            else
            {
                result = new Result(35002L, ResultSeverity.ApplicationUsageError, "GridRearrangeClosed: Grid state is a required argument");
            }
            return result;
        }

		// state protection

		protected override Result RetrieveStateSettings()
		{
            // The applet value and the validation mode are reloaded only after the base restore
            // succeeds. The mode is assigned only when a stored value exists, so it otherwise
            // keeps its current value. A failure with code 30106, on a page that has no current
            // user, is logged and answered by calling the login child applet, whose result
            // replaces the failure.
            Result result = base.RetrieveStateSettings();
            if (result.IsSuccess)
            {
                m_StateValue = GetStateValue(m_StateID_AppletStVal); 

                object savedValue = GetStateValue(m_StateID_PageValidationMode);
                if( savedValue != null )
                {
                    m_PageValidationMode = GetStateValue<PageValidationMode>(m_StateID_PageValidationMode);
                }
            }
            else if (result.Code == 30106 && Page != null && Page.CurrentUser == null)
            {
                ServerApplication.LogEntry(ResultSeverity.Info, "Request made without a user in session.  Redirecting to log in");
                result = this.CallChildApplet("Welririx.Login.LoginApplet");
            }
            return result;
		}

		protected override void SaveStateSettings()
		{
			// A non-final save.
			SaveStateSettings(false);
		}

		protected override void SaveStateSettings(bool final)
		{
            // The base state is saved first. Each reserved value is then either saved or cleared,
            // so a null value or an empty mode removes the session entry instead of leaving an
            // older one behind.
            base.SaveStateSettings(final);

            // save this applet's state for each request
			if (m_StateValue != null)
				SaveReservedStateValue(m_StateID_AppletStVal, m_StateValue);
			else
				ClearReservedStateValue(m_StateID_AppletStVal);

            if(m_PageValidationMode.HasValue)
            {
                SaveReservedStateValue(m_StateID_PageValidationMode, m_PageValidationMode);
            }
            else
            {
                ClearReservedStateValue(m_StateID_PageValidationMode);
            }
		}

		protected override void CleanUpApplet()
		{
            // m_BaseCalled is reset, and m_InCleanUpApplet is raised only while the base cleanup
            // runs. CleanUpStateSettings refuses to run outside this window and sets m_BaseCalled,
            // which ValidateSessionIsClean checks afterwards.
            m_BaseCalled = false;
			m_InCleanUpApplet = true;
			base.CleanUpApplet();
			m_InCleanUpApplet = false;
            ValidateSessionIsClean();
		}

		private void ValidateSessionIsClean()
        {
            // In Debug run mode, a cleanup that never reached this class's CleanUpStateSettings
            // throws error 30164. Session entries whose key starts with this instance's id are
            // then removed. Keys are collected first, so the session is not changed while its keys
            // are being enumerated.
            if (Page.RunMode == Welririx8Config.RuntimeModes.Debug && !m_BaseCalled)
            {
                throw new ResultException(new Result(this, 30164, ResultSeverity.Error, "Derived CleanUpStateSettings does not call base"));
            }
            
            //check for remaining session state values
            StringCollection keysToClear = new StringCollection();
            foreach(string key in VContext.Session.Keys)
            {
                if(key != null && key.StartsWith(VContext.InstanceId))
                {
                    keysToClear.Add(key);
                }
            }

            if(keysToClear.Count > 0)
            {
                foreach(string key in keysToClear)
                {
                    VContext.Session.Remove(key);
                }
            }
        }
		protected override void CleanUpStateSettings()
        {
            // The flag is set before the guard, so a direct call still marks it before throwing
            // error 30166.
            m_BaseCalled = true;
            Result result = Result.Success;

            if (m_InCleanUpApplet == false)
            {
                throw new ResultException(new Result(this, 30166, ResultSeverity.Error, "Code cannot call CleanUpStateSettings directly, use CleanUpApplet instead"));
            }

            base.CleanUpStateSettings();
            // Child applets are cancelled after the base cleanup. Their failure is thrown as a
            // ResultException, so a failed result does not go on to the parent notification.
            result = CancelChildApplets();
            if (result.HasFailed)
            {
                throw new ResultException("Error attempting to clean up children", result);
            }

            if (result.HasFailed)
            {
                OpenErrorBox(result);
            }
            else if(ParentDelegate != null)
            {
                // The parent is told this child closed and is given this instance's id. A 30106
                // failure is only logged at Debug level; any other failure opens an error box.
                result = CallEventProc(ParentDelegate.AppletID, ParentDelegate.Moniker, ChildClosedMethodName, VContext.Data, VContext.SourceID, Page, null, VContext.InstanceId);
                if(result.HasFailed)
                {
                    if(result.Code != 30106)
                    {
                        OpenErrorBox(result);
                    }
                    else
                    {
                        Welririx.Core.ServerApplication.LogEntry("VisualApplet.CleanUpStateSettings", ResultSeverity.Debug, 0L, "Parent component has already been cleaned up");
                    }
                }
            }

			// remove this applet's state
            ClearReservedStateValue(m_StateID_CurrentViewUrl);
            // Reserved entries are cleared last, after children and the parent have been handled.
            ClearReservedStateValue(m_StateID_AppletStVal);
            ClearReservedStateValue(m_StateID_MapID);
		}

		/// <summary>
		/// Ordinary state saving refuses reserved ids: it logs the attempt and throws. Otherwise
		/// the value is stored under this instance's id. If the applet is already cleaned up, the
		/// value is ignored; if there is no session, it is only logged.
		/// </summary>
		protected override void SaveStateValue(string id, object val)
		{
			if (m_ProtectedStateIDs.Contains(id))
			{
				ServerApplication.LogEntry("SaveStateValue", ResultSeverity.ApplicationUsageError, 0, string.Format("Attempted to save reserved state value with id = {0}", id));
				throw new System.Exception(string.Format("VisualApplet.SaveStateValue: attempted to save state value with id {0}", MakeIDString(id)));
			}

			if (Session != null)
			{
				if (!IsCleanedUp)
					SessionUtils.SetSessionValue(VContext.InstanceId, id, val);
			}
			else
				ServerApplication.LogEntry("VisualApplet.SaveStateValue", ResultSeverity.Debug, 0, "Session is NULL");
		}

		/// <summary>
		/// Like SaveStateValue but without the reserved-id check. SaveStateSettings uses it for the
		/// reserved entries.
		/// </summary>
		protected internal override void SaveReservedStateValue(string id, object val)
		{
			if (Session != null)
			{
				if (!IsCleanedUp)
					SessionUtils.SetSessionValue(VContext.InstanceId, id, val);
			}
			else
				ServerApplication.LogEntry("VisualApplet.SaveVAStateValue", ResultSeverity.Debug, 0, "Session is NULL");
		}

		protected internal object GetStateValue(string appletId, string id)
		{
			return GetStateValue<object>(appletId, id);
		}

		protected override object GetStateValue(string id)
		{
			return GetStateValue<object>(id);
		}

		/// <summary>
		/// Reads a typed state value from the parent applet. It returns default(T) when there is no
		/// parent, and throws the retrieval result as a ResultException when finding the parent
		/// fails.
		/// </summary>
		protected T GetStateValueFromParent<T>(string id)
		{
			T retVal = default(T);
			Result result = Result.Success;
			VisualApplet parent;
			result = RetrieveParentApplet(out parent);
            
			if (result.IsSuccess && parent != null)
				retVal = parent.GetStateValue<T>(id);

			if (!result.IsSuccess)
				throw new ResultException(result);

			return retVal;
		}

		protected T GetStateValue<T>(string id)
		{
			// Keyed by the instance id taken from this.Context, so values are scoped to this
			// applet instance.
			return SessionUtils.GetSessionValue<T>(this.Context.InstanceId, id);
		}

		protected internal T GetStateValue<T>(string appletId, string id)
		{
			return SessionUtils.GetSessionValue<T>(appletId, id);
		}

		/// <summary>
		/// Reserved ids are refused with a logged message and an exception. Otherwise the plain id
		/// and its MakeIDString form are removed straight from the session. Without a session, the
		/// call is only logged.
		/// </summary>
		protected override void ClearStateValue(string id)
		{
			if (Session != null)
			{
				if (m_ProtectedStateIDs.Contains(id))
				{
					LogSuccessEntry("ClearStateValue", string.Format("attempted to clear state value with id {0}", id));
					throw new System.Exception(string.Format("VisualApplet.ClearStateValue: attempted to clear state value with id {0}", MakeIDString(id)));
				}
				Session.Remove(id);
				Session.Remove(MakeIDString(id));
			}
			else
				ServerApplication.LogEntry("VisualApplet.ClearStateValue", ResultSeverity.Debug, 0, "Session is NULL");
		}
	}
	#endregion
}
