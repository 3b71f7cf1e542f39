using System;

namespace Welririx.Core.Network
{
    /// <summary>
    /// Used for all utilities for the network functionality
    /// </summary>
    public class NetworkUtilities
    {
        private NetworkUtilities()
        {
        }

        #region - Public Methods -
        public static string[] UnescapeMainsList(string sMainsList)
        {
            // Splits on raw commas first; escaped commas appear as "`'", so they are not split.
            string[] sValues = sMainsList.Split(new char[] { ',' });
            //we need to unescape the string (commas are escaped as "`'" and backticks as "``")
            for (int i = 0; i < sValues.Length; i++)
            {
                // Both escapes are undone in one pass from the left. For example, "a`'b" becomes
                // "a,b", "a``b" becomes "a`b" and "a``'b" becomes "a`'b".
                sValues[i] = System.Text.RegularExpressions.Regex.Replace(sValues[i], "`([`'])", m => m.Groups[1].Value == "'" ? "," : "`");
            }

            return sValues;
        }
        #endregion 
    }
}
