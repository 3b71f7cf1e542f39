/*
 * Provides proxy versions of a grid and its columns. GridProxy renders the grid with marker
 * attributes, then a DIV of its Columns, each tagged with the grid's ClientID; it saves itself as
 * a composite control whose child list is Columns. GridColumnProxy renders each column as a
 * hidden, empty DIV that carries its zoom settings, view access id and client id, and saves
 * through ProxyUtils.SaveControl.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	[ToolboxItem(false)]
	public class GridProxy : Grid, ICompositeControlProxy
	{
		private string m_KeyColumnName;
		private IControlProxy m_CollectionParent;
		private string m_Namespace = "soltanor";
		private string m_FollowsAfter = "";

		public GridProxy() : base()
		{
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

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ChildListPropertyName
		{
			//This bit of identification marks the object as a collection, allowing control children to persist
			get { return "Columns"; }
		}

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IControlProxy CollectionParent
		{
			get { return m_CollectionParent; }
			set { m_CollectionParent = value; }
		}

		public override bool IsTabStop()
		{
			return false;
		}

		/// <summary>
		/// The Editor attribute names GridColumnSelectionEditor as the designer's UITypeEditor for
		/// picking the key column's name.
		/// </summary>
		[Category("Data"), Editor("Welririx.UI.Web.Controls.GridColumnSelectionEditor", "System.Drawing.Design.UITypeEditor"), Description("The key column of the grid."), DefaultValue("")]
		public string KeyColumn
		{
			get{return m_KeyColumnName;}
			set{m_KeyColumnName = value;}
		}

		//Used for client side proxy rendering
		public string FollowsAfter
		{
			get { return m_FollowsAfter; }
			set { m_FollowsAfter = value;}
		}

		protected override void OnPreRender(EventArgs e){
		}

		protected override ControlBag GetControlBag()
		{
			return new ControlBag("ipsDataGridProxy");
		}

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}
		
		#region Save
		public Result Save(HtmlTextWriter writer){
			return ProxyUtils.SaveCompositeControl(this, writer);
		}
		#endregion
		#region Draw
		public Result Draw(Graphics g){
			return Result.Success;
		}
		#endregion


		protected override void Render(HtmlTextWriter writer)
		{
			// Marker attributes are queued before the shared attributes and base.Render, so all of
			// them land on the first tag the base grid writes.
			writer.AddAttribute("controltype", "ipsDataGrid");
			writer.AddAttribute("isProp", "true");
			writer.AddAttribute("class","ipsProxyControl");
			writer.AddAttribute("isGrid", "true");
			writer.AddAttribute("Left", ServerControlUtils.AddPixels(Style["LEFT"]));
			writer.AddAttribute("Top", ServerControlUtils.AddPixels(Style["TOP"]));

			ProxyUtils.WriteServerControlsAttributes(this, writer);
			base.Render(writer);
			// With a ClientID of "grid1", the column list is wrapped in a DIV with the id
			// "grid1_collection".
			writer.AddAttribute("id", ClientID+"_collection");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			//render each child
			foreach (GridColumn col in Columns)
			{
				// Queued again for every column, because the writer clears queued attributes once
				// a begin tag consumes them.
				writer.AddAttribute("controlId", ClientID);
				col.RenderControl(writer);
			}
			writer.RenderEndTag();
		}
	}

	public class GridColumnProxy : GridColumn, IControlProxy
	{
		public GridColumnProxy() : base(){
		}

		/// <summary>
		/// The empty override skips the base column's pre-render work for the proxy.
		/// </summary>
		protected override void OnPreRender(EventArgs e){
		}


		#region IControlProxy Members
		private string m_Namespace = "soltanor";
		private IControlProxy m_CollectionParent;

		[Browsable(false)]
		public string Namespace
		{
			get { return m_Namespace; }
			set { m_Namespace = value; }
		}

		[Browsable(false)]
		public string SrcTagName { get { return ElementName; } }

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IControlProxy CollectionParent
		{
			get { return m_CollectionParent; }
			set { m_CollectionParent = value; }
		}

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			return true;
		}

		#endregion

		#region Save
		public Result Save(HtmlTextWriter writer){
			return ProxyUtils.SaveControl(this, writer);
		}
		#endregion

		protected override void Render(HtmlTextWriter writer)
		{			
			ProxyUtils.WriteServerControlsAttributes(this, writer);
			// Zoom, ZoomColumn and ZoomRule are copied onto the hidden DIV so the client can read
			// them from markup.
			writer.AddAttribute("Zoom", Zoom);
			writer.AddAttribute("ZoomColumn", ZoomColumn);
			writer.AddAttribute("ZoomRule", ZoomRule);

			writer.AddAttribute("controltype", "ipsGridColumnProxyManager");
			writer.AddAttribute("isCollection","true");
			writer.AddAttribute("isGridColumn","true");
			writer.AddAttribute("id",ClientID);
			writer.AddAttribute("class","ipsProxyControl");
			// ViewAccessID is converted to text so it can travel as an attribute value.
			writer.AddAttribute("ViewAccessID",ViewAccessID.ToString());
			writer.AddStyleAttribute("display", "none");

			writer.RenderBeginTag("DIV");
			writer.RenderEndTag();
		}

		#region Inheritance
		/// <summary>
		/// The empty override keeps the base class's enum handling from running for proxy columns.
		/// </summary>
		protected override void HandleEnums(JSONObject attributes, Welririx.Core.Business.Component comp, DataType dataType)
		{
		}
		#endregion
	}
}
