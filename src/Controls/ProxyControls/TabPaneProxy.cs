namespace Welririx.UI.Web.Controls.ProxyControls
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Welririx.Core;
	using static Welririx.Core.ServerApplication;

	[ToolboxItem(false)]
	public class TabPaneProxy : TabPane, ICompositeControlProxy
	{
		#region Local Members
		//-------------------------------------------------------------------------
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


		[Browsable(false)]
		public string SrcTagName
		{
			get
			{
				return ElementName;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ChildListPropertyName
		{
			get
			{
				return "Pages";
			}
		}

		[Browsable(false)]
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

		[Browsable(false)]
		public override string TabBodyClass
		{
			get
			{
				return "ContentManagerTabBody";
			}
			set
			{
			}
		}

		[Browsable(false)]
		public override string BodyText
		{
			get
			{
				return Strings.LoadLocalString("TabPaneProxy_BodyText");
			}
			set
			{
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
		}

		//-------------------------------------------------------------------------

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}
		//-------------------------------------------------------------------------
		#endregion


		//******************************************/
		#region Save Implementation [imprelementation|ISSAControlProxy] -- DO NOT EDIT/REMOVE THIS REGION
		//******************************************/

		public Result Save(System.Web.UI.HtmlTextWriter writer)
		{
			return ProxyUtils.SaveCompositeControl(this, writer);
		}
		//-----------------------------------
		#endregion //imprelementation|ISSAControlProxy
		//-----------------------------------

		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
			string position = this.Style["POSITION"];
			string left = ServerControlUtils.AddPixels(Style["LEFT"]);
			string top = ServerControlUtils.AddPixels(Style["TOP"]);
			ProxyUtils.WriteServerControlsAttributes(this, writer);

			writer.AddAttribute("controltype", "ipsTabset");
			writer.AddAttribute("class", "ipsProxyControl");
			writer.AddAttribute("id", this.ClientID);
			writer.AddAttribute("isTabPane", "true");
			writer.AddStyleAttribute("Left", left);
			writer.AddStyleAttribute("Top", top);
			writer.AddAttribute("Left", left);
			writer.AddAttribute("Top", top);
			writer.AddAttribute("isProp", "true");
			if (!this.FollowsBottomEdge)
				writer.AddStyleAttribute("Height", this.Height.ToString());
			if (!this.FollowsRightEdge)
				writer.AddStyleAttribute("Width", this.Width.ToString());
			writer.AddStyleAttribute("POSITION", position);
			writer.AddStyleAttribute("Z-INDEX", Style["Z-INDEX"]);
			writer.RenderBeginTag("DIV");
			writer.AddAttribute("id", this.ClientID + "_collection");
			writer.RenderBeginTag("DIV");
			foreach (TabPageProxy tp in Pages)
			{
				tp.RenderProperty(writer);
			}
			writer.RenderEndTag(); //DIV
			writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID + "_main");
			writer.AddAttribute("class", "proxyTabPane");
			writer.AddStyleAttribute("OVERFLOW", "hidden");
			writer.RenderBeginTag("DIV");

			if (this.BodyText.Length > 0)
				writer.Write(this.BodyText);
			writer.RenderEndTag(); //DIV
			if (this.FollowsBottomEdge || this.FollowsRightEdge)
			{
				writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Script);
				writer.Write(ControlUtils.GetFindControlScript("gbox", this.ClientID, "document", "", ""));
				if (this.FollowsRightEdge)
					writer.Write(String.Format(@"addExpressionWidthControl(gbox);"));
				if (this.FollowsBottomEdge)
					writer.Write(String.Format(@"addExpressionHeightControl(gbox);"));
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}

		//-------------------------------------------------------------------------

		//******************************/
		#region Recover Children
		//******************************/

		protected override string OnClickTabPageFunction(System.Web.UI.HtmlTextWriter writer)
		{
			return null;
		}

		//******************************/
		#endregion //Recover Children
		//******************************/
	}
}
