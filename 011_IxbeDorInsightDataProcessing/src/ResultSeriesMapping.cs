/*
 * Identifies one result series by a pair of indexes: an entry of the parameters list and a series
 * within that entry, which ResultMapping checks against its Parameters. The public constructor
 * admits only non-negative indexes, so a negative ParametersIndex is reserved for the Missing
 * sentinel, which is what IsMissing tests. Create builds mappings for consecutive series of one
 * entry, and equality compares both indexes.
 */
using IxbeDor.Insight.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    public readonly struct ResultSeriesMapping :
         IEquatable<ResultSeriesMapping>
    {
        /// <summary>
        /// Sentinel with ParametersIndex -1 and SeriesIndex 0. Note that
        /// default(ResultSeriesMapping) is 0[0], equal to Single, not Missing.
        /// </summary>
        public static ResultSeriesMapping Missing
        {
            get;
        } = new ResultSeriesMapping(missing: true);

        public static ResultSeriesMapping Single
        {
            get;
        } = new ResultSeriesMapping(0, 0);

        public ResultSeriesMapping(int parametersIndex, int seriesIndex)
        {
            if (parametersIndex < 0)
            {
                throw new ArgumentOutOfRangeException(
                    "parametersIndex",
                    parametersIndex,
                    "parametersIndex < 0");
            }
            if (seriesIndex < 0)
            {
                throw new ArgumentOutOfRangeException(
                    "seriesIndex",
                    seriesIndex,
                    "seriesIndex < 0");
            }

            ParametersIndex = parametersIndex;
            SeriesIndex     = seriesIndex;
        }
        /// <summary>
        /// Chaining to this() zeroes both properties first, so SeriesIndex stays 0; passing false
        /// throws, so this constructor only ever builds the sentinel.
        /// </summary>
        private ResultSeriesMapping(bool missing) :
            this()
        {
            if (!missing)
            {
                throw new ArgumentOutOfRangeException(
                    "missing",
                    missing,
                    string.Empty);
            }

            ParametersIndex = -1;
        }

        /// <summary>
        /// The index of <see cref="ObjectQueryParameters"/> and
        /// <see cref="ResultTableConfig"/> to use.
        /// </summary>
        public int ParametersIndex
        {
            get;
        }
        /// <summary>
        /// The index of the <see cref="ResultSeries"/> within the
        /// <see cref="ResultTableConfig"/> of the <see cref="ObjectQueryParameters"/>
        /// at index <see cref="ParametersIndex"/>.
        /// </summary>
        public int SeriesIndex
        {
            get;
        }

        public bool IsMissing => ParametersIndex < 0;

        /// <summary>
        /// Range throws at once for a negative count and yields nothing for zero, while a negative
        /// parametersIndex throws only on enumeration. Example: Create(3, 1) gives 1[0], 1[1],
        /// 1[2].
        /// </summary>
        public static IEnumerable<ResultSeriesMapping> Create(int seriesesCount, int parametersIndex = 0)
        {
            return Enumerable.Range(0, seriesesCount)
                             .Select(seriesIndex => new ResultSeriesMapping(parametersIndex, seriesIndex));
        }
        #region Equality

        public override bool Equals(object obj)
        {
            // The default fallback is never compared, because the is check rejects null and other
            // types first.
            var other = obj as ResultSeriesMapping? ?? default(ResultSeriesMapping);
            return obj is ResultSeriesMapping && Equals(other);
        }
        public override int GetHashCode()
        {
            return ParametersIndex.RotateRight(0) ^
                   SeriesIndex    .RotateRight(1);
        }
        public override string ToString()
        {
            // This text appears in ResultMapping's invalid-mapping message, e.g. 2[5].
            return IsMissing ?
                   "Missing" :
                   ParametersIndex + "[" + SeriesIndex + "]";
        }
        public bool Equals(ResultSeriesMapping other)
        {
            return other.ParametersIndex == ParametersIndex &&
                   other.SeriesIndex     == SeriesIndex;
        }
        public static bool operator ==(ResultSeriesMapping left, ResultSeriesMapping right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(ResultSeriesMapping left, ResultSeriesMapping right)
        {
            return !(left == right);
        }

        #endregion Equality
    }
}
