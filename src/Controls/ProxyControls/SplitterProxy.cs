namespace Welririx.UI.Web.Controls.ProxyControls
{
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Welririx.Core;

	[ToolboxItem(false)]
	public class SplitterProxy : Splitter, ICompositeControlProxy
	{
		#region Local Members
		//-------------------------------------------------------------------------
		private string m_SrcTag = "Splitter";
		private string m_Namespace = "hwc";
		IControlProxy m_CollectionParent;
		//-------------------------------------------------------------------------
		#endregion

		#region IControlProxy Members
		//-------------------------------------------------------------------------

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public IControlProxy CollectionParent
		{
			get
			{
				return m_CollectionParent;
			}
			set
			{
				m_CollectionParent = value;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SrcTagName
		{
			get
			{
				return m_SrcTag;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Namespace
		{
			get
			{
				return m_Namespace;
			}
			set
			{
				m_Namespace = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string ChildListPropertyName
		{
			get
			{
				return "";
			}
		}

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}

		private Control GetGroupBox(int position)
		{
			int i = 1;
			Control gb = null;
			foreach (Control cont in this.Controls)
			{
				if (cont is GroupBox && i == position)
				{
					gb = cont;
					break;
				}
				i++;
			}
			return gb;
		}

		private Control GetChild(string id)
		{
			Control con = null;
			foreach (Control cont in this.Controls)
			{
				if (cont.ID == id)
				{
					con = cont;
					break;
				}
			}
			return con;
		}

		//-------------------------------------------------------------------------
		#endregion

		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
			string uri = ((IWelririxPage)this.Page).BasePath + "Splitter/";
			if (LeftSideGroupBox == string.Empty || RightSideGroupBox == string.Empty)
			{
				LeftSideGroupBox = string.Empty;
				RightSideGroupBox = string.Empty;
				foreach (Control cont in this.Controls)
				{
					if (cont is GroupBox)
					{
						if (LeftSideGroupBox == string.Empty)
						{
							LeftSideGroupBox = cont.ID;
						}
						else if (RightSideGroupBox == string.Empty)
						{
							RightSideGroupBox = cont.ID;
						}
						else
							throw new System.ArgumentException("More than 2 group boxes in the splitter " + this.ID);
					}
				}
			}
			writer.AddAttribute("id", this.ClientID);
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("isSplitter", "true");
			writer.AddStyleAttribute("LEFT", ServerControlUtils.AddPixels(this.Style["LEFT"]));
			writer.AddStyleAttribute("TOP", ServerControlUtils.AddPixels(this.Style["TOP"]));
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(this.Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(this.Style["TOP"]));

			writer.AddAttribute("isProp", "true");
			writer.AddAttribute("controltype", "ipsSplitterProxy");
			if ((Style["POSITION"] != null) && (Style["POSITION"].Length > 0))
			{
				writer.AddStyleAttribute("POSITION", Style["POSITION"]);
				writer.AddStyleAttribute("Z-INDEX", Style["Z-INDEX"]);
			}
			writer.AddStyleAttribute("WIDTH", this.Width.ToString());
			writer.AddAttribute("class", "ipsProxyControl Splitter SplitterFullScreen FollowBottomEdge FollowRightEdge");
			writer.AddStyleAttribute("OVERFLOW", "hidden");
			writer.RenderBeginTag("DIV");
			writer.Write("<DIV id=\"" + this.ClientID + "_leftside\" class=\"SplitterLeft FollowBottomEdge\" isSplitterDiv=\"true\" style=\"height:100%;position:absolute;overflow:hidden;left:0px;width:" + InitialLeftSideWidth.ToString() + "\">");
			// draw left
			Control con = this.FindControl(LeftSideGroupBox);
			if (con == null) // Need this to support contained gboxes
				con = this.Page.FindControl(LeftSideGroupBox);
			if (con != null)
				con.RenderControl(writer);
			writer.Write("</DIV>");
			writer.Write("<DIV id=\"" + this.ClientID + "_center\" class=\"SplitterCenter FollowBottomEdge\" frozen=true style=\"height:100%;position:absolute;left:" + InitialLeftSideWidth.ToString() + ";\"></div>");
			writer.Write("<DIV id=\"" + this.ClientID + "_rightside\" class=\"SplitterRight FollowBottomEdge FollowRightEdge\" isSplitterDiv=\"true\" style=\"height:100%;width:100%;position:absolute;overflow:hidden;left:" + (InitialLeftSideWidth.Value + 6).ToString() + "px;\">");
			// draw right
			con = this.FindControl(RightSideGroupBox);
			if (con == null) // Need this to support contained gboxes
				con = this.Page.FindControl(RightSideGroupBox);
			if (con != null)
				con.RenderControl(writer);
			writer.Write("</div>");
			writer.RenderEndTag();
		}
		//-------------------------------------------------------------------------

		//******************************************/
		#region Save Implementation [imprelementation|ISSAControlProxy] -- DO NOT EDIT/REMOVE THIS REGION
		//******************************************/

		public Result Save(System.Web.UI.HtmlTextWriter writer)
		{
			return ProxyUtils.SaveCompositeControl(this, writer);
		}

		#endregion
	}
}
