/*
 * Turns FilterValue trees into SQL operand sequences, checks them in memory against a single
 * value, and simplifies lists of filters before they become SQL. And and Or build flattened
 * compound filters. Reduce runs three lazy stages over filters grouped by type, treating the whole
 * list as conditions that must all hold. BuildOperands groups keyed filters, converts their values
 * to each column's type kind, reduces them and renders each one with ToSqlOperands, joining
 * everything with AND. ToSqlOperands and IsSatisfy both let a null or empty-string value match a
 * null test, and the LIKE helpers escape user text for each database's wildcard syntax.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
	public static class FilterValueExtensions
	{
		/// <summary>
		/// Single-character and any-length LIKE wildcards; both are always escaped in user text
		/// before it becomes a pattern.
		/// </summary>
		private const char LikeOne = '_';
		private const char LikeNoneOrMany = '%';
		/// <summary>
		/// Prefix put before each escaped character. It is also passed to CreateLike as the escape
		/// character, but only when the final pattern contains it.
		/// </summary>
		private const char LikeEscape = '\\';
		/// <summary>
		/// On MS SQL Server '[' opens a character class in LIKE, so it is escaped as well as the
		/// two wildcards.
		/// </summary>
		private const char MsSqlLikeOpenBrace = '[';

		/// <summary>
		/// Only And or Or is accepted. An operand that already has the same type is spliced in by
		/// its values, so nesting stays flat. For example, And(a, b).And(c) gives And(a, b, c), not
		/// And(And(a, b), c).
		/// </summary>
		private static FilterValue Merge(EFilterType type, FilterValue left, FilterValue right)
		{
			if (type != EFilterType.And && type != EFilterType.Or)
			{
				var message = string.Format("Only {0}.{1} and {2}.{3} supported.", nameof(EFilterType), nameof(EFilterType.And), nameof(EFilterType), nameof(EFilterType.Or));
				throw new ArgumentOutOfRangeException(nameof(type), type, message);
			}
			if (left == null)
				throw new ArgumentNullException(nameof(left));
			if (right == null)
				throw new ArgumentNullException(nameof(right));

			object[] items;
			if (left.FilterType == type)
			{
				if (right.FilterType == type)
				{
					items = new object[left.Values.Count + right.Values.Count];
					left.Values.CopyTo(items, 0);
					right.Values.CopyTo(items, left.Values.Count);
				}
				else
				{
					items = new object[left.Values.Count + 1];
					left.Values.CopyTo(items, 0);
					items[left.Values.Count] = right;
				}
			}
			else
			{
				if (right.FilterType == type)
				{
					items = new object[right.Values.Count + 1];
					items[0] = left;
					right.Values.CopyTo(items, 1);
				}
				else
				{
					items = new FilterValue[] { left, right };
				}
			}

			// Duplicates are removed with the items' default equality. If only one item is left,
			// left itself is returned instead of a one-item compound. For example, x.And(x) where
			// x is an Equal filter returns x.
			var distinctItems = items.Distinct().ToList();
			return distinctItems.Count == 1 ? left : new FilterValue(type, distinctItems);
		}

		public static FilterValue And(this FilterValue left, FilterValue right)
		{
			return Merge(EFilterType.And, left, right);
		}

		public static FilterValue Or(this FilterValue left, FilterValue right)
		{
			return Merge(EFilterType.Or, left, right);
		}

		[SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
		public static IEnumerable<FilterValue> ExpandAnd(this FilterValue value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			switch (value.FilterType)
			{
				case EFilterType.And:
					return value.Values.Cast<FilterValue>().SelectMany(item => ExpandAnd(item), (item, filter) => filter);
				case EFilterType.Or:
					throw new InvalidOperationException($"Unsupported type of the filter: {value}");
				default:
					return Sequence.Single(value);
			}
		}

		/// <summary>
		/// Binds the filter to the column's own type kind and folds the operand array into one
		/// expression through Math.
		/// </summary>
		public static ISqlExpression ToSqlExpression<T>(this FilterValue filter, ITypedExpression<T> expression, EDatabaseType databaseType = EDatabaseType.x2GIS, IFormatProvider format = null)
			where T : ISqlExpression
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			return ToSqlExpression(filter, expression.Expression, expression.Type.Kind, databaseType, format);
		}

		public static ISqlExpression ToSqlExpression(this FilterValue filter, ISqlExpression expression, ETypeKind? typeKind, EDatabaseType databaseType = EDatabaseType.x2GIS, IFormatProvider format = null)
		{
			return ToSqlOperands(filter, expression, typeKind, databaseType, format).Math();
		}

		public static ISqlOperand[] ToSqlOperands<T>(this FilterValue filter, ITypedExpression<T> expression, EDatabaseType databaseType = EDatabaseType.x2GIS, IFormatProvider format = null)
			where T : ISqlExpression
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			return ToSqlOperands(filter, expression.Expression, expression.Type.Kind, databaseType, format);
		}

		/// <summary>
		/// Builds the operand sequence for one filter against the column expression. Every value is
		/// converted up front: a nested filter is rendered recursively against the same expression,
		/// an ISqlExpression is used as is, and a plain value becomes a typed constant. typeKind
		/// null means the column type is unknown, so each value's kind is taken from its runtime
		/// type.
		/// </summary>
		public static ISqlOperand[] ToSqlOperands(this FilterValue filter, ISqlExpression expression, ETypeKind? typeKind, EDatabaseType databaseType = EDatabaseType.x2GIS, IFormatProvider format = null)
		{
			if (filter == null)
				throw new ArgumentNullException(nameof(filter));
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			var values = filter.Values.Select(value => toSqlExpression(value)).ToList().AsReadOnly();

			// A column of kind None is treated as a string. isAnsiComparable holds only for a
			// known non-string kind, where an empty string can't be a stored value.
			var isStringType = typeKind == ETypeKind.String || typeKind == ETypeKind.None;
			var isEmptyStringIsNull = databaseType == EDatabaseType.PostgreSQL || databaseType == EDatabaseType.x2GIS;
			// Bounds-checked accessor over the converted values. An index past the end throws with
			// the filter text, for example Between given one value.
			var operand = Lambda.Memoize<int, ISqlExpression>(operandAt, null, filter.Values.Count);
			var isAnsiComparable = typeKind.HasValue && !isStringType;

			ISqlExpression toSqlExpression(object value)
			{
				switch (value)
				{
					case FilterValue valueFilter:
						return ToSqlExpression(valueFilter, expression, typeKind, databaseType, format);

					case ISqlExpression valueExpression:
						return valueExpression;

					default:
						var valueKind = typeKind ?? GetTypeKind(value);
						if (!valueKind.HasValue)
							return new SqlConstant(value);

						return MakeSimpleExpression(valueKind.Value, value, format);
				}
			}

			ISqlExpression operandAt(int index)
			{
				if (index < 0 || index >= filter.Values.Count)
					throw new ArgumentOutOfRangeException(nameof(index), index, $"Count of values is {filter.Values.Count}, Filter is \"{filter}\".");

				return values[index];
			}

			bool isEmpty(int index)
			{
				return IsValueEmpty(filter.Values[index]);
			}

			ISqlOperand[] isNull(bool positive)
			{
				return new ISqlOperand[] { expression, positive ? SqlExtensions.OpIsNull : SqlExtensions.OpIsNotNull };
			}

			ISqlOperand[] simpleExpression(bool positive, bool ignoreCase)
			{
				// For a case-insensitive match a non-string column is converted to text before
				// ToLower, so both sides are compared as lowered strings.
				var session = ignoreCase ? (isStringType ? expression.ToLower() : SqlExtensions.ToString(expression).ToLower()) : expression;
				// Only the first value is used. An empty first value means "no value": on
				// PostgreSQL, x2GIS or a non-string column it becomes a plain IS NULL / IS NOT
				// NULL test. Otherwise the positive form is (col = '' OR col IS NULL) and the
				// negative form is col <> '' AND col IS NOT NULL.
				if (isEmpty(0))
				{
					if (isEmptyStringIsNull || !isStringType)
						return isNull(positive);

					return positive
						? new[] { SqlExtensions.OpLeftBracket, session, SqlExtensions.OpEqual, SqlExtensions.EmptyString, SqlExtensions.OpOr, session, SqlExtensions.OpIsNull, SqlExtensions.OpRightBracket }
						: new[] { session, SqlExtensions.OpNotEqual, SqlExtensions.EmptyString, SqlExtensions.OpAnd, session, SqlExtensions.OpIsNotNull };
				}
				var operandExpression = ignoreCase ? operand(0).ToLower() : operand(0);
				return new[] { session, positive ? SqlExtensions.OpEqual : SqlExtensions.OpNotEqual, operandExpression };
			}

			// Single throws unless the filter has exactly one value. An empty value gives the
			// always-true 1 = 1, so Starts("") matches every row. Example: Starts with "50%" on
			// PostgreSQL gives pattern 50\%% with escape '\'. Other database types get the text
			// unescaped.
			ISqlOperand[] like(LikeFilterKind kind)
			{
				var value = filter.Values.Single();
				if (IsValueEmpty(value))
					return BooleanValueOperands(true);

				var pattern = EscapeLikePattern(value?.ToString() ?? string.Empty, databaseType, kind);
				var escape = pattern.Contains(LikeEscape) ? LikeEscape : '\0';
				return expression.CreateLike(pattern, escape, false);
			}

			switch (filter.FilterType)
			{
				case EFilterType.Equal:
					return simpleExpression(true, false);

				case EFilterType.EqualsIgnoreCase:
					return simpleExpression(true, true);

				case EFilterType.NotEqual:
					return simpleExpression(false, false);

				case EFilterType.Between:
					// Between is inclusive at both ends, while Range is half-open: col >= a AND
					// col < b.
					return new[] { expression, SqlExtensions.OpBetween, operand(0), SqlExtensions.OpAnd, operand(1) };

				case EFilterType.Range:
					return new[] { expression, SqlExtensions.OpGreaterThanOrEqual, operand(0), SqlExtensions.OpAnd, expression, SqlExtensions.OpLessThan, operand(1) };

				case EFilterType.Less:
					return new[] { expression, SqlExtensions.OpLessThan, operand(0) };

				case EFilterType.LessOrEqual:
					return new[] { expression, SqlExtensions.OpLessThanOrEqual, operand(0) };

				case EFilterType.Greater:
					return new[] { expression, SqlExtensions.OpGreaterThan, operand(0) };

				case EFilterType.GreaterOrEqual:
					return new[] { expression, SqlExtensions.OpGreaterThanOrEqual, operand(0) };

				case EFilterType.Starts:
					return like(LikeFilterKind.Starts);

				case EFilterType.Ends:
					return like(LikeFilterKind.Ends);

				case EFilterType.Includes:
					return like(LikeFilterKind.Includes);

				case EFilterType.Like:
				{
					if (isEmpty(0))
						return simpleExpression(true, false);

					ISqlExpression pattern = operand(0);
					return SqlOperator.GetLike(expression, pattern ?? SqlExtensions.EmptyString, null, false);
				}

				case EFilterType.And:
					// An empty And or Or renders as 1 = 1, so it never restricts the query. One
					// child is returned bare, and more children are joined with the connective.
					switch (filter.Values.Count)
					{
						case 0: return BooleanValueOperands(true);
						case 1: return new[] { operand(0).AsSqlOperand() };
						default:
							return values.Join<ISqlOperand>(SqlExtensions.OpAnd).ToArray();
					}

				case EFilterType.Or:
					switch (filter.Values.Count)
					{
						case 0: return BooleanValueOperands(true);
						case 1: return new[] { operand(0).AsSqlOperand() };
						default:
							return values.Join<ISqlOperand>(SqlExtensions.OpOr).ToArray();
					}

				case EFilterType.IsNull:
					return isNull(true);

				case EFilterType.IsNotNull:
					return isNull(false);

				case EFilterType.WhereIn:
				case EFilterType.WhereNotIn:
				{
					bool positive = filter.FilterType == EFilterType.WhereIn;
					// Duplicates are dropped first. No values at all gives 1 <> 1 for IN (nothing
					// matches) and 1 = 1 for NOT IN (everything passes).
					var distinct = filter.Values.Distinct().ToList();
					switch (distinct.Count)
					{
						case 0:
							return BooleanValueOperands(!positive);

						case 1:
							// With one distinct value, simpleExpression reads Values[0]. That
							// value equals the single distinct value, so the duplicates don't
							// matter.
							return simpleExpression(positive, false); // for example, 1 NOT IN (1) === 1 != 1

						default:
							// Empty values are taken out of the list and handled as a null test
							// instead. Access and ODBC sources compare the column as text.
							bool hasEmpty = distinct.RemoveAll(IsValueEmpty) > 0;
							ISqlExpression left = databaseType == EDatabaseType.Access || databaseType == EDatabaseType.OdbcDataSource ? SqlExtensions.ToString(expression) : expression;
							if (hasEmpty)
							{
								// The '' literal stays in the list only where an empty string can
								// be stored: not on PostgreSQL or x2GIS, and not on a known
								// non-string column. If nothing else remains, only the null test
								// is emitted.
								if (!(isEmptyStringIsNull || isAnsiComparable))
									distinct.Add(SqlExtensions.EmptyString);
								if (!distinct.Any())
									return isNull(positive);
							}
							var operands = distinct.Select(item => toSqlExpression(item));
							// The values are split into database-specific chunks. Each chunk
							// becomes col IN (...) joined by OR, or col NOT IN (...) joined by
							// AND. Example: WhereIn {1, null, 2} on a PostgreSQL int column gives
							// (col IN (1, 2) OR col IS NULL).
							var pieses = SqlList.Partitions(operands, databaseType).ToList();
							IEnumerable<ISqlOperand> result = pieses.Select(chunk => positive ? new ISqlOperand[] { left, SqlExtensions.OpIn, chunk } : new ISqlOperand[] { left, SqlExtensions.OpNot, SqlExtensions.OpIn, chunk }).JoinMany<ISqlOperand>(positive ? SqlExtensions.OpOr : SqlExtensions.OpAnd);
							if (hasEmpty)
							{
								var expr = positive ? SqlExtensions.OpOr : SqlExtensions.OpAnd;
								var negate = positive ? SqlExtensions.OpIsNull : SqlExtensions.OpIsNotNull;
								result = result.Concat(new ISqlOperand[] { expr, left, negate });
							}
							// A positive result with several OR branches is wrapped in braces so
							// it stays one condition when joined with AND by a caller.
							if ((pieses.Count > 1 || hasEmpty) && positive)
								result = result.WithBraces(false);

							return result.ToArray();
					}
				}

				case EFilterType.Unknown:
				default:
					throw new ArgumentException($"Unsupported filter type: {filter.FilterType} for operand {expression}.", nameof(filter));
			}
		}

		/// <summary>
		/// A fresh object is the sentinel for a failed conversion, since null could be a valid
		/// converted result. On failure the original value is kept and wrapped with ToType, so the
		/// cast is left to the SQL side.
		/// </summary>
		private static ISqlExpression MakeSimpleExpression(ETypeKind type, object value, IFormatProvider format)
		{
			var dummy = new object();
			var result = ValueConverter.ConvertValueOrDefault(value, type, format, dummy);
			return result == dummy ? new SqlConstant(value).ToType(type) : new SqlConstant(result);
		}

		/// <summary>
		/// Maps a value's runtime type to a kind. Convert.GetTypeCode gives Empty for null, so null
		/// falls through to the default branch and returns null. Enums report their underlying
		/// integer type code and so become Int.
		/// </summary>
		private static ETypeKind? GetTypeKind(object value)
		{
			var typeCode = Convert.GetTypeCode(value);
			switch (typeCode)
			{
				case TypeCode.Char:
				case TypeCode.String:
					return ETypeKind.String;

				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
					return ETypeKind.Int;

				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return ETypeKind.Float;

				case TypeCode.Boolean:
					return ETypeKind.Bool;

				case TypeCode.DateTime:
					return ETypeKind.DateTime;

				default:
					if (value is Guid)
						return ETypeKind.Guid;

					if (value is byte[])
						return ETypeKind.Binary;

					return null;
			}
		}

		/// <summary>
		/// Checks one value in memory with the same filter semantics. Each operand is converted to
		/// the kind of the tested value, and a failed conversion becomes null. A nested filter
		/// operand is replaced by its own bool result, which is what lets And/Or work on it.
		/// </summary>
		public static bool IsSatisfy(this FilterValue filter, object value, EDatabaseType databaseType = EDatabaseType.x2GIS, IFormatProvider format = null)
		{
			if (filter == null)
				throw new ArgumentNullException(nameof(filter));

			var typeKind = GetTypeKind(value);
			var values = filter.Values.Select(item =>
			{
				if (item is FilterValue valueFilter)
					return valueFilter;

				if (!typeKind.HasValue)
					return item;

				return ValueConverter.ConvertValueOrDefault(item, typeKind.Value, format, null);
			}).ToArray();

			var indexes = Enumerable.Range(0, filter.Values.Count);
			var operandAt = Lambda.Memoize<int, object>(delegate (int index)
			{
				if (index < 0 || index >= filter.Values.Count)
					throw new ArgumentOutOfRangeException(nameof(index), index, $"Count of values is {values.Length}, Filter is \"{filter}\".");

				var item = values[index];
				if (item is FilterValue valueFilter)
					return IsSatisfy(valueFilter, value, databaseType, format);

				return values[index];
			}, null, filter.Values.Count);
			// Comparer<object>.Default compares the value with the operand, so the range cases
			// need values of mutually comparable types. A null value or operand makes them false
			// before any comparison is made.
			Func<int, int> compare = index => Comparer<object>.Default.Compare(value, operandAt(index));
			Func<int, bool> notNull = index => operandAt(index) != null;
			// positive true tests value == null; positive false flips the XOR, so it tests value
			// != null.
			Func<bool, bool> isNull = positive => value == null ^ !positive;
			Func<object, string> toString = s => Convert.ToString(s, format);
			// Both null matches. A null value against a non-string operand never matches. For
			// strings, an operand that prints as empty matches any null or empty value, so
			// Equal("") accepts null as the SQL side does. Otherwise the comparison is ordinal,
			// ignoring case when asked. Other types use object.Equals.
			Func<int, bool, bool, bool> equal = delegate (int index, bool positive, bool ignoreCase)
			{
				var value1 = operandAt(index);
				if (value == null && value1 == null)
					return positive;

				if (value == null && !(value1 is string))
					return !positive;

				if (value == null || value is string)
				{
					var comparer = ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
					return string.IsNullOrEmpty(toString.Invoke(value1)) ? string.IsNullOrEmpty(toString.Invoke(value)) == positive : comparer.Equals(value1, value) == positive;
				}

				return Equals(value1, value) == positive;
			};

			switch (filter.FilterType)
			{
				case EFilterType.Equal:
					return equal(0, true, false);

				case EFilterType.EqualsIgnoreCase:
					return equal(0, true, true);

				case EFilterType.NotEqual:
					return equal(0, false, false);

				case EFilterType.Between:
					return value != null && notNull(0) && notNull(1) && compare(0) >= 0 && compare(1) <= 0;

				case EFilterType.Range:
					return value != null && notNull(0) && notNull(1) && compare(0) >= 0 && compare(1) < 0;

				case EFilterType.Less:
					return value != null && notNull(0) && compare(0) < 0;

				case EFilterType.LessOrEqual:
					return value != null && notNull(0) && compare(0) <= 0;

				case EFilterType.Greater:
					return value != null && notNull(0) && compare(0) > 0;

				case EFilterType.GreaterOrEqual:
					return value != null && notNull(0) && compare(0) >= 0;

				case EFilterType.Starts:
					// Starts and Ends ignore case using format's culture when it is a CultureInfo,
					// else the current culture. Includes ignores case ordinally.
					return toString.Invoke(value).StartsWith(toString.Invoke(operandAt(0)), true, format as System.Globalization.CultureInfo);

				case EFilterType.Ends:
					return toString.Invoke(value).EndsWith(toString.Invoke(operandAt(0)), true, format as System.Globalization.CultureInfo);

				case EFilterType.Includes:
					return toString.Invoke(value).Contains(toString.Invoke(operandAt(0)), StringComparison.OrdinalIgnoreCase);

				case EFilterType.Like:
					return LikeOperator.IsLike(toString.Invoke(value), toString.Invoke(operandAt(0)), databaseType);

				case EFilterType.And:
					// Empty compounds are true, matching 1 = 1 in SQL. A child counts only if it
					// evaluates to boolean true, so a plain non-filter value inside And/Or fails
					// unless it equals true.
					if (!filter.Values.Any()) return true;
					return indexes.All(index => Equals(operandAt(index), true));

				case EFilterType.Or:
					if (!filter.Values.Any()) return true;
					return indexes.Any(index => Equals(operandAt(index), true));

				case EFilterType.IsNull:
					return isNull(true);

				case EFilterType.IsNotNull:
					return isNull(false);

				// Membership is checked with equal in ignore-case mode, so string values match IN
				// lists regardless of case.
				case EFilterType.WhereIn:
					return indexes.Any(index => equal(index, true, true));

				case EFilterType.WhereNotIn:
					return !indexes.Any(index => equal(index, true, true));

				case EFilterType.Unknown:
				default:
					throw new ArgumentException($"Unsupported filter type: {filter.FilterType} for operand \"{value}\".", nameof(filter));
			}
		}

		/// <summary>
		/// Negative filters (IsNotNull, NotEqual, WhereNotIn) must hold for every value, and all
		/// other types need just one matching value. Example: NotEqual 5 over {3, 5} is false,
		/// while Equal 5 over the same values is true. The format is left at its default.
		/// </summary>
		public static bool IsSatisfyValues(this FilterValue filter, EDatabaseType databaseType, params object[] values)
		{
			if (filter == null)
				throw new ArgumentNullException(nameof(filter));
			if (values == null)
				throw new ArgumentNullException(nameof(values));
			if (values.Length == 0)
				throw new ArgumentException($"{nameof(values)}.{nameof(Array.Length)} == 0", nameof(values));

			var all = filter.FilterType == EFilterType.IsNotNull || filter.FilterType == EFilterType.NotEqual || filter.FilterType == EFilterType.WhereNotIn;
			var func = all ? new Func<IEnumerable<object>, Func<object, bool>, bool>(Enumerable.All) : Enumerable.Any;
			return func(values, value => IsSatisfy(filter, value, databaseType));
		}

		/// <summary>
		/// Escapes the text for the database, then adds '%' at the end (Starts), at the start
		/// (Ends) or at both ends (Includes).
		/// </summary>
		private static string EscapeLikePattern(string pattern, EDatabaseType databaseType, LikeFilterKind kind)
		{
			if (string.IsNullOrEmpty(pattern))
				return string.Empty;

			var escaped = EscapeLikePattern(pattern, databaseType);
			switch (kind)
			{
				case LikeFilterKind.Starts:
					return escaped + LikeNoneOrMany;

				case LikeFilterKind.Ends:
					return LikeNoneOrMany + escaped;

				case LikeFilterKind.Includes:
					return LikeNoneOrMany + escaped + LikeNoneOrMany;

				default:
					throw new ArgumentOutOfRangeException(nameof(kind), kind, string.Empty);
			}
		}

		/// <summary>
		/// MS SQL Server also escapes '['. MySql5 and PostgreSQL escape only the wildcards and the
		/// escape character, and other database types get the text unchanged.
		/// </summary>
		private static string EscapeLikePattern(string pattern, EDatabaseType databaseType)
		{
			if (string.IsNullOrEmpty(pattern))
				return string.Empty;

			switch (databaseType)
			{
				case EDatabaseType.MS_SQL_Server:
					return EscapeLikePattern(pattern, MsSqlLikeOpenBrace);

				case EDatabaseType.MySql5:
				case EDatabaseType.PostgreSQL:
					return EscapeLikePattern(pattern);

				default:
					return pattern;
			}
		}

		private static string EscapeLikePattern(string pattern, params char[] escapes)
		{
			if (string.IsNullOrEmpty(pattern))
				return string.Empty;

			return new string(EscapeLikePatternIterator(pattern, LikeEscape, escapes).ToArray());
		}

		/// <summary>
		/// The escape set always holds both wildcards and the prefix itself, plus any extra
		/// characters. Each match is emitted after the prefix, so "a_b" becomes "a\_b" and a
		/// backslash becomes two.
		/// </summary>
		private static IEnumerable<char> EscapeLikePatternIterator(string pattern, char prefix, params char[] escapes)
		{
			if (string.IsNullOrEmpty(pattern))
				yield break;

			var escapesSet = new HashSet<char>(escapes ?? Enumerable.Empty<char>()) { LikeOne, LikeNoneOrMany, prefix };
			foreach (var item in pattern)
			{
				if (escapesSet.Contains(item))
				{
					yield return prefix;
					yield return item;
				}
				else
				{
					yield return item;
				}
			}
		}

		[SuppressMessage("ReSharper", "LoopCanBeConvertedToQuery")]
		public static IEnumerable<FilterValue> Reduce(this IEnumerable<FilterValue> items)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			return ReduceStage3Iterator(ReduceStage2Iterator(ReduceStage1Iterator(items.ToLookup(item => item.FilterType)).SelectMany(item => item).GroupBy(item => item.FilterType)))
				.SelectMany(item => item, (item, filter) => filter)
				.Distinct();
		}

		public static void ReduceInplace(this ICollection<FilterValue> items)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			// The reduced list is made concrete before Clear, because Reduce reads items lazily
			// and clearing first would leave it nothing to read.
			var collection = items.Reduce().ToList();
			items.Clear();
			items.Add(collection);
		}

		private static IEnumerable<IGrouping<EFilterType, FilterValue>> ReduceStage1Iterator(ILookup<EFilterType, FilterValue> items)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			// IsNull together with IsNotNull can't both hold, so the whole list collapses to
			// False.
			var nulls = items.Contains(EFilterType.IsNull);
			var notNulls = items.Contains(EFilterType.IsNotNull);
			if (nulls && notNulls)
			{
				yield return FalseGrouping;
			}
			else
			{
				foreach (var item in items)
				{
					switch (item.Key)
					{
						case EFilterType.Equal:
							// Single throws unless each Equal filter has exactly one value. Equal
							// filters with one shared value become a WhereIn of it. Two different
							// values can't both hold, so False is emitted and yield break drops
							// every later group.
							var equalItems = item.Select(filter => filter.Values.Single()).Distinct().ToList();
							if (equalItems.Count == 1)
							{
								var equalFilter = new FilterValue(EFilterType.WhereIn, equalItems.Single());
								yield return equalFilter.FilterType.CreateGrouping(Sequence.Single(equalFilter));
							}
							else
							{
								yield return FalseGrouping;
								yield break;
							}
							break;

						case EFilterType.NotEqual:
							// All NotEqual values are gathered into one NotIn. Repeated IsNull or
							// IsNotNull filters collapse to one shared instance.
							var filterValue = FilterValue.NotIn(item.Select(filter => filter.Values.Single()).Distinct());
							yield return filterValue.FilterType.CreateGrouping(Sequence.Single(filterValue));
							break;

						case EFilterType.IsNull:
							yield return IsNullGrouping;
							break;

						case EFilterType.IsNotNull:
							yield return IsNotNullGrouping;
							break;

						default:
							yield return item;
							break;
					}
				}
			}
		}

		private static IEnumerable<IGrouping<EFilterType, FilterValue>> ReduceStage2Iterator(IEnumerable<IGrouping<EFilterType, FilterValue>> items)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			foreach (var item in items)
			{
				switch (item.Key)
				{
					case EFilterType.WhereIn:
					case EFilterType.WhereNotIn:
						var filter = ReduceWhereInIterator(item.Key, item);
						yield return item.Key.CreateGrouping(Sequence.Single(filter));
						break;

					default:
						yield return item;
						break;
				}
			}
		}

		/// <summary>
		/// Several IN lists must all hold, so their values are intersected; NOT IN lists are
		/// united. Example: In(1,2,3) and In(2,3,4) give In(2,3); NotIn(1) and NotIn(2) give
		/// NotIn(1,2). An empty intersection leaves a WhereIn with no values, which renders as 1
		/// &lt;&gt; 1.
		/// </summary>
		private static FilterValue ReduceWhereInIterator(EFilterType filterType, IEnumerable<FilterValue> items)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			var isOneOf = filterType == EFilterType.WhereIn;
			var values = items.Select(item => item.Values.AsEnumerable());
			var reducedValues = isOneOf ? values.Aggregate((left, right) => left.Intersect(right)) : values.Aggregate((left, right) => left.Union(right));
			return new FilterValue(filterType, reducedValues);
		}

		/// <summary>
		/// Holds back WhereIn and WhereNotIn until it has both, then emits their difference where
		/// the later one stood. Single holds because stage 2 left one filter per group. An unpaired
		/// group is emitted at the end.
		/// </summary>
		private static IEnumerable<IGrouping<EFilterType, FilterValue>> ReduceStage3Iterator(IEnumerable<IGrouping<EFilterType, FilterValue>> items)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			IGrouping<EFilterType, FilterValue> whereIn = null;
			IGrouping<EFilterType, FilterValue> whereNotIn = null;

			foreach (var item in items)
			{
				switch (item.Key)
				{
					case EFilterType.WhereIn:
						whereIn = item;
						if (whereNotIn != null)
						{
							yield return Reduce(whereIn.Single(), whereNotIn.Single());
							whereIn = null;
							whereNotIn = null;
						}
						break;

					case EFilterType.WhereNotIn:
						whereNotIn = item;
						if (whereIn != null)
						{
							yield return Reduce(whereIn.Single(), whereNotIn.Single());
							whereIn = null;
							whereNotIn = null;
						}
						break;

					default:
						yield return item;
						break;
				}
			}

			if (whereIn != null)
				yield return whereIn;
			if (whereNotIn != null)
				yield return whereNotIn;
		}

		/// <summary>
		/// Shared one-filter groupings reused by the reduce stages for False, IsNotNull and IsNull.
		/// </summary>
		private static IGrouping<EFilterType, FilterValue> FalseGrouping { get; } = FilterValue.False.FilterType.CreateGrouping(Sequence.Single(FilterValue.False));

		private static IGrouping<EFilterType, FilterValue> IsNotNullGrouping { get; } = EFilterType.IsNotNull.CreateGrouping(Sequence.Single(FilterValue.IsNotNull));

		private static IGrouping<EFilterType, FilterValue> IsNullGrouping { get; } = EFilterType.IsNull.CreateGrouping(Sequence.Single(FilterValue.IsNull));

		/// <summary>
		/// The source is copied only when items has at least one entry. Each list is copied with
		/// ToList, then every entry's filters are added under its key, with a factory that supplies
		/// an empty list. Null or empty items return source itself.
		/// </summary>
		public static ReadOnlyDictionary<TKey, IList<FilterValue>> Merge<TKey, TCollection>(this ReadOnlyDictionary<TKey, IList<FilterValue>> source, IEnumerable<KeyValuePair<TKey, TCollection>> items) where TCollection : IEnumerable<FilterValue>
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (items == null)
				return source;

			IDictionary<TKey, IList<FilterValue>> destination = null;
			foreach (var filter in items)
			{
				if (destination == null)
					destination = source.ToDictionary(pair => pair.Key, pair => (IList<FilterValue>)pair.Value.ToList().AsList());

				destination.Add(filter.Key, filter.Value.AsEnumerable(), () => new List<FilterValue>());
			}
			return destination?.AsReadOnly() ?? source;
		}

		public static IEnumerable<ISqlOperand> BuildOperands<TCollection>(IReadOnlyDictionary<string, ITypedExpression<ISqlExpression>> dimensions, ITypedExpression<ISqlExpression> time, EDatabaseType databaseType, params IEnumerable<KeyValuePair<string, TCollection>>[] filters) where TCollection : IEnumerable<FilterValue>
		{
			if (dimensions == null)
				throw new ArgumentNullException(nameof(dimensions));

			// Keys with no dimension resolve to null and are skipped by the overload below.
			return BuildOperands(key => dimensions.TryGetValue(key, out var result) ? result : null, databaseType, filters);
		}

		/// <summary>
		/// All filter sources are flattened and grouped by key. Keys without an expression are
		/// dropped. Each value is converted to the column's type kind, then each key's filters are
		/// reduced and rendered. Filters within a key, and then the keys themselves, are joined
		/// with AND.
		/// </summary>
		public static IEnumerable<ISqlOperand> BuildOperands<TKey, TCollection>(Func<TKey, ITypedExpression<ISqlExpression>> expressionSelector, EDatabaseType databaseType, params IEnumerable<KeyValuePair<TKey, TCollection>>[] filters) where TCollection : IEnumerable<FilterValue>
		{
			if (expressionSelector == null)
				throw new ArgumentNullException(nameof(expressionSelector));

			if (filters == null || !filters.Any())
				return SqlExtensions.EmptyOperands;

			return filters
				.SelectMany(items => items)
				.GroupBy(item => item.Key, item => item.Value)
				.Select(groups => new { groups, expr = expressionSelector(groups.Key) })
				.Where(item => item.expr != null)
				.Select(entry => new { item = entry, flatten = entry.groups.SelectMany(items => (IEnumerable<FilterValue>)items, (items, item) => CorrectInTypeFilter<TKey, TCollection>(item, entry.expr.Type.Kind)) })
				.Select(item => new { item, operands = item.flatten.Reduce().Select(filter => filter.ToSqlOperands(item.item.expr, databaseType)) })
				.Select(item => item.operands.JoinMany<ISqlOperand>(SqlExtensions.OpAnd)).JoinMany<ISqlOperand>(SqlExtensions.OpAnd);
		}

		/// <summary>
		/// Only null and the empty string count as empty. Whitespace and values of other types do
		/// not.
		/// </summary>
		internal static bool IsValueEmpty(object value)
		{
			if (value == null)
				return true;

			var stringValue = value as string;
			return stringValue != null && string.IsNullOrEmpty(stringValue);
		}

		/// <summary>
		/// Constant conditions: 1 = 1 is always true and 1 &lt;&gt; 1 always false.
		/// </summary>
		internal static ISqlOperand[] BooleanValueOperands(bool positive)
		{
			return new[] { SqlExtensions.One, positive ? SqlExtensions.OpEqual : SqlExtensions.OpNotEqual, SqlExtensions.One };
		}

		/// <summary>
		/// Keeps the IN values not listed in the NOT IN. Example: In(1,2,3) with NotIn(2) gives
		/// In(1,3). If nothing is left the result is False.
		/// </summary>
		internal static IGrouping<EFilterType, FilterValue> Reduce(FilterValue include, FilterValue exclude)
		{
			if (include == null)
				throw new ArgumentNullException(nameof(include));
			if (exclude == null)
				throw new ArgumentNullException(nameof(exclude));

			var result = include.Values.Except(exclude.Values).ToList();
			if (!result.Any())
				return FalseGrouping;

			return EFilterType.WhereIn.CreateGrouping(new[] { FilterValue.In(result) });
		}

		/// <summary>
		/// Each value is converted to the column's type kind where possible and otherwise kept as
		/// is. The filter type is unchanged.
		/// </summary>
		internal static FilterValue CorrectInTypeFilter<TKey, TCollection>(FilterValue filter, ETypeKind typeKind) where TCollection : IEnumerable<FilterValue>
		{
			if (filter == null)
				throw new ArgumentNullException(nameof(filter));

			object convert(object value) => ValueConverter.TryConvertValue(value, typeKind, out var result) ? result : value;
			var values = filter.Values.Select(value => convert(value));
			return new FilterValue(filter.FilterType, values);
		}

		/// <summary>
		/// Selects which side of the escaped text gets the '%' wildcard.
		/// </summary>
		private enum LikeFilterKind
		{
			Starts,
			Ends,
			Includes
		}
	}
}
