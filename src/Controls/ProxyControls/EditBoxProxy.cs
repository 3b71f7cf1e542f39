/*
 * Shows an edit box on the layout surface as a proxy. Render adds marker attributes, temporarily
 * swaps in a placeholder value and forces a hidden box to draw disabled, then restores every
 * property it changed. Save writes a non-empty Text as-is between the begin and end tags, and
 * otherwise saves the whole control through ProxyUtils.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	[ToolboxItem(false)]
	public class EditBoxProxy : EditBox, IControlProxy
	{
		private string m_Namespace = "soltanor";
		private IControlProxy m_CollectionParent;
		private string m_FollowsAfter = "";
		public EditBoxProxy() : base()
		{
			//default Width,Height
			Width = new Unit("100px");
			Height = new Unit("20px");
			this.Style["POSITION"] = "absolute";

		}

		/// <summary>
		/// Passes straight through to the base Visible, so Render's save-and-restore works on the
		/// same flag.
		/// </summary>
		public new bool Visible{
			get { return base.Visible; }
			set { base.Visible=value; }
		}	


		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SrcTagName { get { return ElementName; } }

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Namespace
		{
			get { return m_Namespace; }
			set
			{
				m_Namespace = value;
			}
		}
		public override bool IsTabStop()
		{
			return false;
		}
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IControlProxy CollectionParent
		{
			get { return m_CollectionParent; }
			set { m_CollectionParent = value; }
		}
		
		#region IControlProxy Members

		public string FollowsAfter
		{
			get { return m_FollowsAfter; }
			set { m_FollowsAfter = value;}
		}

		#endregion
		#region ControlBag creation - The Control Bag is a way to communicate properties back to the client
		protected override ControlBag getControlBag()
		{
			return new ControlBag("ipsTextboxProxy");
		}
		#endregion
		
		/// <summary>
		/// The empty override keeps the base class's popup population from running for the proxy.
		/// </summary>
		protected override void PopulateSystemPopups(IWelririxPage ihp, ControlBag propertyBag)
		{
		}

		protected override void Render(HtmlTextWriter writer)
		{			
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("controltype", "ipsTextboxProxy");
			writer.AddAttribute("class","ipsProxyControl");
			writer.AddAttribute("isEditBox", "true");
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(Style["TOP"]));
			object savedValue = Value;
			bool savedVisible = Visible;
			bool savedEnabled = Enabled;
			// A bound box shows its binding instead of data: Bind "CustomerName" makes the drawn
			// value "[CustomerName]". Value, Visible and Enabled are all put back after
			// base.Render.
			if(!String.IsNullOrEmpty(this.Bind)){
				Value = "["+this.Bind+"]";
			}
			if (!Visible)
			{
				this.Visible = true;
				this.Enabled = false;
			}
			base.Render(writer);
			Value = savedValue;
			Visible = savedVisible;
			Enabled = savedEnabled;
		}
		#region Save
		public Result Save(HtmlTextWriter writer){
			// When Text is non-empty, it goes to the writer as-is between the begin and end tags.
			// When Text is null or empty, the whole control is saved by ProxyUtils.SaveControl
			// instead.
			Result r = Result.Success;
			//Save text directly, without tags;
			if(Text!=null && Text.Length>0){
				r = ProxyUtils.SaveBeginTag(this,writer);
				if(r.IsSuccess){
					writer.Write(Text);
					r = ProxyUtils.SaveEndTag(this,writer);
				}
			}else{
				r= ProxyUtils.SaveControl(this, writer);
			}
			return r;
		}
		#endregion

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}	
	}
}
