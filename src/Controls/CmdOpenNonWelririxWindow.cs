using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Open a URL in new browser that is NOT a part of the origin block. Since this is not Welririx web --> don't add sid.
    /// Do not call this directly.  It is called from the ServerButton or ServerText web control.
    /// </summary>
    public class CmdOpenNonWelririxWindow : CmdOpenChildBrowser
    {
        /// <summary>
        /// When true the client opens the window with a callback; the three-argument constructor
        /// defaults it to true.
        /// </summary>
        public bool UseCallback { get; set; }

        public CmdOpenNonWelririxWindow(string url, int width, int height, bool useCallback)
            :base(url, width, height)
        {
            UseCallback = useCallback;
        }
        public CmdOpenNonWelririxWindow(string url, int width, int height, bool useCallback, bool showMenu)
            : base(url, width, height, showMenu)
        {
            UseCallback = useCallback;
        }
        public CmdOpenNonWelririxWindow(string url, int width, int height)
            : base(url, width, height)
        {
            UseCallback = true;
        }

        public override string Script
        {
            get
            {
                // Both sizes must be positive to pass them; a zero or negative value in either
                // falls back to null so the client picks the size.
                if (m_Width > 0 && m_Height > 0)
                {
                    // Booleans are lowercased so they read as JavaScript true/false literals;
                    // after the sentinel the URL is repeated so the locator can read it back.
                    return string.Format("openNonWelririxWindow('{0}','{1}','{2}',null,{3}, {5});{4}{6}",
                        System.Web.HttpUtility.JavaScriptStringEncode(URL), m_Width, m_Height, UseCallback.ToString().ToLower(), Command.LocatorSentinel, ShowMenu.ToString().ToLower(), URL);
                }
                else
                {
                    // Argument indexes shift here because width and height are not formatted.
                    return string.Format("openNonWelririxWindow('{0}',null,null,null,{2}, {3});{1}{4}",
                        System.Web.HttpUtility.JavaScriptStringEncode(URL), Command.LocatorSentinel, UseCallback.ToString().ToLower(), ShowMenu.ToString().ToLower(), URL);
                }
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(this.Script);
        }
    }
}
