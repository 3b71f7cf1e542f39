using System.Collections;
using System.Collections.Generic;
using System.Web;

namespace Welririx.UI.Web
{
	#region BusObjPageItem

	/// <summary>
	/// Object to store info for each BusinessObject page, eg. page_default.aspx
	/// </summary>
	[System.Serializable]
	public class BusObjPageItem : IComparer
	{
		#region Private Members

		/// <summary>
		/// Private member to store name of the object.
		/// </summary>
		private string m_PageName;

		/// <summary>
		/// private member to store location of the file to be called
		/// </summary>
		private string m_RootPath;

		/// <summary>
		/// private member to store page title
		/// </summary>
		private string m_PageTitle;

		/// <summary>
		/// private member to store page description
		/// </summary>
		private string m_PageDescription;

		private string[] m_sharedBy;

		/// <summary>
		/// Private member to store User Control Container Items.
		/// </summary>
		private UserContainerPageItemCollection m_UserContainers = new UserContainerPageItemCollection();
		private TabContainerPageItemCollection m_TabContainers = new TabContainerPageItemCollection();

		/// <summary>
		/// Private member to store Welririx Component Collection.
		/// </summary>
		private Dictionary<string, string> m_CompCollection = new Dictionary<string, string>();

		/// <summary>
		/// Private member that stores if the business object can be used for linking.
		/// </summary>
		private Dictionary<string, bool> _canLink = new Dictionary<string, bool>();


		#endregion

		#region Public Properties

		/// <summary>
		/// Get the collection of user container item.
		/// </summary>
		public UserContainerPageItemCollection UserContainerItems
		{
			get
			{
				return m_UserContainers;
			}
		}

		/// <summary>
		/// Get the collection of tab container item.
		/// </summary>
		public TabContainerPageItemCollection TabContainers
		{
			get
			{
				return m_TabContainers;
			}
		}

		/// <summary>
		/// Get or set the physical root path of the pages.
		/// </summary>
		public string RootPath
		{
			get
			{
				return m_RootPath;
			}
			set
			{
				m_RootPath = value;
			}
		}

		/// <summary>
		/// Get or set the name of the page.
		/// </summary>
		public string PageName
		{
			get
			{
				return m_PageName;
			}
			set
			{
				m_PageName = value;
			}
		}

		/// <summary>
		/// Get or set the array containing the Restricted User Groups for this Page/Object.
		/// </summary>
		public string[] SharedBy
		{
			get
			{
				return m_sharedBy;
			}
			set
			{
				m_sharedBy = value;
			}
		}

		/// <summary>
		/// get or set the title of the page.
		/// </summary>
		public string PageTitle
		{
			get
			{
				return m_PageTitle;
			}
			set
			{
				m_PageTitle = value;
			}
		}

		/// <summary>
		/// Get or set the description of the page.
		/// </summary>
		public string PageDescription
		{
			get
			{
				return m_PageDescription;
			}
			set
			{
				m_PageDescription = value;
			}
		}

		/// <summary>
		/// Get the dictionary containing the business objects displayed in the page
		/// </summary>
		public Dictionary<string, string> BusinessObjects
		{
			get
			{
				return m_CompCollection;
			}
		}
		
		/// <summary>
		/// A collection of strings/ids indicacting if that business object can be used when linking
		/// </summary>
		public Dictionary<string, bool> CanLink
        {
			get { return _canLink; }
		}
		

		#endregion

		#region Constructors

		/// <summary>
		/// Basic Constructor.
		/// </summary>
		public BusObjPageItem() { }

		/// <summary>
		/// Constructor to set the properties of the object.
		/// </summary>
		/// <param name="PageName">Name of the page.</param>
		public BusObjPageItem(string PageName) : this(PageName, null)
		{
		}

