/*
 * Turns an OlapTimeFormat expression into a regular expression and uses it to read the ordinal of
 * a time part, such as a month, weekday or roman-numbered period, from a text label. The
 * constructor checks the expression and builds the regex once. Parse and IsMatch both go through
 * the private TryParse, which captures the [value] text and converts it according to the format's
 * ValueType. The month and weekday name tables are built once from invariant culture names and
 * shared by all instances.
 */
namespace IxbeDor.Insight.DataDefs.Olap
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;

    [DebuggerDisplay("{Format.Expression}")]
    public class OlapTimePartParser
    {
        #region Constants

        /// <summary>
        /// Placeholder tokens written inside format expressions; the brackets are escaped so each
        /// token is matched literally, and the static regexes below match them ignoring case.
        /// </summary>
        private const string ValueString = @"\[value\]";

        private const string NumberString = @"\[number\]";

        private const string LettersString = @"\[letter\]";

        #endregion

        #region Static Fields

        private static Regex ValueExpression = new Regex(
            ValueString, RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static Regex NumberExpression = new Regex(
            NumberString, RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static Regex LetterExpression = new Regex(
            LettersString, RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Upper-cased invariant month names mapped to 1 through 12, for example "MARCH" to 3.
        /// </summary>
        private static readonly IDictionary<string, int> monthIndex = GetMonthsIndexes();

        /// <summary>
        /// Upper-cased invariant day names mapped to their DayOfWeek values, so Sunday is 0 and
        /// Saturday is 6.
        /// </summary>
        private static readonly IDictionary<string, int> dayIndex = GetDaysIndexes();

        #endregion

        #region Fields

        private Regex expression;

        private OlapTimeFormat format;

        #endregion

        #region Constructors and Destructors

        public OlapTimePartParser(OlapTimeFormat format)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            // An expression without a [value] token would give no capture group to read the result
            // from, so it is refused here.
            if (!ValueExpression.IsMatch(format.Expression))
            {
                throw new FormatException("format.Expression is not correct format");
            }

            this.Format = format;
            // [value] is replaced first with a capture group, then [number] and [letter] become
            // uncaptured runs of digits or ASCII letters; for example "Q[value]" with RomanNumber
            // becomes "Q(\w+)". The built regex has no options and no anchors, so its literal text
            // is case-sensitive and it can match anywhere inside the input.
            string expressionStr = this.ReplaceValue(format.Expression, format.ValueType);
            expressionStr = ReplaceNumber(expressionStr);
            expressionStr = ReplaceLetter(expressionStr);
            this.Expression = new Regex(expressionStr);
        }

        #endregion

        #region Public Properties
        private Regex Expression
        {
            get
            {
                return this.expression;
            }
            set
            {
                this.expression = value;
            }
        }

        public OlapTimeFormat Format
        {
            get
            {
                return this.format;
            }
            private set
            {
                this.format = value;
            }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns the ordinal of the time part in value, or throws FormatException when the
        /// pattern does not match or the captured text cannot be converted.
        /// </summary>
        public int Parse(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            int result;
            if (!this.TryParse(value, out result))
            {
                throw new FormatException("value is not in the correct format");
            }

            return result;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets result to -1 on a failed match. The last group of the match is taken as the value,
        /// so with "Q(\w+)" the input "QIII" yields "III" and then 3. An unsupported ValueType
        /// throws instead of returning false.
        /// </summary>
        private bool TryParse(string value, out int result)
        {
            Match match = this.Expression.Match(value);

            if (!match.Success)
            {
                result = -1;
                return false;
            }

            string valuePart = match.Groups[match.Groups.Count - 1].Value;

            switch (this.Format.ValueType)
            {
                case EOlapTimeFormatValueType.String:
                    return this.TryParseString(valuePart, out result);
                case EOlapTimeFormatValueType.Number:
                    // Parsed with the current culture's number rules; text outside the int range
                    // returns false.
                    return int.TryParse(valuePart, out result);
                case EOlapTimeFormatValueType.RomanNumber:
                    return TryParseRomanNumber(valuePart, out result);
                default:
                    throw new ArgumentOutOfRangeException("ValueType");
            }
        }

        private static bool TryParseRomanNumber(string value, out int result)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }

            result = -1;
            value = value.ToUpper();
            switch (value)
            {
                case "I":
                    result = 1;
                    break;
                case "II":
                    result = 2;
                    break;
                case "III":
                    result = 3;
                    break;
                case "IV":
                    result = 4;
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Upper-cases the text so it matches the upper-cased table keys. Month1 reads the month
        /// table and Week1 the day table, so "monday" gives 1, and any other interval throws rather
        /// than returning false.
        /// </summary>
        private bool TryParseString(string value, out int result)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }

            value = value.ToUpper();
            switch (this.Format.Interval)
            {
                    case ETimeInterval.Month1:
                        return monthIndex.TryGetValue(value, out result);
                    case ETimeInterval.Week1:
                        return dayIndex.TryGetValue(value, out result);
                    default:
                        throw new ArgumentOutOfRangeException("DrillDown");
            }
        }

        /// <summary>
        /// True only when the pattern matches and the captured text converts; the regex is run here
        /// and again inside TryParse.
        /// </summary>
        public bool IsMatch(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            int result;
            return this.Expression.IsMatch(value) && this.TryParse(value, out result);
        }

        private static string ReplaceLetter(string format)
        {
            return LetterExpression.Replace(format, "[a-zA-Z]+");
        }

        private static string ReplaceNumber(string format)
        {
            return NumberExpression.Replace(format, "[0-9]+");
        }

        /// <summary>
        /// String and RomanNumber both capture word characters and leave the checking to the
        /// converters, while Number captures only digits.
        /// </summary>
        private string ReplaceValue(string format, EOlapTimeFormatValueType valueType)
        {
            switch (valueType)
            {
                case EOlapTimeFormatValueType.String:
                    return ValueExpression.Replace(format, @"(\w+)");
                case EOlapTimeFormatValueType.Number:
                    return ValueExpression.Replace(format, @"(\d+)");
                case EOlapTimeFormatValueType.RomanNumber:
                    return ValueExpression.Replace(format, @"(\w+)");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Runs once through the static field initializer; the invariant culture supplies English
        /// names, so only English month names are recognized.
        /// </summary>
        private static IDictionary<string, int> GetMonthsIndexes()
        {
            var formatInfo = DateTimeFormatInfo.InvariantInfo;
            return Enumerable.Range(1, 12).Select(index => new { index, name = formatInfo.GetMonthName(index) })
                             .Select(a => Pair.Create(a.name.ToUpper(), a.index))
                             .ToDictionary();
        }

        private static IDictionary<string, int> GetDaysIndexes()
        {
            var formatInfo = DateTimeFormatInfo.InvariantInfo;
            return Enumerable.Range(0, 7).Select(index => new { index, name = formatInfo.GetDayName((DayOfWeek)index) })
                             .Select(a => Pair.Create(a.name.ToUpper(), a.index))
                             .ToDictionary();
        }

        #endregion
    }
}
