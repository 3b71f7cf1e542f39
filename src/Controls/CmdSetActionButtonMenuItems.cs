using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Logging;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Implements a external javascript to push to the browser
	/// </summary>
	public class CmdSetActionButtonMenuItems : Command, IPageDependantCommand, IControlCommand
	{
		///<summary>
		/// Stores the NAV 'replace' flag
		///</summary>
		private bool m_DeleteAllFirst;

		///<summary>
		/// Stores all the items for the actionButton.
		///</summary>
		private MenuCommandCollection m_Items;

		///<summary>
		/// Stores the flag for if the actionbutton is in the navbar
		///</summary>
		private bool m_InNavigationBar;

		///<summary>
		/// Stores the control ID of the control to modify
		///</summary>
		private string m_ControlId;

        /// <summary>
        /// This page must be set through DependentPage before rendering with items, and it must
        /// implement IWelririxPage. Its current user is passed to ToJs, and otherwise the cast or
        /// the call throws.
        /// </summary>
        private Page m_Page;

		private string m_ClientAlias;

		/// <summary>
		/// Page whose current user is used to render the menu items
		/// </summary>
        public Page DependentPage
        {
            get { return m_Page; }
            set { m_Page = value; }
        }

		///<summary>
		/// Constructor.
		///</summary>
		///<remarks>
		/// Call to set an ActionButton's MenuCommands - creates a new menu item list.
		///</remarks>
		///<param name="controlId">ID of the ActionButton's Control</param>
		///<param name="inNavigationBar">True means that the actionButton control is a
		/// part of the navigation bar</param>
		///<param name="items">Collection of all the commands for the item</param>
		///<param name="deleteAllFirst">True means itme need to delete all the existing command 
		/// items first before adding in the new familty, false means to merge it in</param>
		public CmdSetActionButtonMenuItems(string controlId, bool inNavigationBar,
			MenuCommandCollection items, bool deleteAllFirst)
		{
			m_Items = items;
			m_DeleteAllFirst = deleteAllFirst;
			m_InNavigationBar = inNavigationBar;
			m_ControlId = controlId;
		}

		///<summary>
		/// Constructor.
		///</summary>
		///<remarks>
		/// Call to set an ActionButton's MenuCommands - creates a new menu item list.
		/// This Constructor is used for controls where the collection is going to 
		/// created in small bits and added individually.  So previous menu items are
		/// going to be overwritten.
		///</remarks>
		///<param name="controlId">ID of the ActionButton's Control</param>
		///<param name="inNavigationBar">True means that the actionButton control is a
		/// part of the navigation bar</param>
		///<param name="deleteAllFirst">True means itme need to delete all the existing command 
		/// items first before adding in the new familty, false means to merge it in</param>
		public CmdSetActionButtonMenuItems(string controlId, bool inNavigationBar, bool deleteAllFirst)
		{
			// Starts empty so AddMenuItem can fill it. If nothing is added, Render writes no
			// script.
			m_Items = new MenuCommandCollection();
			m_DeleteAllFirst = deleteAllFirst;
			m_InNavigationBar = inNavigationBar;
			m_ControlId = controlId;
		}
        
		///<summary>
		/// Adds a menu command to this command.
		///</summary>
		///<remarks>
		/// This method takes in a menu command to add to the command items within this
		/// command.  This is useful if you don't need to create the actual item till this
		/// action is being executed.
		///</remarks>
		///<param name="item">
		/// <par>Type: <c>Welririx.UI.Web.Controls.MenuCommand</c></par>
		/// <par>Item to append</par>
		///</param>
		public void AddMenuItem(MenuCommand item)
		{
			m_Items.Add(item);
		}
		
		///<summary>
		/// Get/Set <c>m_DeleteAllFirst</c>
		///</summary>
		///<value cref="Welririx.UI.Web.Controls.CmdSetActionButtonMenuItems.m_DeleteAllFirst">
		/// <c>m_DeleteAllFirst</c>
		///</value>
		public bool DeleteAllFirst
		{
			// Can change at any time before Render. The value at render time is the one sent.
			get{ return m_DeleteAllFirst; }
			set{ m_DeleteAllFirst = value; }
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
			// An empty collection writes nothing. So deleteAllFirst set to true with no items does
			// not clear the existing commands.
			if (m_Items.Count > 0)
            {
				// ToJs output is inserted unencoded as a script expression. The replace flag goes
				// as the quoted string "true" or "false".
				writer.Write("cview.getControl(\"{0}\", \"ipsButton\").setNewCommands({1},\"{2}\");", HttpUtility.JavaScriptStringEncode(m_ControlId), m_Items.ToJs(((IWelririxPage)m_Page).CurrentUser), m_DeleteAllFirst?"true":"false");
			}
		}

        #region IControlCommand Members

        /// <summary>
        /// The IControlCommand client id is the id given to the constructor.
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
