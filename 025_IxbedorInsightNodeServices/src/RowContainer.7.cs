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
        /// Shared lookup from a value's type to the comparer used when rows are filtered or grouped
        /// by it. Exposed read-only so no caller can change it for others.
        /// </summary>
        public static readonly ReadOnlyDictionary<Type, IComparer> CustomComparers = new Dictionary<Type, IComparer>
        {
            {typeof (bool), Comparer<bool>.Default },
            { typeof(bool?), Comparer<bool?>.Default},
            {typeof(Guid), Comparer<Guid>.Default},
            {typeof(Guid?), Comparer<Guid?>.Default },
            {typeof(byte[]), Comparer<byte[]>.Default}
        }.AsReadOnly();
        #endregion

        #region Constants
        /// <summary>
        /// One shared read-only list holding a single unbounded time span, for callers that need
        /// "all time" as a list of ranges.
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
        /// Wraps start and end in an IndexRange. Type inference supplies T from the value.
        /// </summary>
        public static IndexInfo<T> Create<T>(T value, int start, int end)
        {
            return new IndexInfo<T>(value, new IndexRange(start, end));
        }
    }
}
