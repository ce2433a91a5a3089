/*
 * Maps a date-valued dimension onto one slot of each cluster object. The date is read from the
 * object's underlying result row, converted to DateTime and stored at the dimension's start index.
 * That slot is later wrapped in a numeric analyzed dimension that turns dates into doubles. The
 * static conversion helper is shared with the time-grid dimensions, so both parse dates the same
 * way.
 */
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataProcessing;
using ScatterClusterAnalysis.Engine.AnalyzedDimensions;
using ScatterClusterAnalysis.Engine.Stuff;
using System;

namespace ScatterClusterAnalysis.Engine.ExpandedDimensions
{
    internal class DateTimeExpandedDimension : ExpandedDimension
    {
        public DateTimeExpandedDimension(Dimension aDimension, int aStartIndex) : base(aDimension, aStartIndex)
        {
        }

        public override ClusterObject[] FillClusterObject(ClusterObject aClusterObject)
        {
            aClusterObject[_startIndex] = GetDateTimeValue(aClusterObject.RealObject);
            // Null is returned because this dimension only writes into the given object and
            // creates no new ones.
            return null;
        }

        public override void FillAnalyzedDimensions(AnalyzedDimension[] aAnalyzedDimensions, ClusterObject[] aObjects)
        {
            aAnalyzedDimensions[_startIndex] = new NumericDimension(aObjects, _startIndex, _dimension.ToString(), _dimension.SeriesId, false, ConverterToDouble.DateTimeConverter);
        }

        private DateTime GetDateTimeValue(ResultRow aRealObject)
        {
            return GetDateTimeValue(_dimension, aRealObject);
        }

        public static DateTime GetDateTimeValue(Dimension aDimension, ResultRow aRealObject)
        {
            DateTime value;
            TypeConversion.TryCreateDateTimeValue(aDimension.GetValue(aRealObject), out value);
            return value;
        }
    }
}
