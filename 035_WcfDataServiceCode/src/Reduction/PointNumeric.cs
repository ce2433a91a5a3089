/*
 * Point with numeric coordinates. All such points share the empty chunk key, so they fall into a
 * single chunk, and they sort by X.
 */
using System;
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code.Reduction
{
    public class PointNumeric : Point, IComparable
    {
        #region Atributes

        private double _x;
        private double _y;

        #endregion

        #region Public API

        public double X
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
            }
        }

        public double Y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
            }
        }

        #endregion

        public PointNumeric(double x, double y, string seriesKey, ResultRow row) : base(seriesKey, row)
        {
            _x = x;
            _y = y;
        }

        public override ChunkKey GetChunkKey()
        {
            return ChunkKey.Empty;
        }

        /// <summary>
        /// Returns the chosen coordinate plus or minus the radius. Example: x = 5, radius 2 gives 7
        /// for the upper limit and 3 for the lower.
        /// </summary>
        public double GetLimit(bool isFirstDimension, bool isUpperLimit, double radius)
        {
            return GetLimit(isFirstDimension ? _x : _y, isUpperLimit, radius);
        }

        private double GetLimit(double value, bool isUpperLimit, double radius)
        {
            return value + radius * (isUpperLimit ? 1 : -1);
        }

        /// <summary>
        /// Inclusive: a point exactly at the limit counts as inside.
        /// </summary>
        public bool InXLimit(double limit)
        {
            return _x >= limit;
        }

        /// <summary>
        /// Inclusive at both ends.
        /// </summary>
        public virtual bool InYLimits(double y1, double y2)
        {
            return _y >= y1 && _y <= y2;
        }

        /// <summary>
        /// Orders by X only, so points with equal X compare as 0. Null or a non-numeric point
        /// throws ArgumentException. PointMixed points compare normally.
        /// </summary>
        public int CompareTo(object obj)
        {
            PointNumeric point = obj as PointNumeric;
            if (point == null)
                throw new ArgumentException("Invalid object type to compare");
            return _x.CompareTo(point._x);
        }
    }
}
