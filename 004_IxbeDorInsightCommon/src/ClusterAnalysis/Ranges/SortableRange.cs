/*
 * Wraps a cluster range together with its dimension index and with its relative power against the
 * whole range, which is computed once at construction. CompareTo orders by that power ascending
 * and throws if obj is not a SortableRange.
 */
using System;

namespace IxbeDor.Insight.Common.ClusterAnalysis.Ranges
{
    public class SortableRange : IComparable
    {
        public readonly int DimensionIndex;
        public readonly double RelativePower;
        public readonly VisibleRange Range;

        public SortableRange(VisibleRange aClusterRange, VisibleRange aEntireRange, int aDimensionIndex)
        {
            RelativePower = aClusterRange.GetRelativePower(aEntireRange);
            Range = aClusterRange;
            DimensionIndex = aDimensionIndex;
        }

        public int CompareTo(object obj)
        {
            return RelativePower.CompareTo(((SortableRange)obj).RelativePower);
        }
    }

}
