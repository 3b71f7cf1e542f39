namespace Welririx.UI.Web.Controls.ProxyControls
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Welririx.Core;

	[ToolboxItem(false)]
	public class TreeNodeWebProxy : TreeNodeWeb, ICompositeControlProxy
	{
		#region Local Members
		//-------------------------------------------------------------------------
		IControlProxy m_CollectionParent;
		private string m_Namespace = "hwc";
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


		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string ChildListPropertyName
		{
			get
			{
				return "Children";
			}
		}

		[Browsable(false)]
		public virtual string Namespace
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

		[Browsable(false)]
		public string SrcTagName
		{
			get
			{
				return ElementName;
			}
		}

		//-------------------------------------------------------------------------
		#endregion

		//*********************************/
		#region Constructor
		//*********************************/
		public TreeNodeWebProxy()
		{
		}
		//*********************************/
		#endregion //Constructor
		//*********************************/
		protected override void OnPreRender(System.EventArgs e)
		{
		}

		//---------------------------------
		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}
		//---------------------------------

		public Result Draw(Graphics g)
		{
			return Result.Success;
		}

		//******************************************/
		#region Save Implementation [imprelementation|ISSAControlProxy] -- DO NOT EDIT/REMOVE THIS REGION
		//******************************************/
		public Result Save(System.Web.UI.HtmlTextWriter writer)
		{
			return ProxyUtils.SaveCompositeControl(this, writer);
		}

		//*****************************************
		#endregion //imprelementation|ISSAControlProxy
		//*****************************************
	}
	public class TreeRootNodeProxy : TreeNodeWebProxy, ICompositeControlProxy, IControlProxy
	{
		public new const string ElementName = "ROOTNODE";
		#region IControlProxy Members
		[Browsable(false)]
		public new string SrcTagName
		{
			get
			{
				return "RootNode";
			}
		}

		private string m_Namespace = "";
		[Browsable(false)]
		public override string Namespace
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

		//*********************************/
		#region Constructor
		//*********************************/
		public TreeRootNodeProxy()
		{
		}
		//*********************************/
		#endregion //Constructor
		//*********************************/

		//-------------------------------------------------------------------------
		#endregion
	}
}
