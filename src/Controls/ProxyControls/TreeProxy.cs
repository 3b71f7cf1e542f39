namespace Welririx.UI.Web.Controls.ProxyControls
{
	using System;
	using System.ComponentModel;
    using System.Drawing;
    using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using Welririx.Core;

	[ToolboxItem(false)]
	public class TreeProxy : Tree, ICompositeControlProxy
	{
		#region Local Members
		//-------------------------------------------------------------------------
		private string m_SrcTag = "TREE";
		private string m_Namespace = "hwc";
		IControlProxy m_CollectionParent;
		TreeRootNodeProxy m_RootNode = new TreeRootNodeProxy();
		//-------------------------------------------------------------------------
		#endregion

		#region IControlProxy Members
		//-------------------------------------------------------------------------

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public IControlProxy CollectionParent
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


		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
		[Browsable(false)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public TreeNodeWeb RootNode
		{
			get
			{
				return m_RootNode;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SrcTagName
		{
			get
			{
				return m_SrcTag;
			}
		}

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

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string ChildListPropertyName
		{
			get
			{
				return "";
			}
		}

		//-------------------------------------------------------------------------

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return false;
		}

		//-------------------------------------------------------------------------
		#endregion

		protected override void OnPreRender(EventArgs e)
		{

		}

		public Result Draw(Graphics g)
		{
			Font tempFont = new Font("Arial", 10);
			Pen p = Pens.Black;
			Brush b = Brushes.Black;
			int x, y;
			ProxyUtils.GetControlPosition(this, out x, out y);
			float width, height;
			width = (float)this.Width.Value;
			height = (float)this.Height.Value;
			g.DrawRectangle(p, y, x, width - 1, height - 1);
			g.DrawString("Tree id=" + this.ID, tempFont, b, y + 2, x + 2);
			return Result.Success;
		}

        protected override void Render(HtmlTextWriter writer)
        {
            ProxyUtils.WriteServerControlsAttributes(this, writer);

            writer.AddAttribute("isTree", "true");
            writer.AddAttribute("Left", ServerControlUtils.AddPixels(this.Style["LEFT"]));
            writer.AddAttribute("Top", ServerControlUtils.AddPixels(this.Style["TOP"]));
            writer.AddAttribute("isProp", "true");
            writer.AddStyleAttribute("Display", "none");
            writer.RenderBeginTag("DIV");
            writer.RenderEndTag();

            HtmlGenericControl outerTag = new HtmlGenericControl("div");
            HtmlGenericControl innerTag = new HtmlGenericControl("div");
            Literal literal = new Literal();
            outerTag.Controls.Add(innerTag);
            innerTag.Controls.Add(literal);

            innerTag.Style["WIDTH"] = this.Width.ToString();
            innerTag.Style["HEIGHT"] = this.Height.ToString();
            innerTag.Style["OVERFLOW"] = "hidden";

            outerTag.Style["LEFT"] = ServerControlUtils.AddPixels(this.Style["LEFT"]);
            outerTag.Style["TOP"] = ServerControlUtils.AddPixels(this.Style["TOP"]);
            outerTag.Style["POSITION"] = "absolute";
            outerTag.Style["FILTER"] = (this.Visible) ? "" : "progid:DXImageTransform.Microsoft.Alpha(opacity=25)";

            innerTag.Style["BORDER"] = "Solid black 1px";
            innerTag.Style["BACKGROUND"] = "LightGray";
            innerTag.Attributes.Add("class", "Label");
            literal.Text = "Tree id=" + this.ID;

            string clientId = this.ClientID + "_Outer";
            outerTag.ID = clientId;

            outerTag.RenderControl(writer);
        }

		//******************************************/
		#region Save Implementation [imprelementation|ISSAControlProxy] -- DO NOT EDIT/REMOVE THIS REGION
		//******************************************/
		public Result Save(System.Web.UI.HtmlTextWriter writer)
		{
			Result res = Result.Success;
			res = ProxyUtils.SaveCompositeControl(this, writer);
			return res;
		}

		#endregion
	}
}
