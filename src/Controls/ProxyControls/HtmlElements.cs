using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Welririx.Core;

namespace Welririx.UI.Web.Controls.ProxyControls
{
	/// <summary>
	/// HTML Meta element for specifying site meta data
	/// </summary>
	public class HtmlMetaTag : HtmlElement
	{
		/// <summary>
		/// META has no closing tag; this is set again after the base constructor runs.
		/// </summary>
		public const String ElementName = "META";
		/// <summary>
		/// Default Constructor - builds a META tag element
		/// </summary>
		public HtmlMetaTag() : base( HtmlMetaTag.ElementName )
		{
			m_HasEndTag = false; 
		}
	}

	/// <summary>
	/// HTML Link element for specifying html header structured links (such as CSS)
	/// </summary>
	public class HtmlLinkTag : HtmlElement
	{
		public const String ElementName = "LINK";
		/// <summary>
		/// Default Constructor - builds a LINK tag element
		/// </summary>
		public HtmlLinkTag() : base( HtmlLinkTag.ElementName )
		{
			m_HasEndTag = false;
		}
	}

	/// <summary>
	/// HTML Body element for specifying page specific content
	/// </summary>
	public class HtmlBodyTag : HtmlElement
	{
		public const String ElementName = "BODY";
		/// <summary>
		/// Default Constructor - builds a BODY tag element
		/// </summary>
		public HtmlBodyTag() : base( HtmlBodyTag.ElementName )
		{
			m_HasEndTag = true;
		}
	}

	/// <summary>
	/// HTML Form element for specifying form tag content
	/// </summary>
	public class HtmlFormTag : HtmlElement
	{
		public const String ElementName = "FORM";
		/// <summary>
		/// Default Constructor - builds a FORM tag element
		/// </summary>
		public HtmlFormTag() : base( HtmlFormTag.ElementName )
		{
			m_HasEndTag = true;
		}
	}

	/// <summary>
	/// HTML DocType element for specifying document type
	/// </summary>
	public class HtmlDocType : HtmlElement
	{
		public const String ElementName = "!DOCTYPE";
		/// <summary>
		/// Default Constructor - builds a DOCTYPE tag element
		/// </summary>
		public HtmlDocType() : base( HtmlDocType.ElementName )
		{
			m_HasEndTag = false;
		}
		/// <summary>
		/// Always writes the HTML5 doctype and ignores any attributes that were parsed.
		/// </summary>
		public override Result Save( HtmlTextWriter writer )
		{
			writer.WriteLine("<!DOCTYPE html>");
			return Result.Success;
		}
	}

    public class HtmlTitle : HtmlElement
	{
		public const String ElementName = "TITLE";
        public HtmlTitle() : base( HtmlTitle.ElementName )
		{
		}

		// --------------------------
		// --       Title        ---
		// --------------------------
		private String m_Title;
		public String Title
		{
			get
			{
				return m_Title;
			}
			set
			{
				m_Title = value;
			}
		}

		public override Result Save( HtmlTextWriter writer )
		{
			// The title is written as is, with no HTML encoding; a null title gives an empty
			// element.
			writer.Write( '<' + SrcTagName + '>' + m_Title + "</" + SrcTagName + '>' );
			return Result.Success;
		}
	}

	/// <summary>
	/// HTML Script element for specifying and running client script most notably
	/// javascript.
	/// </summary>
    public class HtmlScript : HtmlElement
	{
		public const String ElementName = "SCRIPT";
		/// <summary>
		/// Default Constructor - builds a SCRIPT tag element
		/// </summary>
		public HtmlScript() : base( HtmlScript.ElementName )
		{
		}

		// --------------------------
		// --       Source       ---
		// --------------------------
		private String m_Source;
		public String Source
		{
			get
			{
				return m_Source;
			}
			set
			{
				m_Source = value;
			}
		}
	}

	/// <summary>
	/// Contains directives to manipulate the federated ASP.NET page framework 
	///  and object model.
	/// </summary>
	public class AspxElement : HtmlElement
	{
		/// <summary>
		/// Directives are single tags written as "&lt;%@ NAME key="value" %&gt;".
		/// </summary>
		public AspxElement(string name ) : base( name )
		{
			m_HasEndTag = false;
		}


		/// <summary>
		/// Default save implementation for an ASPX element
		/// </summary>
		public override Result Save( HtmlTextWriter writer )
		{
			Result result = Result.Success;
			String val;
			writer.Write( "{0}{1}", "<%@ ", m_Name );
			foreach( string key in Attributes.Keys )
			{
				val = Attributes[key];
				// For a "name" attribute, every '%' is removed when one appears after the first
				// character; a '%' only at position 0 is left as it is.
				if (key.ToLower() == "name" && val.IndexOf("%") > 0)
					val = val.Replace("%", "");
				
				if( (val!=null) && (val.Length>0) )
					writer.Write( " {0}{1}\"{2}\"", key, '=', val );
				else
					writer.Write( " {0}", key );
			}
			writer.WriteLine( " %>" );

			return result;
		}

	}

	public class AspxPage : AspxElement
	{
		public const String ElementName = "PAGE";
		public AspxPage() : base( AspxPage.ElementName )
		{
		}
	}

	public class AspxAssembly : AspxElement
	{
		public const String ElementName = "ASSEMBLY";
		public AspxAssembly() : base( AspxAssembly.ElementName )
		{
		}
	}

	public class AspxRegister : AspxElement
	{
		public const String ElementName = "REGISTER";
		/// <summary>
		/// Stored as the "Namespace" attribute so it is written out as part of the directive.
		/// </summary>
		public String Namespace
		{
			get
			{
				return GetAttributeString("Namespace");
			}
			set
			{
				SetAttributeString("Namespace", value);
			}
		}

		public AspxRegister() : base( AspxRegister.ElementName )
		{
		}
	}

	public class AspxControl : AspxElement
	{
		public const String ElementName = "CONTROL";
		public AspxControl() : base( AspxControl.ElementName )
		{
		}
	}

	/// <summary>
	/// Keeps markup the proxies do not model: the raw Source text is written as is, then any
	/// children.
	/// </summary>
	public class UnsupportedElement : HtmlElement
	{
		public UnsupportedElement( string name ) : base( name )
		{
			m_HasEndTag = true;
		}

		private string m_Source;
		public string Source
		{
			get
			{
				return m_Source;
			}
			set
			{
				m_Source = value;
			}
		}

		public override Result Save( HtmlTextWriter writer )
		{
			Result result = Result.Success;

			writer.Write( Source );
			if( Controls.Count > 0 )
			{
				writer.WriteLine();
				result = SaveChildren( writer );
			}
			// A closing tag is added unless Source ends with "/>"; a null Source fails here.
			if( result.IsSuccess && !Source.EndsWith( "/>" ) )
				SaveEndTag( writer );

			return result;
		}
	}
}
