/*
 * Supplies a page collection through an out parameter and also returns a Result.
 */
namespace Welririx.UI.Web
{
    public interface IBusinessObjectPages
    {
        Welririx.Core.Result GetContentLayoutColl(out BusObjPageCollection BusObjColl);
    }
}
