/*
 * Makes a SearchGridLayout that can save itself as markup under the tag "hwc:SEARCHGRIDLAYOUT";
 * Save passes it to ProxyUtils.SaveCompositeControl. The proxy-only properties are Hidden and
 * non-browsable, so the attribute writers in ProxyUtils skip them.
 */
using System.ComponentModel;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;

using Welririx.Core;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	[ToolboxItem(false)]
	public class SearchGridLayoutProxy : SearchGridLayout, ICompositeControlProxy
	{
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string SrcTagName { get { return m_SrcTag; } }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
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

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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
		public string ChildListPropertyName { get { return ""; } }

		string m_SrcTag = "SEARCHGRIDLAYOUT";
		string m_Namespace = "hwc";
		IControlProxy m_CollectionParent;

		public SearchGridLayoutProxy()
		{
			// Absolute positioning makes GetControlPosition use this control's own TOP and LEFT
			// without parent or sibling offsets.
			Style[ "POSITION" ] = "absolute";
		}

		/// <summary>
		/// Every child is accepted.
		/// </summary>
		public bool ShouldAddChild(Control child)
		{
			return true;
		}

		#region Save Methods
		public Result Save( System.Web.UI.HtmlTextWriter writer )
		{
			return ProxyUtils.SaveCompositeControl( this, writer );
		}
		#endregion Save Methods
	}
}
