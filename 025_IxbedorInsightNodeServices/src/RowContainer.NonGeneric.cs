/*
 * Holds non-generic helpers for RowContainer: a read-only table of comparers keyed by type, a
 * shared one-element list containing DateTimeRange.Infinity, and factory methods that build
 * IndexInfo values from a value and an index range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services
{
    internal sealed partial class RowContainer<TModel>
    {
    }

    internal static class RowContainer
    {
        #region IComparers
        /// <summary>
        /// Byte arrays get a custom comparer because arrays do not implement IComparable, so
        /// Comparer&lt;byte[]&gt;.Default cannot order them.
        /// </summary>
        public static readonly ReadOnlyDictionary<Type, IComparer> CustomComparers = new Dictionary<Type, IComparer>
        {
            {typeof (bool), Comparer<bool>.Default },
            { typeof(bool?), Comparer<bool?>.Default},
            {typeof(Guid), Comparer<Guid>.Default},
            {typeof(Guid?), Comparer<Guid?>.Default },
            {typeof(byte[]), Comparer<byte[]>.Create(CompareByteArrays)}
        }.AsReadOnly();

        private static int CompareByteArrays(byte[] x, byte[] y)
        {
            // The same reference, including two nulls, compares equal, and null sorts before any
            // array.
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            // Bytes are compared in order over the shorter length; if that prefix matches, the
            // shorter array sorts first, so {1,2} comes before {1,2,0}.
            int length = Math.Min(x.Length, y.Length);
            for (int i = 0; i < length; i++)
            {
                int result = x[i].CompareTo(y[i]);
                if (result != 0) return result;
            }
            return x.Length.CompareTo(y.Length);
        }
        #endregion

        #region Constants
        /// <summary>
        /// One static instance shared by every caller; the ReadOnlyCollection wrapper blocks
        /// changes to it.
        /// </summary>
        public static readonly IReadOnlyList<DateTimeRange> InfinityRange = new ReadOnlyCollection<DateTimeRange>(new[] { DateTimeRange.Infinity });
        #endregion
    }

    internal static class IndexInfo
    {
        public static IndexInfo<T> Create<T>(T value, IndexRange range)
        {
            return new IndexInfo<T>(value, range);
        }

        /// <summary>
        /// Wraps start and end in an IndexRange and builds the result the same way as the overload
        /// above.
        /// </summary>
        public static IndexInfo<T> Create<T>(T value, int start, int end)
        {
            return new IndexInfo<T>(value, new IndexRange(start, end));
        }
    }
}
