using System;
namespace Welririx.UI.Web {
	
	/// <summary>
	/// Chart axis helpers that pick round tick spacings for numbers and time values.
	/// </summary>
	public class MiscUtils {

		/// <summary>
		/// Deprecated function that calls ChooseNiceInterval
		/// </summary>
		/// <param name="idealInterval"></param>
		/// <param name="interval"></param>
		/// <param name="subinterval"></param>
		/// <param name="decimalPlaces"></param>
		[Obsolete("Use ChooseNiceInterval(idealInterval, out interval, out subinterval, out decimalPlaces, bool noFractions) instead.")]
		public static void ChooseNiceInterval(
			double idealInterval, out double interval, out double subinterval, out int decimalPlaces)
		{
			// Keeps fractional intervals, just like calling the newer overload with noFractions
			// false.
			ChooseNiceInterval(idealInterval, out interval, out subinterval, out decimalPlaces, false);
		}

		/// <summary>
		/// Calculates a suitable nice interval for labeling ticks on the axes of a chart or graph.
		/// </summary>
		/// <param name="idealInterval">The calculated distance between the labeled ticks</param>
		/// <param name="interval">The proposed new interval between labeled ticks</param>
		/// <param name="decimalPlaces">Number of decimal places allowed for the labels</param>
		/// <param name="subinterval">The interval between subintervals</param>
		public static void ChooseNiceInterval(
			double idealInterval, out double interval, out double subinterval, out int decimalPlaces, bool noFractions)
		{
			double[] niceIntervalScale = { 1, 2, 5 };
			double[] niceSubintervalScale = { 5, 2, 5 };
			double logScale = 10;

			int scaleLength = niceIntervalScale.Length;
			// Base-10 log of the ideal interval, split into a power and a mantissa from 1 to 10.
			// Example: 37 gives log 1.568, power 1 and mantissa 3.68.
			double logInterval = Math.Log(idealInterval) / Math.Log(logScale);
			int powerIndex = (int)Math.Floor(logInterval);
			// The scaleIndex tells the interval *within* the current power of the log scale.
			double scaleIndex = logInterval - powerIndex;
			double intervalIndex = Math.Pow(logScale, scaleIndex);

			//The scale index is always negative, so the interval index needs to be set
			//to zero in the case that there are no decimal places to draw.
			if (logInterval < 0)
			{
				// With noFractions, an ideal interval below 1 is pushed up to 1, so decimalPlaces
				// comes out as 0.
				if (noFractions)
				{
					powerIndex = 0;
					intervalIndex = 1;
					scaleIndex = 0;
				}
			}

			int scalePosition = 0;
			bool foundResult = false;

			// A mantissa below sqrt(1*5/10), about 0.707, rounds down to 5 of the power below.
			// This only happens when noFractions has forced the mantissa to exactly 1, so this
			// branch never runs.
			if (intervalIndex < Math.Sqrt(niceIntervalScale[0] * niceIntervalScale[scaleLength - 1] / logScale))
			{
				// This is a little tricky here because we need to allow for cases where we can roll back down to lower power
				scalePosition = scaleLength - 1;
				powerIndex--;
				intervalIndex *= logScale;
				scaleIndex += 1;
			}

			// Begin by assuming that we must have gotten an interval index somewhere between 1 and 10
			// The reminder of the code in this function uses loops to avoid the case of a discontinuity
			// at a power of the log scale.

			for (int i = 0; i < scaleLength - 1; i++)
			{
				// Cut-offs are geometric midpoints between nice steps: sqrt(2), about 1.414,
				// between 1 and 2, and sqrt(10), about 3.162, between 2 and 5. So 3.68 picks 5,
				// giving an interval of 50.
				if (intervalIndex < Math.Sqrt(niceIntervalScale[i] * niceIntervalScale[i + 1]))
				{
					scalePosition = i;
					foundResult = true;
					break;
				}
			}
			// As long as the interval index was not within one of the 
			// continuous section, we must try a few other things.
			if (!foundResult)
			{
				// We need to see if we might be able to round up to the next highest power
				if (intervalIndex < Math.Sqrt(niceIntervalScale[scaleLength - 1] * niceIntervalScale[0] * logScale))
				{
					// If we can round up to the next power, that is what we'll do.
					scalePosition = scaleLength - 1;
				}
				else
				{
					// If we can't round up to the next power, then we'll be rounding up
					// past it, so we need to up the power and set the scale back to the bottom of the 'bin', 1.                        
					scalePosition = 0;
					powerIndex++;
					intervalIndex /= logScale;
					scaleIndex -= 1;
				}
			}
			interval = niceIntervalScale[scalePosition] * Math.Pow(logScale, powerIndex);
			// Subintervals divide the interval by 5, 2 or 5: an interval of 50 gives ticks every
			// 10, and an interval of 2 gives ticks every 1.
			subinterval = interval / niceSubintervalScale[scalePosition];
			// Each negative power adds one decimal place: an interval of 0.05 (power -2) gives 2
			// places.
			decimalPlaces = Math.Max(0, -powerIndex);
		}

