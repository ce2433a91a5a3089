/*
 * Turns values into strings using an optional format string and format provider, preferring the
 * culture-aware formatting interfaces and falling back to plain ToString. Every public overload
 * ends up in TryFormat.
 */
using System;

namespace IxbeDor.Insight.DataProcessing
{
    public static class ValueFormatter
    {
        public static string ToString<T>(T value, IFormatProvider formatProvider) where T : struct
        {
            return ToString(value, null, formatProvider);
        }

        public static string ToString<T>(T value, string format = null, IFormatProvider formatProvider = null) where T : struct
        {
            if (!TryFormat(value, format, formatProvider, out var valueString))
            {
                return value.ToString();
            }

            return valueString;
        }

        public static string ToString(object value, IFormatProvider formatProvider)
        {
            return ToString(value, null, formatProvider);
        }

        public static string ToString(object value, string format = null, IFormatProvider formatProvider = null)
        {
            // A null object formats as an empty string rather than throwing.
            if (value == null)
            {
                return string.Empty;
            }

            if (!TryFormat(value, format, formatProvider, out var valueString))
            {
                return value.ToString();
            }

            return valueString;
        }

        private static bool TryFormat(object value, string format, IFormatProvider formatProvider, out string result)
        {
            if (value is IFormattable formattable)
            {
                result = formattable.ToString(format, formatProvider);
                return true;
            }
            else if (value is IConvertible convertible)
            {
                result = convertible.ToString(formatProvider);
                return true;
            }

            // Returning false makes the callers fall back to value.ToString().
            result = null;
            return false;
        }
    }
}
