/*
 * Merges partial results with int weights into one weighted mean. The singleton creates
 * Aggregators and returns itself as Next, so further merge levels reuse it. Each Aggregator adds
 * value times weight to a double sum through a compensated addition helper, keeps a plain int
 * weight total, and divides only in GetResult. For example, partials (3, weight 2) and (0, weight
 * 1) give sums 6 and 3, so value 2 with weight 3.
 */
#nullable enable
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Next fo AverageAggregatedWeightInt32ByNullableInt32Aggregation.
    /// </summary>
    internal sealed class AverageAggregatedWeightInt32ByNullableInt32NextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        #region Construction

        /// <summary>
        /// Creates new instance.
        /// </summary>
        private AverageAggregatedWeightInt32ByNullableInt32NextAggregation()
        {
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public IAggregator<WeightedResult<double, int>, WeightedResult<double, int>> GetAggregator()
        {
            // A fresh Aggregator per call holds each merge's totals; the singleton holds none.
            return new Aggregator();
        }

        /// <inheritdoc />
        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            // Returning this means already merged results are merged again with the same weighted
            // mean.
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
        public static AverageAggregatedWeightInt32ByNullableInt32NextAggregation Instance { get; } = new AverageAggregatedWeightInt32ByNullableInt32NextAggregation();

        #endregion

        /// <summary>
        /// Aggregator for AverageAggregatedWeightInt32ByNullableInt32NextAggregation.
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
                // WeightedResult is a reference type, so a null item can arrive here, including
                // one sent through the untyped Add.
                if (value is null)
                    throw new ArgumentNullException(nameof(value));

                // Valueless partials, such as Empty from a group with no records, are skipped and
                // change neither sum.
                if (!value.HasValue) return;     // Weighted value must be valid.

                // Calculate weighted value.
                // ReSharper disable once PossibleInvalidOperationException
                double weightedResult = value.Value * value.Weight;

                // The weighted product is summed so that dividing by the weight total gives the
                // weighted mean; the ref compensation field lets the helper keep its correction
                // between calls.
                Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                // The weight is an int and is added directly, without a compensation term.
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
                // The sum, its compensation term and the weight total are cleared together, so
                // reuse starts from the same state as a new instance.
                Results = 0;
                ResultsCompensation = 0;
                Weights = 0;
            }

            /// <summary>
            /// Other result types make the cast throw InvalidCastException; a null item passes the
            /// cast and fails the null check in Add.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item) => Add((WeightedResult<double, int>)item);

            /// <summary>
            /// Matches the typed GetResult, which returns Empty when the weights total exactly
            /// zero, for example +1 and -1.
            /// </summary>
            IAggregationResult IAggregator<IAggregationResult>.GetResult() => GetResult();

            #endregion IAggregator<WeightedResult<double>, WeightedResult<double>> Members
        }
    }
}
