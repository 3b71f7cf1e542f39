using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing.Design;
using System.Drawing;
using System.ComponentModel;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	[ToolboxItem(false)]
	public class NavigationBarProxy : NavigationBar, ICompositeControlProxy
	{
		private IControlProxy m_CollectionParent;

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IControlProxy CollectionParent //ICompositeControlProxy Implementation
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
		public string SrcTagName //ICompositeControlProxy Implementation
		{
			get
			{
				return NavigationBar.ElementName;
			}
		}

		private string m_Namespace = "hwc";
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
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public string ChildListPropertyName //ICompositeControlProxy Implementation
		{
			get
			{
				return "Items";
			}
		}

		public NavigationBarProxy()
		{
            // Background colour given so the bar stands out on the design surface.
            BackColor = System.Drawing.Color.FromArgb(221, 226, 233);
		}

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}

		public Result Save(HtmlTextWriter writer)
		{
            // When Items is empty, Button children found in the markup are put into Items so they
            // are saved.
            if (Items.Count == 0)
            {
                foreach (Control child in this.Controls)
                {
                    if (child is Button)
                    {
                        Items.Add((Button)child);
                    }
                }
            }
            
            foreach (Button button in Items)
			{ 
				// Position, left and top are removed in both cases, since the CSS keys may be
				// stored either way; buttons are saved without absolute placement inside the bar.
				button.Attributes.CssStyle.Remove("POSITION"); 
				button.Attributes.CssStyle.Remove("position"); 
				button.Attributes.CssStyle.Remove("left");
				button.Attributes.CssStyle.Remove("LEFT");
				button.Attributes.CssStyle.Remove("top");
				button.Attributes.CssStyle.Remove("TOP");
			}

			 return ProxyUtils.SaveCompositeControl(this, writer);
		}

		/// <summary>
		/// Empty on purpose; the bar is drawn only through RenderSpecial, called by NavBarHolder.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
		}

        /// <summary>
        /// Draws the bar as a DIV holding its buttons, marked isNavBar for the editor.
        /// </summary>
        internal void RenderSpecial(HtmlTextWriter writer)
        {
            ProxyUtils.WriteServerControlsAttributes(this, writer); 
            writer.AddAttribute("id", this.ClientID);
            writer.AddAttribute("isNavBar","true");
            writer.AddAttribute("class","dorverenToolbar ipsProxyControl");
            writer.AddAttribute("Left", ServerControlUtils.AddPixels(Style["LEFT"]));
            writer.AddAttribute("Top", ServerControlUtils.AddPixels(Style["TOP"]));
            writer.RenderBeginTag("DIV");

            // code is needed here so that saved form keep buttons within 
            // style tags and not in children with proper z-indexes
            ReorderButtons();
            this.RenderChildren(writer);
            writer.RenderEndTag();

        }


	}
}

/// <summary>
/// A new NavBarHolder type is defined here because the HtmlGenericControl renders
/// a few HTML tags around the containing content so we do some customization here
/// in order to keep the HTML rendered output clean and consistent.
/// </summary>
namespace Welririx.UI.Web.Controls
{
	[ToolboxItem(false)]
	public class NavBarHolder : GroupBox
	{
		private ProxyControls.NavigationBarProxy m_NavBar;
		public ProxyControls.NavigationBarProxy NavBar
		{
			get {return m_NavBar;}
			set {m_NavBar = value;}
		}
		protected override void RenderChildren(HtmlTextWriter writer)
		{
			// Only render if NavBar is not null
			// this removes problems rendering main
			// page tags when dealing with user controls
			if(m_NavBar!=null)
				m_NavBar.RenderSpecial(writer);
		}
	}
}
