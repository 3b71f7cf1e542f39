/*
 * Control that is searchable by moniker and bind, with ids, a search prefix, initial values and a
 * Result-returning initialization.
 */
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.UI.Web.Controls
{
    public interface ISearchableControl
    {
        string Moniker { get; set; }
        string Bind { get; set; }
        string ID { get; set; }
        string ClientID { get; }
        string SearchPrefix { get; }
        /// <summary>
        /// Returns the commands that set control values, built from the given operative.
        /// </summary>
        IList<CmdSetControlValue> SetInitialValue(IDOperativeByCommonID op);
        Result Initialize();

    }
}
