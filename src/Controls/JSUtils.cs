using System;
using System.Text;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// This is a utility class containing a number of static methods for 
	/// manipulating JavaScript code.
	/// </summary>
	public class JSUtils
	{
	    #region Constructors
		private JSUtils()
		{}

		#endregion

		#region Methods

		public static string Scriptify(string script) 
		{
		    // The opening "<!--" and closing "//-->" hide the body from browsers that do not run
		    // script, and the "//" keeps the closing marker a script comment.
		    return "<SCRIPT><!--\n" + script + "//--></SCRIPT>";
		}

		/// <summary>
		/// Surrounds the specified string with double quotes, after calling 
		/// JSUtils.EscapeString.
		/// </summary>
		public static string Quote(string s)
		{
			// A null string yields the bare script literal null, not the quoted text "null".
			if (s == null)
			{
				return "null";
			}
			StringBuilder buff = new StringBuilder();
			buff.Append('\"');
			buff.Append(EscapeString(s));
			buff.Append('\"');
			return buff.ToString();
		}

		/// <summary>
		/// Converts the specified string into an escaped form, such that it's appropriate for
		/// use as a quoted string in script written to a Web page. Null strings are converted
		/// to an empty string.  Convert occurrences of back-slash to back-back-slash, tab to back-tab,
		/// carriage return to back-carriage-return, newline to back-newline,  single-quote to back-
		/// single-quote, double-quote to back-double-quote, forward-slash to back-forward-slash,
		/// and "-->" to "-\->".
		/// </summary>
		public static string EscapeString(string s)
		{
			if (s == null)
			{
				return "";
			}
			// Backslashes must be doubled first; otherwise the backslashes added by the
			// replacements below would be doubled again.
			s = s.Replace(@"\", @"\\");
			s = s.Replace("\t", @"\t");
			s = s.Replace("\r", @"\r");
			s = s.Replace("\n", @"\n");
			s = s.Replace("\'", @"\'");
			s = s.Replace("\"", "\\\"");
			// Escaping "/" means the output never holds a literal "</script>", so a quoted string
			// cannot close the enclosing script block.
			s = s.Replace("/", "\\/");
			// Runs after "/" is escaped. For example, a"b/c becomes a\"b\/c.
			s = s.Replace("-->", "-\\->");
			return s;
		}

		/// <summary>
		/// Converts the input string from its escaped form, back to its original
		/// unescaped value.  Null strings recevied are converted to an empty string,
		/// back-backslash is changed to back-slash, back-double-quote is changed to
		/// double-quote, back-single-quote is changed to single-quote, back-newline
		/// is changed to newline, back-carriage-return is changed to carriage-return,
		/// back-tab is changed to tab, and back-forward-slash is changed to 
		/// forward-slash.
		/// </summary>
		public static string UnescapeString(string s)
		{
			if (s == null)
			{
				return "";
			}
			// Pre-escaped backslash pairs are parked under a placeholder first, so a sequence like
			// \\n stays a backslash followed by n rather than becoming a newline.
			s = s.Replace(@"\\", "@#$%!");  //do first to preserve backslashes that were pre-escaped
			s = s.Replace("\\\"", "\"");
			s = s.Replace(@"\'", "'");
			s = s.Replace(@"\n", "\n");
			s = s.Replace(@"\r", "\r");
			s = s.Replace(@"\t", "\t");
			s = s.Replace(@"\/", "/");
			s = s.Replace("@#$%!", @"\");   //finally, replace it back
			return s;
		}

		/// <summary>
		/// Given a name and a value, put them together as an encoded name-value pair
		/// and return the string encoding it.  Occurrences of 'x' are doubled, ':' in
		/// the name and ';' in the value are replaced with "xc". A null value is
		/// written as an empty value.
		/// </summary>
		public static string EncodeNameValuePair(string name, string val)
		{
			StringBuilder nameValuePairsBuff = new StringBuilder();
			// Replacing "x" before ":" means every "xc" produced here is a separator, while a
			// literal "xc" in the input becomes "xxc". For example, the name a:x becomes axcxx. A
			// null name throws.
			nameValuePairsBuff.Append(name.Replace("x","xx").Replace(":","xc"));
			nameValuePairsBuff.Append(":");
			if (val != null)
			{
				// The value is encoded the same way, but with ";" as the escaped terminator.
				nameValuePairsBuff.Append(val.Replace("x","xx").Replace(";","xc"));
			}
			nameValuePairsBuff.Append(";");
			return nameValuePairsBuff.ToString();
		}

		/// <summary>
		/// Given an array of strings, convert it to JS array code, taking care to
		/// call JSUtils.Quote on the necessary parameters. Thus, if array = 
		/// new string[n]{"one", "two", "three"}, then this works out to be something
		/// like ["one","two","three"].
		/// </summary>
		public static string Arrayify(string[] array)
		{
			// An empty array gives "[]". Null elements are written as the script literal null by
			// Quote. A null array throws.
			System.Text.StringBuilder buff = new System.Text.StringBuilder();
			buff.Append("[");
			for (int i=0; i<array.Length; i++)
			{
				if (i != 0)
				{
					buff.Append(",");
				}
				buff.Append(JSUtils.Quote((string) array.GetValue(i)));
			}
			buff.Append("]");
			return buff.ToString();
		}

		/// <summary>
		/// Takes a string that is presumably HTML and extracts its script blocks. The
		/// content is set to the source; the collection tags contains the opening script
		/// tags; the collection texts contains the text between the opening and closing
		/// script tags.
		/// </summary>
		public static Welririx.Core.Result ParseContent(out string content, out StringCollection tags, out StringCollection texts, string source)
		{
			// The out parameters are always assigned, even when there is nothing to parse, so
			// callers get empty collections rather than null.
			content = source;
			tags = new StringCollection();
			texts = new StringCollection();
			// Null or empty source returns NoDataFound.
			Result result = Result.NoDataFound;		//nothing to parse?
			if (content != null && content.Length > 0)
			{
				result = Result.Success;
				// The closing tag is matched both as "</script>" and in the form "<\/script>", which
				// is the form EscapeString writes for "/". Without Singleline, "." does not cross line breaks,
				// so a script body spanning lines is not matched.
				string pattern = @"(?<tag>\<script[^\>]*?\>)(?<ins>.*?)\<\\?/script\>";
				Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
				MatchCollection mcoll = regex.Matches(source);
				int length = mcoll.Count;;
				for (int i = 0; i < length; i++)
				{
					Match m = mcoll[i];
					// tags and texts are filled together, so the same index in each refers to the
					// same block.
					if (m.Groups["tag"].Value != string.Empty)
					{
						tags.Add(m.Groups["tag"].Value);
						texts.Add(m.Groups["ins"].Value);
					}
					else
					{
						result = new Result(30500L, ResultSeverity.Error, "Could not extract script tag " + source);
						break;
					}
				}
			}
			return result;
		}

      #endregion
    }
}
