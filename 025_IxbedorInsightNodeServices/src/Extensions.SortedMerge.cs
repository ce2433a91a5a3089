using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixbedor.Insight.Node.Services
{
    static partial class Extensions
    {

        /// <summary>
        /// Merges sequences that are each sorted ascending into one ascending sequence.
        /// </summary>
        public static IEnumerable<T> MergeSorted<T>
            (this IEnumerable<IEnumerable<T>> source) where T : IComparable<T>
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return MergeSortedIterator(source);
        }

        static IEnumerable<T> MergeSortedIterator<T>
            (IEnumerable<IEnumerable<T>> source) where T : IComparable<T>
        {
            // Empty sequences drop out here. Each current head becomes a dictionary key, so two
            // heads that are equal at the same time throw ArgumentException, here or when re-added
            // below.
            var enumerators = source.Select(x => x.GetEnumerator())
                .Where(e => e.MoveNext())
                .ToDictionary(e => e.Current);
           
            var sorted = new SortedDictionary<T, IEnumerator<T>>(enumerators);

            while (sorted.Count > 0)
            {
                var firstKey = sorted.Keys.First();
                var enumerator = sorted[firstKey];
                // The minimum head is removed before its enumerator advances. Its next item is
                // re-added under the new key.
                sorted.Remove(firstKey);

                yield return enumerator.Current;
                if (enumerator.MoveNext())
                {
                    sorted.Add(enumerator.Current, enumerator);
                }
                else
                {
                    enumerator.Dispose();
                }
            }
        }
    }
}
