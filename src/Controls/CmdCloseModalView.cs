using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    public class CmdCloseModalView : Command, IQuickStringCommand, ICloseWindowCommand, ISequenceDependentCommand
    {
        private string m_Moniker;
        private string m_Appid;
        private string m_Method;
        private string m_KeyVal;

        /// <summary>
        /// Very similar to CallEvent - but does not require the commands to be executed in any
        /// specific sequence and also makes sure that the window is closed.
        /// </summary>
        /// <param name="method">Event script channel</param>
        /// <param name="args">Window keys</param>
        public CmdCloseModalView(string method, VisualDelegate parent, params object[] args)
        {
            // parent must not be null; its moniker and applet id name the event target.
            this.m_Moniker = parent.Moniker;
            this.m_Appid = parent.AppletID;
            this.m_Method = method;
            this.m_KeyVal = null;

            if (args != null)
            {
                foreach (object o in args)
                {
                    // Arguments are turned into parameter tags and joined in order; with none the
                    // key stays null.
                    this.m_KeyVal += Welririx.Core.Converter.ObjectToParamTag(o);
                }
            }
        }
        /// <summary>
        /// Use to merely close the view ( v. open it.  n.b. no script for closing an open frame in the content block.
        /// </summary>
        public CmdCloseModalView()
        {
            m_Moniker = null;
            m_Appid = null;
            m_Method = null;
            m_KeyVal = null;
        }

        #region IScriptCommand Members

        public string Script
        {
            get
            {
                // A null moniker, as set by the parameterless constructor, means a plain close
                // with no event raised.
                if (m_Moniker == null)
                {
                    return "closeWindow('" + this.ViewId + "');";
                }
                else
                {
                    // Appid comes before moniker, and the view id is passed last so the client
                    // knows which window to close after the event.
                    return string.Format(
                        "closeModalWindowEvent(\"{0}\",\"{1}\",\"{2}\",\"{3}\", \"{4}\");",
                        this.m_Appid,
                        this.m_Moniker,
                        this.m_Method,
                        JSUtils.EscapeString(this.m_KeyVal),
                        ViewId
                    );
                }
            }
        }

        #endregion

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(this.Script);
        }
    }
}
