using System;
using System.Text;
using System.Web;
using System.Web.UI;
using Welririx.Core.Logging;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Summary description for OpenWindowCommand.
    /// </summary>
    public class CmdOpenWindow : Command, IQuickStringCommand, ILocationCommand
    {
        private string m_Url;
        private string m_Moniker;
        private string m_AppID;
        private string m_SourceID;
        private int m_Width;
        private int m_Height;
        private string m_sWindowOptions;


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

        public string Moniker
        {
            get
            {
                return m_Moniker;
            }
        }

        public string AppletID
        {
            get
            {
                return m_AppID;
            }
        }

        public string SourceID
        {
            get
            {
                return m_SourceID;
            }
            set
            {
                m_SourceID = value;
            }
        }

        /// <summary>
        /// Specifies whether or not to open the new frame as a child control or a new browser.
        /// By default it's set to true
        /// </summary>
        public bool OpenAsChild
        {
            get
            {
                return m_OpenAsChild;
            }
            set
            {
                m_OpenAsChild = value;
            }
        }

        /// <summary>
        /// Initialize instance of OpenWindowCommand class.
        /// </summary>
        public CmdOpenWindow(string url, string moniker, string appid)
            : this(url, moniker, appid, Applet.WindowOptions.None)
        {
        }

        /// <summary>
        /// Initialize an instance of OpenWindowCommand class.
        /// </summary>
        public CmdOpenWindow(string url, string moniker, string appid, Applet.WindowOptions windowOptions)
            : this(url, moniker, appid, 0, 0, windowOptions)
        {
        }

        /// <summary>
        /// Initialize an instance of OpenWindowCommand class.
        /// </summary>
        public CmdOpenWindow(string url, string moniker, string appid, int width, int height)
            : this(url, moniker, appid, width, height, Applet.WindowOptions.None)
        {
        }

        /// <summary>
        /// OpenAsChild defaults to true. This OpenWindowCommand will therefore, by default, attempt to embed a new window into
        /// the "Frame" of the current iframe. Setting OpenAsChild to false will open a completely new window or browser tab/window
        /// depending on how the system is setup.
        /// </summary>
        private bool m_OpenAsChild = true;

        /// <summary>
        /// Initialize an instance of OpenWindowCommand class.
        /// </summary>
        public CmdOpenWindow(string url, string moniker, string appid, int width, int height, Applet.WindowOptions windowOptions)
        {
            // The URL is encoded once here, so both the quoted argument and the text after the
            // sentinel carry the encoded form.
            m_Url = HttpUtility.UrlEncode(url);
            m_Moniker = moniker;
            m_AppID = appid;
            m_Width = width;
            m_Height = height;
            m_sWindowOptions = WindowOptionsToJSON(windowOptions);
        }

        public static string WindowOptionsToJSON(Applet.WindowOptions windowOptions)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            // Only the Status flag is mapped; other options add nothing, and no option at all
            // gives "{}".
            if ((windowOptions & Applet.WindowOptions.Status) != 0)
                sb.Append("status:1,");

            // remove trailing comma if it exists
            if (sb[sb.Length - 1] == ',') sb.Length -= 1;

            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// Javascript
        /// </summary>
        public string Script
        {
            get
            {
                // Size is used only when both sides are positive; otherwise the client receives
                // false for width and height.
                if (m_Width > 0 && m_Height > 0)
                {
                    // Placeholders are out of numeric order: {5} is the sentinel, placed after the
                    // call, and {10} is the URL after it.
                    return string.Format("openChild({0},{1},{2},'{3}','{4}',{6}, {7}, {8}, undefined, '{9}');{5}{10}",
                                     JSUtils.Quote(m_Url), JSUtils.Quote(m_Moniker), JSUtils.Quote(m_AppID), m_Width, m_Height, LocatorSentinel, JSUtils.Quote(m_SourceID ?? string.Empty), m_sWindowOptions, m_OpenAsChild.ToString().ToLower(), SourceViewId, m_Url);
                }

                return string.Format("openChild({0},{1},{2},false,false,{4}, {5}, {6}, undefined, '{7}');{3}{8}",
                                     JSUtils.Quote(m_Url), JSUtils.Quote(m_Moniker), JSUtils.Quote(m_AppID), LocatorSentinel, JSUtils.Quote(m_SourceID ?? string.Empty), m_sWindowOptions, m_OpenAsChild.ToString().ToLower(), SourceViewId, m_Url);
            }

        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(this.Script);
        }
    }
}
