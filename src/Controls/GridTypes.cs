/*
 * Translates a grid column's DataType between three forms: the enum value, the full CLR type name,
 * and the System.Type object. It also defines a plain filter record holding a column ID, an
 * operator and a value as strings. All three switches cover the same nine types and send
 * everything else to String.
 */
using System;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Summary description for GridTypes.
    /// </summary>
    public class GridTypes
    {
        /// <summary>
        /// Matches the exact full type name. Any unlisted name, including null or a concrete enum's
        /// own type name, yields DataType.String, since only the literal "System.Enum" maps to
        /// Enumerated.
        /// </summary>
        public static DataType StringToType(string t)
        {
            switch (t)
            {
                case "System.Int32": return DataType.Int;
                case "System.Single": return DataType.Float;
                case "System.Double": return DataType.Double;
                case "System.Decimal": return DataType.Decimal;
                case "System.Int16": return DataType.Short;
                case "System.DateTime": return DataType.Timestamp;
                case "System.Boolean": return DataType.Boolean;
                case "System.Enum": return DataType.Enumerated;
                case "System.Int64": return DataType.Long;
                default: return DataType.String;
            }
        }

        /// <summary>
        /// Inverts StringToType for the nine listed members, so
        /// StringToType(TypeToString(DataType.Long)) gives Long back, while any other member
        /// becomes "System.String".
        /// </summary>
        public static string TypeToString(DataType dt)
        {
            switch (dt)
            {
                case DataType.Int: return "System.Int32";
                case DataType.Float: return "System.Single";
                case DataType.Double: return "System.Double";
                case DataType.Decimal: return "System.Decimal";
                case DataType.Short: return "System.Int16";
                case DataType.Timestamp: return "System.DateTime";
                case DataType.Boolean: return "System.Boolean";
                case DataType.Enumerated: return "System.Enum";
                case DataType.Long: return "System.Int64";
                default: return "System.String";
            }
        }

        /// <summary>
        /// Enumerated maps to the abstract System.Enum base type, not to any specific enum type.
        /// </summary>
        public static Type TypeToTypeof(DataType dt)
        {
            switch (dt)
            {
                case DataType.Int: return typeof(int);
                case DataType.Float: return typeof(float);
                case DataType.Double: return typeof(double);
                case DataType.Decimal: return typeof(decimal);
                case DataType.Short: return typeof(short);
                case DataType.Timestamp: return typeof(DateTime);
                case DataType.Boolean: return typeof(bool);
                case DataType.Enumerated: return typeof(Enum);
                case DataType.Long: return typeof(long);
                default: return typeof(string);
            }
        }
    }

    /// <summary>
    /// Holds one column's filter criteria as raw strings, and nothing here checks or parses the
    /// operator or the value.
    /// </summary>
    public class ColumnFilter
    {
        public string ID { get; set; }
        public string Operator { get; set; }
        public string Value { get; set; }
    }
}
