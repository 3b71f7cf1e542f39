/*
 * Maps fixed element keys to script and stylesheet file names, using the plain file in development
 * and the .min file in production. The first construction, under a lock with a double check, sets
 * the static Mode from server configuration, or Development if the server is not initialized, and
 * fills both tables. Path creates that instance on demand before looking anything up.
 */
using System;
using System.Collections;
using System.Linq;
using Welririx.Core;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;

namespace Welririx.UI.Web
{
    public class ScriptSourceLocator
    {
        private static readonly object sync = new object();
        
        private static readonly Hashtable _debug = new Hashtable();
        private static readonly Hashtable _release = new Hashtable();

        public static Welririx8Config.RuntimeModes Mode { get; private set; }

        /// <summary>
        /// Volatile so that the double-checked reads outside the lock see the value published
        /// inside it.
        /// </summary>
        private static volatile ScriptSourceLocator _instance = null;

        /// <summary>
        /// Later constructions find _instance set and do nothing; repeating the Hashtable.Add calls
        /// would throw on duplicate keys.
        /// </summary>
        public ScriptSourceLocator()
        {
            if (_instance == null)
            {
                lock (sync)
                {
                    
                    if (_instance == null)
                    {
                        if (ServerApplication.IsInitialized)
                        {
                            ScriptSourceLocator.Mode = ServerApplication.SysConfig.RuntimeMode;
                        }
                        else
                        {
                            ScriptSourceLocator.Mode = Welririx8Config.RuntimeModes.Development;
                        }



                        _debug.Add("CALENDAR", "calendarCombined.js");
                        _release.Add("CALENDAR", "calendarCombined.min.js");

                        _debug.Add("CALENDAR_CSS", "calendarCombined.css");
                        _release.Add("CALENDAR_CSS", "calendarCombined.min.css");

                        _debug.Add("CONTROLS", "ipsControlsCombined.js");
                        _release.Add("CONTROLS", "ipsControlsCombined.min.js");

                        _debug.Add("CONTROLS_CSS", "ipsControlsCombined.css");
                        _release.Add("CONTROLS_CSS", "ipsControlsCombined.min.css");

                        _debug.Add("SPECIALIZEDVIEWERSJS", "ipsSpecializedViewers.js");
                        _release.Add("SPECIALIZEDVIEWERSJS", "ipsSpecializedViewers.min.js");

                        _debug.Add("SPECIALIZEDVIEWERS_CSS", "ipsSpecializedViewers.css");
                        _release.Add("SPECIALIZEDVIEWERS_CSS", "ipsSpecializedViewers.min.css");



                        // Assigned only after both tables are filled, so a thread that sees a
                        // non-null instance also sees complete tables.
                        _instance = this;

                    }
                }
            }
        }

        public static string Path(string elementName, bool? debug = null)
        {
            if (_instance == null)
            {
                lock (sync)
                {
                    if (_instance == null)
                    {
                        // The constructor locks the same sync object again; Monitor locks are
                        // reentrant, so this nested lock on the same thread does not block.
                        _instance = new ScriptSourceLocator();
                    }
                }
            }

            // An explicit false forces release names and an explicit true forces debug names,
            // while null follows Mode, where only Production picks release. Path("CONTROLS") in
            // Production gives "ipsControlsCombined.min.js", and Path("CONTROLS", true) gives
            // "ipsControlsCombined.js". Keys are case-sensitive, and an unknown key throws.
            if ((debug.HasValue && debug.Value == false) ||
                (!debug.HasValue && ScriptSourceLocator.Mode == Welririx8Config.RuntimeModes.Production))
            {
                if (_release.Contains(elementName))
                {
                    return (string)_release[elementName];
                }
                else
                {
                    throw new System.Exception(elementName + " has not been added to the ScriptSourceLocator");
                }
            }
            else
            {
                if (_debug.Contains(elementName))
                {
                    return (string)_debug[elementName];
                }
                else
                {
                    throw new System.Exception(elementName + " has not been added to the ScriptSourceLocator");
                }
            }


        }
    }
}
