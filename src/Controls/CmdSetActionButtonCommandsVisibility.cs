using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Logging;
using Welririx.Core.AccessControl;
using System.Data.SqlClient;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Implements a external javascript to push to the browser
	/// </summary>
	public class CmdSetActionButtonCommandsVisibility : Command, IControlCommand
	{
		///<summary>
		/// Stores the control ID of the control to modify
		///</summary>
		private string m_ControlId;

		///<summary>
		/// Stores the button Id of the button to modify
		///</summary>
		private string m_CommandId;

		///<summary>
		/// Stores the flag for if the actionbutton is in the navbar
		///</summary>
		private bool m_InNavigationBar;

		///<summary>
		/// Stores the visibility flag
		///</summary>
		private bool m_Visible;

		private string m_ClientAlias;

		///<summary>
		/// ID of the ActionButton's Control
		///</summary>
		public virtual string ControlId
		{
			get
			{
				return m_ControlId;
			}
		}

		///<summary>
		/// Constructor.
		///</summary>
		///<remarks>
		/// Call to set the visibility of an ActionButton's commands
		///</remarks>
		///<param name="controlId">ID of the ActionButton's Control</param>
		///<param name="inNavigationBar">True means that the actionButton control is a
		/// part of the navigation bar</param>
		///<param name="commandId">ID of target button within the ActionButton control</param>
		///<param name="visible">True to make the button visible; False to hide</param>
		public CmdSetActionButtonCommandsVisibility(string controlId, bool inNavigationBar, string commandId, bool visible) 
		{
			// commandId is encoded when rendered, so unlike CmdSetActionButtonAttribute it may
			// hold any text.
			m_ControlId = controlId;
			m_CommandId = commandId;
			m_InNavigationBar = inNavigationBar;
			m_Visible = visible;
		}

		///<summary>
		/// Executes the command to make the change
		///</summary>
		///<remarks>
		/// This method creates the javascript required to activate the clientside operation
		///</remarks>
		///<param name="writer">
		/// <par>Type: <c>System.Web.UI.HtmlTextWriter</c></par>
		/// <par>The HTML writer used to print out the script in the page</par>
		///</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Visibility is sent as the quoted string "true" or "false", not a script boolean, so
			// the client receives a string.
			writer.Write("cview.getControl(\"{0}\", \"ipsButton\").setActionButtonCommandsVisibility(\"{1}\",\"{2}\");",
				HttpUtility.JavaScriptStringEncode(m_ControlId), HttpUtility.JavaScriptStringEncode(m_CommandId), m_Visible ? "true" : "false"); 
		}

        #region IControlCommand Members

        /// <summary>
        /// The IControlCommand client id is the control id given to the constructor, not a resolved
        /// ClientID.
        /// </summary>
        public string ControlClientId
        {
            get
            {
                return m_ControlId;
            }
        }

		public void SetClientAlias(string alias)
		{
            m_ClientAlias = alias;
		}

		/// <summary>
		/// Read through IControlCommand. Only the constructor sets it.
		/// </summary>
		public bool IsInNavigationBar
		{
			get
			{
				return m_InNavigationBar;
			}
		}

		#endregion
	}
}
