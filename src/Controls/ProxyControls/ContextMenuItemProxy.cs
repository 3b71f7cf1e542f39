/*
 * Represents a context menu command on a design surface. Render copies the command's rule, applet,
 * display text, visibility and access id into attributes on one empty DIV, and Save passes the
 * control to ProxyUtils. SrcTagName returns the fixed text MenuCommand. ElementName holds the
 * upper-case form, which this class does not read.
 */
using System; 
using System.ComponentModel; 
using System.Web; 
using System.Web.UI.WebControls; 
using System.Web.UI; 


namespace Welririx.UI.Web.Controls.ProxyControls
{
	public class ContextMenuItemProxy : MenuCommand, IControlProxy
	{
		private string m_Namespace = "hwc";
		public const string ElementName = "MENUCOMMAND";

		#region IControlProxy Members
		[Browsable(false)]		
		public string Namespace
		{
			get {return m_Namespace;}
			set {m_Namespace = value;}
		}
		
		[Browsable(false)]		
		public string SrcTagName
		{
			get {return "MenuCommand";}
		}
		
		private IControlProxy m_CollectionParent;
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IControlProxy CollectionParent
		{
			get {return m_CollectionParent;}
			set {m_CollectionParent= value;}
		}
		#endregion

		public ContextMenuItemProxy() : base()
		{}

		protected override void OnPreRender(System.EventArgs e)
		{}

		#region IControlProxy Members


		public bool ShouldAddChild(Control child)
		{
			return true;
		}

		public Welririx.Core.Result Save(HtmlTextWriter writer)
		{
			return ProxyUtils.SaveControl(this, writer);
		}

		#endregion

		/// <summary>
		/// This method does not call the base Render, so the only output is a single empty DIV that
		/// carries all the attributes below.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("id", ClientID);
			writer.AddAttribute("ServerRuleParameter", ServerRuleParameter);
			writer.AddAttribute("ServerRule", ServerRule);
			writer.AddAttribute("AppletMoniker", AppletMoniker);
			writer.AddAttribute("DisplayText", DisplayText);
			// The boolean and the access id are turned into text with ToString, which gives True
			// or False and decimal digits.
			writer.AddAttribute("IsInitiallyVisible", IsInitiallyVisible.ToString());
			writer.AddAttribute("ViewAccessId", ViewAccessId.ToString());

			//the following is just to appease the designer.
			writer.AddAttribute("controltype", "ipsContextMenuItem");
			// Together with the class and marker attributes, this tags the element as a collection
			// item rather than a standalone control.
			writer.AddAttribute("isCollection", "true");
			writer.AddAttribute("class", "ipsProxyControl");
			writer.AddAttribute("isContextMenuItem", "true");
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(Style["TOP"]));
			writer.RenderBeginTag("DIV");
			writer.RenderEndTag();
		}
	}
}
