/*
 * A range over a set of discrete values, kept both as an index-to-value array and as a
 * value-to-index map. Relative power compares value counts. Intersection looks up the other
 * range's values in this range's map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace IxbeDor.Insight.Common.ClusterAnalysis.Ranges
{
    [DataContract]
    public class NominalRange : VisibleRange
    {
        #region Class Fields
        private object[] _valueByIndex;
        private Dictionary<object, int> _indexByValue;
        private double _step;
        #endregion Class Fields

        #region Constructors
        /// <summary>
        /// The map is copied entry by entry and the array is shallow-cloned, so later changes to
        /// the caller's collections do not reach this range. Step is 1 divided by the map's count:
        /// 4 values give 0.25, and an empty map gives positive infinity.
        /// </summary>
        public NominalRange(string aDimensionDescription, Guid seriesId, bool isAdditional, object[] aValueByIndex, Dictionary<object, int> aIndexByValue):base(aDimensionDescription, seriesId, isAdditional)
        {
            _indexByValue = new Dictionary<object, int>(aIndexByValue.Count);
            foreach (KeyValuePair<object, int> pair in aIndexByValue)
            {
                _indexByValue.Add(pair.Key, pair.Value);
            }

            _valueByIndex = (object[])aValueByIndex.Clone();

            _step = 1.0 / _indexByValue.Count;
        }
        #endregion Constructors

        #region Class Properties
        [DataMember]
        public object[] ValueByIndex
        {
            get { return _valueByIndex; }
            set { _valueByIndex = value; }
        }

        [DataMember]
        public Dictionary<object, int> IndexByValue
        {
            get { return _indexByValue; }
            set { _indexByValue = value; }
        }

        [DataMember]
        public double Step
        {
            get { return _step; }
            set { _step = value; }
        }
        #endregion Class Properties

        #region Base Class Overrides
        /// <summary>
        /// Returns this range's value count over the whole range's value count, so 3 of 12 values
        /// gives 0.25. An empty whole range returns 1, and Cluster then drops this dimension.
        /// aEntireRange must be a NominalRange, or the cast throws.
        /// </summary>
        public override double GetRelativePower(VisibleRange aEntireRange)
        {
            int  pow = ((NominalRange)aEntireRange)._valueByIndex.Length;
            if (pow == 0)
            {
                return 1;
            }

            return (double)_valueByIndex.Length / (double)pow;
        }
        
        /// <summary>
        /// Returns true when at least one of aRange's values is a key in this range's map. aRange
        /// must be a NominalRange.
        /// </summary>
        public override bool IsIntersectedBy(VisibleRange aRange)
        {
            var lIntersectionIndexes = GetIntersectionIndexes((NominalRange)aRange);
            return lIntersectionIndexes.Count > 0;
        }
        #endregion Base Class Overrides

        /// <summary>
        /// Returns this range's indexes of the values both ranges share, sorted ascending. Values
        /// match through the dictionary's default Equals and GetHashCode for object keys.
        /// </summary>
        private List<int> GetIntersectionIndexes(NominalRange aRange)
        {
            var lResult = new List<int>( 
                aRange._valueByIndex
                .Where(obj => _indexByValue.ContainsKey(obj))
                .Select(obj=>_indexByValue[obj]));

            lResult.Sort();

            return lResult;
        }

        /// <summary>
        /// Example: values a and b give "2 values: {a, b}", one value gives "1 value: {a}", and
        /// none gives "0 values".
        /// </summary>
        public override string ToString()
        {
            StringBuilder lBuilder = new StringBuilder();
            for (int i = 0; i < _valueByIndex.Length; i++)
            {
                lBuilder.Append(_valueByIndex[i]);
                if( i != _valueByIndex.Length-1)
                {
                    lBuilder.Append(", ");
                }
            }

            if (_valueByIndex.Length == 0)
            {
                return "0 values";
            }

            return string.Format("{0} value{1}: {{{2}}}", _valueByIndex.Length, _valueByIndex.Length != 1 ? "s" : "",
                                 lBuilder);
        }
    }
}
