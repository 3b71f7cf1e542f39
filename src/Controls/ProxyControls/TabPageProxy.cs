namespace Welririx.UI.Web.Controls.ProxyControls
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Welririx.Core;

	[ToolboxItem(false)]
	public class TabPageProxy : TabPage, IAscxContainerProxy
	{
		public const string ElementName = "TABPAGE";
		#region Local Members
		//-------------------------------------------------------------------------
		private string m_Namespace = "hwc";
		private string m_UndecoratedID = "";
		private UserControlItemProxyCollection m_TabPageItemColl;
		private bool m_IsTemporaryContainer;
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
		public UserControlItemProxyCollection UserContItemColl
		{
			get
			{
				return m_TabPageItemColl;
			}
			set
			{
				m_TabPageItemColl = value;
			}
		}

		[Browsable(false)]
		public string AppletMoniker
		{
			get
			{
				return this.Moniker;
			}
			set
			{
				this.Moniker = value;
			}
		}

		[Browsable(false)]
		public string SrcTagName
		{
			get
			{
				return TabPageProxy.ElementName;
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
		public string UndecoratedID
		{
			get
			{
				if (m_UndecoratedID.Length <= 0)
				{
					if (this.Page != null)
					{
						string idDecorator = ProxyUtils.GetIdDecorator(this);
						m_UndecoratedID = this.ID.Substring(idDecorator.Length);
					}
					else return this.ID;
				}
				return this.m_UndecoratedID;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsTemporaryContainer
		{
			get
			{
				return m_IsTemporaryContainer;
			}
			set
			{
				m_IsTemporaryContainer = value;
			}
		}

		//-------------------------------------------------------------------------
		#endregion

		//*********************************/
		#region Constructor
		//*********************************/
		public TabPageProxy()
		{
			this.m_TabPageItemColl = new UserControlItemProxyCollection();
		}
		//*********************************/
		#endregion //Constructor
		//*********************************/

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}

		protected override void OnPreRender(EventArgs e)
		{

		}

		//******************************************/
		#region Save Implementation [imprelementation|ISSAControlProxy] -- DO NOT EDIT/REMOVE THIS REGION
		//******************************************/

		public Result Save(System.Web.UI.HtmlTextWriter writer)
		{
			Result r = Result.Success;
			if (!this.IsTemporaryContainer)
				r = ProxyUtils.SaveBeginTag(this, writer);
			if (r.IsSuccess && !this.IsTemporaryContainer)
				r = ProxyUtils.SaveEndTag(this, writer);
			return r;
		}

		public void RenderProperty(HtmlTextWriter writer)
		{
			string left = "0px", top = "0px";
			left = ServerControlUtils.AddPixels(Style["LEFT"]);
			top = ServerControlUtils.AddPixels(Style["TOP"]);

			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("controltype", "ipsTabPageItemProxyManager");
			writer.AddAttribute("isCollection", "true");
			writer.AddAttribute("id", this.ClientID);
			writer.AddAttribute("class", "ipsProxyControl");
			writer.AddAttribute("isTabPage", "true");
			writer.AddAttribute("Left", left);
			writer.AddAttribute("Top", top);
			writer.AddAttribute("DisplayName", this.Title);
			writer.AddStyleAttribute("display", "none");
			writer.AddAttribute("isProp", "true");
			writer.RenderBeginTag("DIV");
			writer.RenderEndTag();
		}

		//*****************************************
		#endregion //imprelementation|ISSAControlProxy
		//*****************************************


		//******************************/
		#region Recover Children
		//******************************/

		protected override void Render(HtmlTextWriter writer)
		{
		}

		//******************************/
		#endregion //Recover Children
		//******************************/
	}
}
