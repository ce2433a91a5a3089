/*
 * Base for time-grid dimensions that derive a value from a row's date. The date is parsed with the
 * same helper the date dimension uses, and the subclass maps it to a value. The matching analyzed
 * dimension is numeric, labelled with the visible grid name.
 */
using IxbeDor.Insight.DataProcessing;
using ScatterClusterAnalysis.Engine.AnalyzedDimensions;
using ScatterClusterAnalysis.Engine.Stuff;
using System;

namespace ScatterClusterAnalysis.Engine.ExpandedDimensions.TimeGridDimensions
{
    internal abstract class NumericTimeGridDimension : AdditionalDimension, IAdditionalDimension
    {
        /// <summary>
        /// Subclasses choose which value derived from the parsed date becomes the grid value.
        /// </summary>
        protected abstract object GetValue(DateTime aDateTime);

        protected NumericTimeGridDimension(Dimension aOriginalDimension, string aTimeGridName) : base(aOriginalDimension, aTimeGridName)
        {
        }

        public AnalyzedDimension CreateAnalyzedDimension(ClusterObject[] aObjects, int aIndex)
        {
            return new NumericDimension(aObjects, aIndex, _visibleName, _dimension.SeriesId, true, ConverterToDouble.SimpleConverter);
        }

        public object GetValue(ResultRow aRealObject)
        {
            return GetValue(DateTimeExpandedDimension.GetDateTimeValue(_dimension, aRealObject));
        }
    }
}
