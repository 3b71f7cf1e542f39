/*
 * Stands in for a drop-down box on the layout surface. Render emits the control with proxy marker
 * attributes, followed by a DIV of its Items. Draw paints a static picture of the control onto a
 * Graphics surface. Save writes the begin tag, the children and the end tag in turn. A hidden box
 * is still rendered, but disabled, and its Visible and Enabled state is restored afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	[ToolboxItem(false),
	 DefaultProperty("ServerControl"), 
	 ToolboxData("<{0}:DropDownBox runat=server></{0}:DropDownBox>"),]
	public class DropDownBoxProxy : DropDownBox, ICompositeControlProxy
	{
		private string m_SrcTag = "DROPDOWNBOX";
		private string m_Namespace = "soltanor";
		private IControlProxy m_CollectionParent;
		private string m_FollowsAfter = "";

		public DropDownBoxProxy() : base()
		{
			//default Width,Height
			Width = new Unit("100px");
			Height = new Unit("20px");
			Style["POSITION"] = "absolute";

		}

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SrcTagName { get { return m_SrcTag; } }

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Namespace
		{
			get { return m_Namespace; }
			set
			{
				m_Namespace = value;
			}
		}

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IControlProxy CollectionParent
		{
			get { return m_CollectionParent; }
			set { m_CollectionParent = value; }
		}
		
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ChildListPropertyName { get { return "Items"; } }
		
		public string FollowsAfter
		{
			get { return m_FollowsAfter; }
			set { m_FollowsAfter = value;}
		}

		/// <summary>
		/// The empty override keeps the base class's pre-render work from running for the proxy.
		/// </summary>
		protected override void OnPreRender(EventArgs e){
		}

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}

		#region Draw
		public Result Draw(Graphics g){
			//use default font
			//use default pen
			System.Drawing.Font ArialFont = new System.Drawing.Font("Arial", 10);
			Pen pen = Pens.Black;
			Brush brush = Brushes.Black;
			
			int t,l;
			ProxyUtils.GetControlPosition(this,out t,out l);

			float w = (float)Width.Value;
			//height of this is already set
			float h=(float)Height.Value;
			// A LabelOffset of zero falls back to 50. With Width 100, the inner box then starts at
			// l+50 and is 100-50-13 = 37 pixels wide.
			float labelOffset = (float)LabelOffset.Value;
			if(labelOffset==0.0)
				labelOffset=50.0f;

			//draw label
			string label = LabelText;
			int nextLeft = (int)g.MeasureString(label, ArialFont).Width;
			
			// The label sits to the left of the control: its measured width plus a 10 pixel gap is
			// subtracted from the left edge.
			g.DrawString(LabelText,ArialFont,brush,l-nextLeft-10,t);

			//figure out inner dropdown box
			ProxyUtils.DrawRectangle(pen,l+labelOffset,t,w-labelOffset-13,20,g);

			//draw dropdown button
			float x = l+w-8;
			// The 13 by 13 button square starts 8 pixels before the right edge and 7 below the
			// top. The three lines drawn after the fill trace a downward arrow inside it.
			float y = t+7;
			float width = 13;
			float height = 13;
			g.FillRectangle(new SolidBrush(Color.FromArgb(221,226,233)), x, y, width, height);
			g.DrawRectangle(pen,x,y,width,height);
			g.DrawLine(pen,x+4,y+5,x+11,y+5);
			g.DrawLine(pen,x+4,y+5,x+8,y+10);
			g.DrawLine(pen,x+8,y+10,x+11,y+5);
			
			return Result.Success;
		}
		#endregion

		protected override Result BindEnum()
		{
			//BindEnum needs to be inherited so that the base class doesn't call it.
			return Result.Success;		//the child class won't have an enum anyways
		}

		protected override void Render(HtmlTextWriter writer)
		{
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("controltype", "ipsDropDownbox");
			writer.AddAttribute("class","ipsProxyControl");
			writer.AddAttribute("isDropDownBox", "true");
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(Style["TOP"]));
			bool savedVisible = Visible;
			bool savedEnabled = Enabled;
			// A hidden box is forced visible but disabled for drawing, so it stays present on the
			// surface. Both flags go back to their saved values right after base.Render.
			if (!Visible)
			{
				Visible = true;
				Enabled = false;
			}
			base.Render(writer);
			Visible = savedVisible;
			Enabled = savedEnabled;
			writer.AddAttribute("id", ClientID+"_collection");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			//render each one of the items
			foreach(DropDownItem item in Items)
			{
				// Queued before each item so the attribute lands on the item's own first tag,
				// tying every item back to this box's ClientID.
				writer.AddAttribute("controlid", ClientID);
				item.RenderControl(writer);
			}
			writer.RenderEndTag();
		}
		#region Save
		public Result Save(HtmlTextWriter writer){
			// Each step runs only if the previous one succeeded, and the first failing Result is
			// the one returned.
			Result r = ProxyUtils.SaveBeginTag(this, writer);
			if(r.IsSuccess)
				r = ProxyUtils.SaveChildren(this, writer);
			if(r.IsSuccess)
				r = ProxyUtils.SaveEndTag(this, writer);
			return r;
		}
		#endregion
	}
}
