/*
 * Models one node of a web tree control and turns a node and its whole subtree into client-side
 * data, either as a JavaScript object literal (ToJs) or as JSON objects (GetJSONNode,
 * GetJSONContextMenu) that RenderAdd and RenderReplace wrap in script calls on the client tree.
 * Nodes own a child collection that sets each added child's parent link. View state for a node is
 * the node object itself: SaveViewState hands back this, and LoadViewState copies fields from that
 * object. Control builders map nested markup tags to node and menu command types.
 * TreeSelectionState holds selected, checked, unchecked and third-state ids plus action and cut
 * ids, and its converter packs these into a compact "tag:ids;" string and parses that string back.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Drawing.Design;
using System.Drawing;
using Welririx.Core.AccessControl;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Nested markup is parsed into properties rather than child controls (ParseChildren true,
	/// PersistChildren false), and TreeNodeWebBuilder picks the type for each nested tag.
	/// </summary>
	[ToolboxItem(false),ControlBuilderAttribute(typeof(TreeNodeWebBuilder)),
		Editor(typeof(TreeNodeWebEditor), typeof(UITypeEditor)),ParseChildren(true),PersistChildren(false)]
	public class TreeNodeWeb : WebControl
	{
        public const string ElementName = "TREENODEWEB";

        private bool m_HasCheckBox = false;
        /// <summary>
        /// Whether or not the node has a check box.
        /// </summary>
        [
        Category("Check Boxes"),
        Description("Whether or not the node has a check box."),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.Attribute),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
        ]
        public bool HasCheckBox
        {
            get { return m_HasCheckBox; }
            set { m_HasCheckBox = value; }
        }

        /// <summary>
        /// Defaults to NoChange. ToJs emits this value as its integer, while GetJSONNode emits the
        /// enum member name.
        /// </summary>
        private TreeCheckedState m_CheckedState = TreeCheckedState.NoChange;
        /// <summary>
        /// The initial checked state of this node
        /// </summary>
        [
        Category("Check Boxes"),
        Description("The initial checked state of this node"),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.Attribute),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
        ]
        public TreeCheckedState CheckedState
        {
            get
            {
                return m_CheckedState;
            }
            set
            {
                m_CheckedState = value;
            }
        }

        /// <summary>
        /// Each constructor creates this with the node as owner, so children added through it get
        /// this node as ParentNode. There is no setter; only LoadViewState replaces the collection.
        /// </summary>
        private TreeNodeWebCollection m_Children;
        /// <summary>
        /// The immediate children of this node.
        /// </summary>
        [
        Category("Tree Structure"),
        Description("The immediate children of this node."),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
        ]
        public TreeNodeWebCollection Children
        {
            get { return m_Children; }
        }

        private string m_IconUrl;
        /// <summary>
        /// The url of the icon to show in the node.
        /// </summary>
        [
        Category("Appearance"),
        Description("The url of the icon to show in the node."),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.Attribute),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
        ]
        public string IconUrl
        {
            get { return m_IconUrl; }
            set { m_IconUrl = value; }
        }


        /// <summary>
        /// Defaults to true. In ToJs a node with no children and this flag true omits childNodes,
        /// so the client can load children later. With the flag false it emits "childNodes:[]" to
        /// mark the node as a leaf.
        /// </summary>
        private bool m_MightHaveChildren = true;
        /// <summary>
        /// If true, indicates that this node uses server-side deferred child loading.
        /// </summary>
        [
        Category("Tree Structure"),
        Description("If true, indicates that this node uses server-side deferred child loading."),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.Attribute),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
        ]
        public bool MightHaveChildren
        {
            get { return m_MightHaveChildren; }
            set { m_MightHaveChildren = value; }
        }

        /// <summary>
        /// Created with the node. LoadViewState swaps in the source node's collection by reference.
        /// </summary>
        private MenuCommandCollection m_ContextMenu = new MenuCommandCollection();
        /// <summary>
        /// The context menu commands for this node.
        /// </summary>
        [
        Category("Context Menu"),
        Description("The context menu commands for this node."),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        ]
        public MenuCommandCollection ContextMenu
        {
            get { return m_ContextMenu; }
        }

        private string m_NodeId;
        /// <summary>
        /// The unique id of the node within the tree.
        /// </summary>
        [
        Description("The unique id of the node within the tree."),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.Attribute),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
        ]
        public string NodeId
        {
            get
            {
                return m_NodeId;
            }
            set
            {
                m_NodeId = value;
            }
        }

        /// <summary>
        /// Starts as an empty string, so ToJs and GetJSONNode write an empty title rather than null
        /// when no text is set.
        /// </summary>
        private string m_DisplayText = ""; 
        [
        Category("Appearance"),
        Description("The display text for this node."),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.Attribute),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
        ]
        public string DisplayText
        {
            get
            {
                return m_DisplayText;
            }
            set
            {
                m_DisplayText = value;
            }
        }
        public TreeNodeWeb()
        {
            // The id is "Node" followed by this object's hash code, for example "Node12345". Set
            // NodeId explicitly when the client must find the node by a known id.
            m_NodeId = "Node" + GetHashCode();
            m_Children = new TreeNodeWebCollection(this);
        }

        /// <summary>
        /// Both values are stored as given, with no checks for null or empty strings.
        /// </summary>
        public TreeNodeWeb(string nodeId, string displayText)
		{
            m_DisplayText = displayText;
            m_NodeId = nodeId;
            m_Children = new TreeNodeWebCollection(this);
        }


        /// <summary>
        /// Still honoured by ToJs, which writes "isSorted:true" when it is set. GetJSONNode ignores
        /// it.
        /// </summary>
        private bool m_IsSortedByText;
		[
		Category("Behavior"),
		Description("true if this node should always keep its children sorted by Display Name."),
		NotifyParentProperty(true),
		PersistenceMode(PersistenceMode.Attribute),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Obsolete("Use Tree.IsSorted property instead")
        ]
		public bool IsSortedByText
		{
			get { return m_IsSortedByText; }
			set { m_IsSortedByText = value; }
		}


		/// <summary>
		/// Defaults to true. ToJs passes this to every child as its expandParent argument, so each
		/// child of an initially expanded node carries "expandParent:true".
		/// </summary>
		private bool m_InitiallyExpanded = true;
		[
		Category("Behavior"),
		Description("Whether this node is shown initially in its expanded state.")
		]
		public bool IsInitiallyExpanded
		{
			get { return m_InitiallyExpanded; }
			set { m_InitiallyExpanded = value; }
		}


		/// <summary>
		/// Only forwarded to the client by ToJs as "allowCut:true". GetJSONNode does not include
		/// it.
		/// </summary>
		private bool m_AllowCut;
		[
		Category("User Cut-And-Paste"),
		Description("Whether this node allows a user graft operation to cut this node.")
		]
		public bool AllowUserCut
		{
			get { return m_AllowCut; }
			set { m_AllowCut = value; }
		}

		private bool m_AllowPaste;
		[
		Category("User Cut-And-Paste"),
		Description("Whether this node allows a user graft operation to paste a node here.")
		]
		public bool AllowUserPaste
		{
			get { return m_AllowPaste; }
			set { m_AllowPaste = value; }
		}


		/// <summary>
		/// Forwarded only by ToJs. GetJSONNode sends just the special-child flag, under the key
		/// "three".
		/// </summary>
		private bool m_IsThreeStateParent;
		[
		Category("Special Access Control Properties"),
		Description("Whether this node allows the user to set the check box into a \"partial\" state.")
		]
		public bool IsThreeStateParent
		{
			get { return m_IsThreeStateParent; }
			set { m_IsThreeStateParent = value; }
		}

		private bool m_IsThreeStateSpecialChild;
		[
		Category("Special Access Control Properties"),
		Description("Whether this node is a special hidden node under a three-state parent.")
		]
		public bool IsThreeStateSpecialChild
		{
			get { return m_IsThreeStateSpecialChild; }
			set { m_IsThreeStateSpecialChild = value; }
		}

		/// <summary>
		/// Changed only through SetParentInternal, which the collection calls on Add (owner) and
		/// Remove (null).
		/// </summary>
		private TreeNodeWeb m_oParentNode;
		[
		Browsable(false)
		]
		public TreeNodeWeb ParentNode
		{
			get
			{
				return m_oParentNode;
			}
		}
		internal void SetParentInternal(TreeNodeWeb oParent)
		{
			m_oParentNode = oParent;
		}

		/// <summary>
		/// Walks the subtree depth-first, so one call on a root gives every descendant's context
		/// menu the same cache.
		/// </summary>
		internal void UseMenuCommandCache(MenuCommandCache cache)
		{
			m_ContextMenu.UseMenuCommandCache(cache);
			foreach (TreeNodeWeb node in m_Children)
			{
				node.UseMenuCommandCache(cache);
			}
		}

		protected override void LoadViewState(object state)
		{
			// The state object is the node itself, because SaveViewState returns this. A null or
			// non-node state throws here. The children and the menu are taken by reference, not
			// copied; the children are moved into a collection of this node, which becomes their
			// parent.
			TreeNodeWeb oSource = state as TreeNodeWeb;
			// Only the fields listed here are carried over. ToolTip and other inherited WebControl
			// properties are not copied from the source node.
			m_CheckedState = oSource.m_CheckedState;
            TreeNodeWebCollection oChildren = oSource.m_Children;
            m_Children = new TreeNodeWebCollection(this);
            foreach (TreeNodeWeb oChild in oChildren)
                m_Children.Add(oChild);
			m_ContextMenu = oSource.m_ContextMenu;
			m_DisplayText = oSource.m_DisplayText;
			m_HasCheckBox = oSource.m_HasCheckBox;
			m_IconUrl = oSource.m_IconUrl;
			m_MightHaveChildren = oSource.m_MightHaveChildren;
			m_NodeId = oSource.m_NodeId;
			m_IsSortedByText = oSource.m_IsSortedByText;
			m_AllowPaste = oSource.m_AllowPaste;
			m_AllowCut = oSource.m_AllowCut;
			m_IsThreeStateParent = oSource.m_IsThreeStateParent;
			m_IsThreeStateSpecialChild = oSource.m_IsThreeStateSpecialChild;
			m_InitiallyExpanded = oSource.m_InitiallyExpanded;
        }

		protected override object SaveViewState()
		{
			// The node itself is the state object, which is why LoadViewState casts the state
			// straight back to TreeNodeWeb.
			return this;
		}

		/// <summary>
		/// Writes one script statement that finds the client tree by ControlId and replaces the
		/// node oldNodeId with this node's JSON, which includes its full subtree. The nested
		/// context menu array from GetJSONContextMenu is passed as the last argument.
		/// </summary>
		internal void RenderReplace(HtmlTextWriter writer, string ControlId, string oldNodeId, IAccessUser user)
		{
            JSONObject jnode = GetJSONNode();
            JSONArray jcontextmenu = GetJSONContextMenu(user);
            writer.Write(string.Format("cview.getControl(\"{0}\", \"ipsTree\").replaceChildNode(\"{1}\", {2}, {3});",
				  ControlId, oldNodeId, jnode, jcontextmenu));
        }

		internal string ToJs(IAccessUser user, bool expandParent)
		{
			StringBuilder retval = new StringBuilder();
			ToJs(retval, user, expandParent);
			return retval.ToString();
		}

		/// <summary>
		/// Builds an object literal by appending keys in a fixed order. It always writes nodeId and
		/// text, and adds each other key only when its value is set. For example, a childless node
		/// with MightHaveChildren true, no icon, check box, flags, menu or tooltip yields just
		/// "{nodeId:…,text:…}". Children recurse into the same builder, so one buffer holds the
		/// whole subtree.
		/// </summary>
		private void ToJs(StringBuilder retval, IAccessUser user, bool expandParent)
		{
                retval.Append("{");

			// Node ID
			retval.Append("nodeId:");
			retval.Append(JSUtils.Quote(m_NodeId)); 

			// Text of node
			retval.Append(",text:");
			retval.Append(JSUtils.Quote(m_DisplayText));

			// Children
			if (m_Children.Count > 0 || m_MightHaveChildren == false)
			{
				retval.Append(",childNodes:[");

				for (int i = 0; i < m_Children.Count; i++)
				{
					if (i != 0)
					{
						retval.Append(",");
					}

					// The child receives this node's IsInitiallyExpanded value, not the
					// expandParent value this call received.
					m_Children[i].ToJs(retval, user, m_InitiallyExpanded);
				}
				retval.Append("]");
			}

			// Icon
			if (m_IconUrl != null && m_IconUrl.Length > 0)
			{
				retval.Append(",imgUrl:");
				retval.Append(JSUtils.Quote(m_IconUrl));
			}

			// Checked State
			if (m_HasCheckBox)
			{
				retval.Append(",includeCheckBox:true");
				retval.Append(",checkState:");
				// The enum is written as its underlying integer, so the client has to use the same
				// numbering.
				retval.Append((int)m_CheckedState);
			}

			if (m_IsSortedByText)
			{
				retval.Append(",isSorted:true");
			}

			if (expandParent)
			{
				retval.Append(",expandParent:true");
			}

			if (m_AllowCut)
			{
				retval.Append(",allowCut:true");
			}

			if (m_AllowPaste)
			{
				retval.Append(",allowPaste:true");
			}

			if (m_IsThreeStateParent)
			{
				retval.Append(",isThreeStateParent:true");
			}

			if (m_IsThreeStateSpecialChild)
			{
				retval.Append(",isThreeStateSpecialChild:true");
			}

			// The menu is rendered through m_ContextMenu.ToJs with the given user.
			if (m_ContextMenu.Count > 0)
			{
				retval.Append(",contextMenu:");
				retval.Append(m_ContextMenu.ToJs(user));
			}

			// Tooltip/title
			if (this.ToolTip.Length > 0)
			{
				retval.Append(",tooltip:");
				retval.Append(JSUtils.Quote(this.ToolTip));
			}

			retval.Append("}");
		}

		/// <summary>
		/// Unlike RenderReplace, this passes the parent id wrapped in an object {id: parentNodeId},
		/// followed by the expand flag as a literal true or false, the node JSON and its context
		/// menu array.
		/// </summary>
		internal void RenderAdd(HtmlTextWriter writer, string ControlId, string parentNodeId, bool expandParent, IAccessUser user)
		{
            JSONObject jnode = GetJSONNode();
            JSONArray jcontextmenu = GetJSONContextMenu(user);
            JSONObject jnodeparam = new JSONObject();
            jnodeparam.Add("id", parentNodeId, true);
            writer.Write(string.Format("cview.getControl(\"{0}\", \"ipsTree\").addChildNode({1}, {2}, {3}, {4});",
                ControlId, jnodeparam, expandParent ? "true" : "false", jnode, jcontextmenu));
        }

        /// <summary>
        /// Builds the JSON shape used by RenderAdd and RenderReplace. A "data" object holds the
        /// title, an "attr" object with id and tooltip title, and an icon. Flag keys follow, plus a
        /// recursive "children" array when there are children. State is always an empty string, and
        /// CheckedState uses the enum name. Context menus, cut and paste flags, IsThreeStateParent
        /// and sorting are not included here; menus are sent separately.
        /// </summary>
        public JSONObject GetJSONNode()
        {
            JSONObject jnode = new JSONObject();
            // start data node
            JSONObject jnode_data = new JSONObject();
            jnode_data.Add("title", m_DisplayText, true);

            // start data attr node
            JSONObject jnode_data_attr = new JSONObject();
            jnode_data_attr.Add("id", m_NodeId, true);
            jnode_data_attr.Add("title", ToolTip, true);
            jnode_data.Add("attr", jnode_data_attr, true);
            // end attr

            // use icon
            if (!string.IsNullOrWhiteSpace(m_IconUrl))
            {
                jnode_data.Add("icon", m_IconUrl, true);
            }
            else
            {
                jnode_data.Add("icon", "none", true);
            }
            // end data node
            jnode.Add("data", jnode_data, true);

            jnode.Add("three", m_IsThreeStateSpecialChild, true);
            jnode.Add("state", "", true);
            jnode.Add("HasCheckbox", m_HasCheckBox, true);
            jnode.Add("InitiallyExpanded", m_InitiallyExpanded, true);
            jnode.Add("MightHaveChildren", m_MightHaveChildren, true);
            jnode.Add("CheckedState", m_CheckedState.ToString(), true);
            // The "children" key is omitted, not written as an empty array, when the node has no
            // children.
            if (Children.Count > 0)
            {
                JSONArray jarray = new JSONArray();
                foreach (TreeNodeWeb child in Children)
                {
                    JSONObject jchild = child.GetJSONNode();
                    jarray.Add(jchild);
                }

                jnode.Add("children", jarray, true);
            }

            return jnode;
        }

        /// <summary>
        /// Returns each immediate child's full JSON, subtrees included, or an empty array when
        /// there are no children.
        /// </summary>
        public JSONArray GetJSONChildren(bool HasCheckboxes, bool ShowExpandButtons)
        {
            JSONArray jchildren = new JSONArray();
            
            if (Children.Count > 0)
            {
                foreach (TreeNodeWeb child in Children)
                    jchildren.Add(child.GetJSONNode());
            }

            return jchildren;
        }

        /// <summary>
        /// Produces a nested array that mirrors the tree. The first entry is {nodeId, menu} for
        /// this node, added only if it has menu commands. Then there is one {children: […]} entry
        /// per child, built recursively and present even when empty. Example: a root with a menu
        /// and one menuless leaf child gives [{nodeId, menu}, {children: []}].
        /// </summary>
        public JSONArray GetJSONContextMenu(IAccessUser user)
        {
            JSONArray jcontextmenu = new JSONArray();
            JSONObject jnode = new JSONObject();
            if (m_ContextMenu.Count > 0)
            {
                jnode = new JSONObject();
                jnode.Add("nodeId", NodeId, true);
                jnode.Add("menu", m_ContextMenu.ToJs(user), true);
                jcontextmenu.Add(jnode);
            }

            foreach (TreeNodeWeb child in Children)
            {
                jnode = new JSONObject();
                jnode.Add("children", child.GetJSONContextMenu(user), true);
                jcontextmenu.Add(jnode);
            }

            return jcontextmenu;
        }
	}


	/// <summary>
	/// Represents a child collection of TreeNodeWeb 
	/// </summary>
	public class TreeNodeWebCollection : CollectionBase
	{
        /// <summary>
        /// Becomes the ParentNode of every node added through Add.
        /// </summary>
        private readonly TreeNodeWeb m_oOwner;

		private bool m_Track;
		public TreeNodeWebCollection(TreeNodeWeb oOwner)
		{
			m_oOwner = oOwner;
		}

		/// <summary>
		/// The node goes to the end of the list and its parent link is set afterwards. A node still
		/// held by another collection stays there, and only its ParentNode is overwritten.
		/// </summary>
		public void Add(TreeNodeWeb node)
		{
			List.Add(node);
			node.SetParentInternal(m_oOwner);
		}
		/// <summary>
		/// Clears the parent link even when the node was not in this list.
		/// </summary>
		public void Remove(TreeNodeWeb node)
		{
			List.Remove(node);
			node.SetParentInternal(null);
		}

		public new TreeNodeWeb this[int i]
		{
			get
			{
				// Read-only access by position. An index out of range throws from the inner list.
				return List[i] as TreeNodeWeb;
			}
		}

		public bool IsTrackingViewState
		{
			get
			{
				return m_Track;
			}
		}

		public void TrackViewState()
		{
			m_Track = true;
		}

		/// <summary>
		/// Replaces the contents with the items of the saved list. Unlike Add, this does not set
		/// parent links. A null state, or an item that is not a TreeNodeWeb, throws.
		/// </summary>
		public void LoadViewState(object state)
		{
			List.Clear();
			IList itemsSrc = (IList)state;
			foreach (TreeNodeWeb item in itemsSrc)
			{
				List.Add(item);
			}
		}

		public object SaveViewState()
		{
			// Returns the inner list itself, so later changes to the collection also appear in the
			// saved object.
			return List;
		}

		public void CopyTo(Array array, int index)
		{
			List.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get
			{
				return List.SyncRoot;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return List.IsSynchronized;
			}
		}


		public bool Contains(TreeNodeWeb oChildNode)
		{
			return List.Contains(oChildNode);
		}

	}

   
    /// <summary>
	/// Accepts abstraction of web server controls to create a Tree designer control.
	/// </summary> 
	public class TreeDesigner : System.Web.UI.Design.ControlDesigner
	{

		/// <summary>
		/// Draws a bordered box sized and positioned from the Tree's Width, Height and
		/// LEFT/TOP/POSITION styles. Inside it shows the type name, client id and root node text.
		/// The designed component has to be a Tree with a RootNode.
		/// </summary>
		public override string GetDesignTimeHtml() 
		{
			Tree _tm = this.Component as Tree;
			return string.Format("<div style='border:solid black 1px;width:{0};height:{1};left:{2};top:{3};position:{4};'>{5}</div>",
				_tm.Width,_tm.Height,_tm.Style["LEFT"],_tm.Style["TOP"],_tm.Style["POSITION"],
				_tm.GetType().Name+"<BR/>ID="+_tm.ClientID+"<BR/>Root Text="+_tm.RootNode.DisplayText);
		}
	}


    /// <summary>
    /// Maps nested tags by suffix, so any prefix works: a tag ending in "MenuCommand" becomes
    /// MenuCommand and one ending in "TreeNodeWeb" becomes TreeNodeWeb. Any other tag gets null.
    /// </summary>
    public class TreeControlBuilder : ControlBuilder
	{
		public override Type GetChildControlType(string tagName, IDictionary attributes)
		{
			if (tagName.EndsWith("MenuCommand"))
			{
				return typeof(MenuCommand);
			}
			else if (tagName.EndsWith("TreeNodeWeb"))
			{
				return typeof(TreeNodeWeb);
			}
			return null;
		}

		/// <summary>
		/// The body is empty, so all literal text between tags is dropped, not just whitespace.
		/// </summary>
		public override void AppendLiteralString(string s)
		{
			// Ignore whitespace
		}
	}


    /// <summary>
    /// Uses the same suffix rules as TreeControlBuilder, so nodes can hold further nodes and menu
    /// commands at any depth.
    /// </summary>
    public class TreeNodeWebBuilder : ControlBuilder
	{
		public override Type GetChildControlType(string tagName, IDictionary attributes)
		{
			if (tagName.EndsWith("MenuCommand"))
			{
				return typeof(MenuCommand);
			}
			else if (tagName.EndsWith("TreeNodeWeb"))
			{
				return typeof(TreeNodeWeb);
			}
			return null;
		}

		public override void AppendLiteralString(string s)
		{
			// Ignore whitespace
		}
	}

    /// <summary>
    /// UI Editor class to handle all kinds of IServiceProvider calls
    /// </summary>
    public class TreeNodeWebEditor : UITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// The base editor gives the value back as it is.
			return base.EditValue (context, provider, value);
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Tells the designer to open this editor as a drop-down.
			return UITypeEditorEditStyle.DropDown;
		}
	}


	/// <summary>
	/// Converted to and from its compact string form by TreeSelectionStateConverter.
	/// </summary>
	[TypeConverter(typeof(TreeSelectionStateConverter))]
	public class TreeSelectionState
	{
		public TreeSelectionState()
		{
			m_SelectedNodeIds = new StringCollection();
			m_CheckedNodeIds = new StringCollection();
			m_UncheckedNodeIds = new StringCollection();
			m_UserThirdStateNodeIds = new StringCollection();
		}

		private StringCollection m_SelectedNodeIds;
		private StringCollection m_CheckedNodeIds;
		private StringCollection m_UncheckedNodeIds;
		private StringCollection m_UserThirdStateNodeIds;
		/// <summary>
		/// Shared by ActionNodeId and PasteNodeId, so setting either one changes both.
		/// </summary>
		private string m_ActionNodeId;
		/// <summary>
		/// Has no slot in the converter's output, so a round trip through the string form leaves it
		/// null.
		/// </summary>
		private string m_CutNodeId;

		public StringCollection UncheckedNodeIds
		{
			get
			{
				return m_UncheckedNodeIds;
			}
		}
		public StringCollection SelectedNodeIds
		{
			get
			{
				return m_SelectedNodeIds;
			}
		}
		public StringCollection CheckedNodeIds
		{
			get
			{
				return m_CheckedNodeIds;
			}
		}
		public StringCollection UserThirdStateNodeIds
		{
			get
			{
				return m_UserThirdStateNodeIds;
			}
		}
		public string ActionNodeId
		{
			get
			{
				return m_ActionNodeId;
			}
			set
			{
				m_ActionNodeId = value;
			}
		}
		public string CutNodeId
		{
			get
			{
				return m_CutNodeId;
			}
			set
			{
				m_CutNodeId = value;
			}
		}

		public string PasteNodeId
		{
			get
			{
				return m_ActionNodeId;
			}
			set
			{
				m_ActionNodeId = value;
			}
		}
	}


	public class TreeSelectionStateConverter : TypeConverter
	{

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// True for string and for types that string can be assigned to, such as object.
			return sourceType.IsAssignableFrom(typeof(string));
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return typeof(string).IsAssignableFrom(destinationType);
		}

		private static string Decode(string s)
		{
			// Trims '@' from both ends, then reverses the escapes, turning "_u" back into "_"
			// last. Example: "@a_ub_cc@" trims to "a_ub_cc", "_c" becomes ":" to give "a_ub:c",
			// and then "_u" becomes "_" to give "a_b:c".
			return s.Trim(new char[] { '@' } ).Replace("_c", ":").Replace("_s", ";").Replace("_a", "@").Replace("_o", ",").Replace("_u", "_");
		}
		private static string Encode(string s)
		{
			// Escapes "_" first, so the underscores added by the later escapes are not escaped
			// again. The result is wrapped in '@', so "a_b:c" becomes "@a_ub_cc@".
			return '@' + s.Replace("_", "_u").Replace(",", "_o").Replace("@", "_a").Replace(";", "_s").Replace(":", "_c") + '@';
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
		{
			if (value.GetType().IsAssignableFrom(typeof(string)))
			{
				string compact = value as string;
				TreeSelectionState oValue = new TreeSelectionState();

				string[] elements = compact.Split( new char[] { ';' } );

				foreach (string element in elements)
				{
					if (element == string.Empty)
						continue;

					string[] tag_and_ids = element.Split( new char[] { ':' } );
					string[] ids = tag_and_ids[1].Split(new char[] { ',' } );

					switch (tag_and_ids[0].ToLower())
					{
						case "act":
							// Only the first id is used. "act:" with nothing after it sets
							// ActionNodeId to an empty string, not null.
							oValue.ActionNodeId = Decode(ids[0]);
							break;
						case "cut":
							oValue.CutNodeId = Decode(ids[0]);
							break;
						case "sel":
							foreach( string id in ids )
							{
								// Empty ids, such as those from "sel:" or a trailing comma, are
								// skipped.
								if (id.Length > 0)
								{
									oValue.SelectedNodeIds.Add(Decode(id));
								}
							}
							break;
						case "chk":
							foreach( string id in ids )
							{
								if (id.Length > 0)
								{
									oValue.CheckedNodeIds.Add(Decode(id));
								}
							}
							break;
						case "unc":
							foreach( string id in ids )
							{
								if (id.Length > 0)
								{
									oValue.UncheckedNodeIds.Add(Decode(id));
								}
							}
							break;
						case "3rd":
							foreach( string id in ids )
							{
								if (id.Length > 0)
								{
									oValue.UserThirdStateNodeIds.Add(Decode(id));
								}
							}
							break;
						default:
							break;
					}
				}
				return oValue;
			}
			throw new NotSupportedException();
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			TreeSelectionState oValue = value as TreeSelectionState;

			if (typeof(string).IsAssignableFrom(destinationType))
			{
				StringBuilder ret = new StringBuilder();

				ret.Append("sel:");
				for (int i = 0; i < oValue.SelectedNodeIds.Count; i++)
				{
					string id = oValue.SelectedNodeIds[i];
					if (i != 0)
					{
						ret.Append(",");
					}
					ret.Append(Encode(id));
				}
				ret.Append(";");

				ret.Append("unc:");
				for (int i = 0; i < oValue.UncheckedNodeIds.Count; i++)
				{
					string id = oValue.UncheckedNodeIds[i];
					if (i != 0)
					{
						ret.Append(",");
					}
					ret.Append(Encode(id));
				}
				ret.Append(";");

				ret.Append("chk:");
				for (int i = 0; i < oValue.CheckedNodeIds.Count; i++)
				{
					string id = oValue.CheckedNodeIds[i];
					if (i != 0)
					{
						ret.Append(",");
					}
					ret.Append(Encode(id));
				}
				ret.Append(";");

				ret.Append("3rd:");
				for (int i = 0; i < oValue.UserThirdStateNodeIds.Count; i++)
				{
					string id = oValue.UserThirdStateNodeIds[i];
					if (i != 0)
					{
						ret.Append(",");
					}
					ret.Append(Encode(id));
				}
				ret.Append(";");

				ret.Append("act:");
				if (oValue.ActionNodeId != null)
				{
					ret.Append(Encode(oValue.ActionNodeId));
				}

				return ret.ToString();
			}
			throw new NotSupportedException();
		}

	}
}
