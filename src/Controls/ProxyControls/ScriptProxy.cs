/*
 * A positioned WebControl that takes no children and represents a script area on a design surface.
 * It stores script Text and reports the SCRIPT tag and namespace prefix used for saving. Render
 * writes only an empty DIV, whose attributes and inline style carry its id, marker attributes,
 * position and size. Save passes the control to ProxyUtils as a single control.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using System.ComponentModel;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	/// <summary>
	/// Summary description for ScriptProxy.
	/// </summary>
	[ToolboxItem(false)]
	public class ScriptProxy : WebControl, IControlProxy
	{
		#region Fields
		private IControlProxy m_CollectionParent;
		private string m_Text;
		#endregion

		#region public Properties
		public string Text
		{
			get {return m_Text;}
			set {m_Text = value;}
		}
		#endregion

		#region Contructor
		public ScriptProxy() : base()
		{
			Style["POSITION"] = "absolute";
		}
		#endregion
		#region IControlProxy Members
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public IControlProxy CollectionParent
		{
			get {return m_CollectionParent;}
			set {m_CollectionParent= value;}
		}

		private string m_SrcTag = "SCRIPT"; 
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string SrcTagName
		{
			get {return m_SrcTag;}
		}

		private string m_Namespace = "hwc";
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public string Namespace
		{
			get {return m_Namespace;}
			set {m_Namespace = value;}
		}
		#endregion

		#region IControlProxy Members


		/// <summary>
		/// Refuses every child, which matches the empty DIV that Render writes.
		/// </summary>
		public bool ShouldAddChild(Control child)
		{
			return false;
		}

		#endregion

		#region Overrides
		protected override void OnPreRender(System.EventArgs e)
		{
		}

		/// <summary>
		/// Returns the stored Text; a subclass can override it to supply different text.
		/// </summary>
		protected virtual string GetProxyText()
		{
			return m_Text;
		}

		/// <summary>
		/// This method does not call the base Render, so Text is not written into the output.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("id", ClientID);

			//the following is for the legacy code
			writer.AddAttribute("controltype", "ipsScriptArea");

			writer.AddAttribute("class", "ipsProxyControl");
			writer.AddAttribute("isScriptArea", "true");
			// The position is written twice: here as inline style, and below as Left and Top
			// attributes.
			writer.AddStyleAttribute("left", ServerControlUtils.AddPixels(Style["LEFT"]));
			writer.AddStyleAttribute("top", ServerControlUtils.AddPixels(Style["TOP"]));
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(Style["TOP"]));
			// Height and Width come from Unit.ToString, so a height of 120 pixels is written as
			// 120px.
			writer.AddStyleAttribute("height", Height.ToString());
			writer.AddStyleAttribute("width", Width.ToString());
			writer.AddStyleAttribute("position", Style["POSITION"]);

			//This control currently does not support children.

			//For designer
			writer.RenderBeginTag("DIV");
			writer.RenderEndTag();
		}

		#endregion

		public Result Save(HtmlTextWriter writer)
		{
			return ProxyUtils.SaveControl(this, writer);
		}
	}
}
