/*
 * Stands in for a GroupArea on the design surface. The proxy is positioned absolutely and renders
 * as the base GroupArea, adding the shared ProxyUtils attributes and markers such as controltype
 * "ipsGroupArea" and isGroupArea. It keeps the composite-proxy bookkeeping: parent proxy,
 * namespace prefix defaulting to "hwc", and tag name taken from GroupArea.ElementName. It accepts
 * every child and saves through ProxyUtils.SaveCompositeControl.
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
	public class GroupAreaProxy : GroupArea, ICompositeControlProxy
	{
		private string m_Namespace = "hwc";
		private GroupArea m_GroupArea;
		private IControlProxy m_CollectionParent;
		private System.String m_FollowsAfter = "";

		#region GroupArea Specific
		/// <summary>
		/// Width and Height start empty, so no size is set until one is assigned.
		/// </summary>
		public GroupAreaProxy()
		{
			Width = System.Web.UI.WebControls.Unit.Empty;
			Height = System.Web.UI.WebControls.Unit.Empty;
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
			// Only pixel heights are kept; any other unit is replaced, so "50%" becomes 400px
			// while "120px" stays 120px.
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
		public GroupArea WelririxGroupArea
		{
			get
			{
				return m_GroupArea;
			}
			set
			{
				m_GroupArea = value;
			}
		}	 

		[Browsable(false)]
		public string SrcTagName //ICompositeControlProxy Implementation
		{
			get
			{
				return GroupArea.ElementName;
			}
		}
		#endregion GroupArea Specific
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
		/// Empty override, so the base GroupArea's pre-render step does not run for the proxy.
		/// </summary>
		protected override void OnPreRender (System.EventArgs e)
		{
		}

		protected override void Render(    HtmlTextWriter writer )
		{			
			// All attributes must be added before base.Render, because HtmlTextWriter applies
			// queued attributes to the next tag it opens.
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("controltype", "ipsGroupArea");
			writer.AddAttribute("class","ipsProxyControl");
			// Left and Top are copied out of the inline style so they also appear as plain
			// attributes on the rendered element.
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(Style["TOP"]));
			writer.AddAttribute("isGroupArea","true");
			base.Render( writer );
		}

		public Result Save( HtmlTextWriter writer )
		{
			Result result = Result.Success;
			result = ProxyUtils.SaveCompositeControl(this, writer);
			return result;
		}
	}
}
