/*
 * Internal enum whose six names match the IRequestStorage properties, numbered from zero in
 * declared order.
 */
namespace Welririx.UI.Web.Storage
{
    internal enum StorageKeys
    {
        ControlValues,
        EventApplet,
        EventAppletCalls,
        ToWindowCallers,
        AppletCache,
        ViewId
    }
}
