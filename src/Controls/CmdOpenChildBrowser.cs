/*
 * Emits an openChildBrowser call that opens a child browser window on a URL, optionally with an
 * explicit size and menu visibility. The locator sentinel and the raw URL are appended after the
 * call. Script is virtual, so subclasses can replace the emitted call while Render keeps writing
 * it.
 */
using System.Web;
using System.Web.UI;
using Welririx.Core.Logging;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Open a child window that contains a "pure" browser.
    /// The URL would typically point to a local file in the WebPages site.
    /// </summary>
    public class CmdOpenChildBrowser : Command, IQuickStringCommand, ILocationCommand
    {
        private string m_Url;
        protected int m_Width;
        protected int m_Height;
        /// <summary>
        /// Defaults to true. Only the four-argument constructor changes it.
        /// </summary>
        private bool _showMenu = true;
        public bool ShowMenu
        {
            get { return _showMenu; }
            set { _showMenu = value; }
        }

        public string URL
        {
            get
            {
                return m_Url;
            }
        }

        public bool OpensNewWindow
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Initialize instance of CmdOpenChildBrowser class.
        /// </summary>
        public CmdOpenChildBrowser(string url, int width, int height)
        {
            m_Url = url;
            m_Width = width;
            m_Height = height;
        }

        public CmdOpenChildBrowser(string url, int width, int height, bool showMenu)
        {
            m_Url = url;
            m_Width = width;
            m_Height = height;
            _showMenu = showMenu;
        }

        /// <summary>
        /// Javascript
        /// </summary>
        public virtual string Script
        {
            get
            {
                // The size is passed only when both dimensions are positive. For example, 800 by 0
                // takes the second form, which sends undefined for both.
                if (m_Width > 0 && m_Height > 0)
                {
                    // The placeholders are not in argument order: {3} is the sentinel appended
                    // after the call, and {6} is the unquoted URL that follows it.
                    return string.Format("openChildBrowser({0},'{1}','{2}', '{4}', undefined, {5});{3}{6}",
                        JSUtils.Quote(m_Url), m_Width, m_Height, LocatorSentinel, this.SourceViewId, _showMenu ? "true" : "false", m_Url);
                }

                return string.Format("openChildBrowser({0}, undefined, undefined, '{2}', undefined, {3});{1}{4}",
                    JSUtils.Quote(m_Url), LocatorSentinel, this.SourceViewId, _showMenu ? "true" : "false", m_Url);

            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(this.Script);
        }
    }
}
