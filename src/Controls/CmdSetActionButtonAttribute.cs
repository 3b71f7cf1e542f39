using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Implements a external javascript to push to the browser
	/// </summary>
	public class CmdSetActionButtonAttribute : Command, IControlCommand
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
		/// Stores the value for the setAction function
		///</summary>
		private string m_Value = "";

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
		/// Call to set an ActionButton's Action
		///</remarks>
		///<param name="controlId">ID of the ActionButton's Control</param>
		///<param name="inNavigationBar">True means that the actionButton control is a
		/// part of the navigation bar</param>
		///<param name="commandId">ID of target button within the ActionButton control</param>
		///<param name="value">Value to set the action</param>
		public CmdSetActionButtonAttribute(string controlId, bool inNavigationBar,
			string commandId, string value) 
		{
			m_ControlId = controlId;
			m_CommandId = commandId;
			m_InNavigationBar = inNavigationBar;
			m_Value = value;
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
			// The client setter name is "set" plus commandId with its first letter upper-cased,
			// e.g. "action" becomes setAction. commandId must be non-null and non-empty, or
			// Substring throws.
			m_CommandId = m_CommandId.Substring(0,1).ToUpper() + m_CommandId.Substring(1);
			// commandId becomes part of the method name without encoding, so it must be a valid
			// identifier fragment. Only the control id and the value are encoded.
			writer.Write("cview.getControl(\"{0}\", \"ipsButton\").set" + m_CommandId + "(\"{1}\");",
				HttpUtility.JavaScriptStringEncode(m_ControlId), HttpUtility.JavaScriptStringEncode(m_Value)); 
		}

		#region IControlCommand Members

		/// <summary>
		/// The IControlCommand client id is the same id that was given to the constructor.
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
