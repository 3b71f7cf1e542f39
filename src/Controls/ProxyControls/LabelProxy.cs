/*
 * Stands in for a Label on the design surface. Render fills in a default 150px by 20px size when
 * none is set and adds the proxy attributes. It then shows a placeholder text from GetProxyText,
 * forcing hidden labels visible but disabled so they still appear. Text, visibility and enabled
 * state are restored after the base render. Save goes straight to ProxyUtils.SaveControl.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	[ToolboxItem(false)]
	public class LabelProxy : Label, IControlProxy
	{
		/// <summary>
		/// Size starts empty; Render supplies the defaults.
		/// </summary>
		public LabelProxy()
		{
			Width = Unit.Empty;
			Height = Unit.Empty;
		}
		string m_SrcTag = "LABEL";
		private IControlProxy m_CollectionParent;

		private string m_Namespace = "hwc";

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
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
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

		protected override void OnPreRender (System.EventArgs e)
		{
		}
		/// <summary>
		/// Bind wins over Text: Bind "Name" shows "[Name]". With neither set, the placeholder names
		/// the ID, as in Label id="lbl1".
		/// </summary>
		protected virtual string GetProxyText()
		{
			string text;
			if(Bind!=null && Bind.Length>0)
				text = '[' + Bind + ']';
			else if(Text!=null && Text.Length>0)
				text = Text;
			else
				text = "Label id=\"" + ID + "\"";
			return text;
		}

        /// <summary>
        /// The bag key matches the controltype attribute written in Render.
        /// </summary>
        protected override ControlBag getControlBag()
        {
            return new ControlBag("ipsLabelProxy");
        }

        protected override void Render(HtmlTextWriter writer)
		{
            // These defaults are assigned to the control itself and are not undone after
            // rendering, unlike Text and visibility below.
            this.Width = (this.Width == Unit.Empty) ? new Unit("150px") : this.Width;
            this.Height = (this.Height == Unit.Empty) ? new Unit("20px") : this.Height;

			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("controltype", "ipsLabelProxy");
			writer.AddAttribute("class","ipsProxyControl");
            writer.AddAttribute("isLabel","true");
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(Style["TOP"]));
            writer.AddAttribute("Width", this.Width.ToString());
            writer.AddAttribute("Height", this.Height.ToString());
			// The real values are saved so the placeholder and forced visibility last only for
			// this render; Save still sees the label's own Text.
			string savedText = Text;
			bool savedVisible = IsVisible;
			bool savedEnabled = Enabled;
			Text = GetProxyText();
			// A hidden label is drawn visible but disabled, so it stays on the design surface
			// without looking active.
			if(!IsVisible)
			{
				IsVisible = true;
				Enabled = false;
			}
			base.Render(writer);
			Text = savedText;
			IsVisible = savedVisible;
			Enabled = savedEnabled;
		}

		/// <summary>
		/// Written through the shared single-control save.
		/// </summary>
		public Result Save(HtmlTextWriter writer)
		{
			return ProxyUtils.SaveControl(this, writer);
		}
	}
}
