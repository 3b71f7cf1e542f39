using System;

namespace Welririx.Core
{
    public static class ObjectExtensions
    {
        /// <summary>The value as text; null gives the empty string.</summary>
        public static string CastToString(this object value)
        {
            return Converter.CastToString(value);
        }

        /// <summary>True for "true", "1", "yes", "y" and "on" in any case; anything else is false.</summary>
        public static bool StringToBoolean(this string value)
        {
            if (value == null) return false;
            switch (value.Trim().ToLowerInvariant())
            {
                case "true": case "1": case "yes": case "y": case "on": return true;
                default: return false;
            }
        }

        /// <summary>True when every bit of <paramref name="flag"/> is set in the flags value.</summary>
        public static bool Has<T>(this T value, T flag) where T : struct, Enum
        {
            long f = Convert.ToInt64(flag);
            return (Convert.ToInt64(value) & f) == f;
        }
    }
}
