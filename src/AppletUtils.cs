using System;
using System.Drawing;
using System.Web.SessionState;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using Welririx.Core;
using Welririx.Core.Business;
using static Welririx.Core.ServerApplication;

namespace Welririx.UI.Web
{
    /// <summary>
    /// AppletUtils provides utility methods that overlap the concerns of Business and user interface.
    /// </summary>
    public sealed class AppletUtils
    {
        /// <summary>
        /// Converts an Object based UI field into a string, according to locale.
        /// </summary>
        /// <param name="o">Object in which to convert.</param>
        /// <returns>A localized string representation of the object.</returns>
        public static string ObjectToString(Object o)
        {
            if (o == null)
            {
                return "";
            }

            if (o is String)
            {
                return o as String;
            }

            // Colors use web color text, such as a name or hex value, not the general converter.
            if (o is Color)
            {
                System.Web.UI.WebControls.WebColorConverter c = new System.Web.UI.WebControls.WebColorConverter();
                return c.ConvertTo(o, typeof(String)) as String;
            }
            else if (o is DateTime)
            {
                DateTime value = (DateTime)o;

                // The default date stands for no value and shows as an empty string.
                if(value.Equals(NullDefault.DateTimeDefault))
                {
                    return "";
                }
                // Get the date in local date/time format

                string pattern = String.Format(@"{0} {1}", Welririx.Core.ServerApplication.SysConfig.Config.CultureInfo.ShortDatePattern,
                                               Welririx.Core.ServerApplication.SysConfig.Config.CultureInfo.ShortTimePattern);
                // Uses the configured culture's short date and time patterns joined by a space,
                // not the thread culture.
                return ((DateTime)o).ToString(pattern);
            }
            else
            {
                TypeConverter tc = TypeDescriptor.GetConverter(o.GetType());
                return tc.ConvertTo(o, typeof(String)) as String;
            }
        }

        /// <summary>
        /// Converts an Object based UI field into a string, according to locale.
        /// </summary>
        /// <param name="o">Object in which to convert.</param>
        /// <param name="hansenpage">Page that will be assigned to the object.</param>
        /// <returns>A localized string representation of the object.</returns>
        public static string ObjectToString(Object o, IWelririxPage hansenpage)
        {
            if (o != null)
            {
                Type objectType = o.GetType();
                // Only a property named Page whose type is exactly IWelririxPage is assigned; other
                // Page properties are left alone.
                PropertyInfo pi = objectType.GetProperty("Page");
                if (pi != null && pi.PropertyType.FullName == typeof(IWelririxPage).FullName)
                {
                    pi.SetValue(o, hansenpage, new object[] { });
                }
            }
            return ObjectToString(o);
        }
    }
}
