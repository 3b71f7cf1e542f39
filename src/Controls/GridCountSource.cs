/*
 * Chooses whether a count comes from data or from sub-data; Data is the default.
 */
namespace Welririx.UI.Web.Controls
{
    public enum GridCountSource
    { 
        Data,
        SubData
    }
}
