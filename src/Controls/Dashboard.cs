using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
  /// <summary>
  /// Server side Dashboard control for displaying data in a graphical manner
  /// </summary>
  [ToolboxItem(false)]
  public class Dashboard : WebControl
  {
    public const string ElementName = "DASHBOARD";

    protected string m_Title;
    protected int m_Refresh;
    protected bool m_SupressAlerts;
    protected DashboardUserConfig m_UserConfig;
    /// <summary>
    /// Keeps LoadConfig to a single copy, so later changes to the config object are not seen.
    /// </summary>
    private bool m_ConfigLoaded;

    /// <summary>
    /// Gets the dashboard's user configuration embedded dashboard designer information
    /// </summary>
    public DashboardUserConfig UserConfig
    {
      get
      {
        return m_UserConfig;
      }
    }

    #region Properties
    /// <summary>
    /// The dashboard's title
    /// </summary>
    [Browsable(false)]
    public string Title
    {
      get
      {
        // Title loads lazily, so it is filled in even when read before Render.
        LoadConfig();
        return m_Title;
      }
    }

    /// <summary>
    /// How often the dashboard should refresh, in minutes
    /// </summary>
    public int RefreshRate
    {
      get
      {
        return m_Refresh;
      }
      set
      {
        m_Refresh = value;
      }
    }

    /// <summary>
    /// Supress server message dialog boxes
    /// </summary>
    public bool SupressAlerts
    {
      get
      {
        return m_SupressAlerts;
      }
      set
      {
        m_SupressAlerts = value;
      }
    }

    /// <summary>
    /// overridable server-side rule to execute to request report data
    /// </summary>
    public string ServerRule
    {
      get { return _ServerRule; }
      set { _ServerRule = value; }
    }
    string _ServerRule = "RequestReport";

    #endregion

    #region Constructors
    /// <summary>
    /// Instantiates a dashboard using the passed in user configuration
    /// </summary>
    /// <param name="config"></param>
    public Dashboard(DashboardUserConfig config)
    {
      m_UserConfig = config;
      m_ConfigLoaded = false;
    }

    protected Dashboard() { }

    #endregion

    #region Configuration
    /// <summary>
    /// Loads the configuration details into the appropriate members
    /// </summary>
    public void LoadConfig()
    {
      // Without a config nothing is loaded and Title stays null; Render then throws when reading
      // UserConfigId.
      if (!m_ConfigLoaded && m_UserConfig != null)
      {
        m_Title = m_UserConfig.Title;
        m_Refresh = m_UserConfig.RefreshRate;
        m_ConfigLoaded = true;
      }
    }
    #endregion

    protected override void Render(HtmlTextWriter writer)
    {
      this.LoadConfig();
      ControlBag bag = new ControlBag("ipsDashboard");
      IWelririxPage page = (IWelririxPage)this.Page;
      bag.Add("id", this.ClientID, true, "").
          Add("title", m_Title, true, "").
          Add("configName", m_UserConfig.UserConfigId, true, "").
          Add("refresh", m_Refresh * 60000, true, "").
          Add("width", this.Width.ToString(), true, "").
          Add("height", this.Height.ToString(), true, "").
          Add("position", "relative", true, "").
          Add("left", "0px", true, "").
          Add("top", "0px", true, "").
          AddNotEmpty("serverRule", this._ServerRule, true, "").
          Add("vid", page.ViewId, true, "").
          Add("imagePath", this.Page.Request.ApplicationPath.TrimEnd('/') + "/core/dashboardImages/", true, "");

      writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
      writer.RenderBeginTag("div");
      writer.RenderEndTag();
      page.Commands.Add(bag);
    }
  }
}
