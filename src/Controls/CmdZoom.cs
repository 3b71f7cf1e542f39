/*
 * Emits a zoom script call naming a moniker, an optional key with its type name, and a source. The
 * two constructors choose between the keyless and keyed forms, and Render writes the chosen call
 * as one line.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Manipulates the applet's view window size
    /// </summary>
    public class CmdZoom : Command, IQuickStringCommand
    {
        private string m_Moniker;
        private object m_Key;
        private string m_Source;
        /// <summary>
        /// Set only by the keyless constructor; the keyed constructor leaves it false, so Script
        /// then reads m_Key.
        /// </summary>
        private bool m_NoKey;

        public CmdZoom(string moniker, string src)
        {
            m_Moniker = moniker;
            m_Source = src;
            m_NoKey = true;
        }

        public CmdZoom(string moniker, object key, string src)
        {
            m_Moniker = moniker;
            m_Key = key;
            m_Source = src;
        }

        #region IScriptCommand Members

        public string Script
        {
            get
            {
                string sScript = "";

                if (m_NoKey)
                {
                    // Without a key, the second argument is an empty string and the type argument
                    // is the text null inside quotes, not a script null.
                    sScript = string.Format("zoom('{0}','{1}','{2}','{3}');", HttpUtility.JavaScriptStringEncode(m_Moniker), "", "null", HttpUtility.JavaScriptStringEncode(m_Source));
                }
                else
                {
                    // For a key of 42 the call gets '42' and 'System.Int32', each encoded for
                    // script.
                    sScript = string.Format("zoom('{0}','{1}','{2}','{3}');", HttpUtility.JavaScriptStringEncode(m_Moniker), HttpUtility.JavaScriptStringEncode(m_Key.ToString()), HttpUtility.JavaScriptStringEncode(m_Key.GetType().ToString()), HttpUtility.JavaScriptStringEncode(m_Source));
                }

                return sScript;
            }
        }

        #endregion

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(this.Script);
        }
    }
}
