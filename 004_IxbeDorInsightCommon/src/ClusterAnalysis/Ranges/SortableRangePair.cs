/*
 * Pairs two rated ranges and orders pairs by the product of their relative powers. For example, a
 * pair of 0.2 and 0.5 (product 0.1) sorts before a pair of 0.3 and 0.4 (product 0.12).
 */
using System;

namespace IxbeDor.Insight.Common.ClusterAnalysis.Ranges
{
    public class SortableRangePair : IComparable
    {
        public readonly SortableRange RangeX;
        public readonly SortableRange RangeY;

        public SortableRangePair(SortableRange aRangeX, SortableRange aRangeY)
        {
            RangeX = aRangeX;
            RangeY = aRangeY;
        }

        #region Implementation of IComparable

        public int CompareTo(object obj)
        {
            var vector = (SortableRangePair) obj;
            return (RangeX.RelativePower * RangeY.RelativePower).CompareTo(vector.RangeX.RelativePower * vector.RangeY.RelativePower);
        }
        #endregion
    }
}
