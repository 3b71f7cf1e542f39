using System;
using System.Web.UI;
using System.Text;
using System.ComponentModel;
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Hidden from the designer toolbox.
	/// </summary>
	[ToolboxItem(false)]
	public abstract class Command : WebControl
	{
		public const string LocatorSentinel = "//*LSURL:";
		
		/// <summary>
		/// The destination view's Id
		/// </summary>
		internal string ViewId
		{
			get; set;
		}
		
		/// <summary>
		/// Where is the command being executed?
		/// </summary>
		internal string SourceViewId
		{
			get; set;
		}
		
		/// <summary>
		/// The command's parent, either a commandcontainer or control
		/// </summary>
		public CommandContainer Parent
		{
			get; set;
		}

		/// <summary>
		/// Serializes a set of objects to a csv string quoting all strings.
		/// </summary>
		protected string ConvertToJSArguments(params object[] args)
		{
			// Build a blank list
			List<string> oArgList = new List<string>();

			// Fill list
			foreach (object arg in args)
				oArgList.Add(this.EncodeJsString(Convert.ToString(arg)));

			// Output param list
			return string.Join(",", oArgList.ToArray());
		}

		/// <summary>
		/// Controls whether the command should PostBack
		/// </summary>
		public bool OnPostBack
		{
			get; set;
		}

		/// <summary>
		/// Produces a double-quoted JavaScript string literal. A null s throws when enumerated;
		/// ConvertToJSArguments passes empty strings for null arguments via Convert.ToString.
		/// </summary>
		protected string EncodeJsString(string s)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\"");
			foreach (char c in s)
			{
				switch (c)
				{
					case '\"':
						sb.Append("\\\"");
						break;
					case '\\':
						sb.Append("\\\\");
						break;
					case '\b':
						sb.Append("\\b");
						break;
					case '\f':
						sb.Append("\\f");
						break;
					case '\n':
						sb.Append("\\n");
						break;
					case '\r':
						sb.Append("\\r");
						break;
					case '\t':
						sb.Append("\\t");
						break;
					default:
						int i = (int)c;
						if (i < 32 || i > 127)
						{
							sb.AppendFormat("\\u{0:X04}", i);
						}
						else
						{
							sb.Append(c);
						}
						break;
				}
			}
			sb.Append("\"");

			return sb.ToString();
		}

	}
}
