/*
 * Handler signature that takes any number of arguments and returns a Result.
 */
using Welririx.Core;

namespace Welririx.UI.Web.Events
{
    public delegate Result EventDelegate(params object[] val);
}
