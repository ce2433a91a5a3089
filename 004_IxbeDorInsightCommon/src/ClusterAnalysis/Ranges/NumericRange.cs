/*
 * A closed numeric interval whose Width, Max - Min, is computed once in the constructor; setting
 * Min or Max later does not update Width. Relative power is the ratio of this width to the whole
 * range's width. IsIntersectedBy tests for overlap but does not count ranges that only touch at
 * one end.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.ClusterAnalysis.Ranges
{
    [DataContract]
    public class NumericRange : VisibleRange
    {
        #region Class Fields

        private double _min;
        private double _max;
        private double _width;

        #endregion Class Fields

        #region Constructors
        
        public NumericRange(string aDimensionDescription, Guid seriesId, bool isAdditional, double aMin, double aMax) : base(aDimensionDescription, seriesId, isAdditional)
        {
            _min = aMin;
            _max = aMax;
            _width = _max - _min;
        }

        #endregion Constructors

        #region Class Properties

        [DataMember]
        public double Min
        {
            get { return _min; }
            set { _min = value; }
        }
        [DataMember]
        public double Max
        {
            get { return _max; }
            set { _max = value; }
        }
        [DataMember]
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
        
        /// <summary>
        /// A zero-width range; used as the whole range, it makes GetRelativePower return 1.
        /// </summary>
        public bool IsEmpty
        {
            get { return _min == _max; }
        }

        #endregion Class Properties

        #region Base Class Overrides

        /// <summary>
        /// Example: width 2 against a whole width of 10 gives 0.2. A zero-width whole returns 1.
        /// aEntireRange must be a NumericRange.
        /// </summary>
        public override double GetRelativePower(VisibleRange aEntireRange)
        {
            var pow = ((NumericRange)aEntireRange)._width;
            if (pow == 0)
            {
                return 1;
            }

            return _width / pow;
        }

        /// <summary>
        /// The first branch handles this Min lying inside aRange, and the second handles aRange's
        /// Min lying inside this range. Example: this [0; 1] and aRange [-1; 0] take the first
        /// branch: Min(1, 0) is 0, which equals _min, and _min equals aRange.Max but not
        /// aRange.Min, so the result is false. This [-1; 1] and aRange [0; 2] take the second
        /// branch: 0 differs from Min(1, 2), which is 1, so the result is true.
        /// </summary>
        public override bool IsIntersectedBy(VisibleRange aRange)
        {
            var range = ((NumericRange)aRange);

            // check possible intersections/positions
            // A (-1,1) B (0,1) result - intersection
            // A (-1,1) B (-1,1) result - intersection
            // A (-1,1) B (-2,2) result - intersection
            // A (-1,0) B (0,1) result - nothing (because range is {from, till})
            if(range._min <= _min && _min <= range._max)
            {
                return _min != Math.Min(_max,range._max) || (_min != range._max || _min == range._min);
            }
            if(_min <= range._min && range._min <= _max)
            {
                return range._min != Math.Min(_max,range._max) || (range._min != _max && ! (range._min == _min));
            }
            return false;
        }
        #endregion Base Class Overrides

        public override string ToString()
        {
            return string.Format("[{0}; {1}]", _min, _max);
        }
    }
}
