/*
 * Produces script that opens a URL through openChildBrowserInIFrame, and reports through URL and
 * OpensNewWindow that it opens a new window at that address. Script is virtual, so derived
 * commands can emit a different call.
 */
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    public class CmdOpenIFrameBrowser : Command, IQuickStringCommand, ILocationCommand
    {
        private string m_Url;
        private int m_Width;
        private int m_Height;
        
        public string URL
        {
            get
            {
                return this.m_Url;
            }
        }
        
        public bool OpensNewWindow
        {
            get
            {
                return true;
            }
        }

		public CmdOpenIFrameBrowser(string url, int width, int height)
		{
            this.m_Url = url;
            this.m_Width = width;
            this.m_Height = height;
		}

        #region IScriptCommand Members

        public virtual string Script
        {
            get
            {
                // A size is passed only when both width and height are positive; a width of 800
                // with a height of 0 falls to the URL-only call.
                if (this.m_Width > 0 && this.m_Height > 0)
                {
                    // The URL is JavaScript-encoded inside the call, while the raw URL follows
                    // LocatorSentinel after the closing semicolon.
                    return string.Format("openChildBrowserInIFrame('{0}','{1}','{2}');{3}{4}",
                        System.Web.HttpUtility.JavaScriptStringEncode(this.m_Url), this.m_Width, this.m_Height, LocatorSentinel, this.m_Url);
                }
                else
                {
                    return string.Format("openChildBrowserInIFrame('{0}');{1}{2}",
                        System.Web.HttpUtility.JavaScriptStringEncode(this.m_Url), LocatorSentinel, this.m_Url);
                }
            }
        }

        #endregion

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            writer.WriteLine(this.Script);
        }
    }
}
