using System.Web;
using System.Web.UI;
using Welririx.Core.Logging;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for CmdCollapseExpandAttachments.
	/// </summary>
	public class CmdCollapseExpandAttachments : CmdCollapseExpand
	{
		/// <summary>
		/// Initialize instance of CmdCollapseExpandAttachments class.
		/// </summary>
        public CmdCollapseExpandAttachments(string gridClientID) : base(gridClientID, "ipsAttachment")
		{
           
		}

	}
}
