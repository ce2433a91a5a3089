/*
 * Builds per-record aggregators that read an int result and an int weight from each model, and
 * names the stage that merges them. Each Aggregator sums results in a long, sums weights in an int
 * and counts records. GetResult casts the sum to double before dividing, so results 3 and 4 give
 * 3.5 rather than 3, and the int weight total goes along with the mean. Next returns the merge
 * singleton for int-weighted partials.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Aggregated: Weight: AverageAggregatedWeight(Int32, Int32). Result: double.
    /// </summary>
    [DebuggerDisplay("<AverageAggregatedWeight, int, int>")]
    internal sealed partial class AverageAggregatedWeightInt32ByInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        #region Construction / Destruction

        /// <summary>
        /// Creates new instance.
        /// </summary>
        public AverageAggregatedWeightInt32ByInt32Aggregation(Func<TModel, int> resultSelector, Func<TModel, int> weightSelector)
        {
            // Both selectors are rejected before assignment, so no instance is ever built with a
            // null delegate; the aggregator invokes them unchecked.
            if (resultSelector == null)
                throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null)
                throw new ArgumentNullException(nameof(weightSelector));

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the result selector.
        /// </summary>
        private Func<TModel, int> ResultSelector { get; }

        /// <summary>
        /// Gets the weight selector.
        /// </summary>
        private Func<TModel, int> WeightSelector { get; }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator()
        {
            // Every call returns a new Aggregator with empty totals that reads the selectors
            // through this owner.
            return new Aggregator(this);
        }

        /// <inheritdoc />
        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            // The shared merge instance has no state of its own, so one object serves every
            // aggregation of this kind.
            return AverageAggregatedWeightInt32ByInt32NextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightInt32ByInt32NextAggregation.Instance;
        }

        #endregion
    }
}
