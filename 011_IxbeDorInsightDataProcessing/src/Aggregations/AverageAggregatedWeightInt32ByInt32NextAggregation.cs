/*
 * Merges partial results that carry an int weight into a single weighted mean. The singleton
 * creates Aggregators and is its own Next, so deeper merge levels repeat the same step. Each
 * Aggregator adds value times weight to a double sum through a compensated addition helper, adds
 * the weight to a plain int total, and divides double by int only in GetResult. For example,
 * partials (1.5, weight 2) and (3, weight 1) give sums 6 and 3, so value 2 with weight 3.
 */
#nullable enable
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Next fo AverageAggregatedWeightInt32ByInt32Aggregation.
    /// </summary>
    internal sealed class AverageAggregatedWeightInt32ByInt32NextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        #region Construction

        /// <summary>
        /// Creates new instance.
        /// </summary>
        private AverageAggregatedWeightInt32ByInt32NextAggregation()
        {
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public IAggregator<WeightedResult<double, int>, WeightedResult<double, int>> GetAggregator()
        {
            // Each merge gets its own Aggregator, because the singleton keeps no running totals.
            return new Aggregator();
        }

        /// <inheritdoc />
        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            // Returning this means merging merged results uses the same weighted mean again.
            return this;
        }

        IAggregator<IAggregationResult> IAggregation<IAggregationResult>.GetAggregator()
        {
            return new Aggregator();
        }

        IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next()
        {
            return this;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static AverageAggregatedWeightInt32ByInt32NextAggregation Instance { get; } = new AverageAggregatedWeightInt32ByInt32NextAggregation();

        #endregion

        /// <summary>
        /// Aggregator for AverageAggregatedWeightInt32ByInt32NextAggregation.
        /// </summary>
        private sealed class Aggregator : IAggregator<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregator<IAggregationResult>
        {
            #region Fields

            /// <summary>
            /// Compensation for adding value to <see cref="WeightedResult"/>.<see cref="WeightedResult.Value"/>.
            /// </summary>
            private double ResultsCompensation;

            #endregion

            #region Properties

            /// <summary>
            /// Gets or sets aggregation results.
            /// </summary>
            private double Results { get; set; }

            /// <summary>
            /// Gets or sets aggregation weights.
            /// </summary>
            private int Weights { get; set; }

            #endregion

            #region IAggregator<WeightedResult<double>, WeightedResult<double>> Members

            /// <inheritdoc />
            public void Add(WeightedResult<double, int> value)
            {
                // WeightedResult is a reference type, so a null item arrives here, including one
                // passed through the untyped Add.
                if (value is null)
                    throw new ArgumentNullException(nameof(value));

                // Partials without a value, such as Empty from a group with no records, are
                // skipped before any sum changes.
                if (!value.HasValue) return;     // Weighted value must be valid.

                // Calculate weighted value.
                // ReSharper disable once PossibleInvalidOperationException
                double weightedResult = value.Value * value.Weight;

                // The product, not the raw value, is summed so that dividing by the weight total
                // yields the weighted mean; only this double sum carries a compensation term.
                Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                // The int weight is added directly, without a compensation term.
                Weights += value.Weight;
            }

            /// <inheritdoc />
            public WeightedResult<double, int> GetResult()
            {
                // Check whether results are empty.
                if (Weights == 0) return WeightedResult<double, int>.Empty;

                // Return.
                return AggregationResult.Weighted(Results / Weights, Weights);
            }

            /// <inheritdoc />
            public void Reset()
            {
                // The sum, its compensation term and the weight total are cleared together so a
                // reused aggregator matches a new one.
                Results = 0;
                ResultsCompensation = 0;
                Weights = 0;
            }

            /// <summary>
            /// Any other result type makes the cast throw InvalidCastException; a null item passes
            /// the cast and is rejected by the null check in Add.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item) => Add((WeightedResult<double, int>)item);

            /// <summary>
            /// Gives the same result as the typed GetResult, which is Empty whenever the weights
            /// total exactly zero, for example +3 and -3.
            /// </summary>
            IAggregationResult IAggregator<IAggregationResult>.GetResult() => GetResult();

            #endregion IAggregator<WeightedResult<double>, WeightedResult<double>> Members
        }
    }
}
