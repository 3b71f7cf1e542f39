/*
 * Applet that writes its preferences into a supplied dictionary and returns a Result.
 */
using System.Collections.Generic;

namespace Welririx.UI.Web.Controls
{
    public interface IMyWelririxPreferenceApplet
    {
        Welririx.Core.Result StorePreferences(Dictionary<string, object> storage);
    }
}
