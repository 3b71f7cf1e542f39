/*
 * Presents a button as an absolutely positioned proxy element on a client-side layout surface,
 * then writes its ContextMenu commands into a hidden collection DIV right after it. Rendering and
 * saving pass the shared work to ProxyUtils and ServerControlUtils. On top of that shared work,
 * this class adds the marker attributes that identify the element as a button proxy and the menu
 * list.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using Welririx.UI.Web.Controls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	[ToolboxItem(false)]
	public class ButtonProxy : Button, ICompositeControlProxy
	{
		private string m_SrcTag = "BUTTON";
		private string m_Namespace = "soltanor";
		private IControlProxy m_CollectionParent;
		private string m_FollowsAfter = "";
	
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
		public string ChildListPropertyName { get { return "ContextMenu"; } }

		public string FollowsAfter
		{
			get { return m_FollowsAfter; }
			set { m_FollowsAfter = value;}
		}
		
		public ButtonProxy() : base()
		{
			// Absolute positioning lets the LEFT and TOP style values, which Render echoes as the
			// Left and Top attributes, place the button on the surface.
			Style["POSITION"] = "absolute";
		}
		
		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}

		#region ControlBag creation - The Control Bag is a way to communicate properties back to the client
		
		protected override ControlBag getControlBag()
		{
			return new ControlBag("ipsButtonProxy");
		}
		#endregion
	
		protected override void Render(HtmlTextWriter writer)
		{
			// Attributes queued on the writer attach to the next begin tag it renders, so
			// everything added here must come before base.Render to land on the button's own
			// element.
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("controltype", "ipsButtonProxy");
			writer.AddAttribute("class","ipsProxyControl");
			writer.AddAttribute("isButton", "true");
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(Style["TOP"]));
			base.Render(writer);
			
			//Create the collection
			writer.AddAttribute("class", "contentMenuProxy");
			writer.AddAttribute("isCollection", "true");
			writer.AddAttribute("controlId", ClientID);
			// For a ClientID of "btn1" the collection gets the id "btn1_collection", while
			// controlId carries the plain ClientID so the client can pair the list with its
			// button.
			writer.AddAttribute("id", ClientID+"_collection");
			writer.AddStyleAttribute("display", "none");
			writer.RenderBeginTag("DIV");
			//render each one of the commands
			foreach(MenuCommand item in ContextMenu)
			{
				item.RenderControl(writer);
			}
			writer.RenderEndTag();
		}
		#region Save
		public Result Save(HtmlTextWriter writer){
			return ProxyUtils.SaveCompositeControl(this, writer);
		}
		#endregion
	}
}
