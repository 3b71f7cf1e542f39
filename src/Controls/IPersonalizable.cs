/*
 * Control that applies a PreferenceSet and reports the outcome as a bool, and exposes its name, id
 * and a unique preference id.
 */
using System.Web.UI;
using System.Web;
using Welririx.Core.Prefs;

namespace Welririx.UI.Web.Controls
{
    public interface IPersonalizable
    {
        bool ApplyPreferences(PreferenceSet prefs);

        string ControlName { get; }

        string UniquePreferenceID { get; }

        string ID { get; }
    }
}
