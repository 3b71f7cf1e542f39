// Stand-in for the AntiXSS library's Sanitizer (Microsoft.Security.Application), which no registry serves here:
// the one member the grid and label call, handing the work on to the HtmlSanitizer package.
namespace Microsoft.Security.Application
{
    public static class Sanitizer
    {
        /// <summary>The HTML fragment with scripts, event handlers and other unsafe markup removed.</summary>
        public static string GetSafeHtmlFragment(string input)
        {
            return string.IsNullOrEmpty(input) ? input : new Ganss.Xss.HtmlSanitizer().Sanitize(input);
        }
    }
}
