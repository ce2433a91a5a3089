/*
 * A point with numeric X and Y whose instances all report ChunkKey.Empty, so they share one chunk.
 * It supplies the limits around a point, range checks against those limits, and an ordering by X
 * alone.
 */
using System;
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code.Reduction
{
    public class PointNumeric : Point, IComparable
    {
        private double _x;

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

        private double _y;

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

        public PointNumeric(double x, double y,string seriesKey, ResultRow row)
            : base(seriesKey, row)
        {
            _x = x;
            _y = y;
        }

        public override ChunkKey GetChunkKey()
        {
            return ChunkKey.Empty;
        }

        /// <summary>
        /// Returns the chosen coordinate plus or minus radius: for X = 10 and radius 2, the upper
        /// limit is 12 and the lower limit is 8.
        /// </summary>
        public double GetLimit(bool isFirstDimension, bool isUpperLimit, double radius)
        {
            return GetLimit(isFirstDimension ? _x : _y, isUpperLimit, radius);
        }

        private double GetLimit(double value, bool isUpperLimit, double radius)
        {
            return value + (radius * (isUpperLimit ? 1 : -1));
        }

        public bool InXLimit(double limit)
        {
            return _x >= limit;
        }

        /// <summary>
        /// Inclusive at both ends; the mixed subclass overrides it to accept every Y.
        /// </summary>
        public virtual bool InYLimits(double y1, double y2)
        {
            return _y >= y1 && _y <= y2;
        }

        /// <summary>
        /// Orders by X only, so points with equal X compare as 0 whatever their Y; a null or
        /// non-numeric argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            PointNumeric point = obj as PointNumeric;
            if (point == null)
            {
                throw new ArgumentException("Invalid object type to compare");
            }
            return _x.CompareTo(point._x);
        }
    }
}
