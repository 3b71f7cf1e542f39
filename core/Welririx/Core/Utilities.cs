/*
 * Builds a URL from parts with one slash at each join; only the first non-empty part keeps its
 * leading slashes.
 */
using System.Text;

namespace Welririx.Core
{
    public static class Utilities
    {
        /// <summary>Joins URL parts with one '/' between them; empty parts are skipped.</summary>
        public static string UrlCombine(params string[] parts)
        {
            var url = new StringBuilder();
            foreach (string part in parts)
            {
                if (string.IsNullOrEmpty(part)) continue;
                if (url.Length == 0) { url.Append(part.TrimEnd('/')); continue; }
                url.Append('/').Append(part.Trim('/'));
            }
            return url.ToString();
        }
    }
}
