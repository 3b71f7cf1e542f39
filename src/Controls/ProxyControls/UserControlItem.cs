/*
 * Stands for one item of a user-control container on the page. When rendered, it writes an empty
 * marker DIV that carries the server attributes and the URL. It then writes an absolutely
 * positioned outer div around its child controls, and only the first control of its parent is left
 * visible. Saving is passed to ProxyUtils. The style and behaviour properties are overridden only
 * to hide them from the designer and mark them obsolete. The collection class is a typed list of
 * these items, built on CollectionBase.
 */
using System;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.Hosting;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Welririx;
using Welririx.Core;
using Welririx.UI;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	/// <summary>
	/// Use when a control is used to render parts of the UserControl
	/// Used in a UserControlContainerProxy
	/// </summary>
	[ToolboxItem(false)]
	public class UserControlItemProxy : WebControl, IUserControlItemProxy
	{
		/// <summary>
		/// Location of the item. Render writes it as the "loc" attribute and may take the pgName
		/// value from its last path segment.
		/// </summary>
		string										m_Url;
		string										m_Decorator;
		/// <summary>
		/// Held only for the SubDocumentChanges property, which stores and returns it unchanged.
		/// </summary>
		XmlElement									m_DocumentChanges;
		IControlProxy								m_CollectionParent;
		/// <summary>
		/// True until a caller sets it otherwise.
		/// </summary>
		private bool m_UseTemporaryChanges = true;

		public string URL
		{
			get { return m_Url; }
			set { m_Url = value; }
		}
		/// <summary>
		///SrcTagName property.
		/// </summary>
		[Browsable( false )]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SrcTagName
		{
			// Always empty, and there is no setter.
			get { return ""; }
		}
		/// <summary>
		///Namespace property.
		/// </summary>
		[Browsable( false )]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Namespace
		{
			// The getter always returns empty, and the setter discards the value.
			get { return ""; }
			set {  }
		}
		/// <summary>
		///CollectionParent property.
		/// </summary>
		[Browsable( false )]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IControlProxy CollectionParent
		{
			get { return m_CollectionParent; }
			set { m_CollectionParent = value; }
		}
		/// <summary>
		/// Takes the Temporary Sub Document and sets it to be saved
		/// </summary>
		[Browsable( false )]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public XmlElement SubDocumentChanges
		{
			get { return m_DocumentChanges; }
			set { m_DocumentChanges = value; }
		}
		/// <summary>
		/// Defines if this object gets persistient attributes or not
		/// Used by the process object to determine if it should keep
		/// its new values in the temporary folder
		/// </summary>
		[Browsable( false )]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool UseTemporaryChanges
		{
			get { return m_UseTemporaryChanges; }
			set { m_UseTemporaryChanges = value; }
		}
		/// <summary>
		///ID property.
		/// </summary>
		public override string ID
		{
			get { return base.ID; }
			set { base.ID = value; }
		}
		public string Decorator
		{
			get { return m_Decorator; }
			// Sets ID to the value without its last character, so "Item1_" gives ID "Item1". The
			// field is assigned first, so if Substring throws, Decorator keeps the new value and
			// ID keeps the old one. An empty string throws ArgumentOutOfRangeException, because
			// the length becomes -1, and null throws NullReferenceException.
			set { m_Decorator = value; ID = Decorator.Substring( 0, Decorator.Length - 1 ); }
		}
		#region private value-added methods.
		/// <summary>
		/// Each override only forwards to the base property, so values set in code still take
		/// effect; only the designer and compiler attributes change.
		/// </summary>
		[Bindable( false )]
		[Browsable( false )]
		[Obsolete( "This Property is not available for this control" )]
		public override string AccessKey
		{
			get { return base.AccessKey; }
			set { base.AccessKey = value; }
		}
		[Bindable( false )]
		[Browsable( false )]
		[Obsolete( "This Property is not available for this control" )]
		public override System.Drawing.Color BackColor
		{
			get { return base.BackColor; }
			set { base.BackColor = value; }
		}
		[Bindable( false )]
		[Browsable( false )]
		[Obsolete( "This Property is not available for this control" )]
		public override System.Drawing.Color BorderColor
		{
			get { return base.BorderColor; }
			set { base.BorderColor = value; }
		}
		[Bindable( false )]
		[Browsable( false )]
		[Obsolete( "This Property is not available for this control" )]
		public override Unit BorderWidth
		{
			get { return base.BorderWidth; }
			set { base.BorderWidth = value; }
		}
		[Bindable( false )]
		[Browsable( false )]
		[Obsolete( "This Property is not available for this control" )]
		public override BorderStyle BorderStyle
		{
			get { return base.BorderStyle; }
			set { base.BorderStyle = value; }
		}
		[Bindable( false )]
		[Browsable( false )]
		[Obsolete( "This Property is not available for this control" )]
		public override string CssClass
		{
			get { return base.CssClass; }
			set { base.CssClass = value; }
		}
		[Bindable( false )]
		[Browsable( false )]
		[Obsolete( "This Property is not available for this control" )]
		public override bool Enabled
		{
			get { return base.Enabled; }
			set { base.Enabled = value; }
		}
		[Bindable( false )]
		[Browsable( false )]
		[Obsolete( "This Property is not available for this control" )]
		public override System.Drawing.Color ForeColor
		{
			get { return base.ForeColor; }
			set { base.ForeColor = value; }
		}
		[Bindable( false )]
		[Browsable( false )]
		[Obsolete( "This Property is not available for this control" )]
		public override Unit Height
		{
			get { return base.Height; }
			set { base.Height = value; }
		}
		[Bindable( false )]
		[Browsable( false )]
		[Obsolete( "This Property is not available for this control" )]
		public override string ToolTip
		{
			get { return base.ToolTip; }
			set { base.ToolTip = value; }
		}
		[Bindable( false )]
		[Browsable( false )]
		[Obsolete( "This Property is not available for this control" )]
		public override Unit Width
		{
			get { return base.Width; }
			set { base.Width = value; }
		}
		[Bindable( false )]
		[Browsable( false )]
		[Obsolete( "This Property is not available for this control" )]
		public override bool EnableViewState
		{
			get { return base.EnableViewState; }
			set { base.EnableViewState = value; }
		}
		[Bindable( false )]
		[Browsable( false )]
		[Obsolete( "This Property is not available for this control" )]
		public override bool Visible
		{
			get { return base.Visible; }
			set { base.Visible = value; }
		}
		#endregion private value-added methods.
		/// <summary>
		/// Custructs a new one of these using the specified.
		/// url and uniqueID.
		/// </summary>
		public UserControlItemProxy()
		{
			m_Url = null;
			// Both URL and ID start as null. Under a container with a nonempty AppletMoniker,
			// Render calls Substring on URL, so URL must be set before rendering there.
			ID = null;
		}
		public UserControlItemProxy( string url, string uniqueId )
		{
			m_Url = url;
			ID = uniqueId;
		}
		/// <summary>
		/// Every child is accepted.
		/// </summary>
		public bool ShouldAddChild( Control child )
		{
			return true;
		}
		protected override void Render( HtmlTextWriter writer )
		{
			ProxyUtils.WriteServerControlsAttributes( this, writer );
			writer.AddAttribute( "loc", URL );
			writer.AddAttribute( "isUccItemProxy", "true" );
			writer.AddAttribute( "isProp", "true" );
			// RenderBeginTag uses the attributes queued above, so they land on this empty DIV and
			// not on the outer div written by hand below.
			writer.RenderBeginTag( "DIV" ); writer.RenderEndTag();
			writer.Write( "<div" );
			writer.Write( " id='" + ClientID + "_Outer'" );
			writer.Write( " isUccItemOuter='true'" );
			if ( Parent is UserControlContainerProxy
				&& ((UserControlContainerProxy)Parent).AppletMoniker != null
				&& ((UserControlContainerProxy)Parent).AppletMoniker.Length > 0 )
			{
				// pgName is the text after the last slash, so "/apps/Page.ascx" gives "Page.ascx".
				// If there is no slash, LastIndexOf returns -1 and the whole URL is used.
				writer.Write( " pgName='{0}'", URL.Substring( URL.LastIndexOf( '/') + 1 ));
			}
			writer.Write( " style='left:0;top:0;position:absolute;width:100%;height:100%;" );
			// Only the first control in the parent's collection stays visible, and every other
			// item is written with display:none. This needs Parent to be set and to have at least
			// one control.
			if ( Parent.Controls[0] != this )
				writer.Write( "display:none;" );
			writer.Write( "'>" );
			// Children are written straight into the outer div; base.Render is never called, so no
			// WebControl tag wraps them.
			base.RenderChildren( writer );
			writer.Write( "</div>");
		}
		/// <summary>
		/// Uses the Changes Sub document to save the other sub-documents in the corresponding
		/// components or sub-components of this UserControlItemProxy
		/// </summary>
		public Result Save( HtmlTextWriter writer )
		{
			// Saving is handled by ProxyUtils.SaveSubDocument with this control, and its Result is
			// returned as is.
			return ProxyUtils.SaveSubDocument( this );
		}
		public Result Draw( System.Drawing.Graphics g )
		{
			// Nothing is drawn, and success is always returned.
			return Result.Success;
		}
	}
	/// <summary>
	/// Defined a collection class to store all UccItemProxy items
	/// </summary>
	public class UserControlItemProxyCollection : System.Collections.CollectionBase
	{
		public int Add( UserControlItemProxy item )
		{
			// Returns the index at which the item was stored.
			return List.Add( item );
		}
		public void Remove( UserControlItemProxy item )
		{
			List.Remove( item );
		}

		public UserControlItemProxy this[ int i ]
		{
			get
			{
				// Gives null if the stored object is not a UserControlItemProxy; an index out of
				// range throws from List.
				return List[i] as UserControlItemProxy;
			}
		}
	}
}
