/*
 * Provides the built-in functions that calculated expressions can call, grouped as arithmetic,
 * string, date-time, null-handling and type-conversion helpers. Each function takes Operand
 * arguments and turns each one into the kind it needs through ConvertToType before calling
 * standard .NET Math, string or DateTime members. Most functions return null when a required
 * operand or its Value is null, but the conversion helpers and ConcatStrings do not check. Several
 * names come in pairs that do the same work, such as POWER and Power, SUBSTR, Substr and
 * GetSubString, and REPLACE and Replace. The functions share no state except the logger.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.Calendars;
using IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation;
using System;
using System.ComponentModel;
using log4net;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.PredefinedKPIFunctions
{
    /// <summary>
    /// Stateless holder of the functions; each method reads only its arguments and the clock, so
    /// calls can come in any order.
    /// </summary>
    [UsedImplicitly]
    public static class PredefinedFunctions
    {
        /// <summary>
        /// Shared logger, written only by ABS and MOD when an operand's kind is neither Int nor
        /// Float.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof (PredefinedFunctions));

        #region Arithmetic Functions
        [Description("Returns absolute value (positive) value of the numeric_expression.")]
        [ExpressionTypeKind(ETypeKind.Float)]
        [Browsable(true)]
		public static object ABS(Operand numeric_expression)
        {
            if (numeric_expression == null || numeric_expression.Value == null) return null;
            // Picks the arithmetic by the operand's own kind, without converting; any kind other
            // than Int or Float is logged and gives null.
            switch (numeric_expression.TypeKind)
            {
                case ETypeKind.Int:
                    // An Int operand's Value must be a boxed long for this cast to succeed, and a
                    // Float operand's must be a boxed double.
                    return Math.Abs((long) numeric_expression.Value);
                case ETypeKind.Float:
                    return Math.Abs((double) numeric_expression.Value);
            }
            _logger.Error(string.Format("Argument of non-numeric type is used with Arithmetic Predefined function: operand = {0}", numeric_expression));
            return null;
        }

        [Description("Returns smallest integer that is greater than or equal to numeric_expression.")]
        [ExpressionTypeKind(ETypeKind.Int)]
        public static object CEIL(Operand numeric_expression)
        {
            if(numeric_expression == null || numeric_expression.Value == null) return null;
            // Math.Ceiling returns a double, so CEIL(-2.5) yields -2.0 rather than a long; FLOOR
            // below works the same way and gives -3.0 for that input.
            return Math.Ceiling((double) numeric_expression.ConvertToType(ETypeKind.Float));
        }

        [Description("Returns the largest integer less than or equal to numeric_expression.")]
        [ExpressionTypeKind(ETypeKind.Int)]
		public static object FLOOR(Operand numeric_expression)
        {
            if (numeric_expression == null || numeric_expression.Value == null) return null;
            return Math.Floor((double)numeric_expression.ConvertToType(ETypeKind.Float));
        }

        [Description("Extracts the square root from expression")]
        [ExpressionTypeKind(ETypeKind.Float)]
		public static object SQRT(Operand numeric_expression)
        {
            if (numeric_expression == null || numeric_expression.Value == null) return null;
            // A negative input gives NaN instead of an error, for example SQRT(-4) = NaN.
            return Math.Sqrt((double)numeric_expression.ConvertToType(ETypeKind.Float));
        }

        /// <summary>
        /// Does the same computation as Power below, converting both operands to Float before
        /// calling Math.Pow.
        /// </summary>
        [ExpressionTypeKind(ETypeKind.Float)]
        [Browsable(false)]
		public static object POWER(Operand numeric_expression, Operand pover)
        {
            if (numeric_expression == null || numeric_expression.Value == null) return null;
            return Math.Pow((double)numeric_expression.ConvertToType(ETypeKind.Float), (double)pover.ConvertToType(ETypeKind.Float));
        }

        [ExpressionTypeKind(ETypeKind.Float)]
		[Description("Returns the value of the specified numeric_expression to the specified power")]
		public static object Power(Operand numeric_expression, Operand power)
        {
            if (numeric_expression == null || numeric_expression.Value == null) return null;
            return Math.Pow((double)numeric_expression.ConvertToType(ETypeKind.Float), (double)power.ConvertToType(ETypeKind.Float));
        }

        [Description("Returns remainder of dividend divided by divisor.")]
        [ExpressionTypeKind(ETypeKind.Float)]
		public static object MOD(Operand dividend, Operand divisor)
        {
            if (dividend == null || dividend.Value == null || divisor == null || divisor.Value == null) return null;
            // The Int branch uses C# remainder, so the sign follows the dividend (-7 % 3 = -1),
            // and a zero divisor throws DivideByZeroException.
            switch (dividend.TypeKind)
            {
                case ETypeKind.Int:
                    return ((long) dividend.Value) % (long) divisor.ConvertToType(ETypeKind.Int);
                case ETypeKind.Float:
                    // The divisor is converted to Number as well, so a fractional divisor keeps
                    // its fraction. A zero divisor gives NaN here.
                    return ((double) dividend.Value)%(double) divisor.ConvertToType(ETypeKind.Float);
            }
            _logger.Error(string.Format("Argument of non-numeric type is used with Arithmetic Predefined function: operand = {0}", dividend));
            return null;
        }

        [ExpressionTypeKind(ETypeKind.Float)]
		[Description("Returns number numeric_expression rounded to 'digits' places to the right of the decimal point." +
					  "ROUND(748.58, -1)=750.00")]
		public static object ROUND(Operand numeric_expression, Operand digits)
        {
            if (numeric_expression == null || numeric_expression.Value == null || digits == null || digits.Value == null) return null;
            // Math.Round rounds midpoints to even by default, so ROUND(2.5, 0) = 2. Traced:
            // ROUND(748.58, -1) takes the negative branch, 748.58 / 10 = 74.858 rounds to 75, and
            // 75 * 10 gives 750.
            double value = (double)numeric_expression.ConvertToType(ETypeKind.Float);
            // The checked narrowing throws OverflowException when digits falls outside the int
            // range; Math.Round itself rejects more than 15 places.
            int places = checked((int)(long)digits.ConvertToType(ETypeKind.Int));
            // Math.Round takes no negative digits, so rounding to tens, hundreds and so on is done
            // on the value scaled down by that power of ten.
            return places < 0 ? Math.Round(value / Math.Pow(10, -places)) * Math.Pow(10, -places) : Math.Round(value, places);
        }
        #endregion

        #region Strings Manipulation

        [Description("Returns the left part of a string with the specified number of characters.")]
        public static string LEFT(Operand str, Operand length)
        {
            // Passes 0 as the start; Substr clamps it to the first character, so a start of 0 acts
            // like 1 and LEFT("hello", 2) = "he".
            return SUBSTR(str, 0, length);
        }
        
        [Description("Returns number of characters in a string expression.")]
        [ExpressionTypeKind(ETypeKind.Int)]
		public static object LENGTH(Operand str)
        {
            if (str == null || str.Value == null) return null;
            // Counts UTF-16 code units, so a character outside the Basic Multilingual Plane counts
            // as 2.
            return ((string)str.ConvertToType(ETypeKind.String)).Length;
        }
        
        [Description("Converts all characters in a string expression to lowercase.")]
        public static string LOWER(Operand str)
        {
            if (str == null || str.Value == null) return null;
            // Uses the current culture's casing rules; UPPER below does the same.
            return ((string)str.ConvertToType(ETypeKind.String)).ToLower();
        }
        
        [Description("Converts all characters of a string expression into uppercase.")]
        public static string UPPER(Operand str)
        {
            if (str == null || str.Value == null) return null;
            return ((string)str.ConvertToType(ETypeKind.String)).ToUpper();
        }
        
        [ExpressionTypeKind(ETypeKind.String)]
        [Browsable(false)]
		public static object REPLACE(Operand sourceStr, Operand oldStr, Operand newStr)
        {
            if (sourceStr == null || sourceStr.Value == null) return null;
            // Gives back the source Value unconverted, so a non-string source keeps its own type
            // in that case.
            if (oldStr == null || oldStr.Value == null) return sourceStr.Value;
            // With no replacement, each occurrence of oldStr is removed.
            if (newStr == null || newStr.Value == null) newStr = new Operand(string.Empty);
            // String.Replace throws ArgumentException when oldStr converts to an empty string.
            return ((string)sourceStr.ConvertToType(ETypeKind.String)).Replace((string)oldStr.ConvertToType(ETypeKind.String), (string)newStr.ConvertToType(ETypeKind.String));
        }

        /// <summary>
        /// Takes oldStr first and sourceStr second, the reverse of REPLACE; the null handling and
        /// result are otherwise identical.
        /// </summary>
        [Description("The Replace function replaces all occurrences of oldStr in sourceStr with newStr.")]
        [ExpressionTypeKind(ETypeKind.String)]
		public static object Replace(Operand oldStr, Operand sourceStr, Operand newStr)
        {
            if (sourceStr == null || sourceStr.Value == null) return null;
            if (oldStr == null || oldStr.Value == null) return sourceStr.Value;
            if (newStr == null || newStr.Value == null) newStr = new Operand(string.Empty);
            return ((string)sourceStr.ConvertToType(ETypeKind.String)).Replace((string)oldStr.ConvertToType(ETypeKind.String), (string)newStr.ConvertToType(ETypeKind.String));
        }

        [Description("Converts argument expression into a character string.")]
        [ExpressionTypeKind(ETypeKind.String)]
		public static string TO_STRING(Operand obj)
        {
            if (obj == null || obj.Value == null) return null;
            // All formatting comes from Operand.ConvertToType, unlike ValueToString, which calls
            // the value's own ToString.
            return (string)obj.ConvertToType(ETypeKind.String);
        }

        [ExpressionTypeKind(ETypeKind.String)]
        [Browsable(false)]
		public static string SUBSTR(Operand str, Operand startIndex, Operand length)
        {
            // SUBSTR and GetSubString both pass through to Substr, so its start and length
            // clamping applies to them as well.
            return Substr(str, startIndex, length);
        }

        [ExpressionTypeKind(ETypeKind.String)]
        [Description("Returns a part of a string expression starting from 'startIndex' character for the 'length' characters.")]
        public static string Substr(Operand str, Operand startIndex, Operand length)
        {
            if (str == null || str.Value == null || startIndex == null || startIndex.Value == null || length == null || length.Value == null) return null;
            // startIndex is 1-based; both checked casts throw OverflowException for values outside
            // the int range.
            var iStart = checked((int)(long)startIndex.ConvertToType(ETypeKind.Int));
            var iLength = checked((int)(long)length.ConvertToType(ETypeKind.Int));
            var text = (string)str.ConvertToType(ETypeKind.String);
            var len = text.Length;
            // Clamps the 0-based start into [0, len-1]. For "hello" with start 2 this gives 1;
            // start 0 gives 0; start 10 gives 4. For an empty string the inner Min is -1, so start
            // becomes 0.
            var start = Math.Max(0, Math.Min(checked(iStart - 1), checked(len - 1)));
            // Length is cut to what remains, so Substr("hello", 2, 3) = "ell", Substr("hello", 10,
            // 3) = "o" and an empty string gives "". A negative length makes Substring throw
            // ArgumentOutOfRangeException.
            return text.Substring(start, Math.Min(iLength, checked(len - start)));
        }
        #endregion

        #region Date-Time Manipulation

        [ExpressionTypeKind(ETypeKind.DateTime)]
		[Description("Returns date expression plus 'months' months.")]
		public static object ADD_MONTHS(Operand date, Operand months)
        {
            if (date == null || date.Value == null) return null;
            // AddMonths keeps the day of month when it can and otherwise moves it to the month's
            // last day, so the 31st plus one month lands on the 30th, 29th or 28th.
            return ((DateTime) date.ConvertToType(ETypeKind.DateTime)).AddMonths(checked((int)(long)months.ConvertToType(ETypeKind.Int)));
        }
        
        [Description("Returns date expression plus 'days' days.")]
        [ExpressionTypeKind(ETypeKind.DateTime)]
		public static object ADD_DAYS(Operand date, Operand days)
        {
            if (date == null || date.Value == null) return null;
            // days goes through the Int kind before AddDays, so the date moves only by whatever
            // whole number ConvertToType yields.
            return ((DateTime)date.ConvertToType(ETypeKind.DateTime)).AddDays(checked((int)(long)days.ConvertToType(ETypeKind.Int)));
        }
        
        [Description("Converts an expression of a compatible data type/format into DATE/DATETIME data type.")]
        [ExpressionTypeKind(ETypeKind.DateTime)]
		public static object TO_DATE(Operand obj)
        {
            if (obj == null || obj.Value == null) return null;
            // Leaves the result as whatever ConvertToType produces for DateTime, with no parsing
            // of its own here.
            return obj.ConvertToType(ETypeKind.DateTime);
        }

        [ExpressionTypeKind(ETypeKind.String)]
        [Description("Returns the weekday's name of the specified date.")]
        public static string DAY_OF_WEEK_TO_CHAR(Operand date)
        {
            if (date == null || date.Value == null) return null;
            // DayOfWeek.ToString returns the English enum name, such as "Monday", whatever the
            // current culture is.
            return ((DateTime)date.ConvertToType(ETypeKind.DateTime)).DayOfWeek.ToString();
        }

        [Description("Returns a name of month from date expression.")]
        [ExpressionTypeKind(ETypeKind.String)]
		public static string MONTH_TO_CHAR(Operand date)
        {
            if (date == null || date.Value == null) return null;
            // Converts the month number, 1 to 12, to EMonths and returns that value's ToString
            // text.
            return ((EMonths)((DateTime)date.ConvertToType(ETypeKind.DateTime)).Month).ToString();
        }

        [ExpressionTypeKind(ETypeKind.DateTime)]
        [Browsable(false)]
		public static object DATETIME_NOW()
        {
            // Unlike SYSDATE, returns the local time as a long tick count (100-nanosecond units),
            // not as a DateTime.
            return DateTime.Now.Ticks;
        }

        [ExpressionTypeKind(ETypeKind.DateTime)]
        [Browsable(false)]
		public static object SYSDATE()
        {
            // SYSDATE and CURRENT_DATETIME both return local time with DateTimeKind.Local.
            return DateTime.Now;
        }

        [ExpressionTypeKind(ETypeKind.DateTime)]
		[Description("Returns the current system date and time")]
		public static object CURRENT_DATETIME()
        {
            return DateTime.Now;
        }

        [Description("Returns the current UTC date and time")]
        [ExpressionTypeKind(ETypeKind.DateTime)]
		public static object CURRENT_UTC_DATETIME()
        {
            // Returns a DateTime with DateTimeKind.Utc, so it differs from CURRENT_DATETIME by the
            // machine's UTC offset.
            return DateTime.UtcNow;
        }

        [Description("Replaces NULL with the specified replacement value")]
        public static object ISNULL(Operand check_expression, Operand replacement_value)
        {
            // Returns one of the Operand objects as it is, not its Value, and chooses by the
            // operand's IsNull rather than by a null reference.
            return check_expression.IsNull ? replacement_value : check_expression;
        }

        [ExpressionTypeKind(ETypeKind.Bool)]
        [Description("Returns 1 if specified expression NULL, otherwise 0.")]
        public static object ISNULL_BOOLEAN(Operand expression)
        {
            // The result is a boxed bool, true when the operand reports IsNull.
            return expression.IsNull;
        }

        /// <summary>
        /// Splits a string into a number of substrings based on the characters in a delimiter.
        /// If any of arguments is NULL or number of occurrence &lt;= 0 function return NULL value: PARSE(null, ";", 1) = NULL
        /// If the first string is empty, and the second is not empty string the function return empty string "PARSE(\"\", \"a\", 1) = \"\""
        /// If number of occurence greater then number elements of splited string then return NULL value.
        /// </summary>
        [Browsable(false)]
        public static string PARSE(Operand str, Operand delimiter, Operand numberOfOccurrence)
        {
            // Any null operand or null value short-circuits to NULL before any conversion runs.
            if (str == null || str.Value == null || delimiter == null || delimiter.Value == null || numberOfOccurrence == null || numberOfOccurrence.Value == null)
            {
                return null;
            }

            var val = (string)str.ConvertToType(ETypeKind.String);
            var delim = (string)delimiter.ConvertToType(ETypeKind.String);
            var occurrence = (long)numberOfOccurrence.ConvertToType(ETypeKind.Int);

            // occurrence is checked before splitting, so zero or a negative number gives NULL
            // without splitting the string.
            if(occurrence <=0)
            {
                return null;
            }

            // StringSplitOptions.None keeps empty pieces: PARSE("a;;b", ";", 2) = "" and
            // PARSE("a;;b", ";", 3) = "b".
            var parsedStrings = val.Split(new[] { delim }, StringSplitOptions.None);
            // occurrence is 1-based. A value past the number of pieces gives NULL.
            if (occurrence <= parsedStrings.Length)
            {
                return parsedStrings[occurrence-1];
            }

            return null;
        }

        [ExpressionTypeKind(ETypeKind.Int)]
        [Description("Returns the number of date_part(\"year\", \"month\",...) and time boundaries expression crossed between two specified dates: start_date and end_date.")]
        public static object DATEDIFF(Operand datepart, Operand startdate, Operand enddate)
        {
            object res;
            // Type.Missing is treated like null for all three arguments, so an argument that was
            // not supplied gives NULL.
            if (datepart == null || datepart.Value == null || datepart.Value == Type.Missing || startdate == null || startdate.Value == null || startdate.Value == Type.Missing || enddate == null || enddate.Value == null || enddate.Value == Type.Missing)
            {
                res = null;
            }
            else
            {
                var d2 = (DateTime)enddate.ConvertToType(ETypeKind.DateTime);
                var d1 = (DateTime)startdate.ConvertToType(ETypeKind.DateTime);
                var ts = d2 - d1;
                // datepart is lowercased before matching, so "YEAR", "Year" and "yy" all reach the
                // year case.
                switch (((string)datepart.ConvertToType(ETypeKind.String)).ToLower())
                {
                    case "year":
                    case "yy":
                    case "yyyy":
                        // Gives fractional years: whole calendar-year difference plus the leftover
                        // days over 365.2425. From the 10th of March to the 1st of March of the
                        // next year, years = 1, the leftover is -9 days, and the result is about
                        // 0.975. The leftover can be negative, as here.
                        var years = checked(d2.Year - d1.Year);
                        var yearRemainderDays = (d2 - d1.AddYears(years)).TotalDays;
                        res = years + yearRemainderDays / 365.2425;
                        break;
                    case "quarter":
                    case "qq":
                    case "q":
                        // Estimates whole months as total days over 30, truncated toward zero,
                        // then corrects with the leftover from AddMonths; the month total is
                        // divided by 3 to give quarters, so 180 days comes out at about 2.
                        var months = checked((int)((d2 - d1).TotalDays / 30));
                        var quarterRemainderDays = (d2 - d1.AddMonths(months)).TotalDays;
                        res = (months + quarterRemainderDays / 30.436875) / 3;
                        break;
                    case "month":
                    case "mm":
                    case "m":
                        // Same estimate without the division by 3. Sixty-one days from the 1st of
                        // a 31-day month followed by a 30-day month gives wholeMonths = 2 and a
                        // leftover of 0, so exactly 2.0; 30.436875 is 365.2425 / 12.
                        var wholeMonths = checked((int)((d2 - d1).TotalDays / 30));
                        var monthRemainderDays = (d2 - d1.AddMonths(wholeMonths)).TotalDays;
                        res = wholeMonths + monthRemainderDays / 30.436875;
                        break;
                    case "dayofyear":
                    case "dy":
                    // "y" is matched to days, not years, and every alias in this group returns
                    // fractional total days.
                    case "y":
                    case "day":
                    case "dd":
                    case "d":
                        res = ts.TotalDays;
                        break;
                    case "week":
                    case "wk":
                    case "ww":
                        res = ts.TotalDays / 7;
                        break;
                    case "hour":
                    case "hh":
                        res = ts.TotalHours;
                        break;
                    case "minute":
                    case "mi":
                    case "n":
                        res = ts.TotalMinutes;
                        break;
                    case "second":
                    case "ss":
                    case "s":
                        res = ts.TotalSeconds;
                        break;
                    case "millisecond":
                    case "ms":
                        res = ts.TotalMilliseconds;
                        break;
                    case "microsecond":
                    case "mcs":
                        // Long integer division: one tick is 100 ns, so ten ticks make a
                        // microsecond and the fractional part is dropped.
                        res = ts.Ticks / 10;
                        break;
                    case "nanosecond":
                    case "ns":
                        // Ticks times 100 is checked, so a span longer than about 292 years throws
                        // OverflowException.
                        res = checked(ts.Ticks * 100);
                        break;
                    default:
                        // An unknown datepart throws rather than returning null, and the message
                        // shows the original unlowercased Value.
                        throw new ApplicationException(string.Format("Unsupported value for 'datepart' argument of DATEDIFF function: '{0}'", datepart.Value));
                }
            }

            return res;
        }

        #endregion
        
        #region Other Functions

        [ExpressionTypeKind(ETypeKind.String)]
        [Description("Concatenates 2 strings")]
        public static object ConcatStrings(Operand string1, Operand string2)
        {
            // C# string concatenation treats a null part as empty, so if one side converts to null
            // the result is just the other side.
            return string1.ConvertToType(ETypeKind.String) + (string)string2.ConvertToType(ETypeKind.String);
        }

        [Browsable(false)]
        [ExpressionTypeKind(ETypeKind.String)]
        [Description("Retrieves a substring from string.\n The substring starts at a specified character position and has a specified length")]
        public static object GetSubString(Operand s, Operand startIndex, Operand lenght)
        {
            // Another alias of Substr, taking a 1-based start with the same clamping.
            return Substr(s, startIndex, lenght);
        }

        [ExpressionTypeKind(ETypeKind.Int)]
        [Description("Retrieves the index of the first occurrence of the specified string in this instance. The search starts at a specified character position.")]
        public static object Position_of_Substring(Operand source, Operand value, Operand startFrom)
        {
            var text = (string)source.ConvertToType(ETypeKind.String);
            var toFind = (string)value.ConvertToType(ETypeKind.String);
            var start = checked((int)(long)startFrom.ConvertToType(ETypeKind.Int));
            // The 1-based start is clamped into the text, and the 0-based hit is turned back into
            // 1-based, so not found gives 0. For "banana", "na", 4 the search starts at index 3,
            // finds index 4 and returns 5. InvariantCulture means a linguistic comparison, not an
            // ordinal one.
            return checked(1 + text.IndexOf(toFind, Math.Max(Math.Min(Math.Max(start - 1, 0), text.Length - 1), 0), StringComparison.InvariantCulture));
        }

        [Description("Convert value to string")]
        [Browsable(false)]
        [ExpressionTypeKind(ETypeKind.String)]
        public static object ValueToString(Operand val)
        {
            // Calls the value's own ToString, which formats numbers and dates with the current
            // culture; a null Value throws NullReferenceException.
            return val.Value.ToString();
        }

        [Browsable(false)]
        [ExpressionTypeKind(ETypeKind.Float)]
        [Description("Convert integer to float")]
        public static object IntegerToFloat(Operand val)
        {
            // The conversion is done entirely by ConvertToType; FloatToInteger below does the same
            // for Int.
            return val.ConvertToType(ETypeKind.Float);
        }

        [Description("Convert string to float")]
        [ExpressionTypeKind(ETypeKind.Float)]
        public static object StringToFloat(Operand s)
        {
            var text = (string)s.ConvertToType(ETypeKind.String);
            // float.Parse uses the current culture's decimal separator, throws FormatException on
            // text it cannot read, and returns a 32-bit float (about 7 significant digits) rather
            // than a double.
            return float.Parse(text);
        }

        [Description("Convert integer to DateTime")]
        [Browsable(false)]
        public static object IntegerToDateTime(Operand val)
		{
			// A string operand is parsed as date text instead of being converted from a number.
			if (val.TypeKind == ETypeKind.String)
			{
				return StringToDateTime(val);
			}
			return val.ConvertToType(ETypeKind.DateTime);
		}

		[ExpressionTypeKind(ETypeKind.DateTime)]
        [Description("Convert string to DateTime")]
        public static object StringToDateTime(Operand s)
		{
			var text = (string)s.ConvertToType(ETypeKind.String);
			// DateTime.Parse uses the current culture and throws FormatException when the text is
			// not a recognisable date.
			return DateTime.Parse(text);
		}

		[Browsable(false)]
        [Description("Convert DateTime to integer")]
        [ExpressionTypeKind(ETypeKind.Int)]
        public static object DateTimeToInteger(Operand val)
        {
            // The result is the count of 100-nanosecond ticks since DateTime.MinValue.
            return ((DateTime) val.ConvertToType(ETypeKind.DateTime)).Ticks;
        }

        [Description("Convert float to integer")]
        [ExpressionTypeKind(ETypeKind.Int)]
        [Browsable(false)]
        public static object FloatToInteger(Operand val)
        {
            return val.ConvertToType(ETypeKind.Int);
        }

        [ExpressionTypeKind(ETypeKind.Int)]
        [Description("Convert string to integer")]
        public static object StringToInteger(Operand s)
        {
            // A DateTime operand gives its tick count, the same value DateTimeToInteger returns,
            // instead of being parsed.
            if (s.TypeKind == ETypeKind.DateTime)
            {
                return DateTimeToInteger(s);
            }
            var text = (string)s.ConvertToType(ETypeKind.String);
            // long.Parse uses the current culture and throws FormatException for non-integer text
            // such as "1.5", and OverflowException when the value does not fit in a long.
            return long.Parse(text);
        }
        #endregion
        
    }
}
