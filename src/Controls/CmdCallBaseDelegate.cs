/*
 * Builds a callBaseEvent script call from an applet id, a moniker, a method name and any number of
 * arguments, which are turned into param tags and joined into one escaped string.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	public class CmdCallBaseDelegate : Command, IQuickStringCommand
	{
        private string m_Apid;
        private string m_Monk;
        private string m_Method;
        private object[] m_Args;

        public string Script
        {
            get
            {
                // Stays null when no arguments are given; with two arguments, the tag for the
                // first is followed directly by the tag for the second.
                string KeyVal = null;
                if (m_Args != null)
                {
                    foreach (object o in m_Args)
                    {
                        KeyVal += Welririx.Core.Converter.ObjectToParamTag(o);
                    }
                }
                return string.Format("callBaseEvent(\"{0}\",\"{1}\",\"{2}\",\"{3}\");",
                    m_Apid,
                    m_Monk,
                    m_Method,
                    JSUtils.EscapeString(KeyVal));
            }
        }

        public CmdCallBaseDelegate(string apid, string monk, string methd, params object[] args)
        {
            this.m_Apid = apid;
            this.m_Monk = monk;
            this.m_Method = methd;
            this.m_Args = args;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Writes the same text as Script, followed by a line break.
            writer.WriteLine(this.Script);
        }
    }
}
