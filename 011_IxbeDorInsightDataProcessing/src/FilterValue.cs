/*
 * Describes one filter condition as an EFilterType plus an immutable list of operand values, and
 * checks at construction that the number of values suits the type. Every constructor goes through
 * InitializeN or the Initialize overload for its value count. That method returns the type and
 * values as a tuple for the constructor to store, or throws ArgumentOutOfRangeException. Static
 * factories and shared instances build common filters, and PrepareValues trims a sequence to a
 * type's expected count. Equality, hashing and the & and | operators let filters be compared, used
 * as keys and combined.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// The two private fields are the serialized state; FilterType and Values only expose them.
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [KnownType(typeof(FilterValue))]
    [Serializable]
    public sealed class FilterValue : IEquatable<FilterValue>
    {
        [DataMember(Name = nameof(FilterType))]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EFilterType filterType;

        [DataMember(Name = nameof(Values))]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReadOnlyCollection<object> values;

        public FilterValue(EFilterType type)
        {
            var data = this.Initialize(type);
            this.filterType = data.Item1;
            this.values = data.Item2;
        }

        public FilterValue(EFilterType type, object value)
        {
            var data = this.Initialize(type, value);
            this.filterType = data.Item1;
            this.values = data.Item2;
        }

        public FilterValue(EFilterType type, object value1, object value2)
        {
            var data = this.Initialize(type, value1, value2);
            this.filterType = data.Item1;
            this.values = data.Item2;
        }

        /// <summary>
        /// A null sequence counts as zero values, which is how False is built; ToList copies the
        /// input, so later changes to the source sequence do not reach Values.
        /// </summary>
        public FilterValue(EFilterType type, IEnumerable<object> values)
        {
            var data = this.InitializeN(type, values?.ToList());
            this.filterType = data.Item1;
            this.values = data.Item2;
        }

        /// <summary>
        /// The params array goes straight to InitializeN, so new FilterValue(EFilterType.WhereIn,
        /// 1, 2, 3) passes three values and is accepted.
        /// </summary>
        public FilterValue(EFilterType type, params object[] values)
        {
            var data = this.InitializeN(type, values);
            this.filterType = data.Item1;
            this.values = data.Item2;
        }

        public EFilterType FilterType => this.filterType;

        public ReadOnlyCollection<object> Values => this.values;

        /// <summary>
        /// True whenever Values has no items, for any type: IsNull holds no values and is empty
        /// here, yet IsFalse returns false for it.
        /// </summary>
        public bool IsEmpty => !Sequence.Any((IReadOnlyCollection<object>)this.Values);

        private static readonly ReadOnlyCollection<object> EmptyValues = new ReadOnlyCollection<object>(Array.Empty<object>());

        private static readonly IEqualityComparer<ICollection<object>> OrderedComparer = Comparers.Collection<object>();

        private static readonly IEqualityComparer<ICollection<object>> UnorderedComparer = Comparers.Set<object>();

        /// <summary>
        /// In(null) becomes WhereIn with no values through the zero-count branch of InitializeN,
        /// the shape IsFalse reports as true; its ToString gives In ().
        /// </summary>
        public static FilterValue False { get; } = FilterValue.In(null);

        public static FilterValue IsNull { get; } = new FilterValue(EFilterType.IsNull);

        public static FilterValue IsNotNull { get; } = new FilterValue(EFilterType.IsNotNull);

        private static Exception CreateUnexpectedFilterTypeException(string name, EFilterType type)
        {
            var message = $"Unexpected filter type: {type}.";
            return new ArgumentOutOfRangeException(name, type, message);
        }

        /// <summary>
        /// The message lists the rejected values, or reports a count of 0 when no values or a null
        /// array are passed.
        /// </summary>
        private static Exception CreateInvalidCountOfValuesException(string name, EFilterType type, params object[] values)
        {
            var message = values != null && Sequence.Any(values)
                ? $"Unexpected count of arguments ({values.Length}: {string.Join(", ", values)}) for filter {type}."
                : $"Unexpected count of arguments (0) for filter {type}.";

            return new ArgumentOutOfRangeException(name, type, message);
        }

        /// <summary>
        /// Returns rather than throws the exception so the caller can throw it on a filter it
        /// cannot handle; the message embeds the value's ToString form.
        /// </summary>
        public static Exception UnexpectedFilterType(FilterValue value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            return new InvalidOperationException($"Unexpected filter value: {value}.");
        }

        public static Exception UnexpectedFilterType(EFilterType type) => new InvalidOperationException($"Unexpected filter type: {type}.");

        /// <summary>
        /// Returning a tuple lets each constructor assign its readonly fields itself, since they
        /// cannot be set in this method. With no values only And, Or, IsNotNull, IsNull, WhereIn
        /// and WhereNotIn are accepted, and all of them share the one EmptyValues instance.
        /// </summary>
        private Tuple<EFilterType, ReadOnlyCollection<object>> Initialize(EFilterType type)
        {
            switch (type)
            {
                case EFilterType.And:
                case EFilterType.Or:
                case EFilterType.IsNotNull:
                case EFilterType.IsNull:
                case EFilterType.WhereIn:
                case EFilterType.WhereNotIn:
                {
                    return Tuple.Create(type, FilterValue.EmptyValues);
                }
                default:
                {
                    throw CreateInvalidCountOfValuesException(nameof(type), type);
                }
            }
        }

        /// <summary>
        /// One value suits the comparison and text-match types and the four list types. Between and
        /// Range need two and IsNull or IsNotNull take none, so new FilterValue(EFilterType.IsNull,
        /// x) lands in default and throws.
        /// </summary>
        private Tuple<EFilterType, ReadOnlyCollection<object>> Initialize(EFilterType type, object value)
        {
            switch (type)
            {
                case EFilterType.Equal:
                case EFilterType.NotEqual:
                case EFilterType.Less:
                case EFilterType.LessOrEqual:
                case EFilterType.Greater:
                case EFilterType.GreaterOrEqual:
                case EFilterType.Starts:
                case EFilterType.Ends:
                case EFilterType.Includes:
                case EFilterType.EqualsIgnoreCase:
                case EFilterType.Like:
                case EFilterType.And:
                case EFilterType.Or:
                case EFilterType.WhereIn:
                case EFilterType.WhereNotIn:
                {
                    return Tuple.Create(type, new ReadOnlyCollection<object>(new[] { value }));
                }
                default:
                {
                    throw CreateInvalidCountOfValuesException(nameof(type), type, value);
                }
            }
        }

        /// <summary>
        /// Two values suit Between and Range, kept in the given order as Values[0] and Values[1],
        /// plus the four list types; Equal with two values lands in default and throws, listing
        /// both values.
        /// </summary>
        private Tuple<EFilterType, ReadOnlyCollection<object>> Initialize(EFilterType type, object value1, object value2)
        {
            switch (type)
            {
                case EFilterType.Between:
                case EFilterType.Range:
                case EFilterType.And:
                case EFilterType.Or:
                case EFilterType.WhereIn:
                case EFilterType.WhereNotIn:
                {
                    return Tuple.Create(type, new ReadOnlyCollection<object>(new[] { value1, value2 }));
                }
                default:
                {
                    throw CreateInvalidCountOfValuesException(nameof(type), type, value1, value2);
                }
            }
        }

        /// <summary>
        /// Dispatches on count, with null counting as zero, so lists of up to two items pass the
        /// same checks as the fixed-arity constructors. Only And, Or, WhereIn and WhereNotIn accept
        /// three or more values, and for them the list itself is wrapped. For example, Between with
        /// [1, 2, 3] has count 3 and is not a list type, so it throws.
        /// </summary>
        private Tuple<EFilterType, ReadOnlyCollection<object>> InitializeN(EFilterType type, IList<object> values = null)
        {
            switch (values?.Count ?? 0)
            {
                case 0:
                {
                    return this.Initialize(type);
                }
                case 1:
                {
                    return this.Initialize(type, values[0]);
                }
                case 2:
                {
                    return this.Initialize(type, values[0], values[1]);
                }
                default:
                {
                    switch (type)
                    {
                        case EFilterType.And:
                        case EFilterType.Or:
                        case EFilterType.WhereIn:
                        case EFilterType.WhereNotIn:
                        {
                            return Tuple.Create(type, new ReadOnlyCollection<object>(values));
                        }
                        default:
                        {
                            throw CreateInvalidCountOfValuesException(nameof(type), type, values?.ToArray());
                        }
                    }
                }
            }
        }

        public static FilterValue Equal(object value) => new FilterValue(EFilterType.Equal, value);

        public static FilterValue NotEqual(object value) => new FilterValue(EFilterType.NotEqual, value);

        public static FilterValue Between(object left, object right) => new FilterValue(EFilterType.Between, left, right);

        public static FilterValue Range(object left, object right) => new FilterValue(EFilterType.Range, left, right);

        public static FilterValue LessThan(object value) => new FilterValue(EFilterType.Less, value);

        public static FilterValue LessThanOrEqual(object value) => new FilterValue(EFilterType.LessOrEqual, value);

        public static FilterValue GreaterThan(object value) => new FilterValue(EFilterType.Greater, value);

        public static FilterValue GreaterThanOrEqual(object value) => new FilterValue(EFilterType.GreaterOrEqual, value);

        public static FilterValue Starts(object value) => new FilterValue(EFilterType.Starts, value);

        public static FilterValue Ends(object value) => new FilterValue(EFilterType.Ends, value);

        public static FilterValue Includes(object value) => new FilterValue(EFilterType.Includes, value);

        public static FilterValue Like(object value) => new FilterValue(EFilterType.Like, value);

        public static FilterValue EqualIgnoreCase(object value) => new FilterValue(EFilterType.EqualsIgnoreCase, value);

        public static FilterValue And(IEnumerable<object> values) => new FilterValue(EFilterType.And, values);

        public static FilterValue Or(IEnumerable<object> values) => new FilterValue(EFilterType.Or, values);

        public static FilterValue In(IEnumerable<object> values) => new FilterValue(EFilterType.WhereIn, values);

        public static FilterValue NotIn(IEnumerable<object> values) => new FilterValue(EFilterType.WhereNotIn, values);

        /// <summary>
        /// Trims a sequence to what the type uses without checking that enough items exist. Between
        /// with [1, 2, 3] yields [1, 2], Equal with [1, 2] yields [1], Between with [1] yields only
        /// [1], and IsNull yields an empty array. A null sequence or an unlisted type throws.
        /// </summary>
        public static object[] PrepareValues(EFilterType type, IEnumerable<object> values)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            switch (type)
            {
                case EFilterType.Between:
                case EFilterType.Range:
                {
                    return values.Take(2).ToArray();
                }
                case EFilterType.Equal:
                case EFilterType.NotEqual:
                case EFilterType.Less:
                case EFilterType.LessOrEqual:
                case EFilterType.Greater:
                case EFilterType.GreaterOrEqual:
                case EFilterType.Starts:
                case EFilterType.Ends:
                case EFilterType.Includes:
                case EFilterType.EqualsIgnoreCase:
                case EFilterType.Like:
                {
                    return values.Take(1).ToArray();
                }
                case EFilterType.And:
                case EFilterType.Or:
                case EFilterType.WhereIn:
                case EFilterType.WhereNotIn:
                {
                    return values.ToArray();
                }
                case EFilterType.IsNull:
                case EFilterType.IsNotNull:
                {
                    return Array.Empty<object>();
                }
                default:
                {
                    throw CreateUnexpectedFilterTypeException(nameof(type), type);
                }
            }
        }

        /// <summary>
        /// And, Or, WhereIn and WhereNotIn use the Set comparer, and all other types use the
        /// Collection comparer; Equals and GetHashCode both choose through this method, so they
        /// always use the same comparer for a given type.
        /// </summary>
        private static IEqualityComparer<ICollection<object>> GetValuesComparer(EFilterType type)
        {
            switch (type)
            {
                case EFilterType.And:
                case EFilterType.Or:
                case EFilterType.WhereIn:
                case EFilterType.WhereNotIn:
                {
                    return FilterValue.UnorderedComparer;
                }
                default:
                {
                    return FilterValue.OrderedComparer;
                }
            }
        }

        /// <summary>
        /// Only a list type with no values counts as false: In(new object[0]) and Or(null) are
        /// false, while IsNull, though it holds no values, is not.
        /// </summary>
        public bool IsFalse()
        {
            switch (this.FilterType)
            {
                case EFilterType.And:
                case EFilterType.Or:
                case EFilterType.WhereIn:
                case EFilterType.WhereNotIn:
                {
                    return !Sequence.Any((IReadOnlyCollection<object>)this.Values);
                }
                default:
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// A null formatter falls back to Convert.ToString. Each branch reads Values at the
        /// positions its type guarantees: Between(1, 5) prints Between "1" And "5", and In of ["a",
        /// "b"] prints In ("a", "b"). And wraps each item in parentheses, while IsNull and
        /// IsNotNull print only the type name.
        /// </summary>
        public string ToString(Func<object, string> value)
        {
            var format = value ?? Convert.ToString;

            switch (this.FilterType)
            {
                case EFilterType.Equal:
                case EFilterType.NotEqual:
                case EFilterType.Less:
                case EFilterType.LessOrEqual:
                case EFilterType.Greater:
                case EFilterType.GreaterOrEqual:
                case EFilterType.Starts:
                case EFilterType.Ends:
                case EFilterType.Includes:
                case EFilterType.EqualsIgnoreCase:
                case EFilterType.Like:
                {
                    // Single relies on the one-value rule enforced at construction for these
                    // types.
                    return $"{this.FilterType} \"{format(this.Values.Single())}\"";
                }
                case EFilterType.Between:
                {
                    return $"Between \"{format(this.Values[0])}\" And \"{format(this.Values[1])}\"";
                }
                case EFilterType.Range:
                {
                    // Range prints both bounds around the text <= And <, e.g. "1" <= And < "5".
                    return $"\"{format(this.Values[0])}\" <= And < \"{format(this.Values[1])}\"";
                }
                case EFilterType.And:
                case EFilterType.Or:
                {
                    return string.Join($" {this.FilterType} ", this.Values.Select(item => '(' + format(item) + ')'));
                }
                case EFilterType.WhereIn:
                {
                    return $"In ({string.Join(", ", this.Values.Select(item => '"' + format(item) + '"'))})";
                }
                case EFilterType.WhereNotIn:
                {
                    return $"Not In ({string.Join(", ", this.Values.Select(item => '"' + format(item) + '"'))})";
                }
                default:
                {
                    return this.FilterType.ToString();
                }
            }
        }

        public override bool Equals(object obj) => this.Equals(obj as FilterValue);

        /// <summary>
        /// Hashes Values with the comparer Equals uses for this type, passes that hash through
        /// Comparers.RotateRight by 1 and XORs in the filter type's hash.
        /// </summary>
        public override int GetHashCode()
        {
            var comparer = FilterValue.GetValuesComparer(this.FilterType);
            return this.FilterType.GetHashCode() ^ Comparers.RotateRight(comparer.GetHashCode(this.Values), 1);
        }

        public override string ToString() => this.ToString(null);

        /// <summary>
        /// Filters of different types are never equal even when their values match, e.g. Equal(1)
        /// and NotEqual(1).
        /// </summary>
        public bool Equals(FilterValue other)
        {
            if (other == null || other.FilterType != this.FilterType)
                return false;

            var comparer = FilterValue.GetValuesComparer(this.FilterType);
            return comparer.Equals(this.Values, other.Values);
        }

        /// <summary>
        /// object.Equals returns true for two nulls and false when only one is null, and otherwise
        /// calls the virtual Equals, so this operator does not call itself.
        /// </summary>
        public static bool operator ==(FilterValue left, FilterValue right) => object.Equals(left, right);

        public static bool operator !=(FilterValue left, FilterValue right) => !(left == right);

        /// <summary>
        /// A null operand yields the other one unchanged, so null &amp; x is x and null &amp; null
        /// is null; only two non-null filters reach FilterValueExtensions.And.
        /// </summary>
        public static FilterValue operator &(FilterValue left, FilterValue right)
        {
            if (left == null)
                return right;
            if (right == null)
                return left;

            return FilterValueExtensions.And(left, right);
        }

        /// <summary>
        /// Mirrors &amp;, with two non-null filters going to FilterValueExtensions.Or.
        /// </summary>
        public static FilterValue operator |(FilterValue left, FilterValue right)
        {
            if (left == null)
                return right;
            if (right == null)
                return left;

            return FilterValueExtensions.Or(left, right);
        }
    }
}
