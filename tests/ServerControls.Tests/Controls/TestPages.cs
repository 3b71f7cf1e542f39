using System.Text.RegularExpressions;
using System.Web;
using ServerControls.Tests.Agency;
using Xunit;

namespace ServerControls.Tests.Controls
{
    /// <summary>
    /// The tests' pages (Controls/Pages) as an AgencySite serves them: a page opened on a new instance of an applet, a rule
    /// fired as the browser posts it (Rule.aspx), and one control's bag picked out of the page's script.
    /// </summary>
    internal static class TestPages
    {
        /// <summary>The record test applet: the seeded record 1 as "Record".</summary>
        public const string RecordApplet = "ServerControls.Tests.Agency.RecordTestApplet";

        /// <summary>The page served for a new instance of the applet (by default the record test applet).</summary>
        public static string Open(AgencySite site, string page, string query = "", string applet = RecordApplet)
        {
            string monk = "monk=" + applet;
            return site.Get(page, monk + "&apid=" + HttpUtility.UrlEncode(site.Get("Open.aspx", monk)) + query);
        }

        /// <summary>The answer (the commands' script) to a rule.</summary>
        public static string Rule(AgencySite site, string monk, string apid, string method, string vid, string src = null, string data = null, string args = null)
        {
            return site.Get("Rule.aspx", "monk=" + HttpUtility.UrlEncode(monk) + "&apid=" + HttpUtility.UrlEncode(apid ?? "") + "&method=" + method +
                "&vid=" + vid + "&src=" + HttpUtility.UrlEncode(src ?? "") + "&data=" + HttpUtility.UrlEncode(data ?? "") + "&args=" + HttpUtility.UrlEncode(args ?? ""));
        }

        /// <summary>The applet instance id of the view that a rule's answer loads (loadView(page, monk, apid, ...)).</summary>
        public static string LoadedApplet(string script)
        {
            Match view = Regex.Match(script, @"loadView\(""[^""]*"",""[^""]*"",""([^""]+)""");
            Assert.True(view.Success, script);
            return view.Groups[1].Value;
        }

        /// <summary>The bag (<c>{ type: '…', options: {…} }</c>) queued for the control of that client id.</summary>
        public static string Bag(string html, string id)
        {
            string key = "'id': \"" + id + "\"";
            for (int start = html.IndexOf("{ type: '"); start >= 0; start = html.IndexOf("{ type: '", start + 1))
            {
                int depth = 0, end = start;
                bool quoted = false, found = false;
                for (; end < html.Length; end++)
                {
                    char c = html[end];
                    if (quoted) { if (c == '\\') end++; else if (c == '"') quoted = false; }
                    else if (c == '"') quoted = true;
                    else if (c == '{') depth++;
                    else if (c == '}' && --depth == 0) break;
                    else if (depth == 2 && c == '\'' && string.CompareOrdinal(html, end, key, 0, key.Length) == 0) found = true;
                }
                if (found) return html.Substring(start, end + 1 - start);
            }
            Assert.Fail("No bag for " + id + " in " + html);
            return null;
        }
    }
}
