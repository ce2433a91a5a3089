/*
 * Formats numbers as readable sizes such as "1.5 KiB" and parses such text back into numbers. Each
 * instance holds two tables: a multiplier-to-label table sorted with ReverseComparer, which
 * formatting searches, and a label-to-multiplier copy ordered by label length, which parsing
 * searches. Format strings starting with "fs" trigger size formatting. That works through the
 * Format overloads or by passing the instance as an IFormatProvider to String.Format. Anything
 * else falls back to ordinary formatting.
 */
namespace IxbeDor.Insight.Common
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public sealed class FileSizeFormatProvider : ICustomFormatter, IFormatProvider
    {
        public const String FileSizeFormat = "fs";
        private const String DefaultPrecision = "4";
        /// <summary>
        /// Keys are ordered by Comparers.Reverse over the default decimal comparer. Format's
        /// first-match lookup picks the right unit only with largest-first order.
        /// </summary>
        private static readonly IComparer<Decimal> ReverseComparer = Comparers.Reverse(Comparer<Decimal>.Default);
        /// <summary>
        /// Any caller-supplied table is first copied into a dictionary sorted with ReverseComparer,
        /// so the order the caller supplies does not matter.
        /// </summary>
        public FileSizeFormatProvider(IReadOnlyDictionary<Decimal, String> thresholds)
            : this(WrapToSortedDictionary(thresholds), false)
        {
        }

        /// <summary>
        /// The unused flag only separates this overload from the public one. This constructor takes
        /// the table as given, which Create relies on because CreateThresholds already builds a
        /// ReverseComparer-sorted table.
        /// </summary>
        private FileSizeFormatProvider(IReadOnlyDictionary<Decimal, String> thresholds, Boolean dummy)
        {
            if (thresholds == null) throw new ArgumentNullException(nameof(thresholds));
            // A zero multiplier is rejected because Format divides the value by the chosen key.
            if (thresholds.Any(item => item.Key == 0M))
                throw new ArgumentException("All keys should be greater than 0.", nameof(thresholds));
            this.Thresholds = thresholds;
            // Longest labels come first. For example, "5 KB" then matches "KB" before the shorter
            // "B" can match and leave "5 K" as an unparsable number.
            this.ParsingThresholds = Thresholds.OrderByDescending(item => item.Value.Length)
                .ToOrderedDictionary(item => item.Value, item => item.Key, null)
                .AsReadOnly();
        }

        static FileSizeFormatProvider()
        {
            // Six labels give multipliers from 1 up to the base to the fifth power, so PB is
            // 1000^5 and PiB is 1024^5.
            Base1000 = Create(1000, new[] { "B", "KB", "MB", "GB", "TB", "PB" });
            Base1024 = Create(1024, new[] { "B", "KiB", "MiB", "GiB", "TiB", "PiB" });
        }

        /// <summary>
        /// Thresholds with the base as the key and the format as the value.
        /// </summary>
        public IReadOnlyDictionary<Decimal, String> Thresholds { get; }

        /// <summary>
        /// Thresholds with format as key and the base as the value.
        /// </summary>
        private ReadOnlyOrderedDictionary<String, Decimal> ParsingThresholds { get; }

        private static IReadOnlyDictionary<Decimal, String> WrapToSortedDictionary(
            IReadOnlyDictionary<Decimal, String> thresholds)
        {
            if (thresholds == null) throw new ArgumentNullException(nameof(thresholds));
            IDictionary<Decimal, String> dict = (thresholds as IDictionary<Decimal, String>) ?? thresholds.ToDictionary();
            return new SortedDictionary<Decimal, String>(dict, ReverseComparer).AsReadOnly();
        }

        public static FileSizeFormatProvider Create(Decimal @base, params String[] labels)
        {
            IReadOnlyDictionary<Decimal, String> thresholds = CreateThresholds(@base, labels);
            return new FileSizeFormatProvider(thresholds, false);
        }

        private static IReadOnlyDictionary<Decimal, String> CreateThresholds(Decimal @base, params String[] labels)
        {
            if (@base == 0) throw new ArgumentOutOfRangeException(nameof(@base), @base, "base == 0");
            // Null or empty labels give an empty table rather than an error.
            if (labels == null || !Sequence.Any(labels)) return Sequence.EmptyReadOnlyDictionary<Decimal, String>();
            Decimal threshold = 1;
            var dict = new SortedDictionary<Decimal, String>(ReverseComparer);
            foreach (String label in labels)
            {
                // Each label's multiplier is the base raised to its index. With base 1000 and
                // labels B, KB, MB, the table is 1→B, 1000→KB and 1000000→MB.
                dict.Add(threshold, label);
                threshold *= @base;
            }

            return dict.AsReadOnly();
        }

        private static String DefaultFormat(String format, Object arg, IFormatProvider formatProvider)
        {
            // A null argument formats as an empty string. IConvertible values that are not
            // IFormattable ignore the format string.
            if (arg == null) return String.Empty;
            switch (arg)
            {
                case IFormattable formattable:
                    return formattable.ToString(format, formatProvider);
                case IConvertible convertible:
                    return convertible.ToString(formatProvider);
            }
            return arg.ToString();
        }

        public String Format(Object arg, IFormatProvider? formatProvider = null)
        {
            return Format(FileSizeFormat, arg, formatProvider);
        }

        public String Format(Object arg, Int32 precision, IFormatProvider? formatProvider = null)
        {
            if (precision < 0) throw new ArgumentOutOfRangeException(nameof(precision), precision, String.Empty);
            String format = FileSizeFormat + precision;
            return Format(format, arg, formatProvider);
        }

        public Decimal Parse(String str)
        {
            return Parse(str, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        public Decimal Parse(String str, NumberStyles style, IFormatProvider formatProvider)
        {
            if (!TryParse(str, style, formatProvider, out Decimal result))
            {
                throw new FormatException();
            }
            return result;
        }

        public Boolean TryParse(String str, out Decimal result)
        {
            return TryParse(str, NumberStyles.Number, CultureInfo.InvariantCulture, out result);
        }

        public Boolean TryParse(String str, NumberStyles style, IFormatProvider formatProvider, out Decimal result)
        {
            if (Decimal.TryParse(str, style, formatProvider, out result))
            {
                return true;
            }
            if (!String.IsNullOrEmpty(str))
            {
                // Trim the trailing whitespaces.
                String trimmed = str.TrimEnd(new Char[] { });
                // Labels are compared ignoring case, so with Base1024 "1.5 kib" is read as 1.5 ×
                // 1024 = 1536. Any space before the label stays in the numeric part, and
                // NumberStyles.Number accepts it as trailing white space.
                foreach (KeyValuePair<String, Decimal> item in this.ParsingThresholds)
                {
                    String id = item.Key;
                    if (trimmed.EndsWith(id, StringComparison.OrdinalIgnoreCase))
                    {
                        // Compute the end index.
                        Int32 endIndex = trimmed.Length - id.Length;
                        String numberString = trimmed.Substring(0, endIndex);

                        // Try parsing the numeric part.
                        if (!Decimal.TryParse(numberString, style, formatProvider, out Decimal number)) break;
                        result = number * item.Value;
                        return true;
                    }
                }
            }
            result = default;
            return false;
        }

        #region ICustomFormatter Members

        Object IFormatProvider.GetFormat(Type formatType)
        {
            // Returning itself for ICustomFormatter lets String.Format(provider, "{0:fs}", value)
            // send each item to Format(format, arg, provider).
            return formatType != typeof(ICustomFormatter) ? null : this;
        }

        #endregion

        public String Format(String format, Object arg, IFormatProvider? formatProvider = null)
        {
            if (String.IsNullOrEmpty(format) || !format.StartsWith(FileSizeFormat, StringComparison.InvariantCulture))
            {
                return DefaultFormat(format, arg, formatProvider);
            }
            // Strings are not converted to a decimal, so a numeric string is written out as text
            // rather than as a size.
            if (arg is String)
            {
                return DefaultFormat(format, arg, formatProvider);
            }
            Decimal size;
            try
            {
                 // Only InvalidCastException falls back to default formatting; any other exception
                 // from the conversion reaches the caller.
                 size = Convert.ToDecimal(arg, formatProvider);
            }
            catch (InvalidCastException)
            {
                return DefaultFormat(format, arg, formatProvider);
            }

            // Get the scale and the suffix.
            KeyValuePair<Decimal, String> scaleSuffixPair = this.Thresholds.FirstOrDefault(item => item.Key <= Math.Abs(size));
            // Values below the smallest multiplier, such as 0 or 0.5, find no match and get the
            // default pair with key 0. The last entry is used instead, so 0.5 prints as 0.5 B.
            if (scaleSuffixPair.Key == 0M) scaleSuffixPair = this.Thresholds.LastOrDefault();
            Decimal scale = size / scaleSuffixPair.Key;
            String suffix = scaleSuffixPair.Value;

            // Get the numeric format.
            String precision = format.Length > FileSizeFormat.Length ? format.Substring(2) : DefaultPrecision;
            String numericFormat = "G" + precision;

            // Generate the result.
            return scale.ToString(numericFormat, formatProvider) + " " + suffix;
        }

        public static FileSizeFormatProvider Base1000 { get; }

        public static FileSizeFormatProvider Base1024 { get; }
    }
}
