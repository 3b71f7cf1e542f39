/*
 * Stores the destination, URL, moniker and applet id in fields inherited from CmdSwapContentBase;
 * DisposePreviousContent is false unless the caller passes true.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    public class CmdSwapView : CmdSwapContentBase
    {
        public CmdSwapView(string dest, string url, string moniker, string appid, bool disposePreviousContent = false)
        {
            m_Dest = dest;
            m_Url = url;
            m_Moniker = moniker;
            m_AppID = appid;
            DisposePreviousContent = disposePreviousContent;
        }
	}
}
