/*
 * Models clickable regions of an HTML image map and renders them. Static Create* factories turn
 * geometry (rectangle, circle, thick line, pie wedge, polygon) into a shape name plus a flat float
 * list, which the constructor truncates to integers and joins into a COORDS string. Each area
 * renders as an area element whose onclick asks a client-side dashboard object to request a report
 * for the area's key, using the panel and gauge ids set through SetDashboard. ClientAreaCollection
 * holds the areas, and ClientImageMap writes them inside a map element named after its ID.
 */
using System;
using System.Web.UI;
using System.Collections;
using System.ComponentModel;
using System.Text;


namespace Welririx.UI.Web.Controls
{
  /// <summary>
  /// Summary description for ClientArea.
  /// </summary>
  [ToolboxItem(false)]
  public class ClientArea : System.Web.UI.Control
  {
    /// <summary>
    /// Comma-separated integer coordinates, already in the order the HTML area element expects for
    /// m_Type.
    /// </summary>
    private string m_Coords;
    private string m_Type;
    private string m_Tooltip;
    private string _id;
    private string _ItemKey;
    private string _DashboardGaugeId = string.Empty;
    private string _DashboardPanelId = string.Empty;
    /// <summary>
    /// Starts true, and only SetDashboard writes it, also to true, so CreateScript builds the
    /// onclick script for every area.
    /// </summary>
    private bool _DashboardShowReport = true;

    // Protected constructor. Use the Create* methods
    protected ClientArea(string type,
                         float[] coords, string key,
                         string tooltip, string id)
    {
      m_Type = type;
      StringBuilder builder = new StringBuilder();

      // Each value is cast to int, which truncates toward zero: {10.7, 20.2, -3.9} becomes
      // "10,20,-3".
      for (int i = 0; i < coords.Length; ++i)
      {
        if (i != 0)
          builder.Append(",");
        builder.Append((int)coords[i]);
      }

      m_Coords = builder.ToString();
      _ItemKey = key;
      m_Tooltip = tooltip;
      _id = id;
    }

    public string ToolTip
    {
      get
      {
        return m_Tooltip;
      }
      set
      {
        m_Tooltip = value;
      }
    }

    /// <summary>
    /// Create a rectangular area
    /// </summary>
    /// <param name="x">X Position</param>
    /// <param name="y">Y Position</param>
    /// <param name="w">Width</param>
    /// <param name="h">Height</param>
    public static ClientArea CreateRectangle(float x, float y, float w,
                                             float h, string key,
                                             string tooltip, string id)
    {
      // Area rectangles take two corners, so width and height become the far corner: x=10, y=20,
      // w=30, h=40 gives 10,20,40,60.
      float[] coords = new float[4] { x, y, w + x, h + y };
      ClientArea ret = new ClientArea("rect", coords, key, tooltip, id);
      return ret;
    }
    /// <summary>
    /// Create a rectangular area from a RectangleF object
    /// </summary>
    public static ClientArea CreateRectangle(System.Drawing.RectangleF rectangle,
                                             string key, string tooltip,
                                             string id)
    {
      return CreateRectangle(rectangle.Left, rectangle.Top, rectangle.Width,
                             rectangle.Height, key, tooltip, id);
    }

    /// <summary>
    /// Create a Circle Area
    /// </summary>
    /// <param name="x">X Position</param>
    /// <param name="y">Y Position</param>
    /// <param name="r">Radius</param>
    public static ClientArea CreateCircle(float x, float y, float r,
                                          string key, string tooltip,
                                          string id)
    {
      return new ClientArea("circle",
                            new float[3] { x, y, r },
                            key, tooltip, id);
    }

    /// <summary>
    /// Builds the same circle shape as CreateCircle from the same arguments.
    /// </summary>
    public static ClientArea CreateSpot(float x, float y, float r,
                                          string key, string tooltip,
                                          string id)
    {
      return new ClientArea("circle",
                            new float[3] { x, y, r },
                            key, tooltip, id);
    }

    /// <summary>
    /// Create a thick line from {x1, y1} to {x2, y2} with a width of w. Key and 
    /// tooltip shouldn't be null.
    /// </summary>
    public static ClientArea CreateLine(float x1, float y1, float x2, float y2,
                                        float w, string key,
                                        string tooltip, string id)
    {
      // alpha is the line's direction turned by -90 degrees, so its cos and sin point
      // perpendicular to the line; each end is pushed w/2 either way to make a four-corner
      // polygon. From (0,0) to (10,0) with w=4, alpha is -90 degrees and the corners come out
      // (0,-2), (0,2), (10,2), (10,-2).
      double alpha = Math.Atan2(y2 - y1, x2 - x1) - Math.PI / 2;
      int x11 = (int)(x1 + Math.Cos(alpha) * w / 2.0),
          y11 = (int)(y1 + Math.Sin(alpha) * w / 2.0),
          x12 = (int)(x1 - Math.Cos(alpha) * w / 2.0),
          y12 = (int)(y1 - Math.Sin(alpha) * w / 2.0);
      int x21 = (int)(x2 - Math.Cos(alpha) * w / 2.0),
          y21 = (int)(y2 - Math.Sin(alpha) * w / 2.0),
          x22 = (int)(x2 + Math.Cos(alpha) * w / 2.0),
          y22 = (int)(y2 + Math.Sin(alpha) * w / 2.0);
      return new ClientArea("poly",
                            new float[8] { x11, y11, x12, y12, 
                                           x21, y21, x22, y22 },
                            key, tooltip, id);
    }

