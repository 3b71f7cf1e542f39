using System;

namespace Welririx.Core
{
    /// <summary>
    /// The values that stand for "no value" where a type has no null of its own: an empty string and the
    /// smallest date.
    /// </summary>
    public static class NullDefault
    {
        public const string StringDefault = "";
        public static readonly DateTime DateTimeDefault = DateTime.MinValue;

        /// <summary>True for null, DBNull, the empty string and the default date.</summary>
        public static bool IsNullDefault(object value)
        {
            if (value == null || value is DBNull) return true;
            if (value is string) return ((string)value).Length == 0;
            if (value is DateTime) return (DateTime)value == DateTimeDefault;
            return false;
        }
    }
}
