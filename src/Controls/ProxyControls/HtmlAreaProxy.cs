/*
 * Stands in for an HTMLComments rich-text area on the design surface. Rendering first copies the
 * text of the first Literal child into Text, then writes an empty, absolutely positioned DIV that
 * carries the editor attributes and the control's client id. Save writes Text verbatim between the
 * proxy's begin and end tags, or falls back to ProxyUtils.SaveControl when Text is empty.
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
	public class HtmlAreaProxy : HTMLComments , IControlProxy
	{
		/// <summary>
		/// Tag name reported to the save helpers.
		/// </summary>
		string m_SrcTag = "HTMLComments";
		private IControlProxy m_CollectionParent;

		private string m_Namespace = "hwc";

		#region HtmlArea Specific
		public HtmlAreaProxy()
		{
			Style["POSITION"] = "absolute";
		}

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
		public string SrcTagName
		{
			get
			{
				return m_SrcTag;
			}
		}
		#endregion HtmlArea Specific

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

		protected override void OnPreRender (System.EventArgs e)
		{
		}

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}

		protected override void Render(    HtmlTextWriter writer )
		{			
			
			// Only the first Literal counts; later ones are ignored, and with no Literal child
			// Text keeps its earlier value.
			foreach(Control child in this.Controls)
			{
			if(child is Literal)
				{
				Text = ((Literal)child).Text;
					break;
				}
			}
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("id", this.ClientID);
			writer.AddAttribute("controltype", "ipsRichTextEditor");
			writer.AddAttribute("class", "ipsProxyControl dorverenRichTextEditor");		
			writer.AddAttribute("isHtmlArea", "true");
			writer.AddStyleAttribute("position","absolute");
			// Only the numeric part of Width is used, with "px" appended; a width of 300px gives
			// width:300px.
			writer.AddStyleAttribute("width",this.Width.Value + "px");
			writer.AddStyleAttribute("left", ServerControlUtils.AddPixels(Style["LEFT"]));
			writer.AddStyleAttribute("top", ServerControlUtils.AddPixels(Style["TOP"]));
  			// The DIV is left empty; the text is not rendered into it here and is only held in
  			// Text for Save.
  			writer.RenderBeginTag("DIV");
			writer.RenderEndTag();
		}

		public Result Save( HtmlTextWriter writer )
		{
			Result result = Result.Success;
			// The end tag is written only if the begin tag succeeded, so a failed begin leaves no
			// dangling close.
			if(Text != null && Text.Length > 0)
			{
				result = ProxyUtils.SaveBeginTag( this, writer );
				if(result.IsSuccess)
				{
					writer.Write(Text);
					result = ProxyUtils.SaveEndTag(this, writer);
				}
			}
			else
			{
				result = ProxyUtils.SaveControl(this, writer);
			}
			return result;
		}			
	}
}
