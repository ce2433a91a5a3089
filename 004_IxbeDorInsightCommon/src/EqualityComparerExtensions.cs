using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Helpers over equality comparers.
    /// </summary>
    public static class EqualityComparerExtensions
    {
        /// <summary>
        /// The same comparison, with each instance's hash code computed once and kept while the
        /// instance lives (for costly hashes of objects that do not change while compared).
        /// </summary>
        public static IEqualityComparer<T> Cached<T>(this IEqualityComparer<T> comparer) where T : class
        {
            if (comparer == null)
                throw new ArgumentNullException(nameof(comparer));

            return new CachedEqualityComparer<T>(comparer);
        }

        private sealed class CachedEqualityComparer<T> : IEqualityComparer<T> where T : class
        {
            private readonly IEqualityComparer<T> _comparer;
            private readonly ConditionalWeakTable<T, object> _hashCodes = new ConditionalWeakTable<T, object>();

            public CachedEqualityComparer(IEqualityComparer<T> comparer)
            {
                _comparer = comparer;
            }

            public bool Equals(T x, T y)
            {
                return _comparer.Equals(x, y);
            }

            public int GetHashCode(T obj)
            {
                if (obj == null)
                    return _comparer.GetHashCode(obj);

                return (int)_hashCodes.GetValue(obj, item => _comparer.GetHashCode(item));
            }
        }
    }
}
