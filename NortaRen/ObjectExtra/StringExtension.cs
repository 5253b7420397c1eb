/*
 * Provides two string helpers: a number check built on double.TryParse, and a regex split that
 * returns null when it cannot run.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace NortaRen.ObjectExtra
{
    public static class StringExtension
    {
        public static bool IsNumeric(this string value, NumberStyles style = NumberStyles.Number, CultureInfo culture = null)
        {
            double number = Double.NaN;
            if (culture == null)
            {
                culture = CultureInfo.InvariantCulture;
            }
            // NumberStyles.Number with the invariant culture accepts "1,234.5" and " -3 ", but not
            // "1e3", because exponents need AllowExponent.
            return Double.TryParse(value, style, culture, out number) && (!string.IsNullOrEmpty(value));
        }
        public static string[] SplitRx(this string value, string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return null;
            }
            string[] result = null;
            try
            {
                // For example, "a1b22c" split with the pattern \d+ gives a, b and c. An invalid
                // pattern or a null value throws here, and the method then returns null.
                result = Regex.Split(value, pattern);
            }
            catch
            {
            }
            return result;
        }
    }
}
