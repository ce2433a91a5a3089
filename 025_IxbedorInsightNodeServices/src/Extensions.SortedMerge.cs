/*
 * Performs a lazy k-way merge of sequences that are each already sorted by their IComparable<T>
 * order. A SortedDictionary files each enumerator under its current head, so the smallest pending
 * head is always the first key. After that value is yielded, the enumerator advances and is filed
 * again under its new head, or is disposed when it runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixbedor.Insight.Node.Services
{
    static partial class Extensions
    {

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
            // Empty sequences drop out here. Each current head becomes a dictionary key, and heads
            // that are equal at the same time share one key, queued in arrival order.
            var enumerators = source.Select(x => x.GetEnumerator())
                .Where(e => e.MoveNext());
           
            var sorted = new SortedDictionary<T, Queue<IEnumerator<T>>>();
            foreach (var e in enumerators)
                AddHead(sorted, e);

            // Example: inputs [1,3] and [1,2] start with key 1 holding both enumerators, and the
            // output is 1, 1, 2, 3, with the two 1s in queue order.
            while (sorted.Count > 0)
            {
                var firstKey = sorted.Keys.First();
                var queue = sorted[firstKey];
                var enumerator = queue.Dequeue();
                // An empty queue is removed so the next First() lands on a live head.
                if (queue.Count == 0)
                    sorted.Remove(firstKey);

                // Current is read before MoveNext, because the move replaces it.
                yield return enumerator.Current;
                if (enumerator.MoveNext())
                {
                    AddHead(sorted, enumerator);
                }
                else
                {
                    enumerator.Dispose();
                }
            }
        }

        private static void AddHead<T>
            (SortedDictionary<T, Queue<IEnumerator<T>>> sorted, IEnumerator<T> e) where T : IComparable<T>
        {
            Queue<IEnumerator<T>> queue;
            if (!sorted.TryGetValue(e.Current, out queue))
            {
                queue = new Queue<IEnumerator<T>>();
                sorted.Add(e.Current, queue);
            }
            queue.Enqueue(e);
        }
    }
}
