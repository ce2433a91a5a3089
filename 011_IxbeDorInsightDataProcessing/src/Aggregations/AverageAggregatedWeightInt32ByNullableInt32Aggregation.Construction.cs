using IxbeDor.Insight.DataProcessing.Aggregations;
using System;
using System.Diagnostics;
// ReSharper disable PossibleMultipleEnumeration

// ReSharper disable once CheckNamespace
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Aggregated: Weight: AverageAggregatedWeight(Int32, Nullable<Int32>). Result: double.
    /// </summary>
    [DebuggerDisplay("<AverageAggregatedWeight, int, int?>")]
    internal sealed partial class AverageAggregatedWeightInt32ByNullableInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>
    {
        #region Construction / Destruction

        /// <summary>
        /// Creates new instance.
        /// </summary>
        public AverageAggregatedWeightInt32ByNullableInt32Aggregation(Func<TModel, int> resultSelector, Func<TModel, int?> weightSelector)
        {
            // Both selectors are checked when the object is constructed, so a missing selector
            // fails early.
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }


        /// <summary>
        /// Gets the result selector.
        /// </summary>
        private Func<TModel, int> ResultSelector { get; }

        /// <summary>
        /// Gets the weight selector.
        /// </summary>
        private Func<TModel, int?> WeightSelector { get; }

        #endregion
    }
}
