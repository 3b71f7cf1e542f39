/*
 * Turns a page URL into the path of a file under the web application root. It decodes the control
 * path from a "Path=%2f" fragment or extracts it from a custom search URL, strips the virtual
 * application prefix, and combines the result with the physical application path. The path is
 * returned only when it resolves inside that root and the file exists; otherwise ArgumentException
 * is thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Welririx.UI.Web.ContentManager
{
    public class HttpPageLocator : ILocator
    {
        private readonly string _container;

        public HttpPageLocator(string url)
        {
            _container = url;
        }

        public string GetLocation()
        {
            string containerName = _container;
            // the URL of the page should be something like blah.aspx?Path=%2fCustomPages%2fLicensing%2fpage.ascx&PageId=2118
            //However we are seeing situations where you may get a URL that looks more like this: //Modules%2FTax%20Assessment%2FGenerate+Assessments_models.aspx?Path=%2fModules%2FTax+Assessment%2fGenerate+Assessments_models.ascx&PageId=14516

            if (containerName.StartsWith("Path=%2f"))
            {
                // Substring(5) drops "Path=", so "%2fCustomPages%2fpage.ascx" unescapes to
                // "/CustomPages/page.ascx". Without ".ascx", IndexOf returns -1 and Substring
                // throws ArgumentOutOfRangeException.
                containerName = Uri.UnescapeDataString(_container.Substring(5));
                containerName = containerName.Substring(0, containerName.IndexOf(".ascx")) + ".ascx"; //extra .aspx.cs on the end
            }
            else if (containerName.Contains(@"Core/Search/CustomSearch.aspx"))
            {
                //When launching from a search we have a URL like Core/Search/CustomSearch.aspx?Path=SystemPages/Search/Initiatives_search.aspx&
                var match = Regex.Match(containerName, @"Core/Search/CustomSearch\.aspx\?Path=(.+\.(ascx|aspx))&", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // If the pattern fails, the group is empty and the combined path is the root
                // folder itself, which File.Exists rejects.
                containerName = match.Groups[1].Value;
            }

            // With a virtual path of "/app", every "/app/" is removed, leaving a path relative to
            // the application root.
            containerName = containerName.Replace(HttpRuntime.AppDomainAppVirtualPath + "/", "");
            string path = Path.Combine(HttpRuntime.AppDomainAppPath, containerName.TrimStart('/'));
            if (IsInsideApplication(path) && File.Exists(path))
            {
                return path;
            }
            throw new ArgumentException("Could not find the correct container path from the URL ");
        }

        /// <summary>
        /// Both paths go through GetFullPath, so ".." segments are resolved before the comparison.
        /// The appended separator stops a sibling folder such as C:\site2 from passing as inside
        /// C:\site.
        /// </summary>
        private static bool IsInsideApplication(string path)
        {
            string root = Path.GetFullPath(HttpRuntime.AppDomainAppPath);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
