/*
 * Converts a .NET value once, at construction, into script literal text; ToString returns that
 * stored text, so JSONObject and JSONArray can embed it directly.
 */
using System;
using System.Web.Script.Serialization;

using Welririx.Core.Business;
using Welririx.Core;

namespace Welririx.UI.Web
{
	public class JSONValue
	{
		private static JavaScriptSerializer _serializer = new JavaScriptSerializer();

		private string _value = string.Empty;

		public JSONValue(object value, bool wrapIfNeeded = true, string formatter = "")
		{
			_value = ToString(value, wrapIfNeeded, formatter);
		}

		public override string ToString()
		{
			return _value;
		}

		static string ToString(object value, bool wrapIfNeeded = true, string formatter = "")
		{
			string val = string.Empty;

			if (value == null || value is DBNull)
			{
                val = "null";
            }
			else if (value is string ||
				value is char ||
				value is Enum ||
				value is TimeSpan)
			{                
				if (wrapIfNeeded)
				{
					if (value is string)
					{                        
                        string strValue = value as string;
                        // Strings at or above the serializer's length limit are cut to half that
                        // limit plus an ellipsis before serializing.
                        if (strValue.Length >= _serializer.MaxJsonLength)
                        {
                            strValue = strValue.Substring(0, _serializer.MaxJsonLength / 2) + "...";
                        }
                        val = _serializer.Serialize(strValue);
                    }
					else
					{
						// Char, enum and TimeSpan text is put in double quotes as is, with no
						// escaping.
						val = "\"" + value + "\"";
					}
				}
				else
				{
					val = value + "";
				}
			}
			else if (value is IComponent)
			{
				// A component is sent as its own text (ToString), quoted.
				val = "'" + Controls.JSUtils.EscapeString(value.ToString()) + "'";
			}
			else if (value is JSONArray || value is JSONObject)
			{
				val = value.ToString();
			}
			else if (value is DateTime)
			{
				var d = (DateTime)value;
                if(d != NullDefault.DateTimeDefault)
                {
                    // Script Date months count from zero, so the month is reduced by one, e.g.
                    // month 3 becomes 2; the default null date renders as null.
                    val = string.Format("new Date({0},{1},{2},{3},{4},{5},{6})", d.Year, d.Month - 1, d.Day, d.Hour, d.Minute, d.Second, d.Millisecond);
                } else
                {
                    val = "null";
                }
			}
			else
			{
				val = _serializer.Serialize(value);
			}

			if (!string.IsNullOrEmpty(formatter))
			{
				// The formatter wraps the finished text, e.g. "f({0})" with value 5 gives f(5).
				return string.Format(formatter, val);
			}

			return val;
		}
	}
}
