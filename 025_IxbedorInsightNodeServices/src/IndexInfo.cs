using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ixbedor.Insight.Node.Services
{
    /// <summary>
    /// Represents a <see cref="IndexInfo{T}.Value"/> and a <see cref="T:IndexInfo{T}.Range"/> of indices in a sequence.
    /// </summary>
    /// <typeparam name="T">Type of the <see cref="IndexInfo{T}.Value"/>.</typeparam>
    internal struct IndexInfo<T> : IEquatable<IndexInfo<T>>, IComparable<IndexInfo<T>>
    {
        private static IEqualityComparer<T> ValueComparer { get; set; }
        static IndexInfo()
        {
            // Resolved once per closed type T; if ValueComparers yields null, the default comparer
            // for T is used instead.
            ValueComparer = ValueComparers.GetEqualityComparer<T>(false) ?? EqualityComparer<T>.Default;
        }
        /// <summary>
        /// Chaining to this() lets the struct's auto-properties be assigned in the constructor.
        /// </summary>
        public IndexInfo(T value, IndexRange range) : this()
        {
            Value = value;
            Range = range;
        }
        public IndexInfo(T value, int from, int to) : this(value, new IndexRange(from, to))
        { }

        /// <summary>
        /// Gets the index into a sequence (returned by <see cref="System.Linq.Enumerable.ToLookup{TSource,TKey}(IEnumerable{TSource},Func{TSource,TKey})"/>).
        /// </summary>
        public T Value { get; private set; }

        /// <summary>
        /// Gets the <see cref="T:IndexRange"/> of indices in a sequence.
        /// </summary>
        public IndexRange Range { get; private set; }

        public override bool Equals(object obj)
        {
            // A null or a boxed value of another type returns false.
            return obj is IndexInfo<T> && Equals((IndexInfo<T>)obj);
        }
        public override int GetHashCode()
        {
            // Uses the same value comparer as Equals, so instances that compare equal also hash
            // equal.
            return ValueComparer.GetHashCode(Value) ^ Range.GetHashCode();
        }
        public override string ToString()
        {
            return string.Format("{0}: {1}", Value, Range);
        }

        public bool Equals(IndexInfo<T> other)
        {
            return ValueComparer.Equals(other.Value, this.Value) && other.Range == this.Range;
        }

        /// <summary>
        /// Orders by Value first, then by Range. If Value is null or does not implement
        /// IComparable&lt;T&gt;, the values count as equal and only the ranges decide.
        /// </summary>
        public int CompareTo(IndexInfo<T> other)
        {
            int first = 0;
            {
                var comparable = Value as IComparable<T>;
                if (comparable != null)
                {
                    first = comparable.CompareTo(other.Value);
                }
            }
            if (first != 0)
            {
                return first;
            }
            return Range.CompareTo(other.Range);
        }

        /// <summary>
        /// Compares value and range.
        /// </summary>
        /// <param name="left">Left hand side operand of comparison.</param>
        /// <param name="right">Right hand side operand of comparison.</param>
        /// <returns>True, if both value and range are equal.</returns>
        public static bool operator ==(IndexInfo<T> left, IndexInfo<T> right)
        {
            // Compares values with ValueComparer, as Equals does.
            if(!ValueComparer.Equals(left.Value, right.Value))
            {
                return false;
            }
            return left.Range == right.Range;
        }

        /// <summary>
        /// Compares value and range.
        /// </summary>
        /// <param name="left">Left hand side operand of comparison.</param>
        /// <param name="right">Right hand side operand of comparison.</param>
        /// <returns>True, if either value or range or both are different.</returns>
        public static bool operator !=(IndexInfo<T> left, IndexInfo<T> right)
        {
            return !(left == right);
        }
    }

    /// <summary>
    /// Represents a range of indices.
    /// </summary>
    [Serializable]
    internal struct IndexRange : IEquatable<IndexRange>, IComparable<IndexRange>
    {
        /// <summary>
        /// Gets an empty index range.
        /// </summary>
        public static IndexRange Empty { get; private set; }

        static IndexRange()
        {
            Empty = new IndexRange(int.MinValue, int.MinValue);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="T:IndexRange"/> struct.
        /// </summary>
        /// <param name="start">The start index in a range.</param>
        /// <param name="end">The end index in a range.</param>
        public IndexRange(int start, int end) : this()
        {
            // A range with start equal to end is allowed and covers a single index.
            if (start > end)
            {
                throw new ArgumentException(string.Format("Start should be less than or equal to End. Start = {0}, End = {1}.", start, end), "start");
            }
            Start = start;
            End = end;
        }

        /// <summary>
        /// Gets the start index in a range.
        /// </summary>
        public int Start { get; private set; }

        /// <summary>
        /// Gets the end index in a range.
        /// </summary>
        public int End { get; private set; }

        /// <summary>
        /// Gets the length of a range.
        /// </summary>
        public int Length
        {
            // Both ends are inclusive, so 3 - 5 has length 3. Start int.MinValue with End
            // int.MaxValue wraps to 0 in an unchecked context.
            [DebuggerStepThrough]
            get { return this.End - this.Start + 1; }
        }

        public override bool Equals(object obj)
        {
            return obj is IndexRange && Equals((IndexRange)obj);
        }

        public override int GetHashCode()
        {
            // Equal ranges give equal hashes. For example, 2 - 5 hashes to 7, and any range with
            // Start equal to End hashes to 0.
            return Start ^ End;
        }

        public override string ToString()
        {
            return Start + " - " + End;
        }

        public bool Equals(IndexRange other)
        {
            return other.Start == this.Start && other.End == this.End;
        }

        /// <summary>
        /// Sorts by Start, then by End, so 1 - 4 comes before 1 - 5, which comes before 2 - 3.
        /// </summary>
        public int CompareTo(IndexRange other)
        {
            var first = Start.CompareTo(other.Start);
            if (first == 0)
            {
                return this.End.CompareTo(other.End);
            }
            return first;
        }

        public static bool operator ==(IndexRange left, IndexRange right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(IndexRange left, IndexRange right)
        {
            return !(left == right);
        }
    }
}
