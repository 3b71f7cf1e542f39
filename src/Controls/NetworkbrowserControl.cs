/*
 * Places a network browser on the client. The server control holds the root node's id, text, icon
 * and type, the names of server rules for node and connection events, and two edge-following
 * flags, and passes them to client script. OnPreRender creates one ScriptManager per instance on
 * its first call and registers the browser's script and stylesheet includes, then prepares scripts
 * on every call. Render writes an empty div with the ClientID and adds a ControlBag holding all
 * settings to the IWelririxPage's Commands. The designer draws a bordered placeholder.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.ComponentModel.Design;
using System.Web.UI.Design;
using Welririx.UI.Web.Controls;
using Welririx.Core.Network;

namespace Welririx.UI.Web.Controls
{
    [Designer(typeof(NetworkBrowserDesigner))]
    [ToolboxData("<{0}:NetworkBrowser runat=server></{0}:NetworkBrowser>")]
    public class NetworkBrowser : System.Web.UI.WebControls.WebControl
    {
        public const string ElementName = "NETWORKBROWSER";

        /// <summary>
        /// ScriptManager managed by this instance.
        /// </summary>
        private ScriptManager m_ScriptManager = null;

        private string m_sOriginalNodeId;
        [Browsable(false)]
        public string OriginalNodeId
        {
            get { return m_sOriginalNodeId; }
            set { m_sOriginalNodeId = value; }
        }

        private string m_sOriginalNodeDisplayText;
        [Browsable(false)]
        public string OriginalNodeDisplayText
        {
            // Falls back to the node id when no display text is set; for example, id N17 with
            // empty text returns N17. Render reads the field rather than this getter, so the
            // fallback never reaches the client config.
            get
            {
                if (m_sOriginalNodeDisplayText == null || m_sOriginalNodeDisplayText == string.Empty)
                {
                    return m_sOriginalNodeId;
                }

                return m_sOriginalNodeDisplayText;
            }
            set { m_sOriginalNodeDisplayText = value; }
        }

        private string m_sOriginalNodeIconUrl = "";
        [Browsable(false)]
        public string OriginalNodeIconUrl
        {
            get { return m_sOriginalNodeIconUrl; }
            set { m_sOriginalNodeIconUrl = value; }
        }
        

        /// <summary>
        /// Holds the enum's default value unless set. Render sends its name as a string.
        /// </summary>
        private NetworkType m_sOriginalNodeType;
        [Browsable(false)]
        public NetworkType OriginalNodeType
        {
            get { return m_sOriginalNodeType; }
            set { m_sOriginalNodeType = value; }
        }

        /// <summary>
        /// Each rule property only stores a rule name. Render forwards it to the client config
        /// under a shorter key, such as needsMoreDataRule or zoomNodeRule, and does nothing else
        /// with it.
        /// </summary>
        private string m_sOnNeedsMoreDataRule;
        [Category("Welririx Rules")]
        [Description("The server rule to call when the user opens a node that does not have connection data yet.")]
        public string OnNeedsMoreDataRule
        {
            get { return m_sOnNeedsMoreDataRule; }
            set { m_sOnNeedsMoreDataRule = value; }
        }

        private string m_sOnZoomNodeRule;
        [Category("Welririx Rules")]
        [Description("The server rule to call when the user zooms on a node")]
        public string OnZoomNodeRule
        {
            get { return m_sOnZoomNodeRule; }
            set { m_sOnZoomNodeRule = value; }
        }

        private string m_sOnZoomConnectionRule;
        [Category("Welririx Rules")]
        [Description("The server rule to call when the user zooms on a connection (i.e.: a main)")]
        public string OnZoomConnectionRule
        {
            get { return m_sOnZoomConnectionRule; }
            set { m_sOnZoomConnectionRule = value; }
        }

        private string m_sOnNodesHiddenRule;
        [Category("Welririx Rules")]
        public string OnNodesHiddenRule
        {
            get { return m_sOnNodesHiddenRule; }
            set { m_sOnNodesHiddenRule = value; }
        }

        private string m_sOnNodesShownRule;
        [Category("Welririx Rules")]
        public string OnNodesShownRule
        {
            get { return m_sOnNodesShownRule; }
            set { m_sOnNodesShownRule = value; }
        }

        /// <summary>
        /// Both edge-following flags default to true and are sent to the client config as booleans.
        /// </summary>
        private bool m_bFollowsRightEdge = true;
        [Category("Presentation")]
        public bool FollowsRightEdge
        {
            get { return m_bFollowsRightEdge; }
            set { m_bFollowsRightEdge = value; }
        }

        private bool m_bFollowsBottomEdge = true;
        [Category("Presentation")]
        public bool FollowsBottomEdge
        {
            get { return m_bFollowsBottomEdge; }
            set { m_bFollowsBottomEdge = value; }
        }



        public NetworkBrowser() : base()
        {
            m_ScriptManager = null;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The ScriptManager is created only once per control instance, on the first PreRender,
            // and is bound to this control's ViewState and Context. The includes below are
            // therefore registered only once per instance.
            if (m_ScriptManager == null)
            {
                m_ScriptManager = new ScriptManager(this, ViewState, Context);


                // Debug paths are used only on a Welririx Page that reports IsDebug. Any other
                // page type gets the non-debug paths.
                bool bDebug = false;
                if (Page is Welririx.UI.Web.Controls.Page)
                {
                    bDebug = (Page as Welririx.UI.Web.Controls.Page).IsDebug();
                }

                // Both includes and the manager itself use the same namespace prefix, h.
                m_ScriptManager.Includes.Add(new ScriptFileReference(ScriptSourceLocator.Path("SPECIALIZEDVIEWERSJS", bDebug), "h"));
                m_ScriptManager.Includes.Add(new ScriptFileReference(ScriptSourceLocator.Path("SPECIALIZEDVIEWERS_CSS", bDebug), "h"));
                m_ScriptManager.NamespacePrefix = "h";
            }

            // Runs on every PreRender, not only when the manager was just created, and always
            // before base.OnPreRender.
            m_ScriptManager.PreRenderScripts(ViewState, this.Page, Context);

            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Every setting goes into this one ControlBag under a fixed key. Renaming a key here
            // changes the config the page receives.
            ControlBag config = new ControlBag("ipsNetworkBrowser");

            // Casts Page directly, so rendering on a page that does not implement IWelririxPage
            // throws InvalidCastException.
            config.Add("vid", ((IWelririxPage)Page).ViewId);
            config.Add("id", ClientID);

            // A TOP or LEFT style that is not set is replaced with '0' before it goes through
            // AddPixels.
            config.Add("top", ServerControlUtils.AddPixels(Style["TOP"] != null ? Style["TOP"] : "0"));
            config.Add("left", ServerControlUtils.AddPixels(Style["LEFT"] != null ? Style["LEFT"] : "0"));
            config.Add("rootNodeId", m_sOriginalNodeId);
            config.Add("rootNodeDisplayText", m_sOriginalNodeDisplayText);
            config.Add("rootNodeIconUrl", m_sOriginalNodeIconUrl);
            config.Add("rootNodeType", m_sOriginalNodeType.ToString());
            // Plain concatenation: a BasePath of /app/ gives /app/NetworkBrowser/, while a
            // BasePath without a trailing slash, such as /app, gives /appNetworkBrowser/.
            config.Add("controlImagePath", ((IWelririxPage)Page).BasePath + "NetworkBrowser/");
            config.Add("followsBottomEdge", m_bFollowsBottomEdge);
            config.Add("followsRightEdge", m_bFollowsRightEdge);
            // Width and Height are sent as their Unit strings, such as 100% or 300px. An unset
            // Unit gives an empty string, and an unset POSITION style gives null.
            config.Add("width", Width.ToString());
            config.Add("height", Height.ToString());
            config.Add("position", Style["POSITION"]);
            
            // The five rule names go through AddNotEmpty. The root node fields above go through
            // Add whatever their value.
            config.AddNotEmpty("needsMoreDataRule",     m_sOnNeedsMoreDataRule);
            config.AddNotEmpty("zoomConnectionRule",    m_sOnZoomConnectionRule);
            config.AddNotEmpty("zoomNodeRule",          m_sOnZoomNodeRule);
            config.AddNotEmpty("hideNodesRule",         m_sOnNodesHiddenRule);
            config.AddNotEmpty("showNodesRule",         m_sOnNodesShownRule);



            // The div is written empty. Its id attribute matches the config's id entry, and the
            // config is added to the page's Commands after the div is written.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.RenderEndTag();

            ((IWelririxPage)Page).Commands.Add(config);

        }

        #region HideParentProperties

        /// <summary>
        /// Unlike NavigationBar, this control does not hide Width and Height, because Render sends
        /// both to the client. Each override here only passes through to the base member.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override System.Drawing.Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override System.Drawing.Color BorderColor
        {
            get
            {
                return base.BorderColor;
            }
            set
            {
                base.BorderColor = value;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override System.Web.UI.WebControls.BorderStyle BorderStyle
        {
            get
            {
                return base.BorderStyle;
            }
            set
            {
                base.BorderStyle = value;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override System.Web.UI.WebControls.Unit BorderWidth
        {
            get
            {
                return base.BorderWidth;
            }
            set
            {
                base.BorderWidth = value;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override string CssClass
        {
            get
            {
                return base.CssClass;
            }
            set
            {
                base.CssClass = value;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override System.Web.UI.WebControls.FontInfo Font
        {
            get
            {
                return base.Font;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override System.Drawing.Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override string AccessKey
        {
            get
            {
                return base.AccessKey;
            }
            set
            {
                base.AccessKey = value;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override bool EnableViewState
        {
            get
            {
                return base.EnableViewState;
            }
            set
            {
                base.EnableViewState = value;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override short TabIndex
        {
            get
            {
                return base.TabIndex;
            }
            set
            {
                base.TabIndex = value;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Bindable(false)]
        [Obsolete("This Property is not available for this control")]
        public override string ToolTip
        {
            get
            {
                return base.ToolTip;
            }
            set
            {
                base.ToolTip = value;
            }
        }
        #endregion
    }

    public class NetworkBrowserDesigner : ControlDesigner
    {
        public override string GetDesignTimeHtml()
        {

            NetworkBrowser nb = this.Component as NetworkBrowser;




            // Draws a pink-bordered box with a fixed image. The placeholders fill in the ID ({0}),
            // width and height ({1}, {2}) and the POSITION, LEFT and TOP styles ({3} to {5}); any
            // unset style prints blank.
            return string.Format(@"
<div style = ""width:{1};height:{2};position:{3};left:{4};top:{5};border:solid pink 3px;"">{0}
<br><br><img src=""/nextgen/Client/NetworkBrowser/rat.jpg""></div>
",
nb.ID,
nb.Width,
nb.Height,
nb.Style["POSITION"],
nb.Style["LEFT"],
nb.Style["TOP"]
                );


        }
    }
}
