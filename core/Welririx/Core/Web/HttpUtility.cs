using System;
using System.Web;

namespace Welririx.Core.Web
{
    /// <summary>URLs of the application in the current request.</summary>
    public static class HttpUtility
    {
        /// <summary>The scheme, host and port of the current request ("http://127.0.0.1:8080"); empty outside a request.</summary>
        public static string GetRootPath()
        {
            HttpContext context = HttpContext.Current;
            return context == null ? string.Empty : context.Request.Url.GetLeftPart(UriPartial.Authority);
        }

        /// <summary>A site-relative URL below the application's path ("/Core/x" in application "/app" gives "/app/Core/x").</summary>
        public static string PrependApplicationPathToUrl(string url)
        {
            HttpContext context = HttpContext.Current;
            if (string.IsNullOrEmpty(url) || Uri.IsWellFormedUriString(url, UriKind.Absolute)) return url;
            return UrlCombine(context == null ? "/" : context.Request.ApplicationPath, url);
        }

        /// <summary>Joins two parts of a URL with one slash.</summary>
        public static string UrlCombine(string baseUrl, string relativeUrl)
        {
            if (string.IsNullOrEmpty(baseUrl)) return relativeUrl ?? string.Empty;
            if (string.IsNullOrEmpty(relativeUrl)) return baseUrl;
            return baseUrl.TrimEnd('/') + "/" + relativeUrl.TrimStart('/');
        }
    }
}