    /// <summary>
    /// Create a pie wedge area ({x, y} top left corner, {w, h} size of the 
    /// bounding area, start and sweep are in degrees)
    /// </summary>
    public static ClientArea CreatePie(float x, float y, float w, float h,
                                       float start, float sweep,
                                       string key, string tooltip, string id)
    {
      System.Collections.Generic.List<float> data = new System.Collections.Generic.List<float>();
      float xCen = x + w / 2, yCen = y + h / 2;
      data.Add(xCen); data.Add(yCen);
      // A negative sweep is turned into the same arc drawn forward: start 30, sweep -20 becomes
      // start 10, sweep 20.
      if (sweep < 0)
      {
        start += sweep; sweep = -sweep;
      }
      // Samples the ellipse edge every 10 degrees from start, and the exact end angle is added
      // after the loop. For sweep 25 this gives angles 0, 10 and 20 past start plus the end at 25,
      // so the polygon is the centre and four edge points; a sweep of 0 yields the centre and one
      // edge point.
      for (int i = 0; i < sweep; i += 10)
      {
        double theta = (start + i) * Math.PI / 180.0;
        double xO = xCen + Math.Cos(theta) * w / 2;
        double yO = yCen + Math.Sin(theta) * h / 2;
        data.Add((float)xO); data.Add((float)yO);
      }
      double xN = xCen + Math.Cos((start + sweep) * Math.PI / 180.0) * w / 2;
      double yN = yCen + Math.Sin((start + sweep) * Math.PI / 180.0) * h / 2;
      data.Add((float)xN); data.Add((float)yN);
      float[] polydata = data.ToArray();
      data.CopyTo(polydata, 0);
      return new ClientArea("poly", polydata, key, tooltip, id);
    }

    public static ClientArea CreatePolygon(System.Drawing.PointF[] polygon,
                                           string key, string tooltip,
                                           string id)
    {
      // Interleaves the points as x1,y1,x2,y2,...; an empty array yields an empty COORDS string.
      float[] points = new float[polygon.Length * 2];

      for (int i = 0; i < polygon.Length; ++i)
      {
        points[i * 2] = polygon[i].X;
        points[i * 2 + 1] = polygon[i].Y;
      }

      return new ClientArea("poly", points, key, tooltip, id);
    }

    public string ItemKey
    {
      get { return _ItemKey; }
      set { _ItemKey = value; }
    }

    #region Dashboard Support

    /// <summary>
    /// Sets which dashboard panel and gauge the area's onclick report request names.
    /// </summary>
    internal void SetDashboard(string panelId, string gaugeId)
    {
      _DashboardShowReport = true;
      _DashboardGaugeId = gaugeId;
      _DashboardPanelId = panelId;
    }

    #endregion

    /// <summary>
    /// The onclick and title attributes are only written when non-empty, while SHAPE, COORDS and
    /// vid are written on every area.
    /// </summary>
    protected override void Render(HtmlTextWriter writer)
    {
      writer.AddAttribute("SHAPE", m_Type);
      writer.AddAttribute("COORDS", m_Coords);
      string script = this.CreateScript();
      if (script != null && script.Length > 0)
      {
        writer.AddAttribute("onclick", script);
      }
      if (m_Tooltip != null && m_Tooltip.Length > 0)
      {
        writer.AddAttribute(HtmlTextWriterAttribute.Title, m_Tooltip);
      }
      // Requires the page to implement IWelririxPage whenever the area is on a page.
      string viewId = (this.Page != null ? ((IWelririxPage)this.Page).ViewId : "");
      writer.AddAttribute("vid", viewId);
      writer.RenderBeginTag(HtmlTextWriterTag.Area);
      writer.RenderEndTag();
    }

    /// <summary>
    /// Returns a call to requestReport on the client dashboard control found by _id, passing the
    /// panel id, gauge id and item key, each passed through JSUtils.Quote.
    /// </summary>
    private string CreateScript()
    {
      string results = null;

      if (_DashboardShowReport)
      {
        results =
            string.Format(
                "getControl('{0}', 'ipsDashboard').requestReport({1},{2},{3});",
                _id,
                JSUtils.Quote(_DashboardPanelId),
                JSUtils.Quote(_DashboardGaugeId),
                JSUtils.Quote(_ItemKey));
      }

      return results;
    }
  }

  /// <summary>
  /// Typed Add, Remove and indexer over CollectionBase's inner list.
  /// </summary>
  public class ClientAreaCollection : System.Collections.CollectionBase
  {
    public void Add(ClientArea area)
    {
      base.List.Add(area);
    }

    public void Remove(ClientArea area)
    {
      base.List.Remove(area);
    }

    public ClientArea this[int i]
    {
      get { return base.List[i] as ClientArea; }
      set { base.List[i] = value; }
    }
  }

  #region ClientImageMap Controls
  /// <summary>
  /// Server Control that renders out an image map object
  /// </summary>
  [ToolboxItem(false)]
  public class ClientImageMap : System.Web.UI.Control
  {
    /// <summary>
    /// Property used to access the Areas of the Client image map
    /// </summary>
    public ClientAreaCollection Areas
    {
      get
      {
        return m_Areas;
      }
    }

    private ClientAreaCollection m_Areas = new ClientAreaCollection();

    /// <summary>
    /// Renders areas straight from m_Areas rather than from the Controls collection, so an area
    /// only has to be added to Areas to appear.
    /// </summary>
    protected override void RenderChildren(HtmlTextWriter writer)
    {
      foreach (ClientArea c in m_Areas)
      {
        c.RenderControl(writer);
      }
    }

    protected override void Render(HtmlTextWriter writer)
    {
      // The map is named by the server ID, so an img usemap must refer to that ID.
      writer.AddAttribute(HtmlTextWriterAttribute.Name, ID);
      writer.RenderBeginTag(HtmlTextWriterTag.Map);
      RenderChildren(writer);
      writer.RenderEndTag();
    }
  }
  #endregion
}
