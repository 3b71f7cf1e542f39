/*
 * Turns proxy controls back into ASPX-style markup and supplies helpers for drawing them on a
 * design surface. SaveControl and SaveCompositeControl write an opening tag with an optional
 * namespace prefix, then children for composites, then the closing tag. SaveBeginTag gathers
 * attributes from the control's Attributes collection and, by reflection, from its persistable
 * public properties, after stripping the id prefix that GetIdDecorator finds on the nearest
 * enclosing UserControlItemProxy. SaveChildren routes each child to its own Save when it is a
 * proxy, writes Literal text as-is, and hands anything else to PageManager.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Welririx.Core;
using Welririx.UI.Web.ContentManager;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	public static class ProxyExtensions
	{
		/// <summary>
		/// Appends the marker classes to whatever class text the target already has, each with a
		/// leading space; hidden and disabled with existing class "a" gives "a proxyElHidden
		/// proxyElDisabled". Repeated calls append the markers again.
		/// </summary>
		public static void AddCommonClassesTo(this WebControl source, HtmlControl target)
		{
			string classes = target.Attributes["class"] ?? string.Empty;

			if (!source.Visible)
				classes += " proxyElHidden";
			if (!source.Enabled)
				classes += " proxyElDisabled";

			target.Attributes["class"] = classes;
		}

		/// <summary>
		/// Returns "" for a visible, enabled control; otherwise the string starts with a space, so
		/// it can be appended straight onto an existing class list.
		/// </summary>
		public static string GetCommonClasses(this WebControl source)
		{
			string classes = string.Empty;

			if (!source.Visible)
				classes += " proxyElHidden";
			if (!source.Enabled)
				classes += " proxyElDisabled";

			return classes;
		}
	}

	public class ProxyUtils
	{
		/// <summary>
		/// Separates the namespace prefix from the tag name, as in "hwc:SEARCHGRIDLAYOUT".
		/// </summary>
		public const char HtmlTagNamespace = ':';
		public const char HtmlAttributeSet = '=';
		public const string HtmlAspxTag = "<%@ ";
		public const string HtmlAspxTagRight = " %>";

		/// <summary>
		/// The newline after the begin tag is written even when that step fails; children and the
		/// end tag are written only while every earlier step succeeded. The cast to Control assumes
		/// the proxy is a Control.
		/// </summary>
		public static Result SaveCompositeControl(ICompositeControlProxy control, HtmlTextWriter writer)
		{
			Result res = SaveBeginTag( control, writer );
			writer.WriteLine();
			if( res.IsSuccess )
				res = SaveChildren( (Control)control, writer );

			if( res.IsSuccess )
				res = SaveEndTag( control, writer );
			return res;
		}

		/// <summary>
		/// A control with children has its own begin and end tags rendered around SaveChildren, so
		/// the children are written through the proxy save path rather than normal rendering.
		/// Returns Success in every case.
		/// </summary>
		static Result SaveGenericControl(WebControl control, HtmlTextWriter writer)
		{
			Result res = Result.Success;

			if(control.HasControls())
			{
				control.RenderBeginTag( writer );
				SaveChildren( control, writer );
				control.RenderEndTag( writer );
			}
			else
				control.RenderControl( writer );

			return res;
		}

		/// <summary>
		/// Writes an element with no content: begin tag, attributes, end tag.
		/// </summary>
		public static Result SaveControl(IControlProxy control, TextWriter writer)
		{
			Result res = SaveBeginTag( control, writer );

			if( res.IsSuccess )
				res = SaveEndTag( control, writer );

			return res;
		}

		/// <summary>
		/// Works in two passes: raw entries from the Attributes collection, then readable and
		/// writable public properties. Adding runat="server" to the control's Attributes first
		/// changes the control itself and makes it part of the first pass. For ids the decorator
		/// prefix is stripped, so decorator "uc1_" turns "uc1_Grid" into id="Grid"; ids starting
		/// with "REMOVETHIS__" are not written.
		/// </summary>
		static void SaveAttributes( WebControl wc, string decorator, TextWriter writer )
		{
			wc.Attributes.Add( "runat", "server" );

			object[] attr;
			foreach( string key in wc.Attributes.Keys )
			{
				string value = wc.Attributes[key];
				if( key.ToLower() == "id" && decorator != null && decorator.Length > 0 && value.StartsWith( decorator ) )
					value = value.Substring( decorator.Length );

				if( key.ToLower() == "id" )
				{
					if( ! value.StartsWith( "REMOVETHIS__" ) )
					{
						writer.Write( " id=\"{0}\"", value );
					}
				}
				else if( value != null && value.Length > 0 )
				{
					// A value that contains a double quote is wrapped in single quotes; an empty
					// or null value is written as a bare attribute name.
					if( value.Contains( "\"" ) )
						writer.Write( " {0}{1}'{2}'", key, HtmlAttributeSet, value );
					else
						writer.Write( " {0}{1}\"{2}\"", key, HtmlAttributeSet, value );
				}
				else
				{
					writer.Write( " {0}", key );
				}
			}

			BindingFlags localBindingFlags = BindingFlags.Instance | BindingFlags.Public;
			PropertyInfo[] finfo = wc.GetType().GetProperties( localBindingFlags );		// should be public
			// A property is written only if it is not indexed, its PersistenceMode (when present)
			// is Attribute, its serialization visibility (when present) is Visible, it is not
			// marked Browsable(false), and it can be both read and written.
			foreach( PropertyInfo fi in finfo )
			{
				if( fi.GetIndexParameters().Length != 0 )
					continue;

				attr = fi.GetCustomAttributes(typeof(PersistenceModeAttribute),true);
				if( attr.Length > 0 && (PersistenceMode)(((PersistenceModeAttribute)attr[0]).Mode)!=PersistenceMode.Attribute)
					continue;
				attr = fi.GetCustomAttributes(typeof(DesignerSerializationVisibilityAttribute),true);
				if( attr.Length > 0 && ((DesignerSerializationVisibilityAttribute)attr[0]).Visibility != DesignerSerializationVisibility.Visible )
					continue;

				string name = fi.Name;
				Type type = fi.PropertyType;
				attr = fi.GetCustomAttributes(typeof(BrowsableAttribute),true);
				if( attr.Length > 0 && ! ((BrowsableAttribute)attr[0]).Browsable )
					continue;

				if( ! fi.CanWrite || ! fi.CanRead || fi.GetIndexParameters().Length != 0 )
					continue;

				object value = fi.GetValue( wc, null );
				TypeConverter converter = TypeDescriptor.GetConverter( type );

				// The property type's TypeConverter produces the text. An empty result is not
				// written, so properties that convert to "" never appear.
				string sValue = converter.ConvertTo( value, typeof(string) ) as string;
				if( sValue.Length > 0 )
				{
					if( name.ToLower() == "id" && decorator != null && decorator.Length > 0 && sValue.StartsWith( decorator ) )
						sValue = sValue.Substring( decorator.Length );

					if( name.ToLower() == "id" )
					{
						if( ! sValue.StartsWith( "REMOVETHIS__" ) )
						{
							writer.Write( " id=\"{0}\"", sValue );
						}
					}
					else if(sValue.Contains("\""))
					{
						writer.Write(" {0}{1}'{2}'", name, HtmlAttributeSet, sValue);
					} else
					{
						writer.Write(" {0}{1}\"{2}\"", name, HtmlAttributeSet, sValue);
					}
				}
			}
		}

		/// <summary>
		/// The decorator is looked up before any output is written. Controls that are not
		/// WebControls get only the tag name, with no attributes. Returns Success in every case.
		/// </summary>
		public static Result SaveBeginTag(IControlProxy control, TextWriter writer)
		{
			string decorator = GetIdDecorator( control );
			Result res = Result.Success;

			WebControl wc = control as WebControl;

			if (control.Namespace != null && control.Namespace.Length > 0)
			{
				writer.Write("{0}{1}{2}{3}", '<', control.Namespace, HtmlTagNamespace, control.SrcTagName);
			}
			else
			{
				writer.Write("<" + control.SrcTagName);
			}

			if( wc != null )							// if it is a web control, save the attributes
				SaveAttributes( wc, decorator, writer );
			writer.Write( '>' );


			return res;
		}

		/// <summary>
		/// Follows the same prefix rule as SaveBeginTag, so the tag names match, and ends the line
		/// after '&gt;'.
		/// </summary>
		public static Result SaveEndTag( IControlProxy control, TextWriter writer )
		{
			if (control.Namespace != null && control.Namespace.Length > 0)
			{
				writer.WriteLine("{0}{1}{2}{3}{4}", "</", control.Namespace, HtmlTagNamespace, control.SrcTagName, '>');
			}
			else
			{
				writer.WriteLine("{0}{1}{2}", "</", control.SrcTagName, '>');
			}

			return Result.Success;
		}

		/// <summary>
		/// Indentation rises by one around the children. When the child list is a property other
		/// than Controls, the children are wrapped in an element named after that property.
		/// GetChildCollection returns such a name only for an ICompositeControlProxy, so the
		/// closing check at the end matches this opening. The loop stops at the first failed
		/// Result.
		/// </summary>
		public static Result SaveChildren(Control control, HtmlTextWriter writer)
		{
			Result res = Result.Success;

			writer.Indent += 1;
			Control ctrl = control as Control;
			if (ctrl != null)
			{
				string propertyName;
				object collection;

				res += GetChildCollection( control, out collection, out propertyName );

				if( propertyName != "Controls" )
				{
					writer.Write( "<{0}>", propertyName );
					writer.Indent += 1;
				}
			
				foreach (object obj in (collection as IEnumerable))				// foreach child save them
				{
					Control c = obj as Control;
					if (c is IControlProxy)
					{
						res = (c as IControlProxy).Save(writer);
					}
					else if (c.GetType().FullName == "System.Web.UI.WebControls.Literal")
					{
						writer.Write((c as Literal).Text);
					} else
					{
						res += PageManager.SaveControlToWriter( c, writer );
					}

					if (res.HasFailed)
						break;
				}

				if( control is ICompositeControlProxy && propertyName != "Controls" )
				{
					writer.Indent -= 1;
					writer.Write( "</{0}>", propertyName );
				}
			}
			writer.Indent -= 1;

			return res;
		}

		public static Result SaveSubDocument( IUserControlItemProxy control )
		{
			Result res = Result.Success;

			PageManager pm = new PageManager();
			res = pm.SaveSubDocument( control );

			return res;
		}

		/// <summary>
		/// Builds the attributes on a scratch "x" tag in a buffer, then keeps only the text between
		/// "&lt;x" and the last '&gt;'. For "&lt;x oldId="a"&gt;" that leaves " oldId="a"". The
		/// inner call passes an HtmlTextWriter, so it resolves to the HtmlTextWriter overload
		/// rather than to this method.
		/// </summary>
		public static void WriteServerControlsAttributes( WebControl cont, TextWriter writer )
		{
			StringWriter sw = new StringWriter();
			HtmlTextWriter htw = new HtmlTextWriter( sw );
			WriteServerControlsAttributes( cont, htw );
			htw.RenderBeginTag( "x" );
			htw.Flush();
			string s = sw.ToString();
			int end = s.LastIndexOf( '>' );
			if( end > 2 )
				writer.Write( s.Substring( 2, end - 2 ) );
		}

		public static void DrawRectangle( Pen pen, int x, int y, int width, int height, Graphics g )
		{
			DrawRectangle( pen, (float)x, (float)y, (float)width, (float)height, g );
		}

		/// <summary>
		/// Draws the outline, then light gray lines on the bottom and right edges and dark gray
		/// lines one pixel inside the top and left edges, giving a raised look.
		/// </summary>
		public static void DrawRectangle( Pen pen, float x, float y, float width, float height, Graphics g )
		{
			g.DrawRectangle( pen, x, y, width, height );

			// 3D Button affect
			g.DrawLine( Pens.LightGray, x           , y + height, x + width, y + height );
			g.DrawLine( Pens.LightGray, x + width   , y         , x + width, y + height );

			g.DrawLine( Pens.DarkGray,  x + 1 	    , y + 1     , x + width - 1, y + 1 );
			g.DrawLine( Pens.DarkGray,  x + 1 	    , y + 1     , x + 1        , y + height - 1 );
		}

		/// <summary>
		/// Starts from CollectionParent, or from Parent when there is none. Each step upward
		/// prefers a proxy's CollectionParent over its Parent. Returns the Decorator of the first
		/// UserControlItemProxy reached, or "" if the chain ends without one.
		/// </summary>
		public static string GetIdDecorator(IControlProxy ctrl)
		{
			Control c = ctrl.CollectionParent as Control;
			if (c == null)
				c = (ctrl as Control).Parent; // if we don't have a parent, just use the parent from the control

			while (c != null && ! (c is UserControlItemProxy))
			{
				Control next = null;

				// try to use the collectionParent first
				if( c is IControlProxy )
				{
					next = (c as IControlProxy).CollectionParent as Control;
				}
				// otherwise fall back to the parent
				if( next == null )
				{
					next = c.Parent;
				}

				c = next;
			}

			return (c != null) ? (c as UserControlItemProxy).Decorator : "";
		}

		public static void WriteServerControlsAttributes( WebControl cont, HtmlTextWriter writer )
		{
			WriteServerControlsAttributes( cont, writer, true );
		}

		/// <summary>
		/// A blank ID is replaced by ClientID, which changes the control, and that id is written as
		/// both oldId and newId. AddAttribute only queues attributes, so they appear on the next
		/// begin tag the writer renders. Every readable, writable, non-indexed public property
		/// except ID and Browsable(false) ones is added as its ToString text; null values are
		/// skipped, and Width and Height are skipped when the flag is false, whatever their case.
		/// </summary>
		public static void WriteServerControlsAttributes( WebControl cont, HtmlTextWriter writer, bool  outputWidthHeight )
		{
			if( cont.ID == null || cont.ID.Length == 0 )
				cont.ID = cont.ClientID;
			writer.AddAttribute( "oldId", cont.ID );
			writer.AddAttribute( "newId", cont.ID );

			BindingFlags localBindingFlags = BindingFlags.Instance | BindingFlags.Public;
			PropertyInfo[] finfo = cont.GetType().GetProperties( localBindingFlags );		// should be public
			foreach( PropertyInfo fi in finfo )
			{
				if( fi.Name == "ID" )
					continue;

				// check for browseable attribute
				object[] attr = fi.GetCustomAttributes(typeof(BrowsableAttribute),true);
				if( attr.Length > 0 && ! ((BrowsableAttribute)attr[0]).Browsable )
					continue;

				if( ! fi.CanWrite || ! fi.CanRead || fi.GetIndexParameters().Length != 0 )
					continue;

				if( ! outputWidthHeight && (fi.Name.ToLower() == "width" || fi.Name.ToLower() == "height") )
					continue;

				object value = fi.GetValue( cont, null );

				if( value != null )
					writer.AddAttribute( fi.Name, value.ToString() );
			}
		}

		/// <summary>
		/// Reads the property named by ChildListPropertyName, or Controls when the control is not a
		/// composite proxy or the name is empty. Returns Success in every case.
		/// </summary>
		public static Result GetChildCollection(Control control, out object collection, out string propertyName)
		{
			propertyName = "";
			if( control is ICompositeControlProxy )
				propertyName = (control as ICompositeControlProxy).ChildListPropertyName;
			if( propertyName.Length == 0 )
				propertyName = "Controls";

			PropertyInfo propInfo = control.GetType().GetProperty( propertyName );
			collection = propInfo.GetValue( control, null);

			return Result.Success;
		}

		/// <summary>
		/// Skips leading whitespace and reads digits up to the first non-digit: "12px" gives 12, "
		/// 7.5em" gives 7, and "-3px" or "" give 0.
		/// </summary>
		public static int ParseUnit( string unit )
		{
			int iPos = 0;
			string val = string.Empty;

			// skip any leading whitespace
			while( iPos < unit.Length && char.IsWhiteSpace( unit[ iPos ] ) )
				iPos ++;

			while( iPos < unit.Length && char.IsDigit( unit[ iPos ] ) )
			{
				val += unit[ iPos ++ ];
			}

			if( val.Length > 0 )
				return int.Parse( val );

			return 0;
		}

		public static System.Drawing.Font FontInfo2Font(FontInfo fnt)
		{
			FontStyle style = FontStyle.Regular;
			if (fnt.Bold)
				style |= FontStyle.Bold;

			if (fnt.Italic)
				style |= FontStyle.Italic;

			if (fnt.Strikeout)
				style |= FontStyle.Strikeout;

			if (fnt.Underline)
				style |= FontStyle.Underline;

            // A thrown ArgumentException or a non-positive size falls back to 1.0, because Font
            // needs a positive size.
            float sz;
            try
            {
                sz = (float) fnt.Size.Unit.Value;
            }
            catch (ArgumentException)
            {
                sz = 0;
            }

            if (sz <= 0)
                sz = (float)1.0;

            System.Drawing.Font font = new System.Drawing.Font(fnt.Name, sz, style);
			return font;
		}

		/// <summary>
		/// Writes "0px" into the control's style when TOP or LEFT is missing. Without parent
		/// offsets, a control with TOP "10px" whose parent has TOP "5px" gets 15 before sibling
		/// heights are added. An explicitly non-relative POSITION keeps the control's own values.
		/// </summary>
		public static void GetControlPosition( System.Web.UI.WebControls.WebControl control, out int top, out int left )
		{
			if( control.Style["TOP"] == null )
				control.Style.Add( "TOP", "0px" );
			if( control.Style["LEFT"] == null )
				control.Style.Add( "LEFT", "0px" );
			top = ProxyUtils.ParseUnit( control.Style["TOP"] );
			left = ProxyUtils.ParseUnit( control.Style["LEFT"] );

			// && binds tighter than ||, so this reads as "relative, or POSITION not set".
			if( control.Style["POSITION"] != null && control.Style["POSITION"].ToLower() == "relative"
				|| control.Style["POSITION"] == null )	// default position is relative for flow layout - this is necessary until we get a proper grid layout control
			{
				if( control.Parent != null && control.Parent is System.Web.UI.WebControls.WebControl )
				{
					System.Web.UI.WebControls.WebControl parent = (System.Web.UI.WebControls.WebControl)control.Parent;

					// take into account the parents top/left if they exist
					if( parent.Style["TOP"] != null )
						top += ProxyUtils.ParseUnit( parent.Style["TOP"] );
					if( parent.Style["LEFT"] != null )
						left += ProxyUtils.ParseUnit( parent.Style["LEFT"] );

					// This stacks earlier siblings vertically, e.g. siblings 20 and 30 high put
					// the control 50 lower; children that are not WebControls add nothing.
					foreach( Control child in parent.Controls )
					{
						if( child == control )
							break;

						System.Web.UI.WebControls.WebControl webChild = child as System.Web.UI.WebControls.WebControl;
						if( webChild != null )
							top += (int) webChild.Height.Value;
					}
				}
			}
		}
	}
}