		/// <summary>
		/// Constructor to set the properties of the object.
		/// </summary>
		/// <param name="PageName">Name of the page.</param>
		/// <param name="Title">Title of the page.</param>
		/// <param name="Description">Description of the page.</param>
		/// <param name="RootPath">Root physical path.</param>
		public BusObjPageItem(string PageName, string Title, string Description, string RootPath) : this(PageName, RootPath)
		{
			PageTitle = Title;
			PageDescription = Description;
			// The chained constructor already stored RootPath, so this assignment repeats the same
			// value through the property.
			this.RootPath = RootPath;
		}

		/// <summary>
		/// Constructor to set the properties of the object.
		/// </summary>
		/// <param name="PageName">Name of the page.</param>
		/// <param name="Title">Title of the page.</param>
		/// <param name="Description">Description of the page.</param>
		public BusObjPageItem(string PageName, string Title, string Description) : this(PageName, Title, Description, null)
		{
		}

		/// <summary>
		/// Constructor to set the properties of the object.
		/// </summary>
		/// <param name="PageName">Name of the page.</param>
		/// <param name="RootPath">Root physical path.</param>
		public BusObjPageItem(string PageName, string RootPath)
		{
			m_PageName = PageName;
			m_RootPath = RootPath;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Add User Control Container Item to the internal collection.
		/// </summary>
		/// <param name="item">UserContainerItem to be added.</param>
		public void AddUccItem(UserContainerPageItem item)
		{
			m_UserContainers.Add(item);
		}

		/// <summary>
		/// The tab item is appended with no check for an existing pane and page pair, so duplicates
		/// are kept.
		/// </summary>
		public void AddTabPageItem(TabContainerPageItem item)
		{
			m_TabContainers.Add(item);
		}

		/// <summary>
		/// Add complete collection of user control container items to the internal collection.
		/// </summary>
		/// <param name="coll">Collection of USerContainerItems to be added.</param>
		public void SetUccItems(UserContainerPageItemCollection coll)
		{
			// This replaces the collection reference rather than copying it, so the caller and
			// this item share one list from here on.
			m_UserContainers = coll;
		}

		public void SetTabPageItems(TabContainerPageItemCollection coll)
		{
			// This replaces the collection reference, as SetUccItems does, so later changes to the
			// caller's collection show up here.
			m_TabContainers = coll;
		}

		#endregion

		#region IComparer Members

		/// <summary>
		/// Items are ordered by a case-insensitive display title. A page uses its title, or its
		/// name when the title is empty. A tab item uses its tab page name, or its user control
		/// name when that is empty. Any other object compares as an empty title.
		/// </summary>
		public int Compare(object a, object b)
		{
			string a_title = string.Empty;
			string b_title = string.Empty;

			BusObjPageItem itemA = a as BusObjPageItem;
			if (itemA != null)
			{
				a_title = itemA.PageName;

				if (itemA.PageTitle != null && itemA.PageTitle.Length > 0)
					a_title = itemA.PageTitle;
			}
			else
			{
				TabContainerPageItem tabItemA = a as TabContainerPageItem;
				if (tabItemA != null)
				{
					a_title = tabItemA.UserControlName;
				
					if (tabItemA.TabPageName != null && tabItemA.TabPageName.Length > 0)
						a_title = tabItemA.TabPageName;
				}
			}

			BusObjPageItem itemB = b as BusObjPageItem;
			if (itemB != null)
			{
				b_title = itemB.PageName;

				if (itemB.PageTitle != null && itemB.PageTitle.Length > 0)
					b_title = itemB.PageTitle;
			}
			else
			{
				TabContainerPageItem tabItemB = b as TabContainerPageItem;
				if (tabItemB != null)
				{
					b_title = tabItemB.UserControlName;
				
					if (tabItemB.TabPageName != null && tabItemB.TabPageName.Length > 0)
						b_title = tabItemB.TabPageName;
				}
			}


			// Both titles are uppercased so that the order ignores case. A null name reaching here
			// would throw.
			return string.Compare(a_title.ToUpper(), b_title.ToUpper());
		}

		#endregion
	}

	#endregion

	#region BusObjPageCollection

