using System;
using System.Globalization;

namespace Welririx.Core
{
    /// <summary>Whole-day bounds of a date typed without a time, for date-and-time ranges.</summary>
    public static class DateUtils
    {
        /// <summary>The date at 23:59:59, as text in the current culture.</summary>
        public static Result GetDateString_MaxTime(string value, ref string date)
        {
            return DateString(value, new TimeSpan(23, 59, 59), ref date);
        }

        /// <summary>The date at 00:00:00, as text in the current culture.</summary>
        public static Result GetDateString_MinTime(string value, ref string date)
        {
            return DateString(value, TimeSpan.Zero, ref date);
        }

        private static Result DateString(string value, TimeSpan time, ref string date)
        {
            DateTime d;
            if (!DateTime.TryParse(value, ServerApplication.Culture, DateTimeStyles.AllowWhiteSpaces, out d))
            {
                date = value;
                return new Result(typeof(DateUtils), ResultEvent.INVALID_ARGUMENT, ResultSeverity.Error, "Not a date: " + value);
            }
            DateTimeFormatInfo format = ServerApplication.Culture.DateTimeFormat;
            date = (d.Date + time).ToString(format.ShortDatePattern + " " + format.LongTimePattern, ServerApplication.Culture);
            return Result.Success;
        }
    }
}
