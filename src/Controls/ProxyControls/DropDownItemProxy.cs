/*
 * Represents one drop-down entry as a hidden, empty DIV whose attributes carry its Text, Value and
 * client id, so the client can rebuild the list from markup. Saving goes through
 * ProxyUtils.SaveControl, and Draw paints nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	[ToolboxItem(false)]
	public class DropDownItemProxy : DropDownItem, IControlProxy
	{
		private string m_Namespace = "soltanor";
		private IControlProxy m_CollectionParent;

		#region IControlProxy Members

		[Browsable(false)]
		public string Namespace
		{
		    get { return m_Namespace; }
		    set { m_Namespace = value; }
		}

		/// <summary>
		/// The tag name comes from the inherited ElementName rather than a fixed string.
		/// </summary>
		[Browsable(false)]
		public string SrcTagName { get { return ElementName; } }

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IControlProxy CollectionParent
		{
			get { return m_CollectionParent; }
			set { m_CollectionParent = value; }
		}

		#endregion

		public DropDownItemProxy() : base()
		{
		}

		#region IControlProxy Members
		
		/// <summary>
		/// The empty override skips the base item's pre-render work for the proxy.
		/// </summary>
		protected override void OnPreRender(EventArgs e){
		}

		public bool ShouldAddChild(Control child)
		{
			return true;
		}
		#endregion


		#region Draw
		/// <summary>
		/// Paints nothing, yet still reports success to the caller.
		/// </summary>
		public Result Draw(Graphics g){
			return Result.Success;
		}
		#endregion

		#region Save
		public Result Save(HtmlTextWriter writer){
			return ProxyUtils.SaveControl(this, writer);
		}
		#endregion

		protected override void Render(HtmlTextWriter writer)	{
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("Text", this.Text);
			writer.AddAttribute("Value", this.Value);
			writer.AddAttribute("controltype","ipsDropDownItemProxyManager");
			writer.AddAttribute("isCollection","true");
			writer.AddAttribute("id",this.ClientID);
			writer.AddAttribute("class","ipsProxyControl");
			writer.AddAttribute("isDropDownItem","true");
			// The DIV is hidden from view and has no content between its tags; it exists only to
			// carry the attributes queued above.
			writer.AddStyleAttribute("display", "none");
			writer.RenderBeginTag("DIV");
			writer.RenderEndTag();
		}

	}
}
