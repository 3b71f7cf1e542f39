/*
 * Represents an address control on a design surface. It sets a 300-pixel width and absolute
 * positioning, and reports the element tag and namespace prefix used when the control is saved.
 * Render writes identifying, binding and position attributes and then hands off to the base
 * control's rendering. Draw paints a labelled box onto a Graphics surface at the control's
 * position. Save passes the control to ProxyUtils as a composite control, and the empty child list
 * property name signals that it takes no children.
 */
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI;
using Welririx.Core;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	/// <summary>
	/// Summary description for AddressControlProxy.
	/// </summary>
	[ToolboxItem(false)]
	public class AddressControlProxy : AddressControlBase, ICompositeControlProxy
	{
		private IControlProxy m_CollectionParent;
		/// <summary>
		/// Default element name reported by SrcTagName; the constructor that takes a tag replaces
		/// it.
		/// </summary>
		private string m_SrcTag = "ADDRESSCONTROLBASE";
		private string m_Namespace = "hwc";
		private string m_FollowsAfter = "";
		public AddressControlProxy() : base()
		{
			Width = new Unit(300, UnitType.Pixel);
			Style["POSITION"] = "absolute";
		}

		/// <summary>
		/// Same setup as the parameterless constructor, but records the given element name so
		/// SrcTagName returns it instead of the default.
		/// </summary>
		public AddressControlProxy(string sourceTag) : base()
		{
			Width = new Unit(300, UnitType.Pixel);
			Style["POSITION"] = "absolute";
			m_SrcTag = sourceTag;
		}


	
		#region IControlProxy Members
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string ChildListPropertyName
		{
			get {return "";} //This control does not take children.
		}

		/// <summary>
		/// Returns the name of the element in the .vshtm file.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string SrcTagName
		{
			get {return m_SrcTag;}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]	
		/// <summary>
		/// Gets the namespace prefix for the control.
		/// </summary>
		public string Namespace
		{
			get {return m_Namespace;}
			set {m_Namespace = value;}
		}
		
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]	
		public IControlProxy CollectionParent
		{
			get {return m_CollectionParent;}
			set {m_CollectionParent = value;}
		}

		public string FollowsAfter
		{
			get { return m_FollowsAfter;}
			set {m_FollowsAfter = value;}
		}

		/// <summary>
		/// Accepts every child without checking it.
		/// </summary>
		public bool ShouldAddChild(Control child)
		{
			return true;
		}
		
		#endregion

		/// <summary>
		/// Fills a wheat rectangle with a black border at the control's position and size, writes
		/// the client id five pixels in from the top-left corner, and always returns success.
		/// </summary>
		public Result Draw(System.Drawing.Graphics g) 
		{

			//General set up
			System.Drawing.Font font = new System.Drawing.Font("Arial", 10);
			System.Drawing.Pen pen = System.Drawing.Pens.Black;
			System.Drawing.Brush brush = System.Drawing.Brushes.Black;

			//Different set up
			System.Drawing.Brush fill = System.Drawing.Brushes.Wheat;
			float fWidth; 
			float fHeight;

			int iTop;
			int iLeft;

			fWidth = (float)(this.Width.Value);
			fHeight = (float)(this.Height.Value);
			// The position comes back through out parameters in top, left order, while the drawing
			// calls below take left first.
			ProxyUtils.GetControlPosition(this, out iTop, out iLeft);

			g.FillRectangle(fill, iLeft, iTop, fWidth, fHeight);
			g.DrawRectangle(pen, iLeft, iTop, fWidth, fHeight);
			// The $0 marker is replaced by the client id, so a ClientID of addr1 gives the text
			// Address Control "addr1".
			g.DrawString(@"Address Control ""$0""".Replace("$0", this.ClientID), 
				font, brush, iLeft+5, iTop+5);

			return Result.Success;
		}


		/// <summary>
		/// This override does not call the base method, so none of the base pre-render work runs
		/// for this control.
		/// </summary>
		protected override void OnPreRender(System.EventArgs e)
		{
		}

		protected override bool IsLazyLoaded()
		{
			return false;
		}

		/// <summary>
		/// HtmlTextWriter holds AddAttribute calls until the next RenderBeginTag, so every
		/// attribute added here lands on the first tag the base Render opens.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("id", ClientID);
			writer.AddAttribute("controltype", "ipsAddress");
			writer.AddAttribute("class", "ipsProxyControl");
			writer.AddAttribute("isAddressControl", "true");
			writer.AddAttribute("AppletMoniker", this.AppletMoniker);
			writer.AddAttribute("Bind", this.Bind);
			writer.AddAttribute("GroupTitle", GroupTitle);
			// Left and Top are copied from the inline style through AddPixels, so the position is
			// also available as plain attributes.
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(Style["TOP"]));

			base.Render(writer);
		}

		public Welririx.Core.Result Save(System.Web.UI.HtmlTextWriter writer)
		{
			return ProxyUtils.SaveCompositeControl(this, writer);
		}
	}//end class
}
