/*
 * Builds per-record aggregators that read a nullable int result and an int weight, and names the
 * merge stage. A record whose result is null is skipped entirely: its weight is not even read and
 * it does not count toward the mean. For example, results 5, null and 7 with weights 1, 9 and 2
 * give value 6 and weight 3. Next returns the shared singleton that merges these partials by
 * weight.
 */
using IxbeDor.Insight.DataProcessing.Aggregations;
using System;
using System.Diagnostics;
// ReSharper disable PossibleMultipleEnumeration

// ReSharper disable once CheckNamespace
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Aggregated: Weight: AverageAggregatedWeight(Nullable<Int32>, Int32). Result: double.
    /// </summary>
    [DebuggerDisplay("<AverageAggregatedWeight, int?, int>")]
    internal sealed partial class AverageAggregatedWeightNullableInt32ByInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        #region Construction / Destruction

        /// <summary>
        /// Creates new instance.
        /// </summary>
        public AverageAggregatedWeightNullableInt32ByInt32Aggregation(Func<TModel, int?> resultSelector, Func<TModel, int> weightSelector)
        {
            // Checking both selectors before assignment means an instance never holds a null
            // delegate, so the aggregator can call them without checks.
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }


        /// <summary>
        /// Gets the result selector.
        /// </summary>
        private Func<TModel, int?> ResultSelector { get; }

        /// <summary>
        /// Gets the weight selector.
        /// </summary>
        private Func<TModel, int> WeightSelector { get; }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator()
        {
            // Each call creates a new Aggregator with empty totals bound to this owner's
            // selectors.
            return new Aggregator(this);
        }

        /// <inheritdoc />
        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            // The merge instance has no fields, so one object serves every aggregation of this
            // kind.
            return AverageAggregatedWeightNullableInt32ByInt32NextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightNullableInt32ByInt32NextAggregation.Instance;
        }

        #endregion
    }
}
