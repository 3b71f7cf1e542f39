using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Design;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Represents a collapsed/expanded branch structure on a page.
	/// </summary>
	[ToolboxData("<{0}:Tree runat=server></{0}:Tree>")
	, ControlBuilder(typeof(Welririx.UI.Web.Controls.TreeControlBuilder))
	,PersistChildren(false),ParseChildren(true)
	, Designer(typeof(TreeDesigner))]
	public class Tree : System.Web.UI.WebControls.Panel, IContainerControl
	{
		/// <summary>The xml element we support.</summary>
		public const string ElementName = "TREE";

		#region 4.x properties

		/// <summary>
		/// Whether to show the root node.
		/// </summary>
		[Category("Appearance"),DefaultValue(true),
		Description("Whether or not to show the root node.")]
		public bool ShowRootNode
		{
			get{return m_ShowRootNode;}
			set{m_ShowRootNode=value;}
		}

		/// <summary>
		/// Whether or not to show the expander buttons
		/// </summary>
		[Category("Appearance"),DefaultValue(true),
		Description("Whether or not to show the expander buttons")]
		public bool ShowExpandButtons 
		{
			get{return m_ShowExpandButtons;}
			set{m_ShowExpandButtons=value;}
		}

		/// <summary>
		/// Whether to show the one pixel border on this control
		/// </summary>
		[Category("Appearance"),
		Description("Whether to show the one pixel border on this control")]
		public bool ShowBorder
		{
			get{return m_ShowBorder;}
			set{m_ShowBorder=value;}
		}

		/// <summary>
		/// Whether or not to show default icons
		/// </summary>
		[Category("Appearance"),DefaultValue(true),
		Description("Whether or not to show default icons")]
		public bool ShowDefaultIcons 
		{
			get{return m_ShowDefaultIcons;}
			set{m_ShowDefaultIcons=value;}
		}
		
		/// <summary>
		/// Whether or not to show lines under the tree view
		/// </summary>
		[Category("Appearance"),DefaultValue(true),
		Description("Whether or not to show the lines describing the structure")]
		public bool ShowLines
		{
			get{return m_ShowLines;}
			set{m_ShowLines=value;}
		}

		/// <summary>
		/// Whether this control expands to use the remainder of the horizontal space.
		/// </summary>
		[Category("Appearance"),DefaultValue(false),
		Description("Whether this control expands to use the remainder of the horizontal space.")]
		public bool FollowsRightEdge
		{
			get{return m_FollowsRightEdge;}
			set{m_FollowsRightEdge=value;}
		}

		/// <summary>
		/// Whether this control expands to use the remainder of the vertical space.
		/// </summary>
		[Category("Appearance"),DefaultValue(false),
		Description("Whether this control expands to use the remainder of the vertical space.")]
		public bool FollowsBottomEdge
		{
			get{return m_FollowsBottomEdge;}
			set{m_FollowsBottomEdge=value;}
		}


		/// <summary>
		/// Controls rendered inside this control
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[Browsable( false )]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), 
		NotifyParentProperty(true)]
		[System.Obsolete("Use RootNode.Children property instead")]
		public TreeNodeWebCollection Children
		{
			// Delegates to the root node, so this and RootNode.Children are the same collection.
			get{return m_RootNode.Children;}
		}

		/// <summary>
		/// The applet method to call when a node of the tree is clicked.
		/// </summary>
		/// <remarks>
		/// Hosting User Control must define this public method
		/// </remarks>
		[Category("Welririx Rules")
		,Description("The applet method to call when a node of the tree is clicked.")]
		public string OnClickRuleId
		{
			get{return m_OnClickRuleId;}
			set{m_OnClickRuleId=value;}
		}

		/// <summary>
		/// The applet method to call when a node of the tree is selected.
		/// </summary>
		/// <remarks>
		/// Hosting User Control must define this public method
		/// </remarks>
		[Category("Welririx Rules")
		,Description("The applet method to call when a node of the tree is selected.")]
		public string OnSelectRuleId
		{
			get{return m_OnSelectRuleId;}
			set{m_OnSelectRuleId=value;}
		}

		/// <summary>
		/// The applet method to call when a node of the tree is double-clicked.
		/// </summary>
		/// <remarks>
		/// Hosting User Control must define this public method
		/// </remarks>
		[Category("Welririx Rules")
		,Description("The applet method to call when a node of the tree is double-clicked.")]
		public string OnDoubleClickRuleId
		{
			get{return m_OnDoubleClickRuleId;}
			set{m_OnDoubleClickRuleId=value;}
		}

		/// <summary>
		/// The applet method to call when a tree node needs its child nodes supplied.
		/// </summary>
		/// <remarks>
		/// Hosting User Control must define this public method
		/// </remarks>
		[Category("Welririx Rules")
		,Description("The applet method to call when a tree node needs its child nodes supplied.")]
		public string OnNeedsChildrenRuleId
		{
			get{return m_OnNeedsChildrenRuleId;}
			set{m_OnNeedsChildrenRuleId=value;}
		}

		/// <summary>
		/// The server rule to run when a user graft operation is requested.
		/// </summary>
		[Category("Welririx Rules")
		,Description("The server rule to run when a user graft operation is requested.")]
		public string OnUserCutAndPasteRuleId
		{
			get{return m_OnUserCutAndPasteRuleId;}
			set{m_OnUserCutAndPasteRuleId=value;}
		}

		/// <summary>
		/// The context menu to display when right-clicking a node.
		/// </summary>
		[Browsable( false )]
		[Description("The commands in the context menu of the root node.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), 
		PersistenceMode(PersistenceMode.InnerProperty), NotifyParentProperty(true)]
		[System.Obsolete("Use RootNode.ContextMenu property instead")]
		public MenuCommandCollection ContextMenu
		{
			// Delegates to the root node's menu, the same one sent as contextItems at render.
			get{return m_RootNode.ContextMenu;}
		}

		/// <summary>
		/// True to allow multiple nodes of the tree to be selected. False if 
		/// only one node may be selected.
		/// </summary>
		[DefaultValue(false),Category("Behavior"),
		Description("True to allow multiple nodes of the tree to be selected. False if only one node may be selected.")]
		public bool IsMultiSelect
		{
			get{return m_IsMultiSelect;}
			set{m_IsMultiSelect=value;}
		}

		/// <summary>
		/// True if Checking a check box in a node should "cascade" the checks 
		/// to all available descendants of the node.  False to disable this 
		/// behavior.
		/// </summary>
		[DefaultValue(true),Category("Behavior"),
		Description("True if Checking a check box in a node should \"cascade\" the checks to all available descendants of the node.  False to disable this behavior.")]
		public bool CascadeChecks
		{
			get{return m_CascadeChecks;}
			set{m_CascadeChecks=value;}
		}
	
		/// <summary>
		/// The display text for the root node.
		/// </summary>
		[PersistenceMode(PersistenceMode.Attribute),NotifyParentProperty(true)
		, DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
		,Description("The display text for the root node."),Browsable( false )]
		[System.Obsolete("Use RootNode.DisplayText property instead")]
		public string Text
		{
			// Reads and writes the root node's text directly; the tree keeps no separate copy.
			get{return m_RootNode.DisplayText;}
			set{m_RootNode.DisplayText=value;}
		}

		/// <summary>
		/// The url of the icon to show in the root node.
		/// </summary>
		[Description("The url of the icon to show in the root node.")
		, Browsable(false)]
		[System.Obsolete("Use RootNode.IconUrl property instead")]
		public string RootIconUrl
		{
			get{return m_RootNode.IconUrl;}
			set{m_RootNode.IconUrl=value;}
		}

		/// <summary>
		/// The root node of this tree 
		/// </summary>
		/// <remarks>
		/// The root node may be drawn or hidden with the ShowRootNode flag.
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
		NotifyParentProperty(true), 
		PersistenceMode(PersistenceMode.InnerProperty), 
		Description("The root node of this tree"), 
		Category("Tree Structure")]
		public TreeNodeWeb RootNode
		{
			// There is no setter. The root node lives as long as the control, so the shortcut
			// properties above always act on this instance.
			get{ return m_RootNode;}
		}
		#endregion

		/// <summary>
		/// Created with the control so RootNode and the delegating properties never see null.
		/// </summary>
		private TreeNodeWeb m_RootNode = new TreeNodeWeb();

		/// <summary>
		/// These three start true, as do m_CascadeChecks and m_ShowDefaultIcons. The other fields
		/// below start false unless set in markup or code.
		/// </summary>
		private bool m_ShowLines = true;
		private bool m_ShowRootNode = true;
		private bool m_ShowExpandButtons = true;
		private string m_OnSelectRuleId;
		private string m_OnDoubleClickRuleId;
		private string m_OnClickRuleId;
		private string m_OnNeedsChildrenRuleId;
		private string m_OnUserCutAndPasteRuleId;
		private bool m_CascadeChecks = true;
		private bool m_IsMultiSelect;
		private bool m_ShowBorder;
		private bool m_ShowDefaultIcons = true;
		private bool m_FollowsRightEdge;
		private bool m_FollowsBottomEdge;
		private bool m_DebugMode;
		private bool m_HasCheckboxes;
		private bool m_IsSorted;

		/// <summary>
		/// Whether this tree should be rendered in Debug Mode
		/// </summary>
		[Category("Debug Mode"), Description("Whether this tree should be rendered in Debug Mode")] 
		public bool DebugMode
		{
			get{return m_DebugMode;}
			set{m_DebugMode=value;}
		}

		/// <summary>
		/// Whether the grid nodes have checkboxes
		/// </summary>
		[Category("Behavior"), Description("Whether the grid nodes have checkboxes")]
		public bool HasCheckboxes
		{
			get{return m_HasCheckboxes;}
			set{m_HasCheckboxes=value;}
		}

		/// <summary>
		/// Whether the grid nodes are sorted alphabetically
		/// </summary>
		[Category("Behavior"), Description("Whether the grid nodes are sorted alphabetically")]
		public bool IsSorted
		{
			get{return m_IsSorted;}
			set{m_IsSorted=value;}
		}

		/// <summary>
		/// c'tor for the Tree class
		/// </summary>
		public Tree() : base()
		{
		}

		/// <summary>
		/// OnPreRender override
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// Adds nothing of its own; the whole client payload is built in Render.
			base.OnPreRender(e);
		}
		/// <summary>
		/// Render override
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			ControlBag bag = new ControlBag("ipsTree");
			// The hosting Page must implement IWelririxPage. This cast, and the ones for ImagePath,
			// CurrentUser and Commands, throw otherwise.
			bag.Add( "vid", ((IWelririxPage)Page).ViewId, true, "" );
			bag.Add( "id", ClientID, true, "" );
			Unit width = Width;
			// The Width property wins over an inline WIDTH style. Either is sent as min-WIDTH, a
			// minimum size for the client, and nothing is sent when both are empty.
			if (!width.IsEmpty)
			{
				bag.Add( "min-WIDTH", this.Width.ToString(),true, "" );
			}
			else if (!string.IsNullOrEmpty(this.Style["WIDTH"]))
			{
				bag.Add("min-WIDTH", Style["WIDTH"].ToString(),true, "");
			}

            Unit height = Height;
			// Same precedence as width: Height property first, then inline HEIGHT style, otherwise
			// no min-HEIGHT entry.
			if (!height.IsEmpty)
			{
				bag.Add( "min-HEIGHT", this.Height.ToString(),true, "" );
			}
			else if (!string.IsNullOrEmpty(this.Style["HEIGHT"]))
			{
				bag.Add("min-HEIGHT", Style["HEIGHT"].ToString(),true, "");
			}

			// Missing TOP or LEFT default to "0" before AddPixels, so the client always receives
			// both offsets.
			bag.Add( "top", ServerControlUtils.AddPixels(Style["TOP"] != null ? Style["TOP"] : "0"),true, "" );
			bag.Add( "left", ServerControlUtils.AddPixels(Style["LEFT"] != null ? Style["LEFT"] : "0"),true, "");
			// Z-INDEX and position are passed as they stand, even when the style has no such
			// entry.
			bag.Add( "Z-INDEX",Style["Z-INDEX"],true, "" );
			bag.Add( "position",Style["POSITION"],true, "" );
			bag.Add( "isTree","true",true, "" );
			// Names the server type the client associates with this tree's selection state. It
			// must keep matching that type's full name if the type is moved or renamed.
			bag.Add( "dataType","Welririx.UI.Web.Controls.TreeSelectionState",true, "" );
		
			bag.Add( "ShowLines", m_ShowLines, true, "" );
			bag.Add( "ShowDefaultIcons", m_ShowDefaultIcons, true, "" );
			bag.Add( "ShowRootNode", m_ShowRootNode, true, "" );
			bag.Add( "ShowExpandButtons", m_ShowExpandButtons, true, "" );
			bag.Add( "DebugMode", m_DebugMode, true, "" );
			// The client keys FollowRightEdge and FollowBottomEdge differ from the property names;
			// renaming either side breaks the link.
			bag.Add( "FollowRightEdge", FollowsRightEdge, true, "" );
			bag.Add( "FollowBottomEdge", FollowsBottomEdge, true, "" );
			bag.Add( "ImagePath", ((IWelririxPage)Page).ImagePath, true, "" );
			bag.Add( "ShowBorder", ShowBorder, true, "" );
			bag.Add( "CascadeChecks", m_CascadeChecks, true, "" );
			bag.Add( "IsMultiSelect", m_IsMultiSelect, true, "" );
			bag.Add( "IsSorted", m_IsSorted, true, "" );
			bag.Add( "HasCheckboxes", m_HasCheckboxes, true, "" );
			
			// Rule ids that are null or empty are left out, so the client sees only the hooks that
			// were configured.
			bag.AddNotEmpty( "OnClickRuleId", m_OnClickRuleId, true, "" );
			bag.AddNotEmpty( "OnNeedsChildrenRuleId", m_OnNeedsChildrenRuleId, true, "" );
			bag.AddNotEmpty( "OnDoubleClickRuleId", m_OnDoubleClickRuleId, true, "" );
			bag.AddNotEmpty( "OnSelectRuleId", m_OnSelectRuleId, true, "" );
			bag.AddNotEmpty( "OnUserCutAndPasteRuleId", m_OnUserCutAndPasteRuleId, true, "" );

			// The root id is forced to "Root" on every render, overwriting any id set in markup or
			// code.
			m_RootNode.NodeId = "Root";
			// A hidden root is forced expanded, since otherwise its children would sit under a
			// collapsed node the user cannot open.
			if (!m_ShowRootNode)
			{
				m_RootNode.IsInitiallyExpanded=true;
			}
			JSONObject rootNode = new JSONObject();
			JSONArray rootArray = new JSONArray();
			// The client expects data as an array, here holding the single root node with its
			// descendants.
			rootArray.Add(m_RootNode.GetJSONNode());
			rootNode.Add("data", rootArray, true,"");
			bag.Add("json_data", rootNode, true,"");
			// The context menu is taken from the root node and built for the page's current user.
			bag.Add("contextItems", m_RootNode.GetJSONContextMenu(((IWelririxPage)Page).CurrentUser), true,"");
			
			
			// The outer div is the scrollable area. The inner div carries ClientID and is the
			// element the client fills with the tree.
			output.AddAttribute(HtmlTextWriterAttribute.Class,"inforScrollableArea");
			output.RenderBeginTag(HtmlTextWriterTag.Div);
			output.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			output.RenderBeginTag(HtmlTextWriterTag.Div);
			output.RenderEndTag();
			output.RenderEndTag();
			((IWelririxPage)Page).Commands.Add(bag);

		}

		/// <summary>
		/// Added to prevent use of these properties
		/// </summary>
		#region Obsolete properties
		[System.Obsolete("This Property is not available for this control",false), 
		Browsable(false), Bindable(false)]
		public override System.Drawing.Color BackColor
		{
			get{return base.BackColor;}
			set{base.BackColor=value;}
		}

        [Bindable(false), System.Obsolete("This Property is not available for this control",false),
		Browsable(false)]
		public override string BackImageUrl
		{
			get{return base.BackImageUrl;}
			set{base.BackImageUrl=value;}
		}

		[Bindable(false), System.Obsolete("This Property is not available for this control",false),
		Browsable(false)]
		public override System.Drawing.Color BorderColor
		{
			get{return base.BorderColor;}
			set{base.BorderColor=value;}
		}

		[Bindable(false), System.Obsolete("This Property is not available for this control",false),
		Browsable(false)]
		public override System.Web.UI.WebControls.BorderStyle BorderStyle
		{
			get{return base.BorderStyle;}
			set{base.BorderStyle=value;}
		}

		[Bindable(false), System.Obsolete("This Property is not available for this control",false),
		Browsable(false)]
		public override System.Web.UI.WebControls.Unit BorderWidth
		{
			get{return base.BorderWidth;}
			set{base.BorderWidth=value;}
		}

		[Bindable(false), System.Obsolete("This Property is not available for this control",false),
		Browsable(false)]
		public override string CssClass
		{
			get{return base.CssClass;}
			set{base.CssClass=value;}
		}

		[Bindable(false), System.Obsolete("This Property is not available for this control",false),
		Browsable(false)]
		public override System.Web.UI.WebControls.FontInfo Font
		{
			get{return base.Font;}
		}

		[Bindable(false), System.Obsolete("This Property is not available for this control",false),
		Browsable(false)]
		public override System.Drawing.Color ForeColor
		{
			get{return base.ForeColor;}
			set{base.ForeColor=value;}
		}

		[Bindable(false), System.Obsolete("This Property is not available for this control",false),
		Browsable(false)]
		public override string AccessKey
		{
			get{return base.AccessKey;}
			set{base.AccessKey=value;}
		}

		[Bindable(false), System.Obsolete("This Property is not available for this control",false),
		Browsable(false)]
		public override bool EnableViewState
		{
			get{return base.EnableViewState;}
			set{base.EnableViewState=value;}
		}

		[Bindable(false), System.Obsolete("This Property is not available for this control",false),
		Browsable(false)]
		public override System.Web.UI.WebControls.HorizontalAlign HorizontalAlign
		{
			get{return base.HorizontalAlign;}
			set{base.HorizontalAlign=value;}
		}

		[Bindable(false), System.Obsolete("This Property is not available for this control",false),
		Browsable(false)]
		public override bool Wrap
		{
			get{return base.Wrap;}
			set{base.Wrap=value;}
		}

		[Bindable(false), System.Obsolete("This Property is not available for this control",false),
		Browsable(false)]
		public override bool Enabled
		{
			get{return base.Enabled;}
			set{base.Enabled=value;}
		}

		[Bindable(false), System.Obsolete("This Property is not available for this control",false),
		Browsable(false)]
		public override string ToolTip
		{
			get{return base.ToolTip;}
			set{base.ToolTip=value;}
		}
		#endregion	
	}
}
