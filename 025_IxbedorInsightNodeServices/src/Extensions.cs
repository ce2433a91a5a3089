/*
 * Groups items by equality, using the given comparer or the dictionary's default when it is null,
 * and returns one IGrouping per distinct item, keyed by the first item seen for that group. The
 * whole source is read into a dictionary of ChunkedList buckets before any group is yielded. Each
 * group is a read-only wrapper over its bucket.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixbedor.Insight.Node.Services
{
    static partial class Extensions
    {

        public static IEnumerable<IGrouping<T, T>> CustomGroupBy<T>(
          this IEnumerable<T> source, IEqualityComparer<T> comparer = null)
        {
            // The check sits here, outside the iterator, so a null source throws at call time
            // instead of at first enumeration.
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return CustomGroupByIterator(source, comparer);
        }

        static IEnumerable<IGrouping<T, T>> CustomGroupByIterator<T>(
          IEnumerable<T> source, IEqualityComparer<T> comparer = null)
        {
            var groups = new Dictionary<T, IList<T>>(1000, comparer);
            foreach (var item in source)
            {
                IList<T> groupItems;
                if (!groups.TryGetValue(item, out groupItems))
                {
                    groupItems = new ChunkedList<T>(1000000);
                    groups.Add(item, groupItems);
                }

                groupItems.Add(item);
            }

            foreach (var group in groups)
                yield return new Grouping<T>(group.Key, group.Value);
        }
        #region Nested classes

        [System.Diagnostics.DebuggerDisplay("Key = {Key}, Elements = {Count}")]
        sealed class Grouping<T> : System.Collections.ObjectModel.ReadOnlyCollection<T>, IGrouping<T, T>
        {
            public Grouping(T key, IList<T> elements)
              : base(elements)
            {
                Key = key;
            }

            public T Key { get; private set; }
        }

        #endregion

    }
}
