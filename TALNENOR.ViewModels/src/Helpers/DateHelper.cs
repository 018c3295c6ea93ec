using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TALNENOR.ViewModels.Helpers
{
    /// <summary>
    /// Provides helper methods and variables for dates and time management
    /// </summary>
    public static class DateHelper
    {
        /// <summary>
        /// Given a string, checks if the string has a valid DateTime format and returns the parsed date with a local kind
        /// </summary>
        /// <param name="dateString">String value of a date</param>
        /// <param name="result">The parsed date, or the default value when parsing fails</param>
        /// <returns>True if dateString is formatted correctly</returns>
        public static bool TryParseDateTimeLocalKind(string dateString, out DateTime result)
        {
            // Parsing uses the invariant culture, so the accepted format does not depend on the
            // device language.
            bool valid = DateTime.TryParse(dateString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime beginDate);
            // The kind is forced to Local whatever offset the string carried; the clock values are
            // kept and not converted.
            result = valid ? DateTime.SpecifyKind(beginDate, DateTimeKind.Local) : default;
            return valid;
        }

        /// <summary>
        /// Provides a string ISO8601 converted from a datetime object
        /// </summary>
        /// <param name="dateTime">The DateTime object to parse to ISO8601</param>
        /// <returns>A string with ISO8601 date format</returns>
        public static string ToLocalDateString(this DateTime dateTime)
        {
            // A non-local value is rebuilt without its seconds and relabelled as Local, so "o"
            // writes the local offset instead of "Z" or none.
            if(dateTime.Kind != DateTimeKind.Local)
            {
                dateTime = DateTime.SpecifyKind(new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0), DateTimeKind.Local);
            }

            // "o" is the round-trip ISO 8601 pattern, which TryParseDateTimeLocalKind reads back
            // with RoundtripKind.
            return dateTime.ToString("o");
        }

        /// <summary>
        /// Provides the current DateTime
        /// </summary>
        /// <returns>DateTime as Now</returns>
        public static DateTime Now()
        {
            var now = DateTime.Now;
            // Seconds and milliseconds are cut, so two calls within the same minute return equal
            // values.
            return DateTime.SpecifyKind(new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, 0), DateTimeKind.Local);
        }

        /// <summary>
        /// Appliqueds a rounded value of the current date / time.
        /// </summary>
        /// <returns>A DateTime object rounded.</returns>
        public static DateTime GetDefaultStartDateTime()
        {
            return GetRoundedStartDateTime(DateHelper.Now());
        }

        /// <summary>
        /// Rounds the date provided to the close minute date.
        /// </summary>
        /// <returns>The rounded date.</returns>
        /// <param name="beginDate">The start date to round.</param>
        public static DateTime GetRoundedStartDateTime(DateTime beginDate)
        {
            // Rounds a start time onto the picker's minute grid. Example with a 15 minute gap:
            // 10:07 moves back to 9:52, the nearest grid value is 45, which is below 52, so the
            // next value 60 is used and the result is 10:00. 10:20 gives 10:05, nearest 0, next
            // 15, result 10:15.
            var defaultBeginDate = beginDate;

            var minutesGap = ConfigurationProvider.MapPickerMinutesGapBetweenTwoDates;
            // A zero gap turns rounding off and returns the date unchanged.
            if (minutesGap != default(long))
            {
                // Integer division, so a gap that does not divide 60 leaves a shorter last step
                // before the 60 added below.
                var numbersOfMultiples = 60 / minutesGap;

                int currentMinutes = defaultBeginDate.Minute;

                var minuteValues = new List<long>();

                for (int i = 0; i < numbersOfMultiples; i++)
                {
                    minuteValues.Add(i * minutesGap);
                }


                // 60 lets a time round up onto the next full hour.
                minuteValues.Add(60);


                // A time already on the grid is returned as is.
                if (!minuteValues.Contains(currentMinutes))
                {

                    // Stepping back one gap first means the result never lands later than the
                    // original time.
                    defaultBeginDate = defaultBeginDate.AddMinutes(-1 * minutesGap);

                    currentMinutes = defaultBeginDate.Minute;

                    // On a tie the later candidate wins, because the comparison is strict.
                    long closestValue = minuteValues.Aggregate((x, y) => Math.Abs(x - currentMinutes) < Math.Abs(y - currentMinutes) ? x : y);

                    // A grid value below the current minute is replaced by the next one, so the
                    // result is the first grid value at or after the shifted time.
                    if (closestValue < currentMinutes)
                    {
                        // When the last value (60) is picked, wrap to the first value, 0.
                        if (minuteValues.IndexOf(closestValue) == minuteValues.Count - 1)
                        {
                            closestValue = minuteValues[0];
                        }
                        else
                        {
                            closestValue = minuteValues[minuteValues.IndexOf(closestValue) + 1];
                        }
                    }

                    // The difference may be negative or reach 60, so the hour can change.
                    defaultBeginDate = defaultBeginDate.AddMinutes(closestValue - currentMinutes);
                }
            }

            return defaultBeginDate;
        }

        /// <summary>
        /// Get rounded start date time plus the offset end date.
        /// </summary>
        /// <returns>The default end date time.</returns>
        public static DateTime GetDefaultEndDateTime()
        {
            // The end time is the rounded start plus the configured offset in minutes.
            return GetDefaultStartDateTime().AddMinutes(ConfigurationProvider.MapPickerEndTimeOffsetFromStartTime);
        }

        /// <summary>
        /// Get the given date plus the offset value to get the end date.
        /// </summary>
        /// <returns>The default end date time.</returns>
        public static DateTime GetDefaultEndDateTime(DateTime date)
        {
            // The given date is not rounded here.
            return date.AddMinutes(ConfigurationProvider.MapPickerEndTimeOffsetFromStartTime);
        }
    }
}
