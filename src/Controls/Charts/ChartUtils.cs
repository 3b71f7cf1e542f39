using System;
using System.Drawing;

namespace Welririx.UI.Web.Controls.Charts
{
    public static class ChartUtils
    {
        internal static void DrawGuideRectangle(Graphics g, RectangleF inner)
        {
            DrawGuideRectangle(g, inner, Color.Red);
        }
        internal static void DrawGuideRectangle(Graphics g, RectangleF inner, Color color)
        {
            // Coordinates are truncated to whole pixels.
            g.DrawRectangle(new Pen(color), (int)inner.Left, (int)inner.Top, (int)inner.Width, (int)inner.Height);
        }
        
        /// <summary>
        /// Find a nice increment, considering the logical amount to be represented, the physical size in which to be represented and
        /// the minimum number of pixels that each increment requires.
        /// </summary>
        /// <param name="logicalSize">the amount to be represented within the axis</param>
        /// <param name="physicalSize">the physical size of the axis</param>
        /// <param name="minIncrementSize">the minimum number of pixels that each increment requires</param>
        internal static void GetNiceIncrement(double logicalSize, float physicalSize, float minIncrementSize, bool integersOnly, out double niceIncrement, out int decimalPlaces, out int minorIncrements)
        {
            // Axes of 5 pixels or less get a single increment that spans the whole range.
            if (physicalSize <= 5)
            {
                niceIncrement = logicalSize;
                decimalPlaces = 0;
                minorIncrements = 1;
                return;
            }
            // Logical amount covered by the minimum pixel step. Example: 100 units over 400 px
            // with a 40 px minimum gives 10, so normal 1, increment 10 and 0 decimals.
            double niceLogicalSize = ((double)minIncrementSize / (double)physicalSize) * logicalSize;
            // Log10 of 0 is negative infinity. A zero range or zero minimum therefore falls back
            // to 1.
            if (niceLogicalSize == 0)
            {
                // avoiding divide by zero explosion...
                niceLogicalSize = 1;
            }
            double logN = Math.Log10(niceLogicalSize);
            int lower = (int)Math.Floor(logN);
            double normal = Math.Pow(10, logN - lower); // [1.0, 10.0)
            // now we want to round that normal up to either 1, 2, 5 or 10

            if (normal <= 1)
            {
                normal = 1;
                minorIncrements = 2;
            }
            else if (normal <= 2)
            {
                normal = 2;
                minorIncrements = 2;
            }
            else if (normal <= 5)
            {
                normal = 5;
                minorIncrements = 5;
            }
            else
            {
                // Values above 5 round up to 10, written as 1 at the next power. Example: 0.07 has
                // lower -2 and normal 7, which gives increment 0.1 with 1 decimal place.
                normal = 1;
                lower++;
                minorIncrements = 2;
            }
            // Integer axes never step below 1.
            if (integersOnly && lower < 0)
            {
                lower = 0;
                normal = 1;
                minorIncrements = 1;
            }
            // A step of exactly 1 on an integer axis gets no minor ticks, since half steps would
            // not be whole numbers.
            if (integersOnly && lower == 0 && normal == 1)
            {
                minorIncrements = 1;
            }
            niceIncrement = normal * Math.Pow(10, lower);
            // Negative powers set the decimals shown, e.g. increment 0.05 (lower -2) shows 2
            // places.
            decimalPlaces = Math.Max(0, -lower);
        }
        
        internal static Color GetContrastingColor(Color color)
        {
            // A channel sum above 384 (average above 128) counts as light and gets dark grey;
            // otherwise white. Alpha is ignored.
            int sum = color.R + color.G + color.B;
            if (sum > 3 * 128)
            {
                return Color.FromArgb(104, 107, 115);
            }
            return Color.White;
        }
        
        internal static string GetNumericFormat(bool currency, int decimalPlaces)
        {
            // Currency uses the culture's currency format and ignores decimalPlaces.
            if (currency)
            {
                return "{0:C}";
            }
            // decimalPlaces 2 gives "{0:0.00}".
            return "{0:0." + new string('0', decimalPlaces) + "}";
        }
        /// <summary>
        /// Returns {years, months, days}, with exactly one entry non-zero. Example: 365 days over
        /// 365 px with a 20 px minimum covers 20 days per step, so 1 month.
        /// </summary>
        internal static int[] GetNiceDateIncrement(DateTime start, DateTime end, float physicalSize, float minIncrementSize)
        {
            TimeSpan logicalSpan = end - start;
            // Find the number of days that would be represented by the minimum acceptable physicalSize.
            TimeSpan niceLogicalSpan = new TimeSpan((long)(logicalSpan.Ticks / physicalSize * minIncrementSize));
            int[] result = new int[3];
            if (niceLogicalSpan > TimeSpan.FromDays(180))
            {
                result[0] = (int)Math.Ceiling(niceLogicalSpan.TotalDays / 365); //years
            }
            else if (niceLogicalSpan > TimeSpan.FromDays(180))
            {
                result[0] = (int)Math.Ceiling(niceLogicalSpan.TotalDays / 365); //years
            }
            else if (niceLogicalSpan > TimeSpan.FromDays(120))
            {
                result[1] = 6; //months
            }
            else if (niceLogicalSpan > TimeSpan.FromDays(90))
            {
                result[1] = 4; //months
            }
            else if (niceLogicalSpan > TimeSpan.FromDays(60))
            {
                result[1] = 3; //months
            }
            else if (niceLogicalSpan > TimeSpan.FromDays(30))
            {
                result[1] = 2; //months
            }
            else if (niceLogicalSpan > TimeSpan.FromDays(15))
            {
                result[1] = 1; //month
            }
            else
            {
                // Steps of 15 days or less use whole days, at least 1.
                result[2] = Math.Max((int)Math.Ceiling(niceLogicalSpan.TotalDays), 1); //days
            }
            
            return result;
        }
        
    }
}
