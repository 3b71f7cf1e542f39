using System.Web;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Implements a external javascript to push to the browser
	/// </summary>
	public class CmdSetGroupTitle : Command
	{
		private string m_Id;
		private string m_Title;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="groupBoxId">ClientId of the GroupBox.</param>
		/// <param name="headerTitle">Display text.</param>
		public CmdSetGroupTitle( string groupBoxId, string headerTitle )
		{
			m_Id = groupBoxId;
			m_Title = headerTitle;
		}

		/// <summary>
		/// Send javascript to change the group header title.
		/// </summary>
		/// <param name="writer">GroupBox rendering stream.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Writes nothing when the id or the title is null. An empty title is still sent.
			if (m_Id != null && m_Title != null)
				writer.Write("cview.getControl(\"{0}\", \"ipsFieldSet\").setTitle(\"{1}\");",
					HttpUtility.JavaScriptStringEncode(m_Id), HttpUtility.JavaScriptStringEncode(m_Title));
		}
	}


     /// <summary>
     /// Collapse or expand the contents of a group box
     /// </summary>
     
    public class CmdCollapseGroupBox : Command
    {
        private string m_gbClientID;
        /// <summary>
        /// The only constructor always overwrites this default.
        /// </summary>
        private bool m_collapse = true;
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="groupBoxClientID">the clientid of the parent control of the group box</param>
        /// <param name="collapse">whether the group box will be collapsed or expanded</param>
        public CmdCollapseGroupBox(string  groupBoxClientID, bool collapse)
        {
            m_collapse = collapse;
            m_gbClientID = groupBoxClientID;
        }

        /// <summary>
        /// Send javascript to collapse or expand the group box.
        /// </summary>
        /// <param name="writer">GroupBox rendering stream.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // A null client id writes nothing. The target is the same "ipsFieldSet" client control
            // type that CmdSetGroupTitle uses.
            if (m_gbClientID != null)
            {
                if (m_collapse)
                    writer.Write("cview.getControl(\"{0}\", \"ipsFieldSet\").collapse();", HttpUtility.JavaScriptStringEncode(m_gbClientID));
                else
                    writer.Write("cview.getControl(\"{0}\", \"ipsFieldSet\").expand();", HttpUtility.JavaScriptStringEncode(m_gbClientID));

            }
        }
    }

}
