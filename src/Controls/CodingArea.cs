/*
 * Server control that renders a multi-line text box as a custom h:CodingArea element for a
 * client-side HTML editor. Its properties feed attributes in Render: position and size from Style
 * and Width, binding, enabled and edit flags, an initial value, and the page's view id. The page
 * must implement IWelririxPage, which Render casts to for the image path, the view id and script
 * commands. Many inherited TextBox properties are hidden from designers and marked obsolete but
 * still pass through to the base. After the element, Render emits script that registers the
 * control's height, and its width when it follows the right edge.
 */
using System;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
  /// <summary>
  /// Summary description for CodingArea.
  /// </summary>
  [DefaultProperty("Text"), 
  ToolboxData("<{0}:CodingArea runat=server></{0}:CodingArea>")]
  public class CodingArea : System.Web.UI.WebControls.TextBox,
      IHostable,
      IBinding,
      IWelririxControl
  {

    public const string ElementName = "CODINGAREA";

    /// <summary>
    /// Owns the client-script settings for this control; its h prefix matches the h:CodingArea tag
    /// written in Render.
    /// </summary>
    private ScriptManager m_ScriptManager;
    private string m_Bind;
    private bool m_DisabledCanEdit;
    private bool m_FollowsRightEdge;
    private bool m_FollowsBottomEdge;

    public CodingArea() 
    {
      // Written through base, so the control starts in the only mode the TextMode override
      // accepts.
      base.TextMode = TextBoxMode.MultiLine;
      m_ScriptManager = new ScriptManager(this);
      m_ScriptManager.NamespacePrefix = "h";
      m_DisabledCanEdit = false;
      m_FollowsRightEdge = false;
      m_FollowsBottomEdge = false;
    }

    /// <summary>
    /// Both constructors create the script manager, which EnableClientScript and ScriptMgr rely
    /// on.
    /// </summary>
    protected internal CodingArea(bool dummy)
    {
      m_ScriptManager = new ScriptManager(this);
      m_ScriptManager.NamespacePrefix = "h";
      m_DisabledCanEdit = false;
      m_FollowsRightEdge = false;
      m_FollowsBottomEdge = false;
    }

    #region MustOverride
    /// <summary>
    /// Stored in view state through the script manager, so the setting survives postbacks while
    /// view state is enabled.
    /// </summary>
    [DefaultValue(true),
    Category("Behavior"),
    Description("Whether to enable the client script based HTML editor.")]
    public bool EnableClientScript
    {
      get
      {
        // Relies on the script manager created in the constructor.
        return m_ScriptManager.GetEnableClientScript(this.ViewState);
      }
      set
      {
        m_ScriptManager.SetEnableClientScript(this.ViewState, value);
      }
    }

    [Category("Behavior"), 
    Description("If disabled on pages such as the inforviewer this control can be edited by running the appropriate button rule")]
    public bool DisabledCanEdit
    {
      get
      {
        return m_DisabledCanEdit;
      }
      set
      {
        m_DisabledCanEdit = value;
      }
    }

    [Browsable(false), DefaultValue(TextBoxMode.MultiLine), EditorBrowsable(EditorBrowsableState.Never)]
    public override TextBoxMode TextMode
    {
      get
      {
        return base.TextMode;
      }
      set
      {
        // Rejects every mode except MultiLine with ArgumentOutOfRangeException.
        if (value != TextBoxMode.MultiLine)
        {
          throw new ArgumentOutOfRangeException("value");
        }
        base.TextMode = value;
      }
    }

    [Category("Appearance"),
    Description("Whether the control follows the right edge of its parent.")]
		public bool FollowsRightEdge
		{
			// Read in Render: when true, the width becomes 100% and a width-tracking script is
			// registered.
			get { return m_FollowsRightEdge; }
			set { m_FollowsRightEdge = value; }
		}

		[Category("Appearance"),
		Description("Whether the control follows the bottom edge of its parent.")]
		public bool FollowsBottomEdge
		{
			get { return m_FollowsBottomEdge; }
			set { m_FollowsBottomEdge = value; }
		}

    #endregion

    #region IBinding implementation

    [Browsable(true), Category("Welririx"), Description("The server component to bind the value to")]
    public string Bind
    {
      get
      {
        // Rendered as the bind attribute when non-empty.
        return m_Bind;
      }
      set
      {
        m_Bind = value;
      }
    }
    #endregion

    #region IWelririxControl

    [Browsable(false)]
    public string ViewId
    {
      get
      {
        // Requires the hosting page to implement IWelririxPage.
        IWelririxPage page = (IWelririxPage)this.Page;
        return page.ViewId;
      }
    }

    [Browsable(false)]
    public ScriptManager ScriptMgr
    {
      get
      {
        return m_ScriptManager;
      }
    }

    #endregion

    #region Unsupported properties
    /// <summary>
    /// Each override in this region just forwards to the base TextBox; the attributes only hide it
    /// from designers and warn callers at compile time.
    /// </summary>
    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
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

    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
    public override Color BackColor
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

    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
    public override Color BorderColor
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

    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
    public override bool AutoPostBack
    {
      get
      {
        return base.AutoPostBack;
      }
      set
      {
        base.AutoPostBack = value;
      }
    }

    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
    public override BorderStyle BorderStyle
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

    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
    public override Unit BorderWidth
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

    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
    public override int Columns
    {
      get
      {
        return base.Columns;
      }
      set
      {
        base.Columns = value;
      }
    }

    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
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

    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
    public override System.Web.UI.WebControls.FontInfo Font
    {
      get
      {
        return base.Font;
      }
    }

    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
    public override Color ForeColor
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

    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
    public override int MaxLength
    {
      get
      {
        return base.MaxLength;
      }
      set
      {
        base.MaxLength = value;
      }
    }

    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
    public override bool ReadOnly
    {
      get
      {
        return base.ReadOnly;
      }
      set
      {
        base.ReadOnly = value;
      }
    }

    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
    public override int Rows
    {
      get
      {
        return base.Rows;
      }
      set
      {
        base.Rows = value;
      }
    }

    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
    public override bool Wrap
    {
      get
      {
        return base.Wrap;
      }
      set
      {
        base.Wrap = value;
      }
    }

    [Browsable(false), Bindable(false), System.Obsolete("This Property is not available for this control")]
    public override String ToolTip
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

    protected override void Render(HtmlTextWriter writer)
    {
      // Width defaults to the Unit's string form, e.g. 200px, unless the control follows the right
      // edge.
      string width = this.Width.ToString();
      
      if (this.FollowsRightEdge)
      {
        width = "100%";
      }
      // Id and name are both written, so the posted value comes back under UniqueID, the key
      // TextBox reads on postback.
      writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
      writer.AddAttribute(HtmlTextWriterAttribute.Name, this.UniqueID);
      writer.AddAttribute("ImagePath", ((IWelririxPage)this.Page).BasePath + "CodingArea/");
      writer.AddStyleAttribute("POSITION", Style["POSITION"]);
      writer.AddStyleAttribute("LEFT", ServerControlUtils.AddPixels(Style["LEFT"]));
      writer.AddStyleAttribute("TOP", ServerControlUtils.AddPixels(Style["TOP"]));
      writer.AddStyleAttribute("WIDTH", width);
      // Height is always 100% here; the fixed height reaches the client through the height script
      // at the end of Render.
      writer.AddStyleAttribute("HEIGHT", "100%");
      writer.WriteLine();

      // ControlStyleCreated avoids building a style object just to render it; when one exists, its
      // attributes are added as well.
      if (ControlStyleCreated)
      {
        this.ControlStyle.AddAttributesToRender(writer, this);
      }

      // add the event
      writer.AddAttribute("onHtmlChanged", "ca_OnHtmlChanged(this,document.all['" + this.ClientID + "'])", false);
      // The onHtmlChanged attribute above is added with encoding turned off, so its quotes reach
      // the client as written; isCodingArea tags the element for client script.
      writer.AddAttribute("isCodingArea", "true");

      // disabledCanEdit is only written when the control is disabled, since an enabled control
      // needs no such flag.
      if (!Enabled)
      {
        writer.AddAttribute("enabled", "false");
        if (this.DisabledCanEdit)
        {
          writer.AddAttribute("disabledCanEdit", "true");
        }
      }
      if (!string.IsNullOrEmpty(m_Bind))
      {
        writer.AddAttribute("bind", m_Bind);
      }
      // Set the initVal so if the user doesn't change the html we don't post anything to 
      // the server.
      if (!string.IsNullOrEmpty(Text))
      {
        writer.AddAttribute("initVal", Text);
      }
      // Requires the page to implement IWelririxPage; the cast throws otherwise.
      writer.AddAttribute("vid", ((IWelririxPage)this.Page).ViewId);
      // The tag carries the h prefix set on the script manager; it is written empty, with the text
      // carried in initVal rather than as content.
      writer.RenderBeginTag("h:CodingArea");
      writer.RenderEndTag();

      // This script is inserted so if the right edge is followed it does so properly
      if (this.FollowsRightEdge)
      {
        // Locates the rendered element in a client variable hac, then registers Width.Value, the
        // number without its unit, for right-edge tracking; this script is queued as a page
        // command rather than written inline.
        StringBuilder scr = new StringBuilder(ControlUtils.GetFindControlScript("hac", this.ClientID));
        scr.AppendFormat("addExpressionWidthControl(hac,{0});", this.Width.Value);
        ((IWelririxPage)this.Page).AddCommand(new CmdRenderScript(scr.ToString()));
      }
      // Written inline on every render: format slot 2 is the find-control script that sets hac and
      // slot 1 the numeric height, so a 300px height registers 300.
      writer.Write(string.Format("<SCRIPT>{2}addExpressionHeightControl(hac,{1});</SCRIPT>\n", this.ClientID, this.Height.Value, ControlUtils.GetFindControlScript("hac", this.ClientID, "document", "", "")));
    }
  }
}
