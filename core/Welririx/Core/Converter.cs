using System;
using System.ComponentModel;
using System.Globalization;
using Welririx.Core.Data;

namespace Welririx.Core
{
    /// <summary>
    /// Conversions between the values of components and controls and their text. Text is read and written
    /// in the current culture, the one that pages show; a value that cannot be converted gives 0 (numbers)
    /// or is handed back as text (<see cref="StringToObject(string, string)"/>).
    /// </summary>
    public static class Converter
    {
        public static string CastToString(object value)
        {
            if (value == null || value is DBNull) return string.Empty;
            return Convert.ToString(value, ServerApplication.Culture);
        }

        public static int CastToInt(object value)
        {
            double d = CastToDouble(value);
            return d >= int.MinValue && d <= int.MaxValue ? (int)d : 0;
        }

        public static double CastToDouble(object value)
        {
            if (value == null || value is DBNull) return 0;
            string text = value as string;
            if (text != null)
            {
                double d;
                return double.TryParse(text.Trim(), NumberStyles.Any, ServerApplication.Culture, out d)
                    || double.TryParse(text.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0;
            }
            try { return Convert.ToDouble(value, ServerApplication.Culture); }
            catch (Exception) { return 0; }
        }

        public static long ConvertToInt64(string value)
        {
            long l;
            if (value != null && long.TryParse(value.Trim(), NumberStyles.Integer, ServerApplication.Culture, out l)) return l;
            double d = CastToDouble(value);
            return d >= long.MinValue && d <= long.MaxValue ? (long)d : 0;
        }

        /// <summary>The whole text of an exception: type, message, stack and inner exceptions.</summary>
        public static string ExceptionToString(Exception ex)
        {
            return ex == null ? string.Empty : ex.ToString();
        }

        /// <summary>Every part of a result, one per line, as severity, code and description.</summary>
        public static string ResultToString(Result res)
        {
            return res == null ? string.Empty : res.ToString();
        }

        /// <summary>
        /// One argument as the browser hands it back with a rule: <c>&lt;PARAM val='…' type='System.Int32'/&gt;</c>
        /// (an empty <c>&lt;PARAM/&gt;</c> for null); <see cref="StringToObject(string, string)"/> reads it back.
        /// </summary>
        public static string ObjectToParamTag(object value)
        {
            if (value == null || value is DBNull) return "<PARAM/>";
            // A type with its own TypeConverter is written through it, as StringToObject reads it back.
            TypeConverter converter = value is IConvertible ? null : TypeDescriptor.GetConverter(value);
            string raw = converter != null && converter.GetType() != typeof(TypeConverter) && converter.CanConvertTo(typeof(string))
                ? converter.ConvertToString(null, ServerApplication.Culture, value) : CastToString(value);
            string text = XmlUtils.XmlEscapeString(raw).Replace("\r", "&#13;").Replace("\n", "&#10;").Replace("\t", "&#9;");
            return string.Format("<PARAM val='{0}' type='{1}'/>", text, value.GetType().FullName);
        }

        public static object StringToObject(string value, string typeName)
        {
            if (string.IsNullOrEmpty(typeName) || typeName == "System.String") return value;
            Type type;
            if (typeName == "System.Enum") type = typeof(Enum);
            else if (ServerApplication.GetType(typeName, out type).HasFailed) return value;
            return StringToObject(value, type);
        }

        /// <summary>
        /// Reads text as a value of the type: an empty text is the type's "no value" (the default date, else
        /// null), a type with its own TypeConverter is read through it, and text that does not convert comes
        /// back unchanged.
        /// </summary>
        public static object StringToObject(string value, Type type)
        {
            if (value == null || type == null || type == typeof(string) || type == typeof(object)) return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value.Length == 0 && target != typeof(string))
                return target == typeof(DateTime) ? (object)NullDefault.DateTimeDefault : null;
            try
            {
                if (target == typeof(bool)) return value.StringToBoolean();
                if (target == typeof(Enum))
                {
                    int i;
                    return int.TryParse(value, out i) ? (object)i : value;
                }
                if (target.IsEnum) return Enum.Parse(target, value, true);
                TypeConverter converter = TypeDescriptor.GetConverter(target);
                if (converter != null && converter.CanConvertFrom(typeof(string)))
                {
                    try { return converter.ConvertFrom(null, ServerApplication.Culture, value); }
                    catch (Exception) when (target.IsPrimitive || target == typeof(decimal) || target == typeof(DateTime))
                    {
                        return converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
                    }
                }
            }
            catch (Exception)
            {
            }
            return value;
        }

        /// <summary>A filter operator from its sign ("=", "&lt;&gt;", "&gt;=", …), "like", or its name; an empty text is EqualTo.</summary>
        public static ComparisonOperator StringToComparisonOperator(string text)
        {
            switch ((text ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "": case "=": case "==": return ComparisonOperator.EqualTo;
                case "<>": case "!=": return ComparisonOperator.NotEqualTo;
                case ">": return ComparisonOperator.GreaterThan;
                case ">=": return ComparisonOperator.GreaterThanOrEqual;
                case "<": return ComparisonOperator.LessThan;
                case "<=": return ComparisonOperator.LessThanOrEqual;
                case "like": return ComparisonOperator.Like;
                default: return (ComparisonOperator)Enum.Parse(typeof(ComparisonOperator), text.Trim(), true);
            }
        }
    }
}
