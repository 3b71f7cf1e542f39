using System;
using System.Web;
using System.Web.UI;
using System.Web.Script.Serialization;
using Welririx.Core.Logging;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Navigate to a file within the same Task View
    /// </summary>
    public class CmdNavigateView : Command, IQuickStringCommand, ILocationCommand
    {
        private string m_Destination;
        private string m_Moniker;
        private string m_Appid;
        private string m_ViewID;
        
        private bool m_ChildView;
        private string m_Override;

        public string URL
        {
            get
            {
                return m_Destination;
            }
        }

        public bool OpensNewWindow
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Navigate to a file within the same Task View
        /// </summary>
        /// <param name="url">URL to file</param>
        public CmdNavigateView(string url, string moniker, string appid, string vid) : this(url, moniker, appid, vid, null) { }

        /// <summary>
        /// Navigate to a file within the same Task View
        /// </summary>
        /// <param name="url">URL to file</param>
        internal CmdNavigateView(string url, string moniker, string appid, string vid, OpenWindowOverrides windowOverride)
        {
            m_Destination = url;
            m_Moniker = moniker;
            m_Appid = appid;
            m_ViewID = vid;
            if (windowOverride != null)
            {
                var serializer = new JavaScriptSerializer();
                // Serialized once here; the JSON is inserted into the script unquoted as an object
                // literal.
                m_Override = serializer.Serialize((object)windowOverride);
            }
        }

        /// <summary>
        /// Javascript
        /// </summary>
        public string Script
        {
            get
            {
                // After the call comes the locator sentinel and the raw destination, so the URL
                // can be read back from the script text.
                return string.Format("instance.frames['cblock'].loadView({0},{1},{2},{3}, null, {4});{5}{6}",
                    JSUtils.Quote(m_Destination), JSUtils.Quote(m_Moniker), JSUtils.Quote(m_Appid), JSUtils.Quote(m_ViewID ?? string.Empty),
                    m_Override??"null", LocatorSentinel, m_Destination);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(Script);
        }

        public bool IsOpenWindowOverride
        {
            // This becomes false after ClearViewAndOverrides.
            get { return !string.IsNullOrWhiteSpace(m_Override); }
        }

        /// <summary>
        /// Nukes the internal ViewID and the window overrides (m_ViewID and m_Override).
        /// This is a very bad hack and may cause unintentional consequences.
        /// When a Post to a Command is processed as a redirect, the ViewID from the Post shouldn't be used
        /// due to it's root in Command Sequences. The potential that a Redirect is to a new Window makes it so
        /// you can't simply rely on the ViewID of the calling CommandArea.
        /// </summary>
        public void ClearViewAndOverrides()
        {
            // After clearing, the view id goes out as an empty string and the overrides as null.
            m_ViewID = null;
            m_Override = null;
        }
    }

    #region NAVIGATE PAGE COMMAND

    /// <summary>
    /// Navigate to a new page within Welririx License View - Single Page Application
    /// CmdNavigatePage can only be invoked in a LoadPage Context. LoadPage kills all frames (Flat) and navigates to the URL.
    /// </summary>
    public class CmdNavigatePage : Command, IQuickStringCommand
    {
        private string m_Destination;

        public string Script
        {
            get
            {
                // Replaces the whole page rather than loading inside the current view.
                return string.Format("LoadPage({0});", JSUtils.Quote(m_Destination));
            }
        }

        public CmdNavigatePage(string url)
        {
            m_Destination = url;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(Script);
        }
    }

    #endregion
}