	/// <summary>
	/// Public collection container that stores collection of all pages (BusObjPageCollection) that are 
	/// to be called for each business object.
	/// </summary>
	[System.Serializable]
	public class BusObjPageCollection : ArrayList
	{
		#region Public Methods

		/// <summary>
		/// Public method to get the item by page name.
		/// </summary>
		/// <param name="pageName">Name of the page to find.</param>
		/// <returns></returns>
		public BusObjPageItem GetItemByPage(string pageName)
		{
			// Every element is cast to BusObjPageItem, so any other object in this ArrayList
			// throws InvalidCastException. The name comparison ignores case, and the first match
			// wins.
			foreach (object item in this)
			{
				BusObjPageItem tempItem = (BusObjPageItem)item;
				// A null PageName on a stored item, or a null pageName argument, throws here.
				if (tempItem.PageName.ToUpper() == pageName.ToUpper())
				{
					return tempItem;
				}
			}
			return null;
		}

		#endregion
	}

	#endregion

	#region UserContainerPageItem

	/// <summary>
	/// Object to store user control container items info.
	/// </summary>
	[System.Serializable]
	public class UserContainerPageItem
	{
		#region Private Members

		/// <summary>
		/// Private member to store User Control Container ID.
		/// </summary>
		private string m_UccName;

		/// <summary>
		/// Private member to store User Control Container name.
		/// </summary>
		private string m_UserControlName;

		/// <summary>
		/// Private member to store User Control Container path.
		/// </summary>
		private string m_UserControlPath;

		#endregion

		#region Public Properties

		/// <summary>
		/// Public member to store User Control Container ID.
		/// </summary>
		public string UccName
		{
			get
			{
				return m_UccName;
			}
			set
			{
				m_UccName = value;
			}
		}

		/// <summary>
		/// Public member to store User Control Container File name.
		/// </summary>
		public string UserControlName
		{
			get
			{
				return m_UserControlName;
			}
			set
			{
				m_UserControlName = value;
			}
		}

