/*
 * To-do list contract covering action commands, setting up and updating its grid, view
 * initialization and validation, each returning a Result.
 */
using System.Collections.Specialized;
using Welririx.Core;
using Welririx.Core.AccessControl;

namespace Welririx.UI.Web.Controls
{
    public interface IToDoList
    {
        Result PopulateToDoListActionCommands(MenuCommandCollection oCommands);
        Result InitializeToDoListGrid(Grid oGrid, IAccessUser oUser, StringDictionary oParameters);
        /// <summary>
        /// Updating works from a grid id and a grid state rather than from a Grid instance.
        /// </summary>
        Result UpdateToDoListGrid(string sGridId, GridState oGridState, IAccessUser oUser, StringDictionary oParameters);
        Result InitView();
        Result OnValidate();
    }
}
