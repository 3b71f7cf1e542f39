/*
 * Represents a text template on a design surface. It keeps the height in pixels and defaults to 50
 * by 20 pixels with absolute positioning. The base TextTemplate's Labels property is named as the
 * child list, and Save passes the control to ProxyUtils as a composite control. Render adds marker
 * attributes and the pixel position, then lets the base class write the template text and its
 * labels.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using Welririx.Core;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	/// <summary>
	/// Summary description for TextTemplateProxy.
	/// </summary>
	[ToolboxItem(false)]
	public class TextTemplateProxy : TextTemplate, ICompositeControlProxy
	{
		private IControlProxy m_CollectionParent;
		private bool m_IsControlsLockedIn;
		private bool m_IsDragDisabled;

		private string m_Namespace = "hwc";

		/// <summary>
		/// Any height that is not in pixels is replaced with 20px; for example, setting 50% stores
		/// 20px, while pixel values are kept as given.
		/// </summary>
		override public Unit Height
		{
			get
			{
				return base.Height;
			}
			set
			{
				if(value.Type != UnitType.Pixel)
				{
					value = Unit.Parse("20px");
				}
				base.Height = value;
			}
		}

		public TextTemplateProxy() : base()
		{
			// A width of 50 pixels replaces the 100-pixel width set by the base constructor.
			Width = new Unit(50, UnitType.Pixel);
			Height = new Unit(20, UnitType.Pixel);
			Style["POSITION"] = "absolute";
		}

		#region IControlProxy Members
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string ChildListPropertyName
		{
			// Names the base TextTemplate's Labels property as the place where child controls are
			// kept.
			get {return "Labels";}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public IControlProxy CollectionParent
		{
			get {return m_CollectionParent;}
			set {m_CollectionParent = value;}
		}

		[Browsable(false)]
		public string SrcTagName
		{
			get {return ElementName;}
		}

		[Browsable(false)]
		public string Namespace
		{
			get {return m_Namespace;}
			set {m_Namespace = value;}
		}


		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public bool IsControlsLockedIn
		{
			get{return m_IsControlsLockedIn;}
			set{m_IsControlsLockedIn = value;}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsDragDisabled
		{
			get{return m_IsDragDisabled;}
			set{m_IsDragDisabled = value;}
		}

		#endregion

		#region IControlProxy Members

		/// <summary>
		/// Called by the Control Proxy Object Manager when another control is trying to add
		/// child controls to this object.  
		/// </summary>
		/// <returns>Returns a value indicating whether it's OK to add the given control as a child of this control.  </returns>
		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}
		#endregion


		protected override void OnPreRender(System.EventArgs e)
		{
		}

		/// <summary>
		/// The base rendering opens its DIV right after registering the command bag, so the
		/// attributes queued here end up on that DIV.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			Welririx.Core.Result result = Result.Success;

			// This cast runs outside the base class's try block, so a page that does not implement
			// IWelririxPage throws here instead of writing error text.
			string basePath = ((IWelririxPage)this.Page).BasePath + "TextTemplate/";
			string left = "-1px";
			string top = "-1px";
			left = ServerControlUtils.AddPixels((string)Style["LEFT"]);
			top = ServerControlUtils.AddPixels((string)Style["TOP"]);
			string position = (string)Style["POSITION"];

			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("isTextTemplate", "true");

			writer.AddAttribute("Left", left);
			writer.AddAttribute("Top", top);
			writer.AddAttribute("class", "ipsProxyControl");
			writer.AddAttribute("controltype", "ipsTextTemplate");
			base.Render(writer);
		}

		public Result Save(HtmlTextWriter writer)
		{
			Result result = Result.Success;
			result = ProxyUtils.SaveCompositeControl(this, writer);
			return result;
		}
	}
}
