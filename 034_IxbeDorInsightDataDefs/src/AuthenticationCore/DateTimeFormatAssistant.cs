using System;
using System.Globalization;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Writes dates and intervals as text with the patterns of a DateTimeFormat. Besides the .NET
    /// pattern letters, "QQQQ"/"QQ" give the quarter ("Quarter 2"/"Q2") and "FYYYY"/"FYY" the
    /// financial year (the year the financial year ends in).
    /// </summary>
    public static class DateTimeFormatAssistant
    {
        private const string FullFormatName = "Full";
        private const string DateFormatName = "Date";

        /// <summary>
        /// Formats a value with a named pattern (the set's own, else the default one, else "Full").
        /// An end bound shown without time is moved back half a second, so the end of a day-long
        /// interval shows that day, not the next one.
        /// </summary>
        public static string FormatDateTime(DateTimeFormat format, DateTime value, string formatName, bool isEnd)
        {
            format = format ?? new DateTimeFormat();
            var namedFormat = format.GetNamedFormat(formatName) ?? format.GetNamedFormat(FullFormatName);
            if (isEnd && !namedFormat.WithTime && value > DateTime.MinValue.AddSeconds(1))
                value = value.AddSeconds(-0.5);
            return Format(value, namedFormat.Format, GetCulture(format), 1);
        }

        /// <summary>
        /// Formats the argument's date: with its named format when it has one, else with the
        /// pattern of the set for the argument's frequency (long or short as the argument says).
        /// </summary>
        public static string FormatDateTime(DateTimeFormat format, DateTimeArgument argument)
        {
            format = format ?? new DateTimeFormat();
            var firstMonth = argument.UseCalendarYear ? 1 : Math.Max(1, argument.FirstMonth);
            if (!string.IsNullOrEmpty(argument.FormatName))
            {
                var namedFormat = format.GetNamedFormat(argument.FormatName);
                if (namedFormat != null)
                    return Format(argument.DateTime, namedFormat.Format, GetCulture(format), firstMonth);
            }

            var frequency = ToFrequencyFormat(argument.FrequencyType);
            var pattern = format.Formats.Where(f => f.Frequency == frequency)
                .Select(f => argument.DateTimeFormatType == EDateTimeFormatType.Long ? f.LongFormat : f.ShortFormat)
                .FirstOrDefault(p => !string.IsNullOrEmpty(p))
                ?? GetDefaultPattern(frequency, argument.DateTimeFormatType);
            return Format(argument.DateTime, pattern, GetCulture(format), firstMonth);
        }

        /// <summary>
        /// "from - to" with the named format; an open end is left out ("from -", "- to").
        /// </summary>
        public static string FormatDateTimeInterval(DateTimeFormat format, DateTimeInterval interval, string formatName)
        {
            if (interval == null)
                return string.Empty;
            var from = interval.IsFromInfinity ? string.Empty : FormatDateTime(format, interval.From, formatName, false);
            var to = interval.IsToInfinity ? string.Empty : FormatDateTime(format, interval.To, formatName, true);
            return string.Format("{0} - {1}", from, to).Trim();
        }

        /// <summary>
        /// The interval as a filter value shows it: dates of the default set.
        /// </summary>
        public static string FormatDateTimeIntervalFilter(DateTimeInterval interval)
        {
            return FormatDateTimeInterval(new DateTimeFormat(), interval, DateFormatName);
        }

        private static CultureInfo GetCulture(DateTimeFormat format)
        {
            if (!string.IsNullOrEmpty(format.Locale))
            {
                try
                {
                    return CultureInfo.GetCultureInfo(format.Locale);
                }
                catch (CultureNotFoundException)
                {
                }
            }
            return CultureInfo.InvariantCulture;
        }

        private static EFrequencyFormat ToFrequencyFormat(ETimeInterval interval)
        {
            switch (interval)
            {
                case ETimeInterval.Second1:
                    return EFrequencyFormat.Seconds;
                case ETimeInterval.Minute1:
                    return EFrequencyFormat.Minutes;
                case ETimeInterval.Hour1:
                    return EFrequencyFormat.Hours;
                case ETimeInterval.Week1:
                    return EFrequencyFormat.Weeks;
                case ETimeInterval.Month1:
                    return EFrequencyFormat.Months;
                case ETimeInterval.Quarter1:
                    return EFrequencyFormat.Quarters;
                case ETimeInterval.Year1:
                    return EFrequencyFormat.Years;
                default:
                    return EFrequencyFormat.Days;
            }
        }

        private static string GetDefaultPattern(EFrequencyFormat frequency, EDateTimeFormatType type)
        {
            var isLong = type == EDateTimeFormatType.Long;
            switch (frequency)
            {
                case EFrequencyFormat.Seconds:
                    return isLong ? "MM/dd/yyyy hh:mm:ss tt" : "hh:mm:ss tt";
                case EFrequencyFormat.Minutes:
                case EFrequencyFormat.Hours:
                    return isLong ? "MM/dd/yyyy hh:mm tt" : "MM/dd hh:mm tt";
                case EFrequencyFormat.Weeks:
                    return isLong ? "dddd, MM/dd/yyyy" : "ddd, MM/dd";
                case EFrequencyFormat.Months:
                    return isLong ? "MMMM yyyy" : "MMM yy";
                case EFrequencyFormat.Quarters:
                    return isLong ? "QQQQ, FYYYY" : "QQ FYY";
                case EFrequencyFormat.Years:
                    return isLong ? "FYYYY" : "FYY";
                default:
                    return isLong ? "MM/dd/yyyy" : "MM/dd/yy";
            }
        }

        /// <summary>
        /// Applies a pattern; the quarter and financial-year tokens are put in as literal text
        /// before the rest goes to DateTime.ToString.
        /// </summary>
        private static string Format(DateTime value, string pattern, CultureInfo culture, int firstMonth)
        {
            if (string.IsNullOrEmpty(pattern))
                return value.ToString(culture);

            // Months counted from the start of the financial year.
            var monthInYear = (value.Month - firstMonth + 12) % 12;
            var quarter = monthInYear / 3 + 1;
            var financialYear = firstMonth == 1 || value.Month < firstMonth ? value.Year : value.Year + 1;

            var result = new StringBuilder();
            var i = 0;
            while (i < pattern.Length)
            {
                if (Starts(pattern, i, "FYYYY"))
                {
                    AppendLiteral(result, financialYear.ToString("0000", CultureInfo.InvariantCulture));
                    i += 5;
                }
                else if (Starts(pattern, i, "FYY"))
                {
                    AppendLiteral(result, (financialYear % 100).ToString("00", CultureInfo.InvariantCulture));
                    i += 3;
                }
                else if (Starts(pattern, i, "QQQQ"))
                {
                    AppendLiteral(result, "Quarter " + quarter);
                    i += 4;
                }
                else if (Starts(pattern, i, "QQ"))
                {
                    AppendLiteral(result, "Q" + quarter);
                    i += 2;
                }
                else if (pattern[i] == '\'' || pattern[i] == '"')
                {
                    // A quoted literal is copied as it is.
                    var end = pattern.IndexOf(pattern[i], i + 1);
                    end = end < 0 ? pattern.Length - 1 : end;
                    result.Append(pattern, i, end - i + 1);
                    i = end + 1;
                }
                else if (pattern[i] == '\\' && i + 1 < pattern.Length)
                {
                    result.Append(pattern, i, 2);
                    i += 2;
                }
                else
                {
                    result.Append(pattern[i]);
                    i++;
                }
            }
            var netPattern = result.ToString();
            // A pattern of one letter would be read as a standard format.
            if (netPattern.Length == 1)
                netPattern = "%" + netPattern;
            return value.ToString(netPattern, culture);
        }

        private static bool Starts(string pattern, int index, string token)
        {
            return string.CompareOrdinal(pattern, index, token, 0, token.Length) == 0;
        }

        private static void AppendLiteral(StringBuilder builder, string literal)
        {
            builder.Append('\'').Append(literal.Replace("'", "")).Append('\'');
        }
    }
}
