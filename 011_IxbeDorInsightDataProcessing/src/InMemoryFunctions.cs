/*
 * Turns SQL-style function names into LINQ expression trees that compute values in memory.
 * CreateFunction looks the name up in a name-to-method table. It sends aggregate names to
 * CreateAggregateFunction and all others to CreateScalarFunction. That method picks one of three
 * shapes from the target method's parameters: builders taking the raw argument array, builders
 * taking separate Expression arguments, and plain value methods called from the tree after
 * ExpressionConvert adapts their arguments. The static lookup tables are read-only and built once
 * in declaration order. ExpressionConvert is the conversion step most builders share.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing.Aggregations;
using IxbeDor.Insight.DBCore;
// ReSharper disable PossibleInvalidOperationException

namespace IxbeDor.Insight.DataProcessing {
    public static class InMemoryFunctions {

        /// <summary>
        /// Builds a new set from the table keys on every read. Matching is case-sensitive, so
        /// "Median" and "MEDIAN" are different names.
        /// </summary>
        public static ReadOnlyHashSet<string> SupportedFunctions => SupportedMethodInfos.Keys.ToHashSet().AsReadOnly();

        /// <summary>
        /// Used by GetNullableType to give each listed value type its Nullable form. String and
        /// object map to themselves because they already accept null; any type not listed here and
        /// not already Nullable has no entry.
        /// </summary>
        private static readonly IReadOnlyDictionary<Type, Type> NullableTypes = new Dictionary<Type, Type>() {
            { typeof(bool), typeof(bool?) },
            { typeof(int), typeof(int?) },
            { typeof(long), typeof(long?) },
            { typeof(float), typeof(float?) },
            { typeof(double), typeof(double?) },
            { typeof(decimal), typeof(decimal?) },
            { typeof(string), typeof(string) },
            { typeof(object), typeof(object) }
        }.AsReadOnly();

        /// <summary>
        /// Collects every non-generic Convert.ToString(T, IFormatProvider) overload, keyed by T, so
        /// ExpressionConvert can pick the overload matching a source type exactly. The object
        /// overload is among them and is read out below.
        /// </summary>
        private static readonly ReadOnlyDictionary<Type, MethodInfo> ConvertToStringMap =
            new Dictionary<Type, MethodInfo> {
                typeof(Convert).GetMethods(BindingFlags.Public | BindingFlags.Static)
                               .Where(item => !item.IsGenericMethod && !item.IsSpecialName && item.Name == "ToString")
                               .Select(item => new { item, parameters = item.GetParameters() })
                               .Where(a => a.parameters?.Length == 2 && a.parameters[1].ParameterType == typeof(IFormatProvider))
                               .Select(a => Pair.Create(a.parameters[0].ParameterType, a.item))
            }.AsReadOnly();

        /// <summary>
        /// Holds the Parse(string, IFormatProvider) method found on each listed type, keyed by that
        /// type. ExpressionConvert uses it when converting a string into one of these types or
        /// their Nullable forms.
        /// </summary>
        private static readonly ReadOnlyDictionary<Type, MethodInfo> ConvertFromStringMap =
            new Dictionary<Type, MethodInfo> {
                new[] { typeof(int), typeof(float), typeof(double), typeof(DateTime), typeof(bool), typeof(Guid) }
                    .Select(type => new { type, method = type.GetMethod("Parse", new[] { typeof(string), typeof(IFormatProvider) }) })
                    .Select(a => Pair.Create(a.type, a.method))
            }.AsReadOnly();

        /// <summary>
        /// Passed as the IFormatProvider to every Convert.ToString and Parse call built here, so
        /// results do not depend on the current thread culture.
        /// </summary>
        private static readonly Expression InvariantCultureInfo = Expression.Constant(CultureInfo.InvariantCulture);

        /// <summary>
        /// Reads the object overload from ConvertToStringMap, so that field must be declared and
        /// initialized before this one; static initializers run in textual order.
        /// </summary>
        private static readonly MethodInfo ConvertObjectToString = ConvertToStringMap[typeof(object)];

        private static readonly Type MathType = typeof(Math);
        /// <summary>
        /// Must stay above SupportedMethodInfos, whose initializer calls GetMethodByName and needs
        /// this field already set.
        /// </summary>
        private static readonly Type ThisType = typeof(InMemoryFunctions);
        private static readonly MethodInfo ConcatInfo = typeof(string).GetMethod("Concat", new[] { typeof(string[]) });
        /// <summary>
        /// Math.Round(double, int) accepts at most 15 digits, so Round caps larger precisions at
        /// this value. Both constants are typed int? to match the precision parameter they are
        /// compared with.
        /// </summary>
        private static readonly Expression MaxDoublePrecision = ExpressionConvert(Expression.Constant(15), typeof(int?));
        private static readonly Expression ZeroPrecision = ExpressionConvert(Expression.Constant(0), typeof(int?));

        /// <summary>
        /// Maps each public function name to the private static method that builds or computes it.
        /// Several names share one method as aliases, such as NVL, ISNULL and REPLACE_NULL_WITH.
        /// The aggregate names point at CreateAggregateFunction, but that entry only marks them as
        /// supported, because CreateFunction routes them by IsAggregate instead. TO_CHAR resolves
        /// to the private static ToString(Expression) here, not object.ToString, since only static
        /// non-public methods are searched.
        /// </summary>
        private static ReadOnlyDictionary<string, MethodInfo> SupportedMethodInfos { get; } = new Dictionary<string, MethodInfo>()
                    {
                        { "CEIL", GetMethodByName("Ceil") },
                        { "FLOOR", GetMethodByName("Floor") },
                        { "SQRT", GetMethodByName("Sqrt") },
                        { "POWER", GetMethodByName("Power") },
                        { "ROUND", GetMethodByName("Round") },
                        { "TRUNC", GetMethodByName("Trunc") },
                        { "LENGTH", GetMethodByName("Length") },
                        { "POSITION_OF_SUBSTRING", GetMethodByName("IndexOf") },
                        { "TO_INT", GetMethodByName("ToInt") },
                        { "TO_FLOAT", GetMethodByName("ToFloat") },
                        { "DATEDIFF_IN_SECONDS", GetMethodByName("DateDiffInSeconds") },
                        { "DATEDIFF_IN_MINUTES", GetMethodByName("DateDiffInMinutes") },
                        { "INSTR", GetMethodByName("InStr") },
                        { "GET_YEAR", GetMethodByName("GetYear") },
                        { "YEARS_DATEPART", GetMethodByName("GetYear") },
                        { "GET_MONTH", GetMethodByName("GetMonth") },
                        { "MONTHS_DATEPART", GetMethodByName("GetMonth") },
                        { "GET_DAY", GetMethodByName("GetDay") },
                        { "GET_HOUR", GetMethodByName("GetHour") },
                        { "GET_MINUTE", GetMethodByName("GetMinute") },
                        { "GET_SECOND", GetMethodByName("GetSecond") },
                        { "SECONDS_DATEPART", GetMethodByName("GetSecond") },
                        { "TRIM", GetMethodByName("Trim") },
                        { "RTRIM", GetMethodByName("RTrim") },
                        { "LTRIM", GetMethodByName("LTrim") },
                        { "LEFT", GetMethodByName("Left") },
                        { "RIGHT", GetMethodByName("Right") },
                        { "LOWER", GetMethodByName("Lower") },
                        { "UPPER", GetMethodByName("Upper") },
                        { "MONTH_TO_CHAR", GetMethodByName("MonthToChar") },
                        { "DAY_OF_WEEK_TO_CHAR", GetMethodByName("DayOfWeekToChar") },
                        { "SUBSTR", GetMethodByName("Substr") },
                        { "REPLACE", GetMethodByName("Replace") },
                        { "TO_CHAR", GetMethodByName("ToString") },
                        { "CONCAT", GetMethodByName("Concat") },
                        { "CONCAT_STRINGS", GetMethodByName("Concat") },
                        { "WEEKDAY_FROM_SUNDAY", GetMethodByName("WeekdayFromSunday") },
                        { "WEEKDAY_INVARIANT", GetMethodByName("WeekdayInvariant") },
                        { "BITWISE_AND", GetMethodByName("BitwiseAnd") },
                        { "BITWISE_OR", GetMethodByName("BitwiseOr") },
                        { "BITWISE_XOR", GetMethodByName("BitwiseXor") },
                        { "ABS", GetMethodByName("Abs") },
                        { "MAX", GetMethodByName("CreateAggregateFunction") },
                        { "MIN", GetMethodByName("CreateAggregateFunction") },
                        { "SUM", GetMethodByName("CreateAggregateFunction") },
                        { "AVG", GetMethodByName("CreateAggregateFunction") },
                        { "COUNT", GetMethodByName("CreateAggregateFunction") },
                        { "COUNT(*)", GetMethodByName("CreateAggregateFunction") },
                        { "COUNT_UNIQUE", GetMethodByName("CreateAggregateFunction") },
                        { "STDEV", GetMethodByName("CreateAggregateFunction") },
                        { "Median", GetMethodByName("CreateAggregateFunction") },
                        { "Percentile", GetMethodByName("CreateAggregateFunction") },
                        { "COALESCE", GetMethodByName("Coalesce") },
                        { "MOD", GetMethodByName("Mod") },
                        { "REPLACE_NULL_WITH", GetMethodByName("ReplaceNullWith") },
                        { "NVL", GetMethodByName("ReplaceNullWith") },
                        { "ISNULL", GetMethodByName("ReplaceNullWith") },
                        { "NULLIF", GetMethodByName("NullIf") },
                        { "IS NOT NULL", GetMethodByName("IsNotNull") },
                        { "CURRENT_DATETIME", GetMethodByName("CurrentDateTime") },
                        { "CURRENT_UTC_DATETIME", GetMethodByName("CurrentUtcDateTime") },
                        { "YEAR_START", GetMethodByName("YearStart") },
                        { "FINANCIAL_YEAR_START", GetMethodByName("YearStartFinancial") },
                        { "QUARTER_START", GetMethodByName("QuarterStart") },
                        { "FINANCIAL_QUARTER_START", GetMethodByName("QuarterStartFinancial") },
                        { "MONTH_START", GetMethodByName("MonthStart") },
                        { "WEEK_START_MONDAY", GetMethodByName("WeekStartMonday") },
                        { "WEEK_START_TUESDAY", GetMethodByName("WeekStartTuesday") },
                        { "WEEK_START_THURSDAY", GetMethodByName("WeekStartThursday") },
                        { "WEEK_START_WEDNESDAY", GetMethodByName("WeekStartWednesday") },
                        { "WEEK_START_FRIDAY", GetMethodByName("WeekStartFriday") },
                        { "WEEK_START_SATURDAY", GetMethodByName("WeekStartSaturday") },
                        { "WEEK_START_SUNDAY", GetMethodByName("WeekStartSunday") },
                        { "DAY_START", GetMethodByName("DayStart") },
                        { "HOUR_START", GetMethodByName("HourStart") },
                        { "MINUTE_START", GetMethodByName("MinuteStart") },
                        { "SECOND_START", GetMethodByName("SecondStart") },
                        { "ADD_DAYS", GetMethodByName("AddDays") },
                        { "ADD_MONTHS", GetMethodByName("AddMonths") },
                        { "ADD_SECONDS", GetMethodByName("AddSeconds") },
                        { "TO_DATE", GetMethodByName("ToDate") },
                        { "GETGUID", GetMethodByName("NewId") },
                        { "LIKE_PREDICATE", GetMethodByName("LikePredicate") }
                    }.AsReadOnly();

        /// <summary>
        /// Finds a private static method of this class by exact name. Each mapped name must be
        /// unique among those methods, or reflection throws AmbiguousMatchException for the
        /// overloads; HasNullArgument is overloaded and so cannot be looked up this way.
        /// </summary>
        private static MethodInfo GetMethodByName(string name) =>
            ThisType.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic);

        public static Expression CreateFunction(string functionName, params Expression[] arguments) {
            if (functionName == null) {
                throw new ArgumentNullException(nameof(functionName));
            }
            if (arguments == null) {
                throw new ArgumentNullException(nameof(arguments));
            }
            // An unknown name is rejected before any reflection runs. The function name itself is
            // passed as the exception's parameter name.
            if (!SupportedMethodInfos.ContainsKey(functionName)) {
                throw new ArgumentException($"Function {functionName} is not supported for the node", functionName);
            }
            // Aggregates take a separate path because their last argument is a collection rather
            // than a single value.
            return IsAggregate(functionName) ? CreateAggregateFunction(functionName, arguments) : CreateScalarFunction(functionName, arguments);
        }

        /// <summary>
        /// Chooses how to call the mapped method from its parameter list. A first parameter of
        /// Expression[] means the method builds the tree from all arguments itself. Any Expression
        /// parameter means it builds the tree from a fixed count of arguments. Otherwise it is a
        /// value method that runs when the compiled tree executes. A method with no parameters is
        /// called with the arguments ignored.
        /// </summary>
        private static Expression CreateScalarFunction(string functionName, Expression[] arguments) {
            // Used only by the fixed-arity shapes. A count that differs from the method's
            // parameter count raises ArgumentOutOfRangeException before anything is invoked.
            var checkArgumentLength = new Action<int>(count => { if (count != (arguments.Length)) { 
                string errorExpectedCountError = $"Expected count of arguments for function {functionName} - {count}";
                throw new ArgumentOutOfRangeException(nameof(arguments), errorExpectedCountError); 
            } });

            var mi = SupportedMethodInfos[functionName];
            var paras = mi.GetParameters();
            if (paras.Length > 0) {
                // No count check here: the builder reads as many entries as it needs. Invoke via
                // reflection wraps any exception the builder throws in TargetInvocationException.
                if (paras[0].ParameterType == typeof(Expression[])) {
                    return (Expression)mi.Invoke(null, new object[] { arguments });
                } else if (paras.Any(item => item.ParameterType == typeof(Expression))) {
                    checkArgumentLength(paras.Length);
                    var newArguments = new object[paras.Length];
                    foreach (var para in paras) {
                        newArguments[para.Position] = arguments[para.Position];
                    }
                    return (Expression)mi.Invoke(null, newArguments);
                } else {
                    checkArgumentLength(paras.Length);
                    foreach (var para in paras) {
                        // Each argument is replaced in the caller's array with a conversion to the
                        // parameter's type, for example an int column to int? for Substr. The
                        // array is therefore changed in place before Expression.Call uses it.
                        arguments[para.Position] = ExpressionConvert(arguments[para.Position], para.ParameterType);
                    }
                    return Expression.Call(mi, arguments);
                }
            } else {
                // Calls such as CurrentDateTime or NewId are emitted as calls rather than
                // constants, so each run of the compiled tree reads a fresh value.
                return Expression.Call(mi);
            }
        }

        /// <summary>
        /// The last argument must be the collection of items. For Percentile the first argument
        /// carries the percentile value that GetAggregation reads. GetAggregation is generic in the
        /// item type, so it is closed over that type and invoked by reflection. The resulting
        /// aggregation object is embedded in a call to Aggregate, whose object result is then
        /// converted to the runtime type of the aggregate's metadata type.
        /// </summary>
        private static Expression CreateAggregateFunction(string functionName, Expression[] arguments) {
            var parameter = arguments.Last();
            var itemType = AggregateItemType(parameter);
            var aggregationTuple = (Tuple<Expression, MetadataType>)GetMethodByName("GetAggregation").MakeGenericMethod(itemType).Invoke(null, new object[] { functionName, arguments });
            var aggregationExpression = aggregationTuple.Item1;
            var aggregationType = aggregationTuple.Item2;
            // GetMethod without binding flags finds only public members, which is why Aggregate is
            // public.
            var aggregateMethod = ThisType.GetMethod(nameof(Aggregate)).MakeGenericMethod(itemType);
            var result = Expression.Call(null, aggregateMethod, aggregationExpression, parameter);
            return Expression.Convert(result, aggregationType.GetRuntimeType());
        }

        /// <summary>
        /// Returns T when the expression's type is IEnumerable&lt;T&gt; or implements it. Examples:
        /// List&lt;int&gt; gives int, and int[] gives int. The direct check comes first because
        /// GetInterfaces on the IEnumerable&lt;T&gt; interface itself does not list that interface.
        /// With several IEnumerable&lt;&gt; interfaces, the first one reflection reports is used.
        /// </summary>
        private static Type AggregateItemType(Expression parameter) {
            Func<Type, bool> isEnumerableType = item => item.IsGenericType && item.GetGenericTypeDefinition() == typeof(IEnumerable<>);
            if (isEnumerableType(parameter.Type)) {
                return parameter.Type.GenericTypeArguments.Single();
            }
            var enumerableInterface = parameter.Type.GetInterfaces().FirstOrDefault(isEnumerableType);
            if (enumerableInterface == null) {
                throw new ArgumentException($"{nameof(parameter)} does not implement IEnumerable<T>");
            }
            return enumerableInterface.GenericTypeArguments.Single();
        }

        /// <summary>
        /// Must list exactly the aggregate names mapped to CreateAggregateFunction in
        /// SupportedMethodInfos. A name added there but not here would take the scalar path.
        /// </summary>
        public static bool IsAggregate(string functionName) {
            switch (functionName) {
                case "MAX":
                case "MIN":
                case "SUM":
                case "AVG":
                case "COUNT":
                case "COUNT(*)":
                case "COUNT_UNIQUE":
                case "STDEV":
                case "Median":
                case "Percentile":
                    return true;
            }

            return false;
        }

        #region Helper Functions

        /// <summary>
        /// Boxing a Nullable without a value yields null, so an empty int? or DateTime? counts as a
        /// null argument here. A null array also counts as null.
        /// </summary>
        private static bool HasNullArgument(params object[] arguments) {
            return arguments == null || arguments.Any(item => item == null);
        }

        private static bool HasNullArgument(params Expression[] arguments) {
            return arguments == null || arguments.Any(item => item == null);
        }

        #endregion

        #region String Functions

        /// <summary>
        /// Uses 1-based start positions. Traces on "abcdef": start 2, length 3 gives "bcd"; start
        /// 5, length 10 is cut at the end and gives "ef"; start 8 is past the end and gives "". Any
        /// null argument gives "", not null.
        /// </summary>
        private static string Substr(string sourceString, int? startsFrom, int? length) {
            if (HasNullArgument(sourceString, startsFrom, length)) {
                return string.Empty;
            }
            // startIndex is zero-based and stays nullable, so the comparisons below use lifted
            // nullable semantics until .Value is read.
            var startIndex = startsFrom - 1;
            if (startIndex > sourceString.Length) {
                return string.Empty;
            }
            if (startsFrom > 0) {
                if (startIndex + length > sourceString.Length) {
                    return sourceString.Substring(startIndex.Value);
                }
                return sourceString.Substring(startIndex.Value, length.Value);
            }
            // For a start of 0 or below, the window is counted from that virtual position and
            // clipped at the string's start. Example on "abcdef": start 0, length 3 gives
            // startIndex -1 and end 2, so "ab". Start -2, length 3 ends at 0, so "". Start 0,
            // length 10 reaches past the end, so the whole string.
            if (startIndex + length <= 0) {
                return string.Empty;
            }
            if (startIndex + length >= sourceString.Length) {
                return sourceString;
            }
            return sourceString.Substring(0, startIndex.Value + length.Value);
        }

        /// <summary>
        /// Returns the first number characters and clamps to the string length. Example: "abc" with
        /// 5 gives "abc". A null string or number gives "".
        /// </summary>
        private static string Left(string sourceString, int? number) {
            if (HasNullArgument(sourceString, number)) {
                return string.Empty;
            }
            return sourceString.Substring(0, number > sourceString.Length ? sourceString.Length : number.Value);
        }

        /// <summary>
        /// Takes the last number characters. Example: "abcdef" with 2 starts at index 4 and gives
        /// "ef". A number above the length returns the whole string.
        /// </summary>
        private static string Right(string sourceString, int? number) {
            if (HasNullArgument(sourceString, number)) {
                return string.Empty;
            }
            var numberOfChars = number > sourceString.Length ? sourceString.Length : number.Value;
            return sourceString.Substring(sourceString.Length - numberOfChars, numberOfChars);
        }

        /// <summary>
        /// Only space characters are removed, not tabs or line breaks. A null input becomes "", the
        /// same as LTrim and RTrim.
        /// </summary>
        private static string Trim(string sourceString) {
            return sourceString?.Trim(' ') ?? string.Empty;
        }

        private static string LTrim(string sourceString) {
            return sourceString?.TrimStart(' ') ?? string.Empty;
        }

        private static string RTrim(string sourceString) {
            return sourceString?.TrimEnd(' ') ?? string.Empty;
        }

        /// <summary>
        /// Case mapping uses the invariant culture, so results do not change with the thread
        /// culture. Null becomes "".
        /// </summary>
        private static string Lower(string sourceString) {
            return sourceString?.ToLower(CultureInfo.InvariantCulture) ?? string.Empty;
        }

        private static string Upper(string sourceString) {
            return sourceString?.ToUpper(CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// The source is the first parameter and the search text the second, as in SQL's REPLACE.
        /// </summary>
        private static string Replace(string sourceString, string searchString, string replaceString) {
            // Any null argument returns "", not the source string.
            if (HasNullArgument(searchString, sourceString, replaceString)) {
                return string.Empty;
            }
            return sourceString.Replace(searchString, replaceString);
        }

        /// <summary>
        /// The invariant culture gives the English full month name, for example "January".
        /// </summary>
        private static string MonthToChar(DateTime? date) {
            if (HasNullArgument(date)) {
                return string.Empty;
            }
            return date.Value.ToString("MMMM", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unlike MonthToChar, this uses the current culture's day names, so the text depends on
        /// the thread culture; without format info it returns "".
        /// </summary>
        private static string DayOfWeekToChar(DateTime? date) {
            if (HasNullArgument(date)) {
                return string.Empty;
            }
            return DateTimeFormatInfo.CurrentInfo?.GetDayName(date.Value.DayOfWeek) ?? string.Empty;
        }

        /// <summary>
        /// Returns a 1-based position, or 0 when the substring is not found, because IndexOf's -1
        /// becomes 0 after the +1. Null inputs give null.
        /// </summary>
        private static int? IndexOf(string sourceString, string subString, int? startsFrom) {
            if (HasNullArgument(sourceString, subString, startsFrom)) {
                return null;
            }
            // A start past the end returns 0 without searching.
            if (startsFrom > sourceString.Length) {
                return 0;
            }
            var index = startsFrom;
            // The 1-based start becomes a 0-based index; 0 and negative starts search from the
            // beginning. Example: "abcabc", "c", start 4 searches from index 3, finds 5, and
            // returns 6.
            if (startsFrom < 0) {
                index = 0;
            } else if (startsFrom > 0) {
                index -= 1;
            }
            // StringComparison.InvariantCulture is a culture-aware comparison, not ordinal, in the
            // invariant culture.
            return sourceString.IndexOf(subString, index.Value, StringComparison.InvariantCulture) + 1;
        }
        #endregion

        #region Math Functions
        private static double? Trunc(double? number, int? numDigits) {
            if (HasNullArgument(number, numDigits)) {
                return null;
            }
            // A negative numDigits truncates to the left of the decimal point. Example: 1234.9
            // with -2 gives 1200, since the factor is 100 and Truncate(12.349) is 12. A numDigits
            // of zero or more cuts the digits after that place. Example: 2.567 with 2 gives 2.56.
            if (numDigits < 0) {
                double factor = Math.Pow(10, -numDigits.Value);
                return Math.Truncate(Math.Truncate(number.Value) / factor) * factor;
            }
            return Math.Truncate(number.Value * Math.Pow(10, numDigits.Value)) / Math.Pow(10, numDigits.Value);
        }
        #endregion

        /// <summary>
        /// Gives a 1-based position of the first match, or 0 when absent. An empty substring is
        /// found at index 0, so it returns 1.
        /// </summary>
        private static int? InStr(string sourceString, string subString) {
            if (HasNullArgument(sourceString, subString)) {
                return null;
            }
            return sourceString.IndexOf(subString, StringComparison.InvariantCulture) + 1;
        }

        /// <summary>
        /// Null gives null here, unlike the string functions above that turn null into "".
        /// </summary>
        private static int? Length(string sourceString) {
            return sourceString?.Length;
        }

        private static int? GetYear(DateTime? date) {
            if (HasNullArgument(date)) {
                return null;
            }
            return date.Value.Year;
        }
        private static int? GetMonth(DateTime? date) {
            if (HasNullArgument(date)) {
                return null;
            }
            return date.Value.Month;
        }
        private static int? GetDay(DateTime? date) {
            if (HasNullArgument(date)) {
                return null;
            }
            return date.Value.Day;
        }

        private static int? GetHour(DateTime? date) {
            if (HasNullArgument(date)) {
                return null;
            }
            return date.Value.Hour;
        }

        private static int? GetMinute(DateTime? date) {
            if (HasNullArgument(date)) {
                return null;
            }
            return date.Value.Minute;
        }

        private static int? GetSecond(DateTime? date) {
            if (HasNullArgument(date)) {
                return null;
            }
            return date.Value.Second;
        }

        /// <summary>
        /// Uses the DayOfWeek numbering, Sunday = 0 through Saturday = 6.
        /// </summary>
        private static int? WeekdayInvariant(DateTime? date) {
            if (HasNullArgument(date)) {
                return null;
            }
            return (int) date.Value.DayOfWeek;
        }

        /// <summary>
        /// Shifts the date one day forward before reading the day, so Sunday gives 1, Monday 2 and
        /// so on through Friday 6, and Saturday gives 0.
        /// </summary>
        private static int? WeekdayFromSunday(DateTime? date) {
            if (HasNullArgument(date)) {
                return null;
            }
            return (int) date.Value.AddDays(1).DayOfWeek;
        }

        /// <summary>
        /// Adds half a minute before rounding, and Math.Round rounds midpoints to even. Example: 30
        /// s is 0.5 min and gives Round(1.0) = 1. 60 s gives Round(1.5) = 2. 120 s gives Round(2.5)
        /// = 2.
        /// </summary>
        private static int? DateDiffInMinutes(DateTime? start, DateTime? end) {
            if (HasNullArgument(start, end)) {
                return null;
            }
            return (int) Math.Round((end.Value - start.Value).TotalMinutes + 0.5);
        }

        /// <summary>
        /// Rounds the span to the nearest second, with midpoints to even: 1.5 s gives 2 and 2.5 s
        /// gives 2.
        /// </summary>
        private static int? DateDiffInSeconds(DateTime? start, DateTime? end) {
            if (HasNullArgument(start, end)) {
                return null;
            }
            return (int) Math.Round((end.Value - start.Value).TotalSeconds);
        }

        /// <summary>
        /// A null date throws ArgumentNullException here, unlike the Add and Get date functions,
        /// which return null. Because these run inside the compiled tree, the throw happens during
        /// evaluation. The week start day comes from the calendar options; the interval wrappers
        /// below pass the default options.
        /// </summary>
        private static DateTime? IntervalStartFunc(DateTime? date, ETimeInterval interval, CalendarOptions calendarOptions = default) {
            if (date == null) {
                throw new ArgumentNullException(nameof(date));
            }
            return date.Value.IntervalStart(interval, calendarOptions.FirstDayOfWeek);
        }

        /// <summary>
        /// Calls IntervalStart with a one-week interval and the given day as the week's first day.
        /// Null also throws here.
        /// </summary>
        private static DateTime? WeekStartFunc(DateTime? date, DayOfWeek dayOfWeek) {
            if (date == null) {
                throw new ArgumentNullException(nameof(date));
            }
            return date.Value.IntervalStart(ETimeInterval.Week1, dayOfWeek);
        }

        /// <summary>
        /// A null date or count gives null. Otherwise the work is done by AddInterval with a
        /// one-second interval, like AddDays and AddMonths with their own intervals.
        /// </summary>
        private static DateTime? AddSeconds(DateTime? date, int? number) {
            if (HasNullArgument(date, number)) {
                return null;
            }
            return date.Value.AddInterval(ETimeInterval.Second1, number.Value);
        }

        private static DateTime? AddDays(DateTime? date, int? number) {
            if (HasNullArgument(date, number)) {
                return null;
            }
            return date.Value.AddInterval(ETimeInterval.Day1, number.Value);
        }

        private static DateTime? AddMonths(DateTime? date, int? number) {
            if (HasNullArgument(date, number)) {
                return null;
            }
            return date.Value.AddInterval(ETimeInterval.Month1, number.Value);
        }

        private static DateTime? YearStartFinancial(DateTime? date, int? shift) {
            if (HasNullArgument(date, shift)) {
                return null;
            }
            // The month of the financial year start is shift % 12 + 1. Example: shift 3 gives
            // April, and shift 11 gives December. A negative shift can give a month of 0 or
            // below, and then the DateTime constructor throws.
            return date.Value.IntervalStart(ETimeInterval.Year1, new CalendarOptions(new DateTime(date.Value.Year, (shift.Value % 12) + 1, 1), DayOfWeek.Monday));
        }

        /// <summary>
        /// Builds the fiscal start month the same way as YearStartFinancial. Example: shift 14
        /// gives 14 % 12 + 1 = 3, March, and shift 12 gives January, the same as shift 0.
        /// </summary>
        private static DateTime? QuarterStartFinancial(DateTime? date, int? shift) {
            if (HasNullArgument(date, shift)) {
                return null;
            }
            return date.Value.IntervalStart(ETimeInterval.Quarter1, new CalendarOptions(new DateTime(date.Value.Year, (shift.Value % 12) + 1, 1), DayOfWeek.Monday));
        }

        /// <summary>
        /// Local time at evaluation. CURRENT_UTC_DATETIME below gives UTC instead.
        /// </summary>
        private static DateTime CurrentDateTime() {
            return DateTime.Now;
        }

        private static DateTime CurrentUtcDateTime() {
            return DateTime.UtcNow;
        }

        private static DateTime? HourStart(DateTime? date) {
            return IntervalStartFunc(date, ETimeInterval.Hour1);
        }
        private static DateTime? DayStart(DateTime? date) {
            return IntervalStartFunc(date, ETimeInterval.Day1);
        }

        private static DateTime? MinuteStart(DateTime? date) {
            return IntervalStartFunc(date, ETimeInterval.Minute1);
        }

        private static DateTime? SecondStart(DateTime? date) {
            return IntervalStartFunc(date, ETimeInterval.Second1);
        }

        private static DateTime? MonthStart(DateTime? date) {
            return IntervalStartFunc(date, ETimeInterval.Month1);
        }

        private static DateTime? QuarterStart(DateTime? date) {
            return IntervalStartFunc(date, ETimeInterval.Quarter1);
        }

        private static DateTime? YearStart(DateTime? date) {
            return IntervalStartFunc(date, ETimeInterval.Year1);
        }

        private static DateTime? WeekStartMonday(DateTime? date) {
            return WeekStartFunc(date, DayOfWeek.Monday);
        }

        private static DateTime? WeekStartTuesday(DateTime? date) {
            return WeekStartFunc(date, DayOfWeek.Tuesday);
        }

        private static DateTime? WeekStartWednesday(DateTime? date) {
            return WeekStartFunc(date, DayOfWeek.Wednesday);
        }

        private static DateTime? WeekStartThursday(DateTime? date) {
            return WeekStartFunc(date, DayOfWeek.Thursday);
        }

        private static DateTime? WeekStartFriday(DateTime? date) {
            return WeekStartFunc(date, DayOfWeek.Friday);
        }

        private static DateTime? WeekStartSaturday(DateTime? date) {
            return WeekStartFunc(date, DayOfWeek.Saturday);
        }

        private static DateTime? WeekStartSunday(DateTime? date) {
            return WeekStartFunc(date, DayOfWeek.Sunday);
        }

        /// <summary>
        /// The math builders pass their SQL name on to MathMethodCall, which chooses the Math
        /// method and handles null inputs.
        /// </summary>
        private static Expression Abs(Expression argument) {
            return MathMethodCall("ABS", argument);
        }

        private static Expression Ceil(Expression argument) {
            return MathMethodCall("CEIL", argument);
        }

        private static Expression Floor(Expression argument) {
            return MathMethodCall("FLOOR", argument);
        }

        private static Expression Sqrt(Expression argument) {
            return MathMethodCall("SQRT", argument);
        }

        private static Expression Power(Expression argument, Expression y) {
            return MathMethodCall("POWER", argument, y);
        }

        /// <summary>
        /// Builds a Math call that maps null input to null output. The first argument's type picks
        /// the Math overload, except that SQRT and POWER always work in double. Both Nullable and
        /// plain argument types are accepted here.
        /// </summary>
        private static Expression MathMethodCall(string functionName, params Expression[] arguments) {
            if (HasNullArgument(arguments)) {
                throw new ArgumentNullException();
            }
            var name = GetMathMethodName(functionName);
            // underlyingType is non-null only when the first argument is a Nullable, and it
            // decides below whether a null guard is built.
            var underlyingType = Nullable.GetUnderlyingType(arguments[0].Type);
            var argumentType = underlyingType ?? arguments[0].Type;
            // Throws KeyNotFoundException for a type that is neither Nullable nor listed in
            // NullableTypes.
            var argumentNullableType = GetNullableType(arguments[0].Type);
            var parameter = Expression.Parameter(argumentNullableType);
            var parameters = new ParameterExpression[1];
            var method = MathType.GetMethod(name, new[] { argumentType });
            var args = arguments;
            // args is the same array as arguments, so the conversions to double? for SQRT and
            // POWER also replace entries in the caller's array.
            if (functionName == "SQRT") {
                args[0] = Expression.Convert(arguments[0], typeof(double?));
                argumentType = typeof(double);
                argumentNullableType = typeof(double?);
                underlyingType = typeof(double);
                parameters[0] = Expression.Parameter(GetNullableType(args[0].Type));
                method = MathType.GetMethod(name, new[] { argumentType });
            } else if (functionName == "POWER") {
                args[0] = Expression.Convert(arguments[0], typeof(double?));
                args[1] = Expression.Convert(arguments[1], typeof(double?));
                argumentType = typeof(double);
                argumentNullableType = typeof(double?);
                underlyingType = typeof(double);
                parameters = new ParameterExpression[2];
                parameters[0] = Expression.Parameter(GetNullableType(args[0].Type));
                parameters[1] = Expression.Parameter(GetNullableType(args[1].Type));
                method = MathType.GetMethod(name, new[] { argumentType, Nullable.GetUnderlyingType(args[1].Type) ?? args[1].Type });
            } else {
                parameters[0] = parameter;
            }
            // Raised when Math has no overload for the argument's type.
            if (method == null) {
                throw new ArgumentException($"Method {name} doesn't exist for the type of the argument", nameof(arguments));
            }
            // Builds and invokes a lambda: each parameter is tested against null and unwrapped,
            // Math is called, and the result is made nullable again; otherwise the nullable
            // default, null, is returned. Example: ABS on an int? column calls Math.Abs(int) only
            // when a value is present. The trailing label is the return target that the block's
            // Return expressions jump to.
            if (underlyingType != null) {
                // For POWER both parameters must be non-null; with bool operands Expression.And is
                // a logical AND that evaluates both sides.
                var condition = parameters.Length > 1 ? Expression.And(Expression.NotEqual(parameters[0], Expression.Default(argumentNullableType)), Expression.NotEqual(parameters[1], Expression.Default(argumentNullableType))) : Expression.NotEqual(parameters[0], Expression.Default(argumentNullableType));
                var parametersList = parameters.Select(p => ExpressionConvert(p, underlyingType)).ToArray<Expression>();
                var mathCallExp = ExpressionConvert(Expression.Call(method, parametersList), argumentNullableType);
                var returnTarget = Expression.Label(mathCallExp.Type);
                return Expression.Invoke(Expression.Lambda(Expression.Block(Expression.Condition(condition, Expression.Return(returnTarget, mathCallExp), Expression.Return(returnTarget, Expression.Default(argumentNullableType))), Expression.Label(returnTarget, Expression.Default(argumentNullableType))), parameters), args);
            }
            // A non-nullable argument for ABS, CEIL or FLOOR is passed straight to the Math method
            // with no null guard.
            return Expression.Call(method, args);
        }

        /// <summary>
        /// Translates the SQL name to the Math method name. Unknown names give null, and only the
        /// five names above are passed in.
        /// </summary>
        private static string GetMathMethodName(string functionName) {
            switch (functionName) {
                case "ABS":
                    return "Abs";
                case "CEIL":
                    return "Ceiling";
                case "FLOOR":
                    return "Floor";
                case "SQRT":
                    return "Sqrt";
                case "POWER":
                    return "Pow";
            }

            return null;
        }

        /// <summary>
        /// Combines only the first two arguments, with no conversion, so both operands need types
        /// that Expression.And accepts together; for bool operands the result is a logical AND. The
        /// same holds for BitwiseOr and BitwiseXor.
        /// </summary>
        private static Expression BitwiseAnd(params Expression[] arguments) {
            if (HasNullArgument(arguments)) {
                throw new ArgumentNullException();
            }

            return Expression.And(arguments[0], arguments[1]);
        }

        private static Expression BitwiseOr(params Expression[] arguments) {
            if (HasNullArgument(arguments)) {
                throw new ArgumentNullException();
            }

            return Expression.Or(arguments[0], arguments[1]);
        }

        private static Expression BitwiseXor(params Expression[] arguments) {
            if (HasNullArgument(arguments)) {
                throw new ArgumentNullException();
            }

            return Expression.ExclusiveOr(arguments[0], arguments[1]);
        }

        /// <summary>
        /// Every argument is first turned into a string with invariant formatting and then joined
        /// by string.Concat(string[]). Example: "a", 1 and 2.5 give "a12.5".
        /// </summary>
        private static Expression Concat(params Expression[] arguments) {
            if (HasNullArgument(arguments)) {
                throw new ArgumentNullException();
            }
            var originalParameters = arguments.Select(item => ExpressionConvert(item, typeof(string))).ToArray();
            return Expression.Call(ConcatInfo, Expression.NewArrayInit(typeof(string), originalParameters));
        }

        /// <summary>
        /// The result type is the nullable form of the last argument's type, and every argument is
        /// converted to it before the values are placed into an array for CoalesceGeneric.
        /// </summary>
        private static Expression Coalesce(params Expression[] arguments) {
            if (HasNullArgument(arguments)) {
                throw new ArgumentNullException();
            }
            var resultType = GetNullableType(arguments.Last().Type);
            var originalParameters = arguments.Select(item => ExpressionConvert(item, resultType));
            return Expression.Call(GetMethodByName("CoalesceGeneric").MakeGenericMethod(resultType), Expression.NewArrayInit(resultType, originalParameters));
        }

        /// <summary>
        /// Returns the first non-null value. For strings it also skips "", so COALESCE(null, "",
        /// "x") gives "x". If every value is null or empty, default(T) is returned.
        /// </summary>
        private static T CoalesceGeneric<T>(params T[] arguments) {
            foreach (var arg in arguments) {
                if (arg != null) {
                    if (typeof(T) == typeof(string)) {
                        if (arg.ToString() != string.Empty) {
                            return arg;
                        }
                    } else {
                        return arg;
                    }
                }
            }
            return default(T);
        }

        private static Expression Mod(params Expression[] arguments) {
            if (HasNullArgument(arguments)) {
                throw new ArgumentNullException();
            }

            // The divisor is converted to the dividend's type. Example: 7 mod 2.9 with an int
            // dividend converts 2.9 to 2, so the result is 1.
            return Expression.Modulo(arguments[0], ExpressionConvert(arguments[1], arguments[0].Type));
        }

        /// <summary>
        /// Rounds in double and converts back to the first argument's type. For precision 0 and
        /// above it calls Math.Round(number, min(precision, 15)). For a negative precision it
        /// rounds to a whole number, divides by 10^-precision, rounds again and multiplies back.
        /// Example: ROUND(1250, -2) gives Round(12.5) = 12 under round-to-even, then 1200, while
        /// ROUND(1350, -2) gives 1400.
        /// </summary>
        private static Expression Round(params Expression[] arguments) {
            if (HasNullArgument(arguments)) {
                throw new ArgumentNullException();
            }
            var type = arguments[0].Type;
            var argument = arguments[0];
            var doublePrecision = ExpressionConvert(arguments[1], typeof(int?));
            var number = Expression.Parameter(type);
            var precision = Expression.Parameter(typeof(int?));
            // Computes 10 raised to -precision in the number's own type. Example: precision -2
            // gives 100; this factor is read only in the negative branch.
            var precisionExpression = ExpressionConvert(Expression.Call(MathType.GetMethod("Pow", new[] { typeof(double), typeof(double) }), Expression.Constant(10.0), ExpressionConvert(Expression.Multiply(Expression.Constant(-1), ExpressionConvert(precision, typeof(int))), typeof(double))), type);
            // Caps the digit count at 15, the limit of Math.Round(double, int). Example: a
            // precision of 20 is applied as 15.
            var maxPrecision = Expression.Condition(Expression.GreaterThan(precision, MaxDoublePrecision), MaxDoublePrecision, precision);
            var returnTarget = Expression.Label(type);
            var first = Expression.Call(MathType.GetMethod("Round", new[] { typeof(double), typeof(int) }), ExpressionConvert(number, typeof(double)), ExpressionConvert(maxPrecision, typeof(int)));
            var second = Expression.Call(MathType.GetMethod("Round", new[] { typeof(double), typeof(int) }), ExpressionConvert(number, typeof(double)), ExpressionConvert(ZeroPrecision, typeof(int)));
            var third = Expression.Call(MathType.GetMethod("Round", new[] { typeof(double), typeof(int) }), ExpressionConvert(Expression.Divide(second, ExpressionConvert(precisionExpression, typeof(double))), typeof(double)), Expression.Constant(0));
            var parameters = new[] { number, precision };
            // The lambda parameters receive the number and precision once, so each argument
            // expression is evaluated once however often the branches refer to it.
            var returnExpression = Expression.Condition(
                                                        Expression.GreaterThanOrEqual(precision, ZeroPrecision),
                                                        ExpressionConvert(first, type),
                                                        ExpressionConvert(Expression.Multiply(third, ExpressionConvert(precisionExpression, typeof(double))), type));
            return Expression.Invoke(Expression.Lambda(Expression.Block(Expression.Return(returnTarget, returnExpression),
                                                                        Expression.Label(returnTarget, Expression.Default(type))),
                                                       parameters),
                                     argument, doublePrecision);
        }

        /// <summary>
        /// The first lambda parameter takes the checked value and the second the replacement, both
        /// converted to the nullable form of the replacement's type. Examples: NVL(null, 5) gives
        /// 5, NVL(3, 5) gives 3, and an int column with a double replacement yields double?.
        /// </summary>
        private static Expression ReplaceNullWith(Expression check, Expression replacement) {
            if (HasNullArgument(check, replacement)) {
                throw new ArgumentNullException();
            }
            var typeReplacement = GetNullableType(replacement.Type);
            var checkExpression = ExpressionConvert(check, typeReplacement);
            var replacementExpression = ExpressionConvert(replacement, typeReplacement);
            var numberNull = Expression.Parameter(typeReplacement);
            var numberNotNull = Expression.Parameter(checkExpression.Type);
            var returnTarget = Expression.Label(replacementExpression.Type);
            BinaryExpression returnExpressionCondition;
            LabelExpression returnExpressionGotoDefault;
            // For strings "" also counts as missing, so NVL("", "x") gives "x".
            if (typeReplacement == typeof(string)) {
                returnExpressionCondition = Expression.Or(Expression.Equal(numberNull, Expression.Default(typeReplacement)), Expression.Equal(numberNull, Expression.Constant(string.Empty)));
                returnExpressionGotoDefault = Expression.Label(returnTarget, Expression.Constant(string.Empty));
            } else {
                returnExpressionCondition = Expression.Equal(numberNull, Expression.Default(typeReplacement));
                returnExpressionGotoDefault = Expression.Label(returnTarget, Expression.Default(typeReplacement));
            }
            return Expression.Invoke(Expression.Lambda(Expression.Block(Expression.Condition(returnExpressionCondition, Expression.Return(returnTarget, numberNotNull), Expression.Return(returnTarget, numberNull)), returnExpressionGotoDefault), numberNull, numberNotNull),
                                     checkExpression, replacementExpression);
        }

        /// <summary>
        /// Returns null when both values are equal, or "" when the type is string, and otherwise
        /// the first value. Example: NULLIF(5, 5) gives null and NULLIF(5, 6) gives 5. The second
        /// value is converted to the nullable form of the first's type before comparing.
        /// </summary>
        private static Expression NullIf(Expression firstExpression, Expression secondExpression) {
            if (HasNullArgument(firstExpression, secondExpression)) {
                throw new ArgumentNullException();
            }
            var type = GetNullableType(firstExpression.Type);
            var firstArgExpression = ExpressionConvert(firstExpression, type);
            var secondArgExpression = ExpressionConvert(secondExpression, type);
            var returnTarget = Expression.Label(type);
            var returnParameter1 = Expression.Parameter(type);
            var returnParameter2 = Expression.Parameter(type);
            var returnExpressionGoto = type == typeof(string) ? Expression.Return(returnTarget, Expression.Constant(string.Empty)) : Expression.Return(returnTarget, Expression.Default(type));
            var returnExpressionGotoDefault = type == typeof(string) ? Expression.Label(returnTarget, Expression.Constant(string.Empty)) : Expression.Label(returnTarget, Expression.Default(type));
            return Expression.Invoke(Expression.Lambda(Expression.Block(Expression.Condition(Expression.Equal(returnParameter1, returnParameter2), returnExpressionGoto, Expression.Return(returnTarget, returnParameter1)), returnExpressionGotoDefault), returnParameter1, returnParameter2),
                                     firstArgExpression, secondArgExpression);
        }

        /// <summary>
        /// Returns false for null and, for strings, also for "". ExpressionConvert uses it to map
        /// such strings to null before parsing.
        /// </summary>
        private static Expression IsNotNull(Expression expression) {
            if (HasNullArgument(expression)) {
                throw new ArgumentNullException();
            }
            var type = GetNullableType(expression.Type);
            var returnTarget = Expression.Label(typeof(bool));
            var paramExpr = ExpressionConvert(expression, type);
            BinaryExpression returnExpressionCondition;
            var returnParameter = Expression.Parameter(type);
            if (type == typeof(string)) {
                returnExpressionCondition = Expression.Or(Expression.Equal(returnParameter, Expression.Default(type)), Expression.Equal(returnParameter, Expression.Constant(string.Empty)));
            } else {
                returnExpressionCondition = Expression.Equal(returnParameter, Expression.Default(type));
            }
            return Expression.Invoke(Expression.Lambda(Expression.Block(Expression.Condition(returnExpressionCondition, Expression.Return(returnTarget, Expression.Constant(false)), Expression.Return(returnTarget, Expression.Constant(true))), Expression.Label(returnTarget, Expression.Default(typeof(bool)))), returnParameter),
                    paramExpr);
        }

        private static Expression ToString(Expression argument) {
            return ExpressionConvert(argument, typeof(string));
        }

        /// <summary>
        /// Only exact string or int arguments are accepted: a string is parsed by StringToDate when
        /// the tree runs, and an int is passed with 1900-01-01 to AddDays. Any other type, int?
        /// included, raises ArgumentException when the tree is built.
        /// </summary>
        private static Expression ToDate(Expression argument) {
            if (argument.Type == typeof(string)) {
                return Expression.Call(null, GetMethodByName("StringToDate"), argument);
            }
            if (argument.Type == typeof(int)) {
                return Expression.Call(null, GetMethodByName("AddDays"), ExpressionConvert(Expression.Constant(new DateTime(1900, 1, 1)), typeof(DateTime?)), ExpressionConvert(argument, typeof(int?)));
            }
            throw new ArgumentException("Unsupported type of argument", nameof(argument));
        }

        /// <summary>
        /// An empty string maps to 1900-01-01. Other text is parsed with the current culture first,
        /// then as a bare four-digit year, where "2020" gives 2020-01-01; anything else throws
        /// ArgumentException.
        /// </summary>
        private static DateTime? StringToDate(string str) {
            if (str == string.Empty) {
                return new DateTime(1900, 1, 1);
            }
            if (DateTime.TryParse(str, out var result)) {
                return result;
            }
            if (DateTime.TryParseExact(str, "yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out result)) {
                return result;
            }
            // ReSharper disable once NotResolvedInText
            throw new ArgumentException("Conversion failed when converting date and/or time from character string.", nameof(str));
        }

        /// <summary>
        /// From a string this parses with the invariant culture and maps null or "" to null; other
        /// sources use a plain Expression.Convert.
        /// </summary>
        private static Expression ToFloat(Expression argument) {
            return ExpressionConvert(argument, typeof(double?));
        }

        private static Expression ToInt(Expression argument) {
            return ExpressionConvert(argument, typeof(int?));
        }

        /// <summary>
        /// Emitted as a call, so every evaluation produces a new Guid.
        /// </summary>
        private static Guid NewId() {
            return Guid.NewGuid();
        }

        /// <summary>
        /// A null source or pattern is never a match. Matching rules come from LikeOperator with
        /// the in-memory dialect.
        /// </summary>
        private static bool LikePredicate(string source, string pattern) {
            if (HasNullArgument(source, pattern)) {
                return false;
            }
            return LikeOperator.IsLike(source, pattern, EDatabaseType.InMemoryOLAP);
        }

        /// <summary>
        /// Picks the aggregation kind and its result metadata type. Counts give NullableInt, and
        /// AVG, STDEV and Median give NullableFloat. SUM, MAX, MIN and Percentile take the metadata
        /// type of the item type through the dimension. The dimension is built from TModel and read
        /// by the factory's selector.
        /// </summary>
        private static Tuple<Expression, MetadataType> GetAggregation<TModel>(string functionName, params Expression[] parameters) {
            if (string.IsNullOrEmpty(functionName)) {
                throw new ArgumentNullException(nameof(functionName));
            }
            var hasArguments = true;
            MetadataType aggregateType = null;
            AggregationKind kind;
            double precision = 0;
            switch (functionName) {
                case "SUM":
                    kind = AggregationKind.Sum;
                    break;
                case "COUNT":
                    kind = AggregationKind.Count;
                    aggregateType = MetadataType.NullableInt;
                    break;
                case "COUNT(*)":
                    kind = AggregationKind.CountAll;
                    aggregateType = MetadataType.NullableInt;
                    // COUNT(*) uses no dimension, so the item type is never mapped to a metadata
                    // type.
                    hasArguments = false;
                    break;
                case "COUNT_UNIQUE":
                    kind = AggregationKind.CountDistinct;
                    aggregateType = MetadataType.NullableInt;
                    break;
                case "AVG":
                    kind = AggregationKind.Average;
                    aggregateType = MetadataType.NullableFloat;
                    break;
                case "MAX":
                    kind = AggregationKind.Max;
                    break;
                case "MIN":
                    kind = AggregationKind.Min;
                    break;
                case "STDEV":
                    kind = AggregationKind.StdDev;
                    aggregateType = MetadataType.NullableFloat;
                    break;
                case "Median":
                    kind = AggregationKind.Median;
                    aggregateType = MetadataType.NullableFloat;
                    break;
                case "Percentile":
                    kind = AggregationKind.Percentile;
                    // The first argument is compiled with no parameters and run once at build
                    // time, so it must not depend on the row data. Example: a constant 0.9 sets
                    // the percentile.
                    precision = Convert.ToDouble(Expression.Lambda(parameters.First()).Compile().DynamicInvoke());
                    break;
                default:
                    throw new ArgumentException($"Aggregation {functionName} is not supported for derived aggregation expressions");
            }

            var modelType = hasArguments ? TypeToMetadataType(typeof(TModel)) : null;
            var dimension = hasArguments ? new DimensionMetadata("DerivedAggregation", "DerivedAggregation", null, modelType, DimensionPurpose.Dimension) : null;
            var aggregationKey = new AggregationKey(kind, dimension, null, null, precision, false);
            var constantExpression = Expression.Constant(DerivedAggregationFactory<TModel>.Instance.GetAggregation(aggregationKey));
            // The aggregation object is embedded as a constant, so every run of the tree shares
            // it.
            return Tuple.Create((Expression) constantExpression, aggregateType ?? dimension?.Type);
        }

        /// <summary>
        /// Maps a CLR type to a nullable metadata type. For a generic type its first type argument
        /// decides, so int? maps like int.
        /// </summary>
        private static MetadataType TypeToMetadataType(Type type) {
            if (type == null) {
                throw new ArgumentNullException(nameof(type));
            }

            switch (Type.GetTypeCode(type.IsGenericType ? type.GenericTypeArguments[0] : type)) {
                case TypeCode.Boolean:
                    return MetadataType.NullableBool;
                case TypeCode.Char:
                case TypeCode.String:
                    return MetadataType.NullableString;
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return MetadataType.NullableInt;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return MetadataType.NullableFloat;
                case TypeCode.DateTime:
                    return MetadataType.NullableDateTime;
                // For TypeCode.Object, the type as passed must be exactly Guid or byte[]; anything
                // else falls through to the ArgumentException.
                case TypeCode.Object:
                    if (typeof(Guid) == type) {
                        return MetadataType.NullableGuid;
                    }
                    if (typeof(byte[]) == type) {
                        return MetadataType.NullableBinary;
                    }
                    break;
            }

            throw new ArgumentException($"Unsupported value type: \"{type}\" ", nameof(type));
        }
        
        /// <summary>
        /// Aggregates over the items themselves instead of a member of each item. One shared
        /// instance exists per item type, through Instance.
        /// </summary>
        private sealed class DerivedAggregationFactory<TModel> : AggregationFactory<TModel> {
            protected override LambdaExpression BuildSelector(AggregationKey key, DimensionMetadata dimension) {
                var parameter = Expression.Parameter(typeof(TModel));
                // The selector only converts each item to the runtime type of the dimension's
                // metadata type.
                return Expression.Lambda(Expression.Convert(parameter, dimension.Type.GetRuntimeType()), parameter);
            }

            public DerivedAggregationFactory() : base(null) {
            }

            public static readonly DerivedAggregationFactory<TModel> Instance = new DerivedAggregationFactory<TModel>();
        }

        /// <summary>
        /// Gets an aggregator from the aggregation and feeds it each item in order. The result's
        /// Value is returned as object, and the caller's tree converts it to the final type.
        /// </summary>
        public static object Aggregate<TModel>(IAggregation<TModel> aggegation, IEnumerable<TModel> values) {
            if (aggegation == null) {
                throw new ArgumentNullException(nameof(aggegation));
            }
            if (values == null) {
                throw new ArgumentNullException(nameof(values));
            }
            var aggregator = aggegation.GetAggregator();
            foreach (var value in values) {
                aggregator.Add(value);
            }
            return aggregator.GetResult().Value;
        }

        /// <summary>
        /// Converts an expression to the given type. Null or matching types are returned unchanged.
        /// An untyped null constant becomes the target's default. Conversions to string use
        /// Convert.ToString with the invariant culture. Conversions from string use Parse where a
        /// parser is known, and everything else uses Expression.Convert.
        /// </summary>
        public static Expression ExpressionConvert(Expression source, Type type = null) {
            if (source == null) {
                throw new ArgumentNullException(nameof(source));
            }
            if (type == null) {
                return source;
            }
            if (source.Type == type) {
                return source;
            }
            // Matches only the object-typed null constant, such as Expression.Constant(null), and
            // not typed null constants.
            if (IsNull(source)) {
                return Expression.Default(type);
            }
            if (type == typeof(string)) {
                // The overload is matched on the exact source type, so int uses
                // Convert.ToString(int, IFormatProvider).
                if (ConvertToStringMap.TryGetValue(source.Type, out MethodInfo mi)) {
                    return Expression.Call(mi, source, InvariantCultureInfo);
                }
                if (source.Type.IsClass || source.Type.IsInterface) {
                    return Expression.Call(ConvertObjectToString, source, InvariantCultureInfo);
                }
                // Value types with no exact overload, such as int? or Guid, are boxed and sent to
                // the object overload. A null int? therefore becomes "", because
                // Convert.ToString(object, IFormatProvider) returns "" for null.
                var res = Expression.Convert(source, typeof(object));
                return Expression.Call(ConvertObjectToString, res, InvariantCultureInfo);
            }
            if (source.Type == typeof(string)) {
                var convertToType = Nullable.GetUnderlyingType(type) ?? type;
                if (ConvertFromStringMap.ContainsKey(convertToType)) {
                    Expression res = Expression.Call(ConvertFromStringMap[convertToType], source, InvariantCultureInfo);
                    // For a Nullable target, null or "" yields null instead of calling Parse.
                    // Example: "42" to int? gives 42, and "" gives null. The source expression
                    // appears in both the test and the Parse call, so it is evaluated twice.
                    if (convertToType != type) {
                        res = Expression.Condition(IsNotNull(source),
                                                   Expression.Convert(res, type),
                                                   Expression.Default(type));
                    }
                    return res;
                }
                // String targets with no parser fall back to Expression.Convert, which throws when
                // the tree is built if no conversion operator exists.
                return Expression.Convert(source, type);
            }
            return Expression.Convert(source, type);
        }

        /// <summary>
        /// Already-Nullable types are returned as they are; other types must be keys of
        /// NullableTypes, or the lookup throws KeyNotFoundException.
        /// </summary>
        private static Type GetNullableType(Type type) {
            if (type == null) {
                throw new ArgumentNullException(nameof(type));
            }
            if (Nullable.GetUnderlyingType(type) != null) {
                return type;
            }
            return NullableTypes[type];
        }

        private static bool IsNull(Expression expression) {
            if (expression == null) {
                throw new ArgumentNullException(nameof(expression));
            }
            return (expression.NodeType == ExpressionType.Constant) && (expression.Type == typeof(object)) && (((ConstantExpression)expression).Value == null);
        }
    }
}
