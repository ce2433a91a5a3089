/*
 * Holds one cluster's per-dimension ranges, average values and power, and picks two dimensions in
 * which to view it. GetBestViewDimensionIndexes rates each of the cluster's ranges against the
 * matching whole-data range and pairs the ranges that do not cover their whole dimension. It then
 * walks those pairs from the lowest power product upward until one pair does not overlap another
 * cluster in both dimensions. Ranges, AvarageValues and the entire-range array are all read by the
 * same index, so they must be parallel arrays in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.ClusterAnalysis.Ranges;

namespace IxbeDor.Insight.Common.ClusterAnalysis
{
    [DataContract]
    public class Cluster
    {
        #region Class Fields

        private VisibleRange[] _ranges;
        private object[] _avarageValues;
        private double _power;
        private int _objectsCount;
        /// <summary>
        /// IsSelected and PowerAsString carry no DataMember, so they are not serialized, and
        /// IsSelected reads false after deserialization.
        /// </summary>
        bool _isSelected;

        #endregion

        #region Class Properties

        [DataMember]
        public VisibleRange[] Ranges
        {
            get { return _ranges; }
            set { _ranges = value; }
        }

        [DataMember]
        public double Power {
            get { return _power; }
            set { _power = value; }
        }
        [DataMember]
        public int ObjectsCount {
            get { return _objectsCount; }
            set { _objectsCount = value; }
        }
        [DataMember]
        public object[] AvarageValues {
            get { return _avarageValues; }
            set { _avarageValues = value; }
        }        
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }
        public string PowerAsString
        {
            get
            {
                // Power is a fraction, so 0.1234 gives "12.34%". The # format drops the leading
                // zero, so 0.005 gives ".5%" and 0 gives "%".
                return string.Format("{0:#.##}%", Power * 100);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Rates each range against aEntireRanges[i] and keeps i as its dimension index. Ranges
        /// whose relative power is exactly 1 are dropped; these are ranges as wide as the whole, or
        /// ranges compared against a zero-size whole. The result is sorted in ascending order of
        /// relative power.
        /// </summary>
        private List<SortableRange> GetRangesSortedByRelativePower(VisibleRange[] aEntireRanges)
        {
            List<SortableRange> lList = new List<SortableRange>(Ranges.Length);

            for (int i = 0; i < Ranges.Length; i++)
            {
                SortableRange lSortableRange = new SortableRange(Ranges[i], aEntireRanges[i], i);
                if( lSortableRange.RelativePower != 1 )
                {
                    lList.Add(lSortableRange);
                }                
            }

            lList.Sort();
            return lList;
        }
        /// <summary>
        /// Returns true if some other cluster, compared by reference, overlaps this pair in both of
        /// its dimensions at once. Overlap in only one dimension does not count.
        /// </summary>
        private bool IsIntersectedWithAnotherCluster(SortableRangePair aPair, Cluster[] aClusters)
        {
            foreach (Cluster lCluster in aClusters)
            {
                if (lCluster != this)
                {
                    if (aPair.RangeX.Range.IsIntersectedBy(lCluster.Ranges[aPair.RangeX.DimensionIndex]) && aPair.RangeY.Range.IsIntersectedBy(lCluster.Ranges[aPair.RangeY.DimensionIndex]))
                    {
                        return true;
                    }                    
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the two ranges of the first non-overlapping pair in ascending order of their
        /// relative-power product, with X first. Example: powers 0.2, 0.5 and 0.9 give products
        /// 0.1, 0.18 and 0.45, tried in that order. With fewer than two kept ranges, or when every
        /// pair overlaps, both slots stay null.
        /// </summary>
        public VisibleRange[] GetBestViewDimensionIndexes(VisibleRange[] aEntireRanges, Cluster[] aClusters)
        {
            VisibleRange[] lViewRanges = new VisibleRange[2];

            List<SortableRange> lSortedRanges = GetRangesSortedByRelativePower(aEntireRanges);

            List<SortableRangePair> lRangePairs = new List<SortableRangePair>();
            for (int i = 0; i < lSortedRanges.Count - 1; i++)
            {
                for (int j = i + 1; j < lSortedRanges.Count; j++)
                {
                    lRangePairs.Add(new SortableRangePair(lSortedRanges[i], lSortedRanges[j]));
                }
            }
            
            lRangePairs.Sort();
            foreach (SortableRangePair lPair in lRangePairs)
            {
                if (IsIntersectedWithAnotherCluster(lPair, aClusters) == false)
                {
                    lViewRanges[0] = lPair.RangeX.Range;
                    lViewRanges[1] = lPair.RangeY.Range;

                    return lViewRanges;
                }                
            }

            return lViewRanges;
        }

        public VisibleRange FindRange(System.Guid seriesId)
        {
            // Skips additional ranges and returns the first non-additional range of the series, or
            // null.
            return _ranges.FirstOrDefault(range => range.SeriesId == seriesId && range.IsAdditional == false);
        }

        public object GetAvarage(System.Guid seriesId)
        {
            var range = FindRange(seriesId);
            // IndexOf finds the position of that same range object, and the average at that index
            // is returned; no matching range gives null.
            int idx = range == null ? -1 : System.Array.IndexOf(Ranges, range);
            return idx == -1 ? null : AvarageValues[idx];
        }

        #endregion

        #region Overridable Methods

        public override string ToString()
        {
            return PowerAsString;
        }

        #endregion
    }
}
