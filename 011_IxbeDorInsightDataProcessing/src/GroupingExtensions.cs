using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Builds groupings outside of a GroupBy.
    /// </summary>
    internal static class GroupingExtensions
    {
        /// <summary>
        /// Returns a grouping with the given key over the given elements; the elements are copied,
        /// so later changes to the source do not reach the grouping.
        /// </summary>
        public static IGrouping<TKey, TElement> CreateGrouping<TKey, TElement>(this TKey key, IEnumerable<TElement> elements)
        {
            if (elements == null)
                throw new ArgumentNullException(nameof(elements));

            return new Grouping<TKey, TElement>(key, elements.ToList());
        }

        private sealed class Grouping<TKey, TElement> : IGrouping<TKey, TElement>
        {
            private readonly IReadOnlyList<TElement> elements;

            public Grouping(TKey key, IReadOnlyList<TElement> elements)
            {
                Key = key;
                this.elements = elements;
            }

            public TKey Key { get; }

            public IEnumerator<TElement> GetEnumerator() => elements.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
