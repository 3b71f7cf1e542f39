/*
 * Stands in for a GroupBox on the design surface. It starts at 100px by 20px, positioned
 * absolutely, and renders as the base GroupBox with the shared ProxyUtils attributes and markers
 * such as controltype "ipsFieldSet" and isGroupBox. Besides the composite-proxy bookkeeping
 * (parent proxy, "hwc" namespace, tag name from GroupBox.ElementName), it holds two flags,
 * IsControlsLockedIn and IsDragDisabled. Both flags are hidden from the property grid and from
 * designer serialization. Saving goes through ProxyUtils.SaveCompositeControl.
 */
using System;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing.Design;
using System.ComponentModel;
using Welririx.Core;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	[ToolboxItem(false)]
	public class GroupBoxProxy : GroupBox, ICompositeControlProxy
	{
		private IControlProxy m_CollectionParent;
		private bool m_IsControlsLockedIn = false;
        private bool m_IsDragDisabled = false;

		private string m_Namespace = "hwc";

		#region Group Box Specifc

		public GroupBoxProxy()
		{
			// 20px is a pixel unit, so it passes the Height setter's pixel check unchanged.
			Width = new System.Web.UI.WebControls.Unit("100px");
			Height = new System.Web.UI.WebControls.Unit("20px");
			Style["POSITION"] = "absolute";
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public string ChildListPropertyName //ICompositeControlProxy Implementation
		{
			get
			{
				return "";
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IControlProxy CollectionParent //ICompositeControlProxy Implementation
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
		
		public override Unit Height
		{
			get
			{
				return base.Height;
			}
			// Any non-pixel height, such as "3em", is replaced by 400px; pixel heights are stored
			// as given.
			set
			{
				if (value.Type != UnitType.Pixel)
				{
					value = System.Web.UI.WebControls.Unit.Parse("400px");
				}
				base.Height = value;
			}
		}

		[Browsable(false)]
		public string SrcTagName //ICompositeControlProxy Implementation
		{
			get
			{
				return GroupBox.ElementName;
			}
		}
		#endregion Group Box Specifc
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

		/// <summary>
		/// Defaults to false.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public bool IsControlsLockedIn
		{
			get
			{
				return m_IsControlsLockedIn;
			}
			set
			{
				m_IsControlsLockedIn = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public bool IsDragDisabled
		{
			get
			{
				return m_IsDragDisabled;
			}
			set
			{
				m_IsDragDisabled = value;
			}
		}

		private System.String m_FollowsAfter = "";

		public string FollowsAfter
		{
			get{return m_FollowsAfter;}
			set{m_FollowsAfter = value;}
		}

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}

		/// <summary>
		/// Empty override, so the base GroupBox's pre-render step is skipped for the proxy.
		/// </summary>
		protected override void OnPreRender (System.EventArgs e)
		{
		}
			
		protected override void Render( HtmlTextWriter writer )
		{			
			// Attributes are queued before base.Render because HtmlTextWriter attaches them to the
			// next tag it opens; adding them afterwards would miss the element.
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("controltype", "ipsFieldSet");
			writer.AddAttribute("class","ipsProxyControl");
			writer.AddAttribute("isGroupBox","true");
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(Style["TOP"]));
			base.Render( writer );
		}

		/// <summary>
		/// The whole box, including its children, is written through the shared composite save.
		/// </summary>
		public Result Save( HtmlTextWriter writer )
		{
			Result result = Result.Success;
			result = ProxyUtils.SaveCompositeControl(this, writer);
			return result;
		}
	}
}
