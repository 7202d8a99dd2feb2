// Stand-in for the vendor common library's conversion utilities (CDate and CInt conversions).
using System;
using System.Globalization;

namespace LorsaRix.Common
{
    public static class ConvertUtil
    {
        /// <summary>
        /// Converts to a date: null and DBNull give DateTime.MinValue, strings are parsed in the
        /// current culture, other values go through Convert. An unconvertible value throws
        /// (FormatException or InvalidCastException).
        /// </summary>
        public static DateTime cDate(object value)
        {
            if (value == null || value is DBNull)
            {
                return DateTime.MinValue;
            }
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            var text = value as string;
            if (text != null)
            {
                return DateTime.Parse(text.Trim(), CultureInfo.CurrentCulture);
            }
            return Convert.ToDateTime(value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Converts to an integer, rounding halves to even: null, DBNull and "" give 0, true gives
        /// -1, strings are read as numbers in the current culture (or "&amp;H" hexadecimal).
        /// Out-of-range values throw OverflowException, non-numbers throw FormatException or
        /// InvalidCastException.
        /// </summary>
        public static int cInt(object value)
        {
            if (value == null || value is DBNull)
            {
                return 0;
            }
            if (value is bool)
            {
                return (bool)value ? -1 : 0;
            }
            var text = value as string;
            if (text != null)
            {
                text = text.Trim();
                if (text.Length == 0)
                {
                    return 0;
                }
                if (text.StartsWith("&H", StringComparison.OrdinalIgnoreCase))
                {
                    return Convert.ToInt32(text.Substring(2), 16);
                }
                return Convert.ToInt32(double.Parse(text, NumberStyles.Any, CultureInfo.CurrentCulture));
            }
            return Convert.ToInt32(value, CultureInfo.CurrentCulture);
        }
    }
}
