using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	[ToolboxItem(false)]
	public class CheckBoxProxy : CheckBox, IControlProxy
	{
		private string m_SrcTag = "CHECKBOX";
		private string m_Namespace = "soltanor";
		private IControlProxy m_CollectionParent;
		private string m_FollowsAfter = "";

		public CheckBoxProxy() : base()
		{
			//default Width
			Width = new Unit("300px");
			Style["POSITION"] = "absolute";
		}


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

		
		#region IControlProxy Members

		public string FollowsAfter
		{
			get { return m_FollowsAfter; }
			set { m_FollowsAfter = value;}
		}

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}
		#endregion

		protected override void Render(HtmlTextWriter writer)
		{
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			writer.AddAttribute("controltype", "ipsCheckBoxProxy");
			writer.AddAttribute("class","ipsProxyControl");
			writer.AddAttribute("isCheckBox", "true");
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(Style["TOP"]));
			// Items have a "SelectionChange" event that can get attached
			// to save difficulty in development. Uncheck it if it exists; it is put back after drawing.
			string savedRule = this.SelectionChangeRuleId;
			this.SelectionChangeRuleId = "";
			// A hidden check box is still drawn, but disabled, so it stays selectable in the
			// layout; its own state is put back after drawing.
			bool savedVisible = IsVisible;
			bool savedEnabled = Enabled;
			if (!IsVisible)
			{
				this.IsVisible = true;
				this.Enabled = false;
			}
			base.Render(writer);
			IsVisible = savedVisible;
			Enabled = savedEnabled;
			this.SelectionChangeRuleId = savedRule;
		}
		#region Save
		/// <summary>
		/// The control has no children, so a plain single-element save is enough.
		/// </summary>
		public Result Save(HtmlTextWriter writer){
			return ProxyUtils.SaveControl(this, writer);
		}
		#endregion
	}
}
