/*
 * Immutable pair of a path, given as a non-null list of integers, and its count; the count is
 * stored without any range check.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public sealed class ProcessPathGroupingItem : IProcessPathGroupingItem
    {
        public ProcessPathGroupingItem(IReadOnlyList<int> path, int count)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            Path = path;
            Count = count;
        }

        public IReadOnlyList<int> Path { get; }

        public int Count { get; }
    }
}
