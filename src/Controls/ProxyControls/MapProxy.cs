/*
 * Renders a map on a design surface in two parts. The first is a hidden element that carries the
 * control's attributes and position. The second is a visible nested frame with a title bar and an
 * empty body. Image paths are built from the page's base path, so the page must implement
 * IWelririxPage. The proxy members report the tag and namespace, and Save passes the control to
 * ProxyUtils as a single control.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using Welririx.Core;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	/// <summary>
	/// Summary description for MapProxy.
	/// </summary>
	[ToolboxItem(false)]
	public class MapProxy : Map, IControlProxy
	{
		public const string ElementName = "MAP";

		private IControlProxy m_CollectionParent;
		private string m_SrcTag = "MAP";
		private string m_Namespace = "hwc";

		public MapProxy() : base()
		{
			Style["POSITION"] = "absolute";
		}

		#region IControlProxy Members

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string SrcTagName
		{
			get {return m_SrcTag;}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string Namespace
		{
			get {return m_Namespace;}
			set { m_Namespace = value;}
		}
		#endregion

		#region IControlProxy Members


		public Welririx.Core.Result Save(System.Web.UI.HtmlTextWriter writer)
		{
			return ProxyUtils.SaveControl(this, writer);
		}

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IControlProxy CollectionParent
		{
			get {return m_CollectionParent;}
			set {m_CollectionParent= value;}
		}
		#endregion


		#region Implementation
		protected override void Render(HtmlTextWriter writer)
		{
			Welririx.Core.Result result = Result.Success;

			// If the page does not implement IWelririxPage, this cast throws InvalidCastException,
			// and nothing in this method catches it.
			string basePath = ((IWelririxPage)this.Page).BasePath + "Map/";
			string left = "-1px";
			string top = "-1px";
			string position = "absolute";
			left = ServerControlUtils.AddPixels((string)Style["LEFT"]);
			top = ServerControlUtils.AddPixels((string)Style["TOP"]);
			position = Style["POSITION"];

			// The first element is styled display:none and flagged isProp, so it carries the
			// serialized attributes and coordinates without drawing anything.
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("isMap", "true");
			writer.AddAttribute("Left", left);
			writer.AddAttribute("Top", top);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			writer.AddAttribute("isProp", "true");
			writer.RenderBeginTag(Map.ElementName);
			writer.RenderEndTag();


			// The second element is an outer wrapper placed with the same position, left, top and
			// z-index as the first.
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_Outer");
			writer.AddStyleAttribute("POSITION", position);
			writer.AddStyleAttribute("Left", left);
			writer.AddStyleAttribute("Top", top);
			writer.AddStyleAttribute("Z-INDEX", (string)Style["Z-INDEX"]);
			writer.RenderBeginTag(Map.ElementName);

			// The height and overflow styles attach to the inner element opened next, so content
			// beyond the control's height is clipped.
			writer.AddStyleAttribute("HEIGHT", Height.ToString());
			writer.AddStyleAttribute("OVERFLOW", "hidden");

			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_main");
			writer.AddAttribute("ms_positioning", "GridLayout");
			writer.RenderBeginTag(Map.ElementName);

			string hide = "display:none;";

			// When HasHeader is false, the display:none rule is appended to the table's style and
			// the title bar is hidden.
			writer.Write("<table id='mapHeader' cellspacing='0' cellpadding='0' border='0' style='table-layout:fixed;height:18px;width:100%;border-collapse:collapse;");
			if(!HasHeader)
			{
				writer.Write(hide);
			}
			writer.Write("'>");
			// The title label gets the id ClientID_gbTitle and the fixed text Map Title.
			writer.Write(@"<tr style='width:100%;'><td style='width:100%;text-overflow:ellipsis; overflow:hidden;' nowrap class='Text' background='{0}'>&nbsp;<label id='{1}'>{2}</label></td>",
				basePath+"GBH_TextBG.gif", ClientID+"_gbTitle", "Map Title");

			string maximizeMinimizeImage = "GBH_Icon_Max.gif";
			// The hide string goes into this image's style unconditionally, so the maximize icon
			// is always hidden.
			writer.Write(@"<td background='{0}' width=20px bgcolor='#FFFEF6'><img src='{1}' border='0' style='{2}MARGIN-RIGHT: 7px;Cursor:hand;'  id={3} align='right' /></td>",
				new object[]{basePath+"GBH_TextBG.gif", basePath+maximizeMinimizeImage, hide, ClientID+"_maxMinImage"});
			writer.Write(@"</tr></table>");

			string unsetHeightOverflow = "overflow:visible;";
			// The body div is written empty, with its overflow set to visible.
			writer.Write(@"<DIV id=""" + ClientID + @"_bodyDiv"" isGroupBoxBody='true' style='{0}' >"
				, unsetHeightOverflow);
			
			writer.Write(@"</DIV>");

			// Closes the inner element first and then the outer one, the reverse of the order in
			// which they were opened.
			writer.RenderEndTag();
			writer.RenderEndTag();
		}
		#endregion
	}
}
