namespace Welririx.UI.Web.Controls.ProxyControls
{
	using System;
	using System.ComponentModel;
    using System.Drawing;
    using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Welririx.Core;

	[ToolboxItem(false)]
	public class UserControlContainerProxy : UserControlContainer, IUserControlContainerProxy, IAscxContainerProxy
	{
		#region IControlProxy Members
		//-------------------------------------------------------------------------

		[Bindable(false)]
		[Browsable(false)]
		public UserControlItemProxyCollection UserContItemColl
		{
			get
			{
				return this.m_UserContItemColl;
			}
			set
			{
				this.m_UserContItemColl = value;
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

		private string m_Namespace = "hwc";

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

		private string m_UndecoratedID = "";

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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
		//follow stuff
		//-------------------------------------------------------------------------

		public string FollowsAfter
		{
			get
			{
				return m_FollowsAfter;
			}
			set
			{
				m_FollowsAfter = value;
			}
		}

		private string m_FollowsAfter = "";

		//-------------------------------------------------------------------------
		#endregion

		#region Local Members
		//-------------------------------------------------------------------------
		private UserControlItemProxyCollection m_UserContItemColl;
		private bool m_IsTemporaryContainer;
		IControlProxy m_CollectionParent;
		//-------------------------------------------------------------------------
		#endregion

		#region Invalid Properties Hiding
		//-------------------------------------------------------------------------

		[Browsable(false)]
		[Obsolete("This Property is not available for this control")]
		[Bindable(false)]
		public override System.String AccessKey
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
		[Obsolete("This Property is not available for this control")]
		[Bindable(false)]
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
		[Obsolete("This Property is not available for this control")]
		[Bindable(false)]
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
		[Obsolete("This Property is not available for this control")]
		[Bindable(false)]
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
		[Obsolete("This Property is not available for this control")]
		[Bindable(false)]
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
		[Obsolete("This Property is not available for this control")]
		[Bindable(false)]
		public override System.String CssClass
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
		[Obsolete("This Property is not available for this control")]
		[Bindable(false)]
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
		[Obsolete("This Property is not available for this control")]
		[Bindable(false)]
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
		[Obsolete("This Property is not available for this control")]
		[Bindable(false)]
		public override System.String ToolTip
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

		[Browsable(false)]
		[Obsolete("This Property is not available for this control")]
		[Bindable(false)]
		public override System.Boolean Visible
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
		[Obsolete("This Property is not available for this control")]
		[Bindable(false)]
		public override System.Boolean EnableViewState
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
		[Obsolete("This Property is not available for this control")]
		[Bindable(false)]
		public override System.String BackImageUrl
		{
			get
			{
				return base.BackImageUrl;
			}
			set
			{
				base.BackImageUrl = value;
			}
		}

		[Browsable(false)]
		[Obsolete("This Property is not available for this control")]
		[Bindable(false)]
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

		[Browsable(false)]
		[Obsolete("This Property is not available for this control")]
		[Bindable(false)]
		public override System.Web.UI.WebControls.HorizontalAlign HorizontalAlign
		{
			get
			{
				return base.HorizontalAlign;
			}
			set
			{
				base.HorizontalAlign = value;
			}
		}

		//-------------------------------------------------------------------------
		#endregion

		//*********************************/
		#region Constructor
		//*********************************/
		public UserControlContainerProxy()
		{
			m_UserContItemColl = new UserControlItemProxyCollection();
			this.Style["POSITION"] = "absolute";
		}
		//*********************************/
		#endregion //Constructor
		//*********************************/

		//-------------------------------------------------------------------------
		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}
		//-------------------------------------------------------------------------

		//------------------------------
		protected override void OnLoad(EventArgs e)
		{
			//don't do nothing.
		}

		//******************************************/
		#region Save Implementation [imprelementation|ISSAControlProxy] -- DO NOT EDIT/REMOVE THIS REGION
		//******************************************/

		public Result Save(System.Web.UI.HtmlTextWriter writer)
		{
			Result r = Result.Success;
			foreach (UserControlItemProxy ucip in UserContItemColl)
			{
				r = ucip.Save(writer);
				if (r.HasFailed) break;
			}
			if (r.IsSuccess && !m_IsTemporaryContainer)
				r = ProxyUtils.SaveControl(this, writer);
			return r;
		}

		//-----------------------------------
		#endregion //imprelementation|ISSAControlProxy
		//-----------------------------------

		//*******************************        
		#region Rendering
		//*******************************        

		protected override bool IsLazyLoaded()
		{
			return false;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("controltype", "ipsPlaceholder");
			writer.AddAttribute("class", "ipsProxyControl");
			writer.AddAttribute("isUccProxy", "true");
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(this.Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(this.Style["TOP"]));
			base.Render(writer);
		}

		//*******************************        
		#endregion //Rendering
		//*******************************        
	}
}
