using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Code attached to an event in an applet control that needs to obtain the value of 
    /// a key field on the parent component.
    /// </summary>
    public class CmdCallEventDelegate : Command, IQuickStringCommand, ISequenceDependentCommand
    {
        private string m_Moniker;
        private string m_Appid;
        private string m_Method;
        private string m_KeyVal;
        private string m_ChildID;

        public string Script
        {
            get
            {
                // The key value goes through JSUtils.Quote, which supplies its own quotes, unlike
                // the other arguments.
                return string.Format( "instance.frames['cblock'].callParentEvent(\"{0}\",\"{1}\",\"{2}\",{3},\"{4}\");",
                    m_Moniker,
                    m_Appid,
                    this.m_Method,
                    JSUtils.Quote(m_KeyVal),
                    this.m_ChildID
                );
            }
        }

        public CmdCallEventDelegate(string method, VisualDelegate parent, string apid, params object[] args)
        {
            this.m_Moniker = parent.Moniker;
            this.m_Appid = parent.AppletID;
            this.m_Method = method;
            this.m_ChildID = apid;
            // Starts as null; with no args or an empty array the key stays null.
            this.m_KeyVal = null;

            if (args != null)
            {
                foreach (object o in args)
                {
                    // Each argument is turned into a parameter tag and appended in order, so the
                    // argument order is the key order.
                    this.m_KeyVal += Welririx.Core.Converter.ObjectToParamTag(o);
                }
            }
        }

        /// <summary>
        /// Writes the encoded key information to the page
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(this.Script);
        }
    }
}
