/*
 * Builds per-record aggregators that read an int result and a nullable double weight, and names
 * the merge stage. Each Aggregator sums results and weights and counts records, and reports the
 * plain mean with the weight total. A null weight adds 0 but the record still counts toward the
 * mean: results 4 and 8 with weights 1.5 and null give value 6 and weight 1.5. Next returns the
 * shared singleton that merges these partials by weight.
 */
using IxbeDor.Insight.DataProcessing.Aggregations;
using System;
using System.Diagnostics;
// ReSharper disable PossibleMultipleEnumeration

// ReSharper disable once CheckNamespace
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Aggregated: Weight: AverageAggregatedWeight(Int32, Nullable<Double>). Result: double.
    /// </summary>
    [DebuggerDisplay("<AverageAggregatedWeight, int, double?>")]
    internal sealed partial class AverageAggregatedWeightInt32ByNullableDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        #region Construction / Destruction

        /// <summary>
        /// Creates new instance.
        /// </summary>
        public AverageAggregatedWeightInt32ByNullableDoubleAggregation(Func<TModel, int> resultSelector, Func<TModel, double?> weightSelector)
        {
            // Selectors are checked before assignment, so an instance never holds a null delegate,
            // and the aggregator calls them unchecked; the weight selector may still return null.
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
        private Func<TModel, double?> WeightSelector { get; }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public IAggregator<TModel, WeightedResult<double, double>> GetAggregator()
        {
            // Each call returns a new Aggregator with empty sums that reads the selectors through
            // this owner.
            return new Aggregator(this);
        }

        /// <inheritdoc />
        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
        {
            // The merge singleton keeps no state, so all aggregations of this kind share it.
            return AverageAggregatedWeightInt32ByNullableDoubleNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightInt32ByNullableDoubleNextAggregation.Instance;
        }

        #endregion
    }
}