		/// WARNING: Spaghetti!!!
		/// <summary>
		/// Chooses a appropriate time interval in ticks given an ideal time interval to use between labeled ticks.
		/// </summary>
		/// <param name="idealIntervalTicks">Ideal time interval in Ticks</param>
		/// <param name="increment">Increment to use on labeled ticks</param>
		/// <param name="incrementType">Type of increment - Second, Minute, Hour, Day, Month, Year</param>
		/// <param name="subIncrement">Number of increments on subinterval</param>
		public static void ChooseNiceTimeInterval(long idealIntervalTicks,
								out int increment,
								out TimeIncrementType incrementType,
								out int subIncrement)
		{ 
			// convert to seconds and days for simplicity
			long idealInterval = idealIntervalTicks / (int)1e7;
			// Whole days, rounded down; the day rules below use this value.
			long idealDays = idealInterval / 86400;

			// return y-axis then
			if (idealInterval < 1)
			{
				increment = 1;
				incrementType = TimeIncrementType.Second;
				subIncrement = 1;
				return;
			}
			// Each band returns a step and its tick count; bands are tested in increasing order,
			// so the first match wins.
			if (idealInterval < 60)
			{
				increment = 60;
				incrementType = TimeIncrementType.Second;
				subIncrement = 15;
				return;
			}
			if (idealInterval < 480)
			{
				increment = 4;
				incrementType = TimeIncrementType.Minute;
				subIncrement = 1;
				return;
			}
			if (idealInterval < 3600)
			{
				increment = 60;
				incrementType = TimeIncrementType.Minute;
				subIncrement = 15;
				return;
			}
			if (idealInterval < 7200)
			{
				increment = 2;
				incrementType = TimeIncrementType.Hour;
				subIncrement = 1;
				return;
			}
			if (idealInterval < 10800)
			{
				increment = 3;
				incrementType = TimeIncrementType.Hour;
				subIncrement = 1;
				return;
			}
			if (idealInterval < 21600)
			{
				increment = 6;
				incrementType = TimeIncrementType.Hour;
				subIncrement = 3;
				return;
			}
			if (idealInterval < 43200)
			{
				increment = 12;
				incrementType = TimeIncrementType.Hour;
				subIncrement = 6;
				return;
			} 
			// return x-axis if we made it this far
			if (idealDays < 1)
			{
				increment = 1;
				incrementType = TimeIncrementType.Day;
				subIncrement = 1;
				return;
			}
			if (idealDays < 2)
			{
				increment = 2;
				incrementType = TimeIncrementType.Day;
				subIncrement = 1;
				return;
			}
			if (idealDays < 7)
			{
				increment = 7;
				incrementType = TimeIncrementType.Day;
				subIncrement = 1;
				return;
			}
			if (idealDays < 14)
			{
				increment = 14;
				incrementType = TimeIncrementType.Day;
				subIncrement = 7;
				return;
			}
			if (idealDays < 28)
			{
				increment = 28;
				incrementType = TimeIncrementType.Day;
				subIncrement = 14;
				return;
			}
			if (idealDays < 60)
			{
				increment = 2;
				incrementType = TimeIncrementType.Month;
				subIncrement = 1;
				return;
			}
			if (idealDays < 90)
			{
				increment = 3;
				incrementType = TimeIncrementType.Month;
				subIncrement = 1;
				return;
			}
			if (idealDays < 180)
			{
				increment = 6;
				incrementType = TimeIncrementType.Month;
				subIncrement = 3;
				return;
			}
			if (idealDays < 360)
			{
				increment = 12;
				incrementType = TimeIncrementType.Month;
				subIncrement = 3;
				return;
			}
			if (idealDays < 720)
			{
				increment = 2;
				incrementType = TimeIncrementType.Year;
				subIncrement = 1;
				return;
			}
			if (idealDays < 1440)
			{
				increment = 4;
				incrementType = TimeIncrementType.Year;
				subIncrement = 1;
				return;
			}
			// Anything from 1440 days up gets a 10-year step.
			increment = 10;
			incrementType = TimeIncrementType.Year;
			subIncrement = 5;
		}

		/// <summary>
		/// Indicates if a particular character is considered to be whitespace.
		/// </summary>
		internal static bool IsWhiteSpace(char c)
		{
			// Line feed and carriage return are not listed, so they never count as whitespace
			// here.
			switch (c)
			{
				case ' ':
				case '\t':
				case '\u000B':
				case '\u000C':
				case '\u0085':
					return true;
				default:
					return false;
			}
		}

		public enum TimeIncrementType
		{
			Second = 0,
			Minute = 1,
			Hour = 2,
			Day = 3,
			Month = 4,
			Year = 5
		}


	}
}
