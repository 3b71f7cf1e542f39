/*
 * Represents an asset control on a design surface, with a 300-pixel default width and absolute
 * positioning. Render adds marker attributes, a height, a pixel position and the label offset, and
 * then lets the base control write its markup. The proxy members report the element tag and
 * namespace used for saving. Save passes the control to ProxyUtils as a single control, not as a
 * composite one.
 */
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI;
using Welririx.Core;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	/// <summary>
	/// Summary description for AssetControlProxy.
	/// </summary>
	[ToolboxItem(false)]
	public class AssetControlProxy : AssetControl, IControlProxy
	{
		private IControlProxy m_CollectionParent;
		private string m_SrcTag = "ASSETCONTROL";
		private string m_Namespace = "hwc";
		private string m_FollowsAfter = "";
		public AssetControlProxy() : base()
		{
			Width = new Unit(300, UnitType.Pixel);
			Style["POSITION"] = "absolute";
		}

		#region IControlProxy Members

		//Gets or sets a value indicating whether this control is visible.
		public new bool Visible
		{
			get {return base.Visible;}
			set {base.Visible = value;}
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
		/// This override does not call the base method, so the base pre-render work does not run.
		/// </summary>
		protected override void OnPreRender(System.EventArgs e)
		{
		}

		/// <summary>
		/// The attributes and styles queued here attach to the first tag the base Render opens.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("id", ClientID);
			writer.AddAttribute("controltype", "ipsAsset");
			writer.AddAttribute("class", "ipsProxyControl");
			writer.AddAttribute("isAssetControl", "true");

			// The height is 24 pixels unless a description is shown, in which case the base field
			// m_HeightWithDescription is used; with no description the style is HEIGHT:24px.
			writer.AddStyleAttribute("HEIGHT", (HasDescriptionDisplay ? m_HeightWithDescription : 24) + "px");
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(Style["TOP"]));
			// Only the numeric Value is written, without a unit suffix.
			writer.AddAttribute("LabelOffset", LabelOffset.Value.ToString());
			base.Render(writer);
		}

		public Result Save(HtmlTextWriter writer)
		{
			return ProxyUtils.SaveControl(this, writer);
		}
	}
}
