/*
 * Models a set of values that is either an inclusion list (positive) or an exclusion list
 * (negative). An empty list means nothing (None) or everything (All). The static ValuesSet class
 * only chooses the sign to pass to the struct's constructor. The struct turns an empty collection
 * into null and supports negation, intersection through And or &, and Resolve, which turns a set
 * that names the empty marker into its complement against a full list of values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
    public static class ValuesSet
    {
        public static ValuesSet<T> Create<T>(bool negative, IEnumerable<T> values)
        {
            return new ValuesSet<T>(negative, values);
        }

        public static ValuesSet<T> Positive<T>(this IEnumerable<T> values)
        {
            return Create(false, values);
        }

        public static ValuesSet<T> Negative<T>(IEnumerable<T> values)
        {
            return Create(true, values);
        }
    }

    public readonly struct ValuesSet<T> : IEquatable<ValuesSet<T>>
    {
        private readonly IReadOnlyCollection<T> values;

        public static ValuesSet<T> None { get; } = new ValuesSet<T>(false, null);

        public static ValuesSet<T> All { get; } = new ValuesSet<T>(true, null);

        public ValuesSet(bool negative, IReadOnlyCollection<T> values)
        {
            IsNegative = negative;

            // Keeps the given collection as it is when it has items; an empty one becomes null, so
            // IsEmpty, IsNone and IsAll behave the same for null and empty input.
            this.values = values != null && values.Any()
                ? values
                : null;
        }

        public ValuesSet(bool negative, IEnumerable<T> values)
        {
            IsNegative = negative;

            if (values == null)
            {
                this.values = null;
            }
            else
            {
                // Unlike the other constructor, this copies the values into a new hash set, which
                // also drops duplicates.
                var hashSet = new ItemHashSet<T>(values);
                this.values = hashSet.Any() ? hashSet : null;
            }
        }

        private bool IsEmpty => values == null;

        public bool IsNone => !IsNegative && IsEmpty;

        public bool IsAll => IsNegative && IsEmpty;

        public bool IsNegative { get; }

        public IReadOnlyCollection<T> Values => values ?? Sequence.EmptyReadOnlyList<T>();

        private static EqualityComparer<IReadOnlyCollection<T>> ValuesComparer { get; } = Comparers.CollectionReadOnly<T>(null);

        public ValuesSet<T> Resolve(IEnumerable<T> all, T empty = default)
        {
            if (all == null)
            {
                throw new ArgumentNullException(nameof(all));
            }

            // Example with int and empty 0: !(0, 1) resolved against (0, 1, 2, 3) removes 0 and 1
            // from the full list and flips the sign, giving (2, 3).
            if (IsEmpty || !Values.Contains(empty))
            {
                return this;
            }

            var allSet = new ItemHashSet<T>(all);
            allSet.ExceptWith(Values);

            return new ValuesSet<T>(!IsNegative, allSet);
        }

        public ValuesSet<T> Not()
        {
            // Shares the same collection with the sign flipped; the values are not copied.
            return new ValuesSet<T>(!IsNegative, values);
        }

        public ValuesSet<T> And(ValuesSet<T> other)
        {
            // An empty side is either None or All: All & x gives x and None & x gives None, and
            // the same check is made for the other side.
            if (IsEmpty)
            {
                return IsNegative ? other : None;
            }
            else if (other.IsEmpty)
            {
                return other.IsNegative ? this : None;
            }
            else if (IsNegative ^ other.IsNegative)
            {
                // With one inclusion and one exclusion, the result includes the included values
                // minus the excluded ones; for example (1, 2, 3) & !(2) gives (1, 3). If nothing
                // remains, the constructor turns the result into None.
                var positive = IsNegative ? other.values : values;
                var negative = IsNegative ? values : other.values;

                var positiveSet = new ItemHashSet<T>(positive);
                positiveSet.ExceptWith(negative);

                return new ValuesSet<T>(false, positiveSet);
            }
            else
            {
                // Two exclusions exclude the union of their values, and two inclusions keep only
                // the values included by both.
                var resultSet = new ItemHashSet<T>(values);
                if (IsNegative)
                {
                    resultSet.UnionWith(other.values);
                }
                else
                {
                    resultSet.IntersectWith(other.values);
                }

                return new ValuesSet<T>(IsNegative, resultSet);
            }
        }

        public override bool Equals(object obj)
        {
            return obj is ValuesSet<T> other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Multiplies the collection hash by the sign, so a set and its negation hash
            // differently unless the collection hash is zero.
            return (IsNegative ? -1 : 1) * ValuesComparer.GetHashCode(Values);
        }

        public override string ToString()
        {
            return $"{(IsNegative ? "!" : string.Empty)}({string.Join(", ", Values)})";
        }

        public bool Equals(ValuesSet<T> other)
        {
            return IsNegative == other.IsNegative
                && ValuesComparer.Equals(Values, other.Values);
        }

        public static ValuesSet<T> operator !(ValuesSet<T> item)
        {
            return item.Not();
        }

        public static ValuesSet<T> operator &(ValuesSet<T> left, ValuesSet<T> right)
        {
            return left.And(right);
        }

        public static bool operator ==(ValuesSet<T> left, ValuesSet<T> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ValuesSet<T> left, ValuesSet<T> right)
        {
            return !(left == right);
        }
    }
}
