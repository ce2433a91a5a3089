/*
 * Merges several sequences of IndexInfo<int>, each already ordered by Value and then by
 * Range.Start, into one sequence in that same order. MergeSortedEx checks the argument at call
 * time and hands off to MergeSortedExIterator. That method folds the inputs pairwise: the first is
 * merged with the second, that result with the third, and so on. Nothing is read from the inner
 * sequences until the result is enumerated. MergeWith does each two-way merge lazily and drains
 * whichever side is left once the other runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services
{
    static partial class Extensions
    {

        public static IEnumerable<IndexInfo<int>> MergeSortedEx
            (this IEnumerable<IEnumerable<IndexInfo<int>>> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return MergeSortedExIterator(source);
        }

        public static IEnumerable<IndexInfo<int>> MergeSortedExIterator
            (this IEnumerable<IEnumerable<IndexInfo<int>>> source)
        {
            using (var e = source.GetEnumerator())
            {
                // No inner sequences gives an empty result, and a single one is returned as it is,
                // with no merge.
                if (!e.MoveNext())
                    return Enumerable.Empty<IndexInfo<int>>();

                var working = e.Current;
                while (e.MoveNext())
                {
                    // The chain is left-deep: for inputs A, B, C the result is (A merged with B)
                    // merged with C, so items of A pass through every merge.
                    working = working.MergeWith(e.Current);
                }

                return working;
            }
        }

        private static IEnumerable<IndexInfo<int>> MergeWith<TEnumerable1, TEnumerable2>
            (this TEnumerable1 source, TEnumerable2 destination)
            where TEnumerable1: IEnumerable<IndexInfo<int>>
            where TEnumerable2: IEnumerable<IndexInfo<int>>
        {
            using (var sourceEnumerator = source.GetEnumerator())
            {
                if (!sourceEnumerator.MoveNext())
                {
                    using (var emptyEnumerator = destination.GetEnumerator())
                    {
                        while (emptyEnumerator.MoveNext())
                            yield return emptyEnumerator.Current;
                    }
                    yield break;
                }

                using (var destinationEnumerator = destination.GetEnumerator())
                {
                    if (!destinationEnumerator.MoveNext())
                    {
                        yield return sourceEnumerator.Current;
                        while(sourceEnumerator.MoveNext())
                            yield return sourceEnumerator.Current;
                        yield break;
                    }

                    while (true)
                    {
                        var sourceInfo = sourceEnumerator.Current;
                        var destinationInfo = destinationEnumerator.Current;
                        // Source goes first only when its Value is smaller, or the Values match
                        // and its Range.Start is smaller. On equal Value and Start the destination
                        // item, from the later input, goes first. Example: source [1,4] and
                        // destination [2,3] yield 1, 2, 3, then 4.
                        if (sourceInfo.Value < destinationInfo.Value || (sourceInfo.Value == destinationInfo.Value && sourceInfo.Range.Start < destinationInfo.Range.Start))
                        {
                            yield return sourceEnumerator.Current;
                            if (!sourceEnumerator.MoveNext())
                            {
                                // destinationInfo still holds the head read before the source
                                // advanced, so it is emitted before the rest of the destination is
                                // drained.
                                yield return destinationInfo;
                                while (destinationEnumerator.MoveNext())
                                    yield return destinationEnumerator.Current;
                                yield break;
                            }
                        }
                        else
                        {
                            yield return destinationEnumerator.Current;
                            if (!destinationEnumerator.MoveNext())
                            {
                                yield return sourceInfo;
                                while (sourceEnumerator.MoveNext())
                                    yield return sourceEnumerator.Current;
                                yield break;
                            }
                        }
                    }
                }
            }
        }
    }
}
