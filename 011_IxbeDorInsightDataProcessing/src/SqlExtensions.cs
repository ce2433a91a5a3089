/*
 * Static helpers that build SQL expression trees for the query layer: shared constants and
 * operator aliases, aggregate and window functions, null handling, type conversion, and string,
 * date and spatial functions, plus filters on SqlSelect. Most helpers check their arguments and
 * return a new SqlFunction named after a database function, or a SqlMathExpression holding an
 * infix operand sequence such as { a, OpSubtract, b }. The SqlSelect helpers change the select
 * they are given and return it so calls can chain, and each new condition is joined to the
 * existing filter with AND. Date helpers rely on read-only lookup tables to turn intervals into
 * function names and unit multipliers. Interval filters turn time ranges into comparison operand
 * arrays and leave out any open end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Data;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    public static class SqlExtensions
    {
        /// <summary>
        /// Wildcards for LIKE patterns built with CreateLike: the underscore matches exactly one
        /// character and the percent sign matches any run of characters, including none.
        /// </summary>
        public const string SingleCharWildcard = "_";

        public const string AnyStringWildcard = "%";

        /// <summary>
        /// Built once when the type is initialised, so every read returns the same instance. Null
        /// and Asterisk below instead forward to SqlConstant on every read.
        /// </summary>
        public static SqlConstant EmptyString { get; } = new SqlConstant(string.Empty);

        public static SqlConstant Zero { get; } = new SqlConstant(0);

        public static SqlConstant One { get; } = new SqlConstant(1);

        public static SqlConstant MinusOne { get; } = new SqlConstant(-1);

        public static SqlConstant Null => SqlConstant.Null;

        public static SqlConstant Asterisk => SqlConstant.Star;

        /// <summary>
        /// Zero-length arrays from Array.Empty, used as defaults wherever a list may be null, so
        /// the builders below never pass null on.
        /// </summary>
        public static ISqlExpression[] EmptyExpressions => Array.Empty<ISqlExpression>();

        public static SqlOrderBy[] EmptyOrderBy => Array.Empty<SqlOrderBy>();

        public static ISqlOperand[] EmptyOperands => Array.Empty<ISqlOperand>();

        /// <summary>
        /// Aliases for SqlOperator members. They go between operands in an infix array, as in { a,
        /// OpAdd, b }, which is then handed to Math or AddFilter.
        /// </summary>
        public static ISqlOperand OpEqual => SqlOperator.Equal;

        public static ISqlOperand OpAnd => SqlOperator.And;

        public static ISqlOperand OpOr => SqlOperator.Or;

        public static ISqlOperand OpNot => SqlOperator.Not;

        public static ISqlOperand OpIsNull => SqlOperator.IsNull;

        public static ISqlOperand OpIsNotNull => SqlOperator.IsNotNull;

        public static ISqlOperand OpAdd => SqlOperator.Add;

        public static ISqlOperand OpSubtract => SqlOperator.Subtract;

        public static ISqlOperand OpMultiply => SqlOperator.Multiply;

        public static ISqlOperand OpDivide => SqlOperator.Divide;

        public static ISqlOperand OpModulo => SqlOperator.Modulo;

        public static ISqlOperand OpBitwiseAnd => SqlOperator.BitwiseAnd;

        public static ISqlOperand OpBitwiseOr => SqlOperator.BitwiseOr;

        public static ISqlOperand OpBitwiseXor => SqlOperator.BitwiseXor;

        public static ISqlOperand OpGreaterThan => SqlOperator.Greater;

        public static ISqlOperand OpLessThan => SqlOperator.Less;

        public static ISqlOperand OpGreaterThanOrEqual => SqlOperator.GreaterOrEqual;

        public static ISqlOperand OpLessThanOrEqual => SqlOperator.LessOrEqual;

        public static ISqlOperand OpNotEqual => SqlOperator.NotEqual;

        public static ISqlOperand OpPositive => SqlOperator.Positive;

        public static ISqlOperand OpNegate => SqlOperator.Negative;

        public static ISqlOperand OpBitwiseNot => SqlOperator.BitwiseNot;

        public static ISqlOperand OpBetween => SqlOperator.Between;

        public static ISqlOperand OpLeftBracket => SqlOperator.LeftBracket;

        public static ISqlOperand OpRightBracket => SqlOperator.RightBracket;

        public static ISqlOperand OpLike => SqlOperator.Like;

        public static ISqlOperand OpEscape => SqlOperator.Escape;

        public static ISqlOperand OpConcat => SqlOperator.Concat;

        public static ISqlOperand OpIn => SqlOperator.In;

        /// <summary>
        /// Wraps the operand sequence in one SqlMathExpression. With no arguments it yields an
        /// empty expression, which MakeCopy uses when a select has no Where.
        /// </summary>
        public static SqlMathExpression Math(params ISqlOperand[] arguments)
        {
            return new SqlMathExpression(arguments);
        }

        /// <summary>
        /// The operands in one bracketed expression; the extension form of <see cref="Math(ISqlOperand[])"/>.
        /// </summary>
        public static SqlMathExpression Math(this IEnumerable<ISqlOperand> arguments)
        {
            return new SqlMathExpression(arguments.ToArray());
        }

        /// <summary>
        /// Attaches a condition to Where. The first call creates the Where expression and later
        /// calls join to it through AndAdd, so each call narrows the result further. The select is
        /// changed in place and returned for chaining.
        /// </summary>
        public static SqlSelect AddWhere(this SqlSelect select, ISqlExpression expression)
        {
            if (select == null)
                throw new ArgumentNullException(nameof(select));
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            if (select.Where == null)
                select.Where = new SqlMathExpression(expression);
            else
                select.Where.AndAdd(expression);

            return select;
        }

        /// <summary>
        /// Adds each expression in order through the single-expression overload. A null element
        /// throws there, after the earlier elements have already been added.
        /// </summary>
        public static SqlSelect AddWhere(this SqlSelect select, IEnumerable<ISqlExpression> expressions)
        {
            if (select == null)
                throw new ArgumentNullException(nameof(select));
            if (expressions == null)
                throw new ArgumentNullException(nameof(expressions));

            foreach (ISqlExpression expression in expressions)
            {
                AddWhere(select, expression);
            }

            return select;
        }

        /// <summary>
        /// A null or empty argument list returns the select unchanged instead of throwing, unlike
        /// the enumerable overload.
        /// </summary>
        public static SqlSelect AddWhere(this SqlSelect select, params ISqlExpression[] expressions)
        {
            if (select == null)
                throw new ArgumentNullException(nameof(select));
            if (expressions != null && expressions.Any())
            {
                // The cast binds the call to the enumerable overload. Without it, the array would
                // bind back to this params method and recurse without end.
                return AddWhere(select, (IEnumerable<ISqlExpression>)expressions);
            }

            return select;
        }

        /// <summary>
        /// Like AddWhere, but group selects Having instead of Where as the filter that a condition
        /// is joined to.
        /// </summary>
        public static SqlSelect AddFilter(this SqlSelect select, ISqlExpression expression, bool group = false)
        {
            if (select == null)
                throw new ArgumentNullException(nameof(select));
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            var filter = group ? select.Having : select.Where;

            // When the chosen filter is absent, an expression that is already a SqlMathExpression
            // is used as it stands rather than wrapped in another one.
            if (filter == null)
                select.Where = expression as SqlMathExpression ?? new SqlMathExpression(expression);
            else
                filter.AndAdd(expression);


            return select;
        }

        /// <summary>
        /// Applies each expression through the single-expression overload with the same group flag.
        /// </summary>
        public static SqlSelect AddFilter(this SqlSelect select, IEnumerable<ISqlExpression> expressions, bool group = false)
        {
            if (select == null)
                throw new ArgumentNullException(nameof(select));
            if (expressions == null)
                throw new ArgumentNullException(nameof(expressions));

            foreach (ISqlExpression expression in expressions)
            {
                AddFilter(select, expression, group);
            }

            return select;

        }

        /// <summary>
        /// Takes a raw infix operand sequence, such as the arrays from CreateFilter or CreateLike.
        /// An empty array is a no-op, so a filter for an unbounded interval adds no condition.
        /// </summary>
        public static SqlSelect AddFilter(this SqlSelect select, ISqlOperand[] operands, bool group = false)
        {
            if (select == null)
                throw new ArgumentNullException(nameof(select));
            if (operands == null)
                throw new ArgumentNullException(nameof(operands));
            if (!operands.Any())
                return select;

            var filter = group ? select.Having : select.Where;

            if (filter == null)
                select.Where = new SqlMathExpression(operands);
            else
                filter.AndAdd(operands);

            return select;
        }

        /// <summary>
        /// Core aggregate builder. A null argument gives a call with no parameters, distinct sets
        /// the flag that puts DISTINCT before the first parameter, and any partitionBy expressions
        /// fill PartitionBy to make a windowed form.
        /// </summary>
        public static SqlFunction Aggregate(string name, ISqlExpression argument = null, bool distinct = false, params ISqlExpression[] partitionBy)
        {
            ISqlExpression[] parameters = argument != null ? new[] { argument } : EmptyExpressions;
            SqlFunction function = new SqlFunction(name, parameters) { DistinctBeforeFirstParameter = distinct };
            function.PartitionBy.Add(partitionBy ?? EmptyExpressions);
            return function;
        }

        public static SqlFunction CountAll(params ISqlExpression[] partitionBy)
        {
            // The star is part of the function name and no argument is passed, so the call has
            // zero parameters.
            return Aggregate("COUNT(*)", null, false, partitionBy);
        }

        /// <summary>
        /// Count through StdDev each delegate to Aggregate with a fixed function name. The argument
        /// is the extension receiver, so column.Sum() reads naturally.
        /// </summary>
        public static SqlFunction Count(this ISqlExpression argument, bool distinct = false, params ISqlExpression[] partitionBy)
        {
            return Aggregate("COUNT", argument, distinct, partitionBy);
        }

        public static SqlFunction Sum(this ISqlExpression argument, bool distinct = false, params ISqlExpression[] partitionBy)
        {
            return Aggregate("SUM", argument, distinct, partitionBy);
        }

        public static SqlFunction Average(this ISqlExpression argument, bool distinct = false, params ISqlExpression[] partitionBy)
        {
            return Aggregate("AVG", argument, distinct, partitionBy);
        }

        public static SqlFunction Min(this ISqlExpression argument, bool distinct = false, params ISqlExpression[] partitionBy)
        {
            return Aggregate("MIN", argument, distinct, partitionBy);
        }

        public static SqlFunction Max(this ISqlExpression argument, bool distinct = false, params ISqlExpression[] partitionBy)
        {
            return Aggregate("MAX", argument, distinct, partitionBy);
        }

        public static SqlFunction StdDev(this ISqlExpression argument, bool distinct = false, params ISqlExpression[] partitionBy)
        {
            return Aggregate("STDEV", argument, distinct, partitionBy);
        }

        /// <summary>
        /// Range of values as MAX minus MIN. Both calls get the same argument, distinct flag and
        /// partitions, so with partitions the difference is taken per window. Example: values 3, 9
        /// and 5 give 9 - 3 = 6.
        /// </summary>
        public static SqlMathExpression Spread(ISqlExpression argument, bool distinct = false, params ISqlExpression[] partitionBy)
        {
            SqlFunction max = Max(argument, distinct, partitionBy);
            SqlFunction min = Min(argument, distinct, partitionBy);
            return Math(max, OpSubtract, min);
        }

        /// <summary>
        /// Core builder for ranking and ordered-set functions, and the other overloads feed into
        /// it. A null argument gives an empty parameter list, withinGroup is stored even when null,
        /// and null orderBy or partitionBy lists become empty.
        /// </summary>
        public static SqlFunction RankingWindow(string name, ISqlExpression argument, SqlOrderBy withinGroup, IEnumerable<SqlOrderBy> orderBy, params ISqlExpression[] partitionBy)
        {
            SqlFunction function = argument != null ? new SqlFunction(name, argument) : new SqlFunction(name, Array.Empty<ISqlExpression>());
            function.WithinGroup = withinGroup;
            function.OrderBy.AddRange(orderBy ?? EmptyOrderBy);
            function.PartitionBy.AddRange(partitionBy ?? EmptyExpressions);
            return function;
        }

        /// <summary>
        /// Passes null for withinGroup, for functions that have no ordered-set clause.
        /// </summary>
        public static SqlFunction RankingWindow(string name, ISqlExpression argument, IEnumerable<SqlOrderBy> orderBy, params ISqlExpression[] partitionBy)
        {
            return RankingWindow(name, argument, null, orderBy, partitionBy);
        }

        /// <summary>
        /// Argument-free form, used by ROW_NUMBER, RANK, DENSE_RANK and NTILE below.
        /// </summary>
        public static SqlFunction RankingWindow(string name, IEnumerable<SqlOrderBy> orderBy, params ISqlExpression[] partitionBy)
        {
            return RankingWindow(name, null, orderBy, partitionBy);
        }

        /// <summary>
        /// Each ranking helper below rejects a null ordering before delegating. The single-item
        /// overloads wrap the ordering in a one-element array.
        /// </summary>
        public static SqlFunction RowNumber(SqlOrderBy orderBy, params ISqlExpression[] partitionBy)
        {
            if (orderBy == null)
                throw new ArgumentNullException(nameof(orderBy));

            return RankingWindow("ROW_NUMBER", new[] { orderBy }, partitionBy);
        }

        public static SqlFunction RowNumber(this IEnumerable<SqlOrderBy> orderBy, params ISqlExpression[] partitionBy)
        {
            if (orderBy == null)
                throw new ArgumentNullException(nameof(orderBy));

            return RankingWindow("ROW_NUMBER", orderBy, partitionBy);
        }

        public static SqlFunction Rank(this SqlOrderBy orderBy, params ISqlExpression[] partitionBy)
        {
            if (orderBy == null)
                throw new ArgumentNullException(nameof(orderBy));

            return RankingWindow("RANK", new[] { orderBy }, partitionBy);
        }

        public static SqlFunction Rank(IEnumerable<SqlOrderBy> orderBy, params ISqlExpression[] partitionBy)
        {
            if (orderBy == null)
                throw new ArgumentNullException(nameof(orderBy));

            return RankingWindow("RANK", orderBy, partitionBy);
        }

        public static SqlFunction DenseRank(SqlOrderBy orderBy, params ISqlExpression[] partitionBy)
        {
            if (orderBy == null)
                throw new ArgumentNullException(nameof(orderBy));

            return RankingWindow("DENSE_RANK", new[] { orderBy }, partitionBy);
        }

        public static SqlFunction DenseRank(IEnumerable<SqlOrderBy> orderBy, params ISqlExpression[] partitionBy)
        {
            if (orderBy == null)
                throw new ArgumentNullException(nameof(orderBy));

            return RankingWindow("DENSE_RANK", orderBy, partitionBy);
        }

        public static SqlFunction NTile(SqlOrderBy orderBy, params ISqlExpression[] partitionBy)
        {
            if (orderBy == null)
                throw new ArgumentNullException(nameof(orderBy));

            return RankingWindow("NTILE", new[] { orderBy }, partitionBy);
        }

        public static SqlFunction NTile(IEnumerable<SqlOrderBy> orderBy, params ISqlExpression[] partitionBy)
        {
            if (orderBy == null)
                throw new ArgumentNullException(nameof(orderBy));

            return RankingWindow("NTILE", orderBy, partitionBy);
        }

        /// <summary>
        /// The percentile expression becomes the only parameter, and withinGroup supplies the
        /// ordering stored as WithinGroup. orderBy is optional, and null becomes an empty list.
        /// </summary>
        public static SqlFunction PercentileDisc(this ISqlExpression percentile, SqlOrderBy withinGroup, IEnumerable<SqlOrderBy> orderBy = null, params ISqlExpression[] partitionBy)
        {
            if (withinGroup == null)
                throw new ArgumentNullException(nameof(withinGroup));

            return RankingWindow("PERCENTILE_DISC", percentile, withinGroup, orderBy, partitionBy);
        }

        /// <summary>
        /// Median passes the value itself as the parameter, with no WithinGroup, and requires a
        /// non-null value.
        /// </summary>
        public static SqlFunction Median(this ISqlExpression value, IEnumerable<SqlOrderBy> orderBy = null, params ISqlExpression[] partitionBy)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            return RankingWindow("MEDIAN", value, orderBy, partitionBy);
        }

        /// <summary>
        /// Recognises only a literal SqlConstant marked null. Any other expression gives false,
        /// even one that evaluates to NULL at run time.
        /// </summary>
        public static bool IsNullValue(ISqlExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            return (expression as SqlConstant)?.IsNull == true;
        }

        /// <summary>
        /// Forwards to the enumerable overload, which performs the null check.
        /// </summary>
        public static ISqlExpression Coalesce(params ISqlExpression[] items)
        {
            return Coalesce(items.AsEnumerable());
        }

        /// <summary>
        /// Chooses the smallest form for the count. None gives a NULL literal, one gives that item
        /// alone, two use ISNULL, and three or more use COALESCE. Example: (a, b) gives ISNULL(a,
        /// b) and (a, b, c) gives COALESCE(a, b, c).
        /// </summary>
        public static ISqlExpression Coalesce(this IEnumerable<ISqlExpression> items)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            // Materialised once, so the count and the items come from a single enumeration.
            ISqlExpression[] expressions = items.ToArray();
            switch (expressions.Length)
            {
                case 0:
                    // Returns ShadowCopy results rather than the shared Null instance or the
                    // caller's own node.
                    return Null.ShadowCopy();
                case 1:
                    return expressions[0].ShadowCopy();
                case 2:
                    return IsNull(expressions[0], expressions[1]);
                default:
                    return new SqlFunction("COALESCE", expressions);
            }
        }

        /// <summary>
        /// Two-argument null replacement with both sides required. Coalesce uses it for its
        /// two-item case.
        /// </summary>
        public static ISqlExpression IsNull(this ISqlExpression check, ISqlExpression replacement)
        {
            if (check == null)
                throw new ArgumentNullException(nameof(check));

            if (replacement == null)
                throw new ArgumentNullException(nameof(replacement));

            return new SqlFunction("ISNULL", check, replacement);
        }

        /// <summary>
        /// NULLIF call with both sides required.
        /// </summary>
        public static ISqlExpression NullIf(this ISqlExpression expression, ISqlExpression comparison)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            if (comparison == null)
                throw new ArgumentNullException(nameof(comparison));

            return new SqlFunction("NULLIF", expression, comparison);
        }

        public static SqlFunction CreateGuid()
        {
            return new SqlFunction("GETGUID", Array.Empty<ISqlExpression>());
        }

        /// <summary>
        /// TO_CHAR here and TO_DATE, TO_INT and TO_FLOAT below each wrap one non-null expression,
        /// and ToType dispatches to them.
        /// </summary>
        public static SqlFunction ToString(ISqlExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            return new SqlFunction("TO_CHAR", expression);
        }

        public static SqlFunction ToDateTime(ISqlExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            return new SqlFunction("TO_DATE", expression);
        }

        public static SqlFunction ToInt(this ISqlExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            return new SqlFunction("TO_INT", expression);
        }

        public static SqlFunction ToFloat(this ISqlExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            return new SqlFunction("TO_FLOAT", expression);
        }

        /// <summary>
        /// Maps a type kind to its conversion. Bool is returned untouched with no call, and Guid
        /// and Binary both become strings through TO_CHAR. LastIndex or any undefined value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static ISqlExpression ToType(this ISqlExpression expression, ETypeKind type)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            switch (type)
            {
                case ETypeKind.String:
                    return ToString(expression);
                case ETypeKind.Int:
                    return ToInt(expression);
                case ETypeKind.Float:
                    return ToFloat(expression);
                case ETypeKind.Bool:
                    return expression;
                case ETypeKind.DateTime:
                    return ToDateTime(expression);
                case ETypeKind.Guid:
                    return ToString(expression);
                case ETypeKind.Binary:
                    return ToString(expression);
                case ETypeKind.LastIndex:
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, string.Empty);
            }
        }

        /// <summary>
        /// LOWER here and UPPER below each wrap one required expression.
        /// </summary>
        public static SqlFunction ToLower(this ISqlExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            return new SqlFunction("LOWER", expression);
        }

        public static SqlFunction ToUpper(ISqlExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            return new SqlFunction("UPPER", expression);
        }

        /// <summary>
        /// Two-argument CONCAT with both sides required.
        /// </summary>
        public static ISqlExpression Concat(this ISqlExpression string1, ISqlExpression string2)
        {
            if (string1 == null)
                throw new ArgumentNullException(nameof(string1));

            if (string2 == null)
                throw new ArgumentNullException(nameof(string2));

            return new SqlFunction("CONCAT", string1, string2);
        }

        /// <summary>
        /// Left fold over the arguments: the first item seeds the result and each later item wraps
        /// it, so (a, b, c) becomes CONCAT(CONCAT(a, b), c). A single argument comes back as itself
        /// with no call, and an empty list yields null.
        /// </summary>
        public static ISqlExpression Concat(params ISqlExpression[] args)
        {
            return args.Aggregate<ISqlExpression, ISqlExpression>(null, (seed, item) => seed == null ? item : Concat(seed, item));
        }

        /// <summary>
        /// REPLACE call. The source, the value to find and its replacement are all required.
        /// </summary>
        public static ISqlExpression Replace(this ISqlExpression source, ISqlExpression oldValue, ISqlExpression newValue)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (oldValue == null)
                throw new ArgumentNullException(nameof(oldValue));

            if (newValue == null)
                throw new ArgumentNullException(nameof(newValue));

            return new SqlFunction("REPLACE", source, oldValue, newValue);
        }

        public static SqlFunction Abs(ISqlExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            return new SqlFunction("ABS", expression);
        }

        /// <summary>
        /// The precision is an expression too, so it can be a column as well as a SqlConstant.
        /// </summary>
        public static SqlFunction Round(ISqlExpression expression, ISqlExpression precision)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            if (precision == null)
                throw new ArgumentNullException(nameof(precision));


            return new SqlFunction("ROUND", expression, precision);
        }

        /// <summary>
        /// Function names that truncate a date to the start of its calendar period. Week1 is absent
        /// because IntervalStart picks the week function from WeekIntervalFunctions by the first
        /// day of the week.
        /// </summary>
        private static readonly ReadOnlyDictionary<ETimeInterval, string> IntervalFunctions = new Dictionary<ETimeInterval, string>
        {
            [ETimeInterval.Year1] = "YEAR_START",
            [ETimeInterval.Quarter1] = "QUARTER_START",
            [ETimeInterval.Month1] = "MONTH_START",
            [ETimeInterval.Day1] = "DAY_START",
            [ETimeInterval.Hour1] = "HOUR_START",
            [ETimeInterval.Minute1] = "MINUTE_START",
            [ETimeInterval.Second1] = "SECOND_START",
        }.AsReadOnly();

        /// <summary>
        /// One function name per starting weekday. IntervalStart indexes this table with
        /// firstDayOfWeek for Week1.
        /// </summary>
        private static readonly ReadOnlyDictionary<DayOfWeek, string> WeekIntervalFunctions = new Dictionary<DayOfWeek, string>
        {
            [DayOfWeek.Monday] = "WEEK_START_MONDAY",
            [DayOfWeek.Tuesday] = "WEEK_START_TUESDAY",
            [DayOfWeek.Wednesday] = "WEEK_START_WEDNESDAY",
            [DayOfWeek.Thursday] = "WEEK_START_THURSDAY",
            [DayOfWeek.Friday] = "WEEK_START_FRIDAY",
            [DayOfWeek.Saturday] = "WEEK_START_SATURDAY",
            [DayOfWeek.Sunday] = "WEEK_START_SUNDAY",
        }.AsReadOnly();

        /// <summary>
        /// Financial-year variants exist only for years and quarters. Other intervals fall back to
        /// the calendar functions even when a financial year start is given.
        /// </summary>
        private static readonly ReadOnlyDictionary<ETimeInterval, string> IntervalFinancialFunctions = new Dictionary<ETimeInterval, string>
        {
            [ETimeInterval.Year1] = "FINANCIAL_YEAR_START",
            [ETimeInterval.Quarter1] = "FINANCIAL_QUARTER_START",
        }.AsReadOnly();

        /// <summary>
        /// Unpacks CalendarOptions into the first weekday and the financial year start that the
        /// overload below takes.
        /// </summary>
        public static ISqlExpression IntervalStart(this ISqlExpression expression, ETimeInterval interval, CalendarOptions calendar = default)
        {
            return IntervalStart(expression, interval, calendar.FirstDayOfWeek, calendar.YearStart);
        }

        /// <summary>
        /// Builds a call that truncates expression to the start of its interval. For Year1 or
        /// Quarter1 with a financial year that starts in any month but January, the financial
        /// function is used with the zero-based start month as a second argument. Otherwise the
        /// calendar function is used, and Week1 picks its function by firstDayOfWeek.
        /// </summary>
        public static ISqlExpression IntervalStart(this ISqlExpression expression, ETimeInterval interval, DayOfWeek firstDayOfWeek, DateTime? financialYearStart = null)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            var arguments = new List<ISqlExpression> { expression };

            // A missing start counts as January, which turns the financial branch off.
            int yearStart = financialYearStart?.Month ?? 1; // ignore difference in day
            if (yearStart != 1 && IntervalFinancialFunctions.TryGetValue(interval, out string functionName))
            {
                // Zero-based month: a year starting in April (month 4) passes 3, giving
                // FINANCIAL_YEAR_START(expression, 3).
                arguments.Add(new SqlConstant(yearStart - 1));
            }
            else if (!IntervalFunctions.TryGetValue(interval, out functionName))
            {
                // Reached only when the interval has no calendar function. Week1 is the one case
                // handled here, and anything else throws.
                switch (interval)
                {
                    case ETimeInterval.Week1:
                        // Indexer lookup, so a DayOfWeek value outside the seven defined days
                        // throws KeyNotFoundException.
                        functionName = WeekIntervalFunctions[firstDayOfWeek];
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(interval), interval, string.Empty);
                }
            }

            return new SqlFunction(functionName, arguments.ToArray());
        }

        /// <summary>
        /// Adds count whole intervals. DateAddOptions converts the interval into seconds, days or
        /// months and gives a multiplier that scales count. Example: Hour1 with count 2 gives
        /// ADD_SECONDS(expression, 7200).
        /// </summary>
        public static ISqlExpression DateAdd(this ISqlExpression expression, ETimeInterval interval, int count = 1)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            Tuple<string, int> options = DateAddOptions(interval);
            // The scaling happens in C#, so the database receives one literal. Example: Week1 with
            // count 3 sends ADD_DAYS with 21.
            return new SqlFunction(options.Item1, expression, new SqlConstant(count * options.Item2));
        }

        /// <summary>
        /// Returns the database function and the unit multiplier for an interval. The goto chain
        /// multiplies in each factor on its way to the base unit: Hour1 multiplies by 60, jumps to
        /// Minute1 to multiply by 60 again, and lands on ADD_SECONDS with 3600. Year1 gives
        /// ADD_MONTHS with 12, Quarter1 gives ADD_MONTHS with 3, and Week1 gives ADD_DAYS with 7.
        /// Any other interval throws NotSupportedException.
        /// </summary>
        internal static Tuple<string, int> DateAddOptions(ETimeInterval interval)
        {
            string functionName;
            int multiplier = 1;
            switch (interval)
            {
                case ETimeInterval.Minute1:
                    multiplier *= 60;
                    // Jumps with goto because C# does not allow implicit fall-through between case
                    // sections.
                    goto case ETimeInterval.Second1;
                case ETimeInterval.Hour1:
                    multiplier *= 60;
                    goto case ETimeInterval.Minute1;
                case ETimeInterval.Second1:
                    functionName = "ADD_SECONDS";
                    break;
                case ETimeInterval.Week1:
                    multiplier *= 7;
                    goto case ETimeInterval.Day1;
                case ETimeInterval.Day1:
                    functionName = "ADD_DAYS";
                    break;
                case ETimeInterval.Year1:
                    multiplier *= 12;
                    goto case ETimeInterval.Month1;
                case ETimeInterval.Quarter1:
                    multiplier *= 3;
                    goto case ETimeInterval.Month1;
                case ETimeInterval.Month1:
                    functionName = "ADD_MONTHS";
                    break;
                default:
                    throw new NotSupportedException($"Interval = {interval}");
            }

            return Tuple.Create(functionName, multiplier);
        }

        /// <summary>
        /// Shifts by a duration's interval type and count. The expression's null check happens in
        /// the overload it calls.
        /// </summary>
        public static ISqlExpression DateAdd(this ISqlExpression expression, DateTimeDuration shift)
        {
            if (shift == null)
                throw new ArgumentNullException(nameof(shift));

            return DateAdd(expression, shift.IntervalType, shift.IntervalCount);
        }

        /// <summary>
        /// Count given as an SQL expression. With multiplier 1 it is passed as is, and otherwise it
        /// is multiplied inside SQL, so Quarter1 gives ADD_MONTHS with count * 3.
        /// </summary>
        public static ISqlExpression DateAdd(this ISqlExpression expression, ETimeInterval interval, ISqlExpression count)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            if (count == null)
                throw new ArgumentNullException(nameof(count));

            Tuple<string, int> options = DateAddOptions(interval);
            ISqlExpression literal = options.Item2 <= 1 ? count : Math(count, OpMultiply, new SqlConstant(options.Item2));

            return new SqlFunction(options.Item1, expression, literal);
        }

        /// <summary>
        /// Length in seconds of each fixed-size interval. DateDiff supports only these, so Month1,
        /// Quarter1 and Year1 make it throw.
        /// </summary>
        private static readonly ReadOnlyDictionary<ETimeInterval, int> Seconds = new Dictionary<ETimeInterval, int>
        {
            [ETimeInterval.Second1] = 1,
            [ETimeInterval.Minute1] = 60,
            [ETimeInterval.Hour1] = 3600,
            [ETimeInterval.Day1] = 86400,
            [ETimeInterval.Week1] = 604800,
        }.AsReadOnly();

        /// <summary>
        /// Always takes the difference in seconds, then divides by the interval length. Example:
        /// Day1 gives DATEDIFF_IN_SECONDS(left, right) / 86400, while Second1 skips the division.
        /// </summary>
        public static ISqlExpression DateDiff(ETimeInterval interval, ISqlExpression left, ISqlExpression right)
        {
            if (!Seconds.TryGetValue(interval, out int seconds))
                throw new NotSupportedException($"Interval = {interval}");

            var diff = new SqlFunction("DATEDIFF_IN_SECONDS", left, right);

            return seconds == 1 ? diff : Math(diff, OpDivide, new SqlConstant(seconds));
        }

        /// <summary>
        /// Week1 maps to the WEEKDAY function through DatePartFunctions.
        /// </summary>
        public static ISqlExpression Weekday(ISqlExpression expression)
        {
            return DatePart(expression, ETimeInterval.Week1);
        }

        public static ISqlExpression GetHour(ISqlExpression expression)
        {
            return DatePart(expression, ETimeInterval.Hour1);
        }

        /// <summary>
        /// Only the hour and the weekday can be extracted. DatePart throws NotSupportedException
        /// for any other interval.
        /// </summary>
        private static readonly ReadOnlyDictionary<ETimeInterval, string> DatePartFunctions = new Dictionary<ETimeInterval, string>
        {
            [ETimeInterval.Hour1] = "GET_HOUR",
            [ETimeInterval.Week1] = "WEEKDAY",
        }.AsReadOnly();

        public static ISqlExpression DatePart(ISqlExpression expression, ETimeInterval part)
        {
            if (!DatePartFunctions.TryGetValue(part, out string functionName))
                throw new NotSupportedException($"Part = {part}");

            return new SqlFunction(functionName, expression);
        }

        public static SqlFunction CurrentDateTime()
        {
            return new SqlFunction("CURRENT_DATETIME", Array.Empty<ISqlExpression>());
        }

        /// <summary>
        /// Looks for a SqlColumn with this name among the select's columns and skips entries of
        /// other types. Names are compared ordinally unless a comparer is given. With no match, it
        /// returns a column from NewColumn.
        /// </summary>
        public static SqlColumn Column(this SqlSelect select, string name, IEqualityComparer<string> comparer = null)
        {
            if (select == null)
                throw new ArgumentNullException(nameof(select));

            IEqualityComparer<string> stringComparer = comparer ?? StringComparer.Ordinal;
            return select.Columns.OfType<SqlColumn>().FirstOrDefault(item => stringComparer.Equals(item.Name, name)) ?? NewColumn(select, name);
        }

        /// <summary>
        /// Builds a column on the select's From source with DbType.Object as its type.
        /// </summary>
        public static SqlColumn NewColumn(this SqlSelect select, string name)
        {
            if (select == null)
                throw new ArgumentNullException(nameof(select));

            return new SqlColumn(select.From, name, DbType.Object,true);
        }

        /// <summary>
        /// True only for the four character DbType values: fixed and variable length, ANSI and
        /// Unicode.
        /// </summary>
        public static bool IsString(this DbType type)
        {
            switch (type)
            {
                case DbType.AnsiString:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Validates at once and then hands off to the iterator, because a null check inside an
        /// iterator method runs only when enumeration starts.
        /// </summary>
        public static IEnumerable<ISqlExpression> DuplicateExpressions<T>(this IEnumerable<T> source) where T : ISqlExpression
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return DuplicateExpressionsIterator(source);
        }

        /// <summary>
        /// Yields the first item itself and ShadowCopy results for the rest. The sequence is lazy,
        /// so copies are made again on each enumeration.
        /// </summary>
        private static IEnumerable<ISqlExpression> DuplicateExpressionsIterator<T>(this IEnumerable<T> source) where T : ISqlExpression
        {
            bool isFirst = true;
            foreach (var item in source)
            {
                yield return isFirst ? item : item.ShadowCopy();
                isFirst = false;
            }
        }

        /// <summary>
        /// Wraps the interval's operand array in one SqlMathExpression, so an infinite interval
        /// gives an empty expression.
        /// </summary>
        public static ISqlExpression GetIntervalFilter(this DateTimeInterval interval, ISqlExpression time)
        {
            return Math(CreateFilter(interval, time));
        }

        /// <summary>
        /// Turns an interval into comparison operands on time. A fully infinite interval returns
        /// the shared empty array, and an infinite side becomes null so that it is left out of the
        /// condition.
        /// </summary>
        public static ISqlOperand[] CreateFilter(this DateTimeInterval interval, ISqlExpression time, bool includeEnd = false)
        {
            if (interval == null)
                throw new ArgumentNullException(nameof(interval));

            if (interval.IsInfinity())
            {
                return EmptyOperands;
            }

            // Example: From = InfinityFrom with a finite To gives only time < To, or time <= To
            // with includeEnd.
            var from = interval.From == DateTimeInterval.InfinityFrom ? null : new SqlConstant(interval.From);
            var to = interval.To == DateTimeInterval.InfinityTo ? null : new SqlConstant(interval.To);
            return GetIntervalFilter(time, from, to, includeEnd);
        }

        /// <summary>
        /// Converts the range to an interval and follows the same rules; includeEnd makes the upper
        /// bound inclusive.
        /// </summary>
        public static ISqlOperand[] GetIntervalFilter(this ISqlExpression time, DateTimeRange range, bool includeEnd = false)
        {
            return CreateFilter(range.ToInterval(), time, includeEnd);
        }

        /// <summary>
        /// A null start or end stands for an open side. It maps to the infinity markers here, and
        /// CreateFilter turns those back into null.
        /// </summary>
        public static ISqlOperand[] GetIntervalFilter(this ISqlExpression time, DateTime? start, DateTime? end, bool includeEnd = false)
        {
            return CreateFilter(new DateTimeInterval(start ?? DateTimeInterval.InfinityFrom, end ?? DateTimeInterval.InfinityTo), time, includeEnd);
        }

        /// <summary>
        /// Core filter builder. With includeEnd and both bounds it uses BETWEEN, which includes
        /// both ends. Otherwise a code of 2 for a start plus 1 for an end selects the form; the
        /// lower bound is always &gt;=, and the upper bound is &lt;, or &lt;= with includeEnd.
        /// </summary>
        public static ISqlOperand[] GetIntervalFilter(this ISqlExpression time, ISqlExpression start, ISqlExpression end, bool includeEnd = false)
        {
            if (time == null)
                throw new ArgumentNullException(nameof(time));

            if (includeEnd && start != null && end != null)
                return SqlOperator.GetBetween(time, start, end);

            ISqlOperand comparison = includeEnd ? OpLessThanOrEqual : OpLessThan;
            // Example: a start alone gives code 2, time >= start. Both bounds without includeEnd
            // give 3, time >= start AND time < end. Neither bound gives 0 and an empty array.
            switch ((start != null ? 2 : 0) + (end != null ? 1 : 0))
            {
                case 0:
                    return EmptyOperands;
                case 1:
                    return new ISqlOperand[] { time, comparison, end };
                case 2:
                    return new ISqlOperand[] { time, OpGreaterThanOrEqual, start };
                case 3:
                    return new ISqlOperand[] { time, OpGreaterThanOrEqual, start, OpAnd, time, comparison, end };
                default:
                    throw new InvalidOperationException($"Unexpected code: {(start != null ? 2 : 0) + (end != null ? 1 : 0)}");
            }
        }

        /// <summary>
        /// Builds LIKE operands with the pattern as a string constant. The escape character '\0'
        /// means no ESCAPE clause, and any other becomes a one-character constant. negative asks
        /// GetLike for the negated form.
        /// </summary>
        public static ISqlOperand[] CreateLike(this ISqlExpression expression, string pattern, char escape = '\0', bool negative = false)
        {
            SqlConstant patternConstant = new SqlConstant(pattern);
            SqlConstant escapeConstant = escape != 0 ? new SqlConstant(escape.ToString()) : null;
            return SqlOperator.GetLike(expression, patternConstant, escapeConstant, negative);
        }

        /// <summary>
        /// Builds a point from x and y expressions, both required.
        /// </summary>
        public static ISqlExpression STPoint(ISqlExpression x, ISqlExpression y)
        {
            if (x == null)
                throw new ArgumentNullException(nameof(x));

            if (y == null)
                throw new ArgumentNullException(nameof(y));

            return new SqlFunction("Geometry_Point", x, y);
        }

        /// <summary>
        /// Null and empty text both throw ArgumentNullException. Otherwise the text becomes a
        /// constant for the expression overload.
        /// </summary>
        public static ISqlExpression STFromText(string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException(nameof(value));

            return STFromText(new SqlConstant(value));
        }

        public static ISqlExpression STFromText(ISqlExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            return new SqlFunction("Geometry_FromText", expression);
        }

        /// <summary>
        /// Converts a binary value into a geometry, and STAsBinary below converts the other way.
        /// </summary>
        public static ISqlExpression SpatialFromBinary(ISqlExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            return new SqlFunction("Geometry_FromBinary", expression);
        }

        public static ISqlExpression STAsBinary(this ISqlExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            return new SqlFunction("Geometry_AsBinary", expression);
        }

        /// <summary>
        /// Builds a new SqlSelect from the source's table, columns, grouping, joins, filter items
        /// and ordering, then sets alias, DISTINCT and paging from the source. A missing Where is
        /// replaced by the items of an empty Math() expression.
        /// </summary>
        public static SqlSelect MakeCopy(this SqlSelect source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return new SqlSelect(source.Source, source.Columns, source.GroupBy, source.JoinedTables, (source.Where ?? Math()).Items, source.Having.Items, source.OrderItems)
            {
                UseAlias = source.UseAlias,
                Distinct = source.Distinct,
                TopRecordsCount = source.TopRecordsCount,
                StartFromRecord = source.StartFromRecord,
            };
        }

        /// <summary>
        /// A CASE with one WHEN/THEN pair and an ELSE value. The else expression goes first in the
        /// SqlCase constructor.
        /// </summary>
        public static SqlCase IfThenElse(ISqlExpression when, ISqlExpression then, ISqlExpression @else)
        {
            return new SqlCase(@else, new KeyValuePair<ISqlExpression, ISqlExpression>(when, then));
        }

        /// <summary>
        /// Unwraps the typed wrapper. A null wrapper passes a null column on, and the SqlColumn
        /// overload throws for it.
        /// </summary>
        public static string TruncateText(this ITypedExpression<SqlColumn> column, string text)
        {
            return TruncateText(column?.Expression, text);
        }

        /// <summary>
        /// Fits text to the column length. Empty text or a length of 0 gives an empty string, and a
        /// negative length means no limit, so the text comes back whole. Otherwise the text goes to
        /// Left with the length, for example Left("abcdef", 3) for a length of 3.
        /// </summary>
        public static string TruncateText(this SqlColumn column, string text)
        {
            if (column == null)
                throw new ArgumentNullException(nameof(column));

            if (string.IsNullOrEmpty(text) || column.Length == 0)
                return string.Empty;

            if (column.Length < 0)
                return text;

            return text.Left(column.Length);
        }

        /// <summary>
        /// Unwraps the typed wrapper, the same way as TruncateText.
        /// </summary>
        public static SqlConstant Truncate(this ITypedExpression<SqlColumn> column, string text)
        {
            return Truncate(column?.Expression, text);
        }

        /// <summary>
        /// Returns the fitted text as a constant. When nothing is left, a nullable column gets the
        /// shared Null and a non-nullable one the shared EmptyString, so a column of length 0 never
        /// receives text.
        /// </summary>
        public static SqlConstant Truncate(this SqlColumn column, string text)
        {
            if (column == null)
                throw new ArgumentNullException(nameof(column));

            string value = column.TruncateText(text);
            if (string.IsNullOrEmpty(value))
                return column.IsNullable ? Null : EmptyString;

            return new SqlConstant(value);
        }

        /// <summary>
        /// Null and empty strings both map to DBNull.Value; any other string is returned as object.
        /// </summary>
        public static object OrDbNull(this string value) => string.IsNullOrEmpty(value) ? DBNull.Value : (object)value;
    }
}
