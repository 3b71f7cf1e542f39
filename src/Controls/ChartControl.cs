/*
 * Server chart control that stores its Chart object through the session utilities and emits an
 * empty img plus an "ipsChart" command bag. The bag carries the image page URL, the stored chart
 * id, size, position and view id for client code. A designer draws a bordered box of the same
 * pixel size at design time, and a static class exposes fixed chart colours. Several inherited
 * WebControl properties are hidden from the designer and marked obsolete.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Drawing;
using Welririx.UI;
using Welririx.UI.Web.Controls.Charts;
namespace Welririx.UI.Web.Controls
{
    #region ChartColors
    public static class ChartColors
    {
        /// <summary>
        /// These are static readonly Color values: the fields can't be reassigned, and because
        /// Color is a struct, readers get copies.
        /// </summary>
        public static readonly Color Background = Color.White;
        public static readonly Color Pen = Color.FromArgb(153, 153, 153);
        public static readonly Color TitleError = Color.FromArgb(213, 0, 14);
        public static readonly Color TextError = Color.FromArgb(51, 51, 51);
    }

    #endregion

    [Designer(typeof(ChartDesigner))]
    public class ChartControl : WebControl
	{
		public const string ElementName = "CHARTCONTROL";

		#region Data Members

		private Chart _ChartImage;
		private ScriptManager m_ScriptManager;

		#endregion

		#region Constructors

		public ChartControl()
		{
			// Starts with the shared placeholder chart, so Render has a chart to store until a
			// caller assigns Chart.
			_ChartImage = PlaceHolderChart.Instance;
		}
		
		[Browsable(false)]
		public Chart Chart
		{
			get { return _ChartImage; }
			set { _ChartImage = value; }
		}

        protected override void Render(HtmlTextWriter writer)
		{
			string strChartId = "";

			// The chart is stored before the bag is built because the id returned in strChartId is
			// what the bag sends as chartId.
			SessionUtils.SetDatabaseSessionValue(Page.Session, ((IWelririxPage)Page).CurrentUser, out strChartId, _ChartImage);

			// Chart can be set to null through the property, so this guard is needed before the
			// client id is stamped on it.
			if (_ChartImage != null)
			{
				_ChartImage.ChartClientId = this.ClientID;
			}

			ControlBag objBag = new ControlBag("ipsChart");
			// The trailing slash is trimmed so the parts join cleanly: ApplicationPath "/" gives
			// "/core/dashboardImages/ChartImages.aspx", and "/app/" gives
			// "/app/core/dashboardImages/ChartImages.aspx". The Add calls are chained.
			objBag.Add("baseUrl", string.Format("{0}/{1}/{2}", Page.Request.ApplicationPath.TrimEnd('/'),
                    "core/dashboardImages", ("ChartImages.aspx")), true).
                Add("chartId", strChartId, true).
                Add("width", PixelWidth, true).
                Add("height", PixelHeight, true).
                Add("left", ServerControlUtils.AddPixels(Style["LEFT"]), true).
                Add("top", ServerControlUtils.AddPixels(Style["TOP"]), true).
                Add("position", Style["POSITION"], true).
                Add("vid", ((IWelririxPage) Page).ViewId, true).
                Add("id", ClientID, true);
			
			// The server writes only an empty img carrying the client id; everything else the
			// client needs travels in the bag, which is queued on the page's Commands.
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			writer.RenderBeginTag(HtmlTextWriterTag.Img); writer.RenderEndTag();
			((IWelririxPage)Page).Commands.Add(objBag);

        }
        #endregion

        /// <summary>
        /// Reads the numeric part of Width and truncates it to int whatever the unit, so 120.7px
        /// gives 120 and 50% gives 50; the setter always stores pixels.
        /// </summary>
        public int PixelWidth
        {
            get { return (int)Width.Value; }
            set { Width = new Unit(value, UnitType.Pixel); }
        }

        public int PixelHeight
        {
            get { return (int)Height.Value; }
            set { Height = new Unit(value, UnitType.Pixel); }
        }

        #region Unused Properties

        /// <summary>
        /// Each override in this region only forwards to the base. Browsable(false) hides it from
        /// the property grid, and Obsolete gives any code that uses it a compiler warning.
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is not used")]
        public override string AccessKey
        {
            get { return base.AccessKey; }
            set { base.AccessKey = value; }
        }

        [Browsable(false)]
        [Obsolete("This property is not used")]
        public override Color BorderColor
        {
            get { return base.BorderColor; }
            set { base.BorderColor = value; }
        }

        [Browsable(false)]
        [Obsolete("This property is not used")]
        public override Unit BorderWidth
        {
            get { return base.BorderWidth; }
            set { base.BorderWidth = value; }
        }

        [Browsable(false)]
        [Obsolete("This property is not used")]
        public override BorderStyle BorderStyle
        {
            get { return base.BorderStyle; }
            set { base.BorderStyle = value; }
        }

        [Browsable(false)]
        [Obsolete("This property is not used")]
        public override string CssClass
        {
            get { return base.CssClass; }
            set { base.CssClass = value; }
        }

        [Browsable(false)]
        [Obsolete("This property is not used")]

        public override bool EnableViewState
        {
            get { return base.EnableViewState; }
            set { base.EnableViewState = value; }
        }

        [Browsable(false)]
        [Obsolete("This property is not used")]
        public override bool Enabled
        {
            get { return base.Enabled; }
            set { base.Enabled = value; }
        }

        [Browsable(false)]
        [Obsolete("This property is not used")]
        public override short TabIndex
        {
            get { return base.TabIndex; }
            set { base.TabIndex = value; }
        }

        [Browsable(false)]
        [Obsolete("This property is not used")]
        public override bool Visible
        {
            get { return base.Visible; }
            set { base.Visible = value; }
        }

        #endregion
    }

    #region ChartDesigner

    public class ChartDesigner : ControlDesigner
    {
        /// <summary>
        /// Builds a fixed design-time div sized from the chart's pixel width and height and placed
        /// from its style values. The string writer is closed without receiving output, so the div
        /// has no inner content.
        /// </summary>
        public override string GetDesignTimeHtml()
        {
            ChartControl chart = Component as ChartControl;
            System.IO.StringWriter writer = new System.IO.StringWriter();
            HtmlTextWriter textWriter = new HtmlTextWriter(writer);
            textWriter.Close();
            writer.Close();

            return string.Format("<DIV style='width:{0};height:{1};border:solid blue 1px;overflow:hidden;left:{2};top:{3};position:{4}'>{5}</DIV>",
                chart.PixelWidth, chart.PixelHeight, chart.Style["LEFT"], chart.Style["TOP"], chart.Style["POSITION"],
                writer.ToString());
        }
    }
    #endregion

}
