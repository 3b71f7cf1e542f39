using Welririx.Core.AccessControl;
using Welririx.Core.Prefs;

namespace Welririx.Core.ConfigurationNew.Derived.GIS
{
    /// <summary>A user's map settings, kept in the user's preferences (path GIS/MapDrawer/…): the layer group chosen.</summary>
    public class GISPreferences
    {
        public GISPreferences(ObjectPreferences preferences)
        {
            LayerGroup = preferences["GIS", "MapDrawer", "LayerGroup"] as string;
        }

        /// <summary>The id of the layer group (GROUP of the datasets file) the user picked, or null.</summary>
        public string LayerGroup { get; set; }

        public Result SavePreferences(ObjectPreferences preferences, IAccessUser user)
        {
            preferences["GIS", "MapDrawer", "LayerGroup"] = LayerGroup;
            return preferences.Save();
        }
    }
}
