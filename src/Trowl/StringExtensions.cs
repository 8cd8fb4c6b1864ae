using System;
using System.Globalization;

namespace Trowl
{
    /// <summary>
    /// Class to add extension methods to available classes.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Parses a string with datetime format returned from Twitter API.
        /// </summary>
        /// <remarks>
        /// Twitter have 3 different DateTime string formats that we may receive.
        ///
        /// Sun, 29 Jun 2008 00:16:26 +0000
        /// Sun Jun 29 00:16:26 +0000 2008
        /// Sun Jun 29 00:16:26 2008 GMT <-- Is this even valid?
        /// 
        /// This function will decide which format we have and try to parse it,
        /// returning a correct DateTime object, or throws System.FormatException.
        /// </remarks>
        /// <param name="date">The string to parse</param>
        /// <returns>A proper DateTime object with the time from the TwItter string representation.</returns>
        /// <exception cref="System.FormatException">Thrown when string is not accepted by the function.</exception>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/az4se3k1.aspx">MSDN Custom Date And Time Format Strings</seealso>
        public static DateTime ParseDateTime(this string date)
        {
            DateTime result;

            // First try the form with the offset before the year. Because the string carries an
            // offset, the result is converted to local time.
            if (DateTime.TryParseExact(date,
                "ddd MMM dd HH:mm:ss zzz yyyy",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out result)) 
            {
                return result;
            } 

            // Fallback expects at least six space-separated parts: the year is in the sixth, or in
            // the fifth before "GMT", or, in the comma form, in the fourth, after the day and month.
            // Fewer parts throw IndexOutOfRangeException, not FormatException. A null date passes
            // the first attempt and throws NullReferenceException here. Example: "Sun Jun 29
            // 00:16:26 UTC 2008" and "Sun, 29 Jun 2008 00:16:26 +0000" become "Sun Jun 29 2008
            // 00:16:26 GMT", dropping the offset and reading the time as UTC.
            string[] blocks = date.Split(' ');
            bool dayFirst = blocks[0].EndsWith(",");
            string new_date = string.Format("{0} {1} {2} {3} {4} GMT",
                blocks[0].TrimEnd(','), // Day of week
                blocks[dayFirst ? 2 : 1], // Month
                blocks[dayFirst ? 1 : 2], // Day
                blocks[dayFirst ? 3 : (blocks[5] == "GMT" ? 4 : 5)], // Year
                blocks[dayFirst ? 4 : 3]  // time
                );

            if (DateTime.TryParseExact(new_date,
                @"ddd MMM dd yyyy HH:mm:ss \G\M\T",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out result))
            {
                return result;
            }

            throw new FormatException();
        }
    }
}
