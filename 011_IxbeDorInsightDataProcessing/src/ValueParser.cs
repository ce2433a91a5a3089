using IxbeDor.Insight.Common;
using System;
using System.Globalization;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Parses strings into the ETypeKind kinds. A null or empty input always gives null, never an
    /// exception.
    /// </summary>
    public static class ValueParser
    {
        private delegate bool NumberTryParser<T>(string value, NumberStyles styles, IFormatProvider format, out T result);
        private delegate bool TryParser<T>(string value, out T result);
        private delegate T? Parser<T>(string value, IFormatProvider format) where T : struct;

        /// <summary>
        /// NumberStyles.Number allows a thousands separator and a decimal point. "1,000" parses as
        /// 1000 and "1.0" as 1, but "1.5" fails because its fractional digits are not zero.
        /// </summary>
        private const NumberStyles Int32Style = NumberStyles.Number;
        /// <summary>
        /// NumberStyles.Any also allows exponents, currency symbols and parentheses, so "1e3" gives
        /// 1000 and "(5)" gives -5.
        /// </summary>
        private const NumberStyles DoubleStyle = NumberStyles.Any;
        private const NumberStyles DecimalStyle = NumberStyles.Currency;
        /// <summary>
        /// NoCurrentDateDefault gives a time-only string the date of DateTime.MinValue instead of
        /// today's date.
        /// </summary>
        private const DateTimeStyles DateTimeStyle = DateTimeStyles.AllowLeadingWhite
                                                           | DateTimeStyles.AllowTrailingWhite
                                                           | DateTimeStyles.AllowInnerWhite
                                                           | DateTimeStyles.NoCurrentDateDefault;

        private static object TryParse<T>(TryParser<T> parser, 
                                   string value, 
                                   Predicate<T> predicate = null)
        {
            if (parser == null)
            {
                throw new ArgumentNullException(nameof(parser));
            }

            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            if (parser(value, out var result))
            {
                if (predicate == null || predicate(result))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for empty input, for a parse failure, or for a result rejected by the
        /// predicate.
        /// </summary>
        private static T? TryParseTyped<T>(TryParser<T> parser,
                                           string value, 
                                           Predicate<T> predicate = null)
            where T : struct
        {
            if (parser == null)
            {
                throw new ArgumentNullException(nameof(parser));
            }

            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            if (parser(value, out var result))
            {
                if (predicate == null || predicate(result))
                {
                    return result;
                }
            }

            return null;
        }

        private static T? TryParseNumber<T>(NumberTryParser<T> parser, 
                                            string value, 
                                            NumberStyles styles,
                                            IFormatProvider format = null,
                                            Predicate<T> predicate = null)
            where T : struct
        {
            if (parser == null)
            {
                throw new ArgumentNullException(nameof(parser));
            }

            // Defaulting to the invariant culture keeps parsing independent of the thread's
            // culture.
            format = format ?? CultureInfo.InvariantCulture;

            // Wraps the four-argument number parser into the two-argument form, capturing the
            // styles and the format.
            return TryParseTyped((string v, out T r) => parser(v, styles, format, out r), value, predicate);
        }

        /// <remarks>
        /// The value will be parsed with invariant culture format, unless other format is specified. 
        /// In this case parsing will be performed with it.
        /// </remarks>
        public static int? ParseInt32(string value, IFormatProvider format = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            return TryParseNumber<int>(int.TryParse, value, Int32Style, format);
        }

        /// <remarks>
        /// The value will be parsed with invariant culture format, unless other format is specified. 
        /// In this case parsing will be performed with it. This metod returns only normal double 
        /// values and will produce <c>NULL</c> results for <c>NAN</c>, <c>NEGATIVE_INFINITY</c> 
        /// and <c>POSITIVE_INFINITY</c> ones.
        /// </remarks>
        public static double? ParseDouble(string value, IFormatProvider format = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // double.TryParse accepts the culture's NaN and infinity symbols. The predicate turns
            // those into null.
            return TryParseNumber<double>(double.TryParse,
                                  value,
                                  DoubleStyle,
                                  format,
                                  item => !double.IsNaN(item) && !double.IsInfinity(item));
        }

        /// <remarks>
        /// The value will be parsed with invariant culture format, unless other format is specified. 
        /// In this case parsing will be performed with it.
        /// </remarks>
        public static decimal? ParseDecimal(string value, IFormatProvider format = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            return TryParseNumber<decimal>(decimal.TryParse, value, DecimalStyle, format);
        }

        /// <remarks>
        /// The value will be parsed with invariant culture format, unless other format is specified. 
        /// In this case parsing will be performed with it. This method will parse input string into
        /// <see cref="int"/> first and in the case of failure it will attempt to produce a 
        /// <see cref="double"/>.
        /// </remarks>
        public static object ParseNumber(string value, IFormatProvider format = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // The order matters: "42" yields a boxed int, and only "42.5" or "1e3" fall through to
            // a double.
            return ParseIntegral(value, format) ?? ParseFractional(value, format);
        }

        /// <remarks>
        /// The value will be parsed with invariant culture format, unless other format is specified. 
        /// In this case parsing will be performed with it. 
        /// </remarks>       
        public static object ParseIntegral(string value, IFormatProvider format = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // A value is returned as a boxed int, so callers can test it with "is int".
            var integralValue = ParseInt32(value, format);
            if (integralValue.HasValue)
            {
                return integralValue;
            }
            else
            {
                return null;
            }
        }

        /// <remarks>
        /// The value will be parsed with invariant culture format, unless other format is specified. 
        /// In this case parsing will be performed with it. This method will attempt to parse value
        /// into a <see cref="double"/> and in the case of failure it will attempt to produce 
        /// a <see cref="decimal"/>.
        /// </remarks>
        public static object ParseFractional(string value, IFormatProvider format = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // The object cast lets ?? mix the two types. The result is a boxed double, a boxed
            // decimal, or null.
            var fractionalValue = ParseDouble(value, format) ?? (object)ParseDecimal(value, format);

            return fractionalValue;
        }

        /// <remarks>
        /// The value will be parsed with invariant culture format, unless other format is specified. 
        /// In this case parsing will be performed with it.
        /// </remarks>
        public static DateTime? ParseDateTime(string value, IFormatProvider format = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            format = format ?? CultureInfo.InvariantCulture;

            return TryParseTyped((string v, out DateTime r)
                                    => DateTime.TryParse(v, format, DateTimeStyle, out r), value);
        }

        public static Guid? ParseGuid(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // Guid parsing does not depend on culture, so no format provider is passed.
            return TryParseTyped<Guid>(Guid.TryParse, value);
        }

        /// <summary>
        /// Maps a parsed number to a boolean: zero gives false, any other value gives true, and an
        /// unparsable input gives null.
        /// </summary>
        private static bool? TryParseBoolean<T>(Parser<T> parser, string value, IFormatProvider format) where T : struct, IEquatable<T>
        {
            if (parser == null)
            {
                throw new ArgumentNullException(nameof(parser));
            }
            else
            {
                var number = parser(value, format);

                if (number == null)
                {
                    return null;
                }

                return !number.Value.Equals(default(T));
            }
        }

        public static bool? ParseBoolean(string value, IFormatProvider format = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // A boolean literal is tried first, then int, double and decimal. For example, "True"
            // gives true, "0" gives false, "-0.5" gives true and "abc" gives null.
            return TryParseTyped<bool>(bool.TryParse, value)
                ?? TryParseBoolean((string v, IFormatProvider f) => ParseInt32(v, f), value, format)
                ?? TryParseBoolean((string v, IFormatProvider f) => ParseDouble(v, f), value, format)
                ?? TryParseBoolean((string v, IFormatProvider f) => ParseDecimal(v, f), value, format);
        }

        /// <summary>
        /// For every kind except String and Nop, a null or empty input returns null. String returns
        /// an empty string for null. Binary and unknown kinds throw.
        /// </summary>
        public static object Parse(string value, ETypeKind type, IFormatProvider format = null)
        {
            switch (type)
            {
                case ETypeKind.Nop:
                case ETypeKind.String: return value ?? string.Empty;
                case ETypeKind.Int: return ParseInt32(value, format);
                case ETypeKind.Float: return ParseDouble(value, format);
                case ETypeKind.Bool: return ParseBoolean(value, format);
                case ETypeKind.DateTime: return ParseDateTime(value, format);
                case ETypeKind.Guid: return ParseGuid(value);
                case ETypeKind.Binary: default: throw new ArgumentOutOfRangeException(nameof(type), type, $"Type kind {type} does not supported.");
            }
        }
    }
}
