/*
 * Builds per-record aggregators that read an int result and a double weight from each model, and
 * names the stage that merges their outputs. Each Aggregator keeps its own result sum, record
 * count and weight total, and reports the plain mean of the results with the summed weight. For
 * example, results 1, 2 and 6 with weights 0.5, 0.5 and 1 give value 3 and weight 2. Next hands
 * such partials to a shared singleton that merges them into a weight-weighted mean.
 */
using IxbeDor.Insight.DataProcessing.Aggregations;
using System;
using System.Diagnostics;
// ReSharper disable PossibleMultipleEnumeration

// ReSharper disable once CheckNamespace
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Aggregated: Weight: AverageAggregatedWeight(Int32, Double). Result: double.
    /// </summary>
    [DebuggerDisplay("<AverageAggregatedWeight, int, double>")]
    internal sealed partial class AverageAggregatedWeightInt32ByDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        #region Construction / Destruction

        /// <summary>
        /// Creates new instance.
        /// </summary>
        public AverageAggregatedWeightInt32ByDoubleAggregation(Func<TModel, int> resultSelector, Func<TModel, double> weightSelector)
        {
            // Both selectors are checked before either is stored, so an instance never holds a
            // null delegate, and Aggregator.Add calls them without checking again.
            if (resultSelector == null)
                throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null)
                throw new ArgumentNullException(nameof(weightSelector));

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
        private Func<TModel, double> WeightSelector { get; }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public IAggregator<TModel, WeightedResult<double, double>> GetAggregator()
        {
            // Each call yields a fresh Aggregator with zeroed totals that reads the selectors
            // through this owner, so separate groups never share sums.
            return new Aggregator(this);
        }

        /// <inheritdoc />
        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
        {
            // The merge singleton has no fields, so every aggregation of this kind can return the
            // same instance.
            return AverageAggregatedWeightInt32ByDoubleNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightInt32ByDoubleNextAggregation.Instance;
        }

        #endregion
    }
}
