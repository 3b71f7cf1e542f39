/*
 * Emits an openModalChild call for a URL, moniker and applet id, with an optional size, source and
 * title. The locator sentinel and the URL are appended after the call. The URL is URL-encoded once
 * in the constructor, so the URL property, the quoted argument and the appended copy all carry the
 * encoded form.
 */
using System.Web;
using System.Web.UI;
using Welririx.Core.Logging;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Summary description for CmdOpenModal.
    /// </summary>
    public class CmdOpenModalWindow : Command, IQuickStringCommand, ILocationCommand
    {
        private string m_Url;
        private string m_Moniker;
        private string m_AppID;
        private int m_Width;
        private int m_Height;
        private string m_Title;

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
        /// Defaults to empty, and a null value is quoted as empty.
        /// </summary>
        private string m_Source = "";
        public string Source
        {
            get
            {
                return m_Source;
            }
            set { m_Source = value; }
        }

        /// <summary>
        /// Initialize instance of CmdOpenModalWindow class.
        /// </summary>
        public CmdOpenModalWindow(string url, string moniker, string appid, string title)
            : this(url, moniker, appid, 0, 0, title)
        {
        }

    /// <summary>
    /// Initialize an instance of CmdOpenModalWindow class.
    /// </summary>
        public CmdOpenModalWindow(string url, string moniker, string appid, int width, int height, string title)
        {
            // For example, "a b?x=1" is stored as "a+b%3fx%3d1".
            m_Url = HttpUtility.UrlEncode(url);
            m_Moniker = moniker;
            m_AppID = appid;
            m_Width = width;
            m_Height = height;
            m_Title = title;
        }

        /// <summary>
        /// Javascript
        /// </summary>
        public string Script
        {
            get
            {
                // Explicit width and height are sent only when both are positive. The
                // four-argument constructor passes 0 for both, which leads to the null, null form
                // below.
                if (m_Width > 0 && m_Height > 0)
                {
                    // The width and height are inserted as quoted strings, and SourceViewId is
                    // placed inside literal single quotes.
                    return string.Format("openModalChild({0},{1},{2},{3},'{4}','{5}',{6}, null, '{8}');{7}{9}",
                        JSUtils.Quote(m_Url), JSUtils.Quote(m_Moniker), JSUtils.Quote(m_AppID), JSUtils.Quote(Source ?? string.Empty), m_Width, m_Height, JSUtils.Quote(m_Title), LocatorSentinel, SourceViewId, m_Url);
                }

                return string.Format("openModalChild({0},{1},{2},{3},null,null,{4}, null, '{6}');{5}{7}",
                    JSUtils.Quote(m_Url), JSUtils.Quote(m_Moniker), JSUtils.Quote(m_AppID), JSUtils.Quote(Source ?? string.Empty), JSUtils.Quote(m_Title), LocatorSentinel, SourceViewId, m_Url);

            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(this.Script);
        }
    }
}
