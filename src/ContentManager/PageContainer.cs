/*
 * Reads and writes one page file. The locator resolves its path once, in the constructor, and a
 * failed lookup there stops construction. Save writes the content with every occurrence of the
 * original text replaced by the modified text.
 */
using System;
using System.IO;
using System.Web;

namespace Welririx.UI.Web.ContentManager
{
    public class PageContainer : IContainer
    {
        private readonly string _path;
        private readonly ILocator _locator;

        public PageContainer(ILocator locator)
        {
            _locator = locator;
            _path = locator.GetLocation();
        }

        public void Save(string content, string original, string modified)
        {
            File.WriteAllText(_path, content.Replace(original, modified));
        }

        public string GetContent()
        {
            return File.ReadAllText(_path);
        }
    }
}
