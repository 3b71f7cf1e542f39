/*
 * Decision model tree control whose tree is not rendered on the server; its whole configuration is
 * handed to client code instead. OnPreRender creates a ScriptManager once, registers the script
 * and stylesheet it needs, and runs the manager's prerender step. Render then writes an empty div
 * around a RootChildren element and queues an "ipsDecisionModel" command bag. The bag holds
 * layout, root node settings, optional rule names, and the node data produced by the node
 * collection. Callers fill RootChildren and set the root node properties before rendering, because
 * Render reads them only at that point.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using Welririx.UI;

namespace Welririx.UI.Web.Controls
{
	[ToolboxData("<{0}:DecisionModel runat=server></{0}:DecisionModel>")]
	[Designer(typeof(DecisionModelDesigner))]
	public class DecisionModel : WebControl, IContainerControl
	{
	    public const string ElementName = "DECISIONMODEL";

	    private ScriptManager m_ScriptManager;
		
	    private int _rootNodeId;
	    private string _rootNodeDisplayText;
	    private bool _rootNodeIsInitiallyOpen = true;
		
	    /// <summary>
	    /// These are rule names passed to the client for node edit, add, delete, copy and move
	    /// requests; a null or empty name keeps its key out of the bag.
	    /// </summary>
	    private string _onEditNodeRule;
	    private string _onAddRequestedRule;
	    private string _onDeleteRequestedRule;
        private string _onCopyRequestedRule;
        private string _onMoveRequestedRule;

	    /// <summary>
	    /// Both edge flags start true, so by default the bag sends follow flags rather than a fixed
	    /// width and height.
	    /// </summary>
	    private bool _followsRightEdge = true;
	    private bool _followsBottomEdge = true;

	    /// <summary>
	    /// Holds the root's child nodes. It is created once in the constructor and exposed
	    /// get-only, so callers add to it rather than replace it.
	    /// </summary>
	    private Welririx.Core.DecisionModel.DecisionModelNodeCollection _rootChildren;

	    public DecisionModel()
	    {
	        _rootChildren = new Welririx.Core.DecisionModel.DecisionModelNodeCollection();
	        // Left null so that the first OnPreRender builds and configures the manager.
	        m_ScriptManager = null;
	    }

	    #region Properties

	    /// <summary>
	    /// Browsable(false) keeps the root node settings out of the designer's property grid.
	    /// </summary>
	    [Browsable(false)]
	    public int RootNodeId
	    {
	        get { return this._rootNodeId; }
	        set { this._rootNodeId = value; }
	    }
		
	    [Browsable(false)]
	    public string RootNodeDisplayText
	    {
	        get { return this._rootNodeDisplayText; }
	        set { this._rootNodeDisplayText = value; }
	    }
	
	    [Browsable(false)]
	    public bool RootNodeIsInitiallyOpen
	    {
	        get { return this._rootNodeIsInitiallyOpen; }
	        set { this._rootNodeIsInitiallyOpen = value; }
	    }

	    public string OnEditNodeRule
	    {
	        get { return this._onEditNodeRule; }
	        set { this._onEditNodeRule = value; }
	    }

	    public string OnAddRequestedRule
	    {
	        get { return this._onAddRequestedRule; }
	        set { this._onAddRequestedRule = value; }
	    }

	    public string OnDeleteRequestedRule
	    {
	        get { return this._onDeleteRequestedRule; }
	        set { this._onDeleteRequestedRule = value; }
	    }
		
        public string OnCopyRequestedRule
        {
            get { return this._onCopyRequestedRule; }
            set { this._onCopyRequestedRule = value; }
        }

        public string OnMoveRequestedRule
        {
            get { return this._onMoveRequestedRule; }
            set { this._onMoveRequestedRule = value; }
        }

	    [Category("Presentation")]
	    public bool FollowsBottomEdge
	    {
	        get { return this._followsBottomEdge; }
	        set { this._followsBottomEdge = value; }
	    }

	    [Category("Presentation")]
	    public bool FollowsRightEdge
	    {
	        get { return this._followsRightEdge; }
	        set { this._followsRightEdge = value; }
	    }

	    #endregion
	    #region Overriden Methods

	    protected override void OnPreRender(EventArgs e)
	    {
	        // The null check means the manager and its includes are set up only once per control
	        // instance.
	        if (m_ScriptManager == null)
	        {
	            m_ScriptManager = new ScriptManager(this, ViewState, Context);

	            bool debug = false;
	            // Debug script paths are requested only on the framework's own Page type; any
	            // other page gets the non-debug paths.
	            if (Page is Welririx.UI.Web.Controls.Page)
	                debug = ((Welririx.UI.Web.Controls.Page)Page).IsDebug();
                
	            // The script and the stylesheet are both registered under prefix "h", the same
	            // prefix set as NamespacePrefix below.
	            m_ScriptManager.Includes.Add(new ScriptFileReference(ScriptSourceLocator.Path("SPECIALIZEDVIEWERSJS", debug), "h"));
	            m_ScriptManager.Includes.Add(new ScriptFileReference(ScriptSourceLocator.Path("SPECIALIZEDVIEWERS_CSS", debug), "h"));
	            m_ScriptManager.NamespacePrefix = "h";
	        }

	        // This runs on every prerender, including when the manager already existed, using the
	        // current view state, page and context.
	        m_ScriptManager.PreRenderScripts(ViewState, Page, Context);

	        base.OnPreRender(e);
	    }

	    protected override void Render(HtmlTextWriter writer)
	    {
	        // Values are turned into strings for the bag, so Unit values come out like "300px" and
	        // the open flag comes out as "True" or "False".
	        ControlBag objBag = new ControlBag("ipsDecisionModel");
	        objBag.Add("Height", Height.ToString(), true);
	        objBag.Add("top", ServerControlUtils.AddPixels(Style["TOP"]), true);
	        objBag.Add("id", ClientID, true);
	        objBag.Add("minWidth", Width.ToString(), true);
	        objBag.Add("minHeight", Height.ToString(), true);
	        objBag.Add("position", Style["POSITION"], true);
	        objBag.Add("left", ServerControlUtils.AddPixels(Style["LEFT"]), true);
	        objBag.Add("top", ServerControlUtils.AddPixels(Style["TOP"]), true);
	        objBag.Add("rootNodeId", _rootNodeId.ToString(), true);
	        objBag.Add("rootNodeDisplayText", _rootNodeDisplayText, true);
	        objBag.Add("rootNodeIsInitiallyOpen", _rootNodeIsInitiallyOpen.ToString(), true);
	        objBag.Add("vid", ((IWelririxPage) Page).ViewId, true);

	        // With FollowsBottomEdge true, only the follow flag is sent. When it is false, the
	        // fixed height is sent instead: for example, Height 300px adds height "300px".
	        if (_followsBottomEdge)
	            objBag.Add("followsBottomEdge", "true", true);
	        else
	            objBag.Add("height", Height.ToString(), true);

	        // Width follows the same rule: the follow flag when FollowsRightEdge is true,
	        // otherwise the fixed Width.
	        if (_followsRightEdge)
	            objBag.Add("followsRightEdge", "true", true);
	        else
	            objBag.Add("width", Width.ToString(), true);

	        // Each rule key is added only for a non-empty name, so an unset rule reaches the
	        // client as a missing key, not as an empty value.
	        if (_onEditNodeRule != null && _onEditNodeRule != string.Empty)
	            objBag.Add("editNodeRule", _onEditNodeRule, true);

	        if (_onAddRequestedRule != null && _onAddRequestedRule != string.Empty)
	            objBag.Add("addRequestedRule", _onAddRequestedRule, true);

	        if (_onDeleteRequestedRule != null && _onDeleteRequestedRule != string.Empty)
	            objBag.Add("deleteRequestedRule", _onDeleteRequestedRule, true);

	        if (_onCopyRequestedRule != null && _onCopyRequestedRule != string.Empty)
	            objBag.Add("copyRequestedRule", _onCopyRequestedRule, true);
            
	        if (_onMoveRequestedRule != null && _onMoveRequestedRule != string.Empty)
	            objBag.Add("moveRequestedRule", _onMoveRequestedRule, true);

	        // The root's children are converted with the root id as input, and the result is sent
	        // under data.
	        objBag.Add("data", _rootChildren.ToJavascript(_rootNodeId), true);

	        // The server markup is only a div with the client id around an empty RootChildren
	        // element; its content is driven by the bag.
	        writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
	        writer.RenderBeginTag(HtmlTextWriterTag.Div);
	        writer.RenderBeginTag("RootChildren");
	        writer.RenderEndTag();
	        writer.RenderEndTag();
	        ((IWelririxPage)Page).Commands.Add(objBag);
	    }

	    #endregion

	    #region Un-Implemented Properties
		
	    /// <summary>
	    /// The styling and input properties in this region only forward to the base, but they are
	    /// hidden from the designer and data binding and flagged obsolete. Font keeps the base's
	    /// get-only form.
	    /// </summary>
	    [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
	    public override Color BackColor
	    {
	        get { return base.BackColor; }
	        set { base.BackColor = value; }
	    }

	    [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
	    public override Color BorderColor
	    {
	        get { return base.BorderColor; }
	        set { base.BorderColor = value; }
	    }

	    [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
	    public override BorderStyle BorderStyle
	    {
	        get { return base.BorderStyle; }
	        set { base.BorderStyle = value; }
	    }

	    [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
	    public override Unit BorderWidth
	    {
	        get { return base.BorderWidth; }
	        set { base.BorderWidth = value; }
	    }

	    [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
	    public override string CssClass
	    {
	        get { return base.CssClass; }
	        set { base.CssClass = value; }
	    }

	    [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
	    public override FontInfo Font
	    {
	        get { return base.Font; }
	    }

	    [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
	    public override Color ForeColor
	    {
	        get { return base.ForeColor; }
	        set { base.ForeColor = value; }
	    }

	    [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
	    public override string AccessKey
	    {
	        get { return base.AccessKey; }
	        set { base.AccessKey = value; }
	    }

	    [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
	    public override bool EnableViewState
	    {
	        get { return base.EnableViewState; }
	        set { base.EnableViewState = value; }
	    }

	    [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
	    public override bool Enabled
	    {
	        get { return base.Enabled; }
	        set { base.Enabled = value; }
	    }

	    [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
	    public override bool Visible
	    {
	        get { return base.Visible; }
	        set { base.Visible = value; }
	    }

	    [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
	    public override string ToolTip
	    {
	        get { return base.ToolTip; }
	        set { base.ToolTip = value; }
	    }

	    [Browsable(false), Bindable(false), Obsolete("This Property is not available for this control")]
	    public override short TabIndex
	    {
	        get { return base.TabIndex; }
	        set { base.TabIndex = value; }
	    }

	    #endregion

	    #region non-webcontrols members
		
	    /// <summary>
	    /// Returns the same collection created in the constructor; Render serializes whatever it
	    /// holds at that moment.
	    /// </summary>
	    public Welririx.Core.DecisionModel.DecisionModelNodeCollection RootChildren
	    {
	        get { return _rootChildren; }
	    }

	    #endregion
	}
}
