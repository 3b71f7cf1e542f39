/*
 * Generic proxy for one HTML element in a saved page layout. It holds an uppercased tag name, an
 * optional namespace prefix, attributes and WebControl style values, and Save turns them back into
 * markup. Save writes the begin tag, then for elements with an end tag the children and the
 * closing tag, stopping at the first failed Result. Whether an element has an end tag is set in
 * the constructor, and subclasses may reset m_HasEndTag after the base constructor runs.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Xml.Serialization;
using System.ComponentModel;
using Welririx.Core;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	/// <summary>
	/// Summary description for HtmlElement.
	/// </summary>
	[ToolboxItem(false)]
	public class HtmlElement : WebControl, IControlProxy
	{
		public bool IsSingle
		{
			get
			{
				return !m_HasEndTag;
			}
		}

		/// --The name of the element ---
		protected String m_Name;

		public string SrcTagName
		{
			get
			{
				return m_Name;
			}
		}

		protected	String	m_Namespace;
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

		private IControlProxy m_CollectionParent;
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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

		/// <summary>
		/// True by default; the constructor clears it for IMG and BR.
		/// </summary>
		protected bool m_HasEndTag = true;

		public HtmlElement(String tag)
		{
			// Uppercasing makes "img", "Img" and "IMG" all match the single-tag cases, and the tag
			// is written back uppercase.
			m_Name = tag.ToUpper();
			switch (m_Name)
			{
				case "IMG":
				case "BR":
					m_HasEndTag = false;
					break;
			}
		}

		public bool ShouldAddChild(System.Web.UI.Control child)
		{
			//Should we add any control or should we add only IControlProxy's 
			//(which is what will happen if you return false)
			return true;
		}

		protected string GetAttributeString(String id)
		{
			return Attributes[id];
		}

		protected void SetAttributeString(String id, String val )
		{
			Attributes[id] = val;
		}

		protected Result SaveBeginTag( HtmlTextWriter writer )
		{
			// An ID decorator prefix is stripped before the checks, and the written id is the
			// stripped one.
			string prefix = ProxyUtils.GetIdDecorator(this);
			Result result = Result.Success;
			// With namespace "hwc" and name "LABEL" this writes "<hwc:LABEL"; without a namespace,
			// "<LABEL".
			if( (m_Namespace != null) && (m_Namespace.Length > 0) )
				writer.Write( "{0}{1}:{2}", '<', m_Namespace, m_Name );
			else
				writer.Write( '<' + m_Name );
			string id = ID;
			if(id!=null && id.Length > 0 && prefix!=null && prefix.Length>0 && id.StartsWith(prefix))
				id = id.Substring(prefix.Length);
			// An empty id, or one still starting with "REMOVETHIS__" after the prefix is stripped,
			// is left out entirely.
			if(id!=null && id.Length > 0 && !id.StartsWith("REMOVETHIS__"))
				writer.Write(" id=\"{0}\"", id);
			foreach( string key in Attributes.Keys )
			{
				string val = Attributes[key];
				// Attributes with empty or null values are written as bare names, as in " nowrap".
				// A value holding a double quote goes inside single quotes, as ProxyUtils writes it.
				if( (val!=null) && (val.Length>0) )
					writer.Write( val.Contains( "\"" ) ? " {0}{1}'{2}'" : " {0}{1}\"{2}\"", key, '=', val );
				else
					writer.Write( " {0}", key );
			}
			// Style values come after Attributes and are written only when set, so Width 100px
			// adds width="100px".
			if( Width != Unit.Empty )
				writer.Write( " width=\"{0}\"", Width.ToString() );
			if( Height != Unit.Empty )
				writer.Write( " height=\"{0}\"", Height.ToString() );
			if( BackColor != Color.Empty )
				writer.Write( " backcolor=\"{0}\"", Colors.ToString(BackColor) );
			if( BorderColor != Color.Empty )
				writer.Write( " bordercolor=\"{0}\"", Colors.ToString(BorderColor) );
			if( BorderStyle != BorderStyle.NotSet )
				writer.Write( " borderstyle=\"{0}\"", BorderStyle.ToString() );
			if( BorderWidth != Unit.Empty )
				writer.Write( " borderwidth=\"{0}\"", BorderWidth.ToString() );
			if( CssClass != null && CssClass.Length > 0 )
				writer.Write( " class=\"{0}\"", CssClass );
			// These boolean flags are written unquoted and only in their non-default false state.
			if( !(Enabled) )
				writer.Write( " enabled=false" );
			if( !(EnableViewState) )
				writer.Write( " enableViewState=false" );
			if( ForeColor != Color.Empty )
				writer.Write( " forecolor=\"{0}\"", Colors.ToString(ForeColor) );
			if( !(Visible) )
				writer.Write( " visible=false" );
			
			// The tag is closed with '>' even for single elements, so IMG comes out as "<IMG ...>"
			// without a self-closing slash.
			writer.Write( '>' );
			return result;
		}

		/// <summary>
		/// IControlProxy children save themselves, and Literal text is written as-is. Any other
		/// control is written as its type name in angle brackets on its own line, for example
		/// "&lt;System.Web.UI.WebControls.Button&gt;".
		/// </summary>
		public virtual Result SaveChildren( HtmlTextWriter writer )
		{
			Result result = Result.Success;
			foreach( Control child in Controls )
			{
				if( child is IControlProxy )
					result = ((IControlProxy)child).Save(writer);
				else
				{
					String fullName = child.GetType().FullName;
					switch(fullName)
					{
						case "System.Web.UI.WebControls.Literal":
						{
							writer.Write(((Literal)child).Text);
							break;
						}
						default:
						{
							writer.WriteLine("<{0}>", child.GetType().FullName);
							break;
						}
					}
				}
				// Only proxy children update result, so only they can stop the loop early.
				if( result.HasFailed )
					break;
			}
			return result;
		}

		/// <summary>
		/// WriteLine puts a newline after every end tag, for example "&lt;/hwc:LABEL&gt;".
		/// </summary>
		protected Result SaveEndTag( HtmlTextWriter writer )
		{
			if( (m_Namespace != null) && (m_Namespace.Length > 0) )
				writer.WriteLine( "{0}{1}:{2}{3}", "</", m_Namespace, m_Name, '>' );
			else
				writer.WriteLine( "{0}{1}{2}", "</", m_Name, '>' );
			return Result.Success;
		}

		public virtual Result Save( HtmlTextWriter writer )
		{
			// SaveBeginTag as written always returns Success. The newline after it is added for
			// single elements, or when there are more than one child and more than one attribute;
			// two children with one attribute get no newline.
			Result result = SaveBeginTag( writer );

			//Write a new line for consistency when viewing html page layout
			if(IsSingle || (Controls.Count > 1 && Attributes.Count > 1))
				writer.WriteLine();

			// Single elements never save their children or an end tag, even if they have child
			// controls.
			if( result.IsSuccess && !IsSingle )
			{
				result = SaveChildren(writer);
				if( result.IsSuccess )
					result = SaveEndTag(writer);
			}
			return result;
		}
	}

}
