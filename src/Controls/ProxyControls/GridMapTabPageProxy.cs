/*
 * Acts as a tab page inside the proxy layout. Render outputs just its child controls, while
 * RenderProperty emits a hidden DIV that describes the tab itself. Save writes its user-control
 * items, wrapped in the page's own tags unless it is marked as a temporary container.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.UI.Web.Controls;


namespace Welririx.UI.Web.Controls.ProxyControls
{
	[ToolboxItem(false)]
	public class GridMapTabPageProxy : TabPage, IAscxContainerProxy
	{
		public const string ElementName = "TABPAGE";
		private UserControlItemProxyCollection m_TabPageItemColl = new UserControlItemProxyCollection();
		private bool m_IsTemporaryContainer = false;

		private IControlProxy m_CollectionParent;

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IControlProxy CollectionParent
		{
			get { return m_CollectionParent; }
			set { m_CollectionParent = value; }
		}

		[Browsable(false)]
		public UserControlItemProxyCollection UserContItemColl
		{
			get { return m_TabPageItemColl; }
			set { m_TabPageItemColl = value; }
		}

		[Browsable(false)]
		public string AppletMoniker
		{
			get { return Moniker; }
			set { Moniker = value; }
		}

		[Browsable(false)]
		public string SrcTagName { get { return ElementName; } }

		[Browsable(false)]
		public string Namespace
		{
			get { return m_Namespace; }
			set
			{
				m_Namespace = value;
			}
		}

		[Browsable(false)]
		public string UndecoratedID{
			// Caches the ID with the decorator prefix stripped, computed only once a Page exists;
			// before that, the raw ID is returned and nothing is cached. If the stripped result is
			// empty, the cache stays empty and the work repeats on the next read.
			get{
				if(m_UndecoratedID.Length <= 0){
					if(Page!=null){
						string decorator = ProxyUtils.GetIdDecorator(this);
						m_UndecoratedID = ID.Substring(decorator.Length);
					}else{
						return ID;
					}
				}
				return m_UndecoratedID;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsTemporaryContainer
		{
			get { return m_IsTemporaryContainer; }
			set { m_IsTemporaryContainer = value; }
		}

		private string m_Namespace = "soltanor";
		private string m_UndecoratedID = "";


		public GridMapTabPageProxy() : base()
		{
		}

		public bool ShouldAddChild(Control child)
		{
			return true;
		}

		protected override void OnPreRender(EventArgs e){
		}

		#region Save
		public Result Save(HtmlTextWriter writer){
			Result r = Result.Success;
			// A temporary container writes no tag of its own, only its items, and those items are
			// indented one level either way.
			if(!IsTemporaryContainer){
				r = ProxyUtils.SaveBeginTag(this,writer);
			}
			if(r.IsSuccess){
				writer.Indent++;
				foreach(IUserControlItemProxy item in UserContItemColl){
					r = item.Save(writer);
					// The first failing item stops the loop; its Result skips the end tag and is
					// what the method returns.
					if(!r.IsSuccess)
						break;
				}
				writer.Indent--;
			}
			if(r.IsSuccess && !IsTemporaryContainer)
				r = ProxyUtils.SaveEndTag(this,writer);
			return r;
		}
		#endregion

		#region IProxyControl Save Methods
		public void RenderProperty(HtmlTextWriter writer)
		{
			string left = "0px";
			string top = "0px";
			// The "0px" defaults are replaced here by whatever the style holds for LEFT and TOP.
			left = Style["LEFT"];
			top = Style["TOP"];
			string display = Style["POSITION"];

			ProxyUtils.WriteServerControlsAttributes(this, writer);

			//Render those things that won't render normally.
			writer.AddAttribute("isTabPage", "true");
			writer.AddAttribute("Left", left);
			writer.AddAttribute("Top", top);
			writer.AddAttribute("DisplayName", this.Title);
			// The DIV is empty and hidden; its attributes alone describe the tab to the client.
			writer.AddStyleAttribute("display", "none");
			writer.AddAttribute("isProp", "true");

			writer.RenderBeginTag("DIV");
			writer.RenderEndTag();
		}
		#endregion

		protected override void Render(HtmlTextWriter writer)
		{
			// Only the children are written, so the tab page adds no wrapping element of its own.
			foreach (Control child in Controls)
			{
				child.RenderControl(writer);
			}
		}
	}
}