		/// <summary>
		/// Public member to store User Control Container path.
		/// </summary>
		public string UserControlPath
		{
			get
			{
				return m_UserControlPath;
			}
			set
			{
				m_UserControlPath = value;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor to set all property of the object.
		/// </summary>
		/// <param name="UserControlContainerID">Unique User Control Container ID where this </param>
		/// <param name="UserControlFile">Name of User Control File name</param>
		/// <param name="UserControlLoc">Path of User Control File name</param>
		public UserContainerPageItem(string UserControlContainerID, string UserControlFile, string UserControlLoc)
		{
			UccName = UserControlContainerID;
			UserControlName = UserControlFile;
			UserControlPath = UserControlLoc;
		}

		/// <summary>
		/// Constructor to set all property of the object.
		/// </summary>
		/// <param name="UserControlContainerID">Unique User Control Container ID where this </param>
		/// <param name="UserControlFile">Name of User Control File name</param>
		public UserContainerPageItem(string UserControlContainerID, string UserControlFile) : this(UserControlContainerID, UserControlFile, null)
		{

		}

		#endregion
	}


	
	#endregion

	#region UserContainerPageItemCollection
	
	/// <summary>
	/// Collection of User Control Container Items.
	/// </summary>
	[System.Serializable]
	public class UserContainerPageItemCollection : ArrayList
	{
		#region Public Methods

		/// <summary>
		/// Public method to get the UcItem by Unique User Control Container ID.
		/// </summary>
		/// <param name="UccId">Unique User Control Container ID to find.</param>
		/// <returns>UserContainerPageItem if found else null.</returns>
		public UserContainerPageItem GetItemByUccId(string UccId)
		{
			// The comparison ignores case, and the first matching container ID is returned. Every
			// element must be a UserContainerPageItem or the cast throws.
			foreach (object item in this)
			{
				UserContainerPageItem tempItem = (UserContainerPageItem)item;
				if (tempItem.UccName.ToUpper() == UccId.ToUpper())
				{
					return tempItem;
				}
			}
			return null;
		}

		#endregion
	}

	#endregion

	#region PageTabContainerPageItem

	/// <summary>
	/// Object to store Tab Container Page Items/info.
	/// </summary>
	[System.Serializable]
	public class TabContainerPageItem
	{
		#region Private Members

		/// <summary>
		/// Private member to store Tab Pane ID.
		/// </summary>
		private string m_TabPaneName;

		/// <summary>
		/// Private member to store Tab Page ID.
		/// </summary>
		private string m_TabPageName;

		/// <summary>
		/// Private member to store Tab Page Title.
		/// </summary>
		private string m_TabPageTitle;

		/// <summary>
		/// private member to store User Control Name.
		/// </summary>
		private string m_UserControlName;

		/// <summary>
		/// Private member to store User Control Path.
		/// </summary>
		private string m_UserControlPath;

		#endregion

		#region Public Properties

		/// <summary>
		/// Public member to store Tab Pane ID.
		/// </summary>
		public string TabPaneName
		{
			get
			{
				return m_TabPaneName;
			}
			set
			{
				m_TabPaneName = value;
			}
		}

		/// <summary>
		/// Public member to store Tab Page ID.
		/// </summary>
		public string TabPageName
		{
			get
			{
				return m_TabPageName;
			}
			set
			{
				m_TabPageName = value;
			}
		}

		/// <summary>
		/// Public methods to store Tab Page Title.
		/// </summary>
		public string TabPageTitle
		{
			get
			{
				return m_TabPageTitle;
			}
			set
			{
				m_TabPageTitle = value;
			}
		}

		/// <summary>
		/// Public member to store User Control Name.
		/// </summary>
		public string UserControlName
		{
			get
			{
				return m_UserControlName;
			}
			set
			{
				m_UserControlName = value;
			}
		}

		/// <summary>
		/// Public member to store User Control Path.
		/// </summary>
		public string UserControlPath
		{
			get
			{
				return m_UserControlPath;
			}
			set
			{
				m_UserControlPath = value;
			}
		}

		#endregion

		#region Constructors

		public TabContainerPageItem(string TabPaneID, string TabPageID, string TabPageDes, string UserControlFile, string UserControlLoc)
		{
			TabPaneName = TabPaneID;
			TabPageName = TabPageID;
			TabPageTitle = TabPageDes;
			UserControlName = UserControlFile;
			UserControlPath = UserControlLoc;
		}

		public TabContainerPageItem(string TabPaneID, string TabPageID, string TabPageDes, string UserControlFile) : this(TabPaneID, TabPageID, TabPageDes, UserControlFile, null)
		{

		}

		#endregion
	}

	#endregion

	#region TabContainerPageItemCollection

	/// <summary>
	/// Collection of TabPageItem.
	/// </summary>
	[System.Serializable]
	public class TabContainerPageItemCollection : ArrayList
	{
		#region Public Methods

		public TabContainerPageItem GetItemByTabPageId(string TabPaneID, string TabPageID)
		{
			foreach (object item in this)
			{
				TabContainerPageItem tempItem = (TabContainerPageItem)item;
				// Both the stored names and TabPaneID and TabPageID are uppercased, so the
				// comparison ignores case.
				if (tempItem.TabPaneName.ToUpper() == TabPaneID.ToUpper() && tempItem.TabPageName.ToUpper() == TabPageID.ToUpper())
				{
					return tempItem;
				}
			}
			return null;
		}

		public TabContainerPageItemCollection GetAllByTabPaneId(string TabPaneID)
		{
			TabContainerPageItemCollection tcpi = new TabContainerPageItemCollection();

			foreach (object item in this)
			{
				TabContainerPageItem tempItem = (TabContainerPageItem)item;
				// The pane ID is compared ignoring case. The result is a new
				// collection that holds references to the same items.
				if (tempItem.TabPaneName.ToUpper() == TabPaneID.ToUpper())
				{
					tcpi.Add(tempItem);
				}
			}
			return tcpi;
		}

		#endregion
	} 
	#endregion
}
