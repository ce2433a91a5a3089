/*
 * Combines partial weighted results with double weights into a single weighted mean. The singleton
 * only creates Aggregators and returns itself as Next, so the same merge applies at every further
 * level. Each Aggregator keeps two double sums, value times weight and weight, each updated
 * through a compensated addition helper with its own correction term, and divides only when the
 * result is read. For example, partials (6, weight 1.5) and (2, weight 0.5) give sums 10 and 2, so
 * value 5 with weight 2.
 */
#nullable enable
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Next fo AverageAggregatedWeightInt32ByNullableDoubleAggregation.
    /// </summary>
    internal sealed class AverageAggregatedWeightInt32ByNullableDoubleNextAggregation : IAggregation<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregation<IAggregationResult>
    {
        #region Construction

        /// <summary>
        /// Creates new instance.
        /// </summary>
        private AverageAggregatedWeightInt32ByNullableDoubleNextAggregation()
        {
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public IAggregator<WeightedResult<double, double>, WeightedResult<double, double>> GetAggregator()
        {
            // A new Aggregator per call keeps each merge's sums separate from the stateless
            // singleton.
            return new Aggregator();
        }

        /// <inheritdoc />
        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
        {
            // Returning this makes repeated merging use the same weighted mean.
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
        public static AverageAggregatedWeightInt32ByNullableDoubleNextAggregation Instance { get; } = new AverageAggregatedWeightInt32ByNullableDoubleNextAggregation();

        #endregion

        /// <summary>
        /// Aggregator for AverageAggregatedWeightInt32ByNullableDoubleNextAggregation.
        /// </summary>
        private sealed class Aggregator : IAggregator<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregator<IAggregationResult>
        {
            #region Fields

            /// <summary>
            /// Compensation for adding value to <see cref="WeightedResult"/>.<see cref="WeightedResult.Value"/>.
            /// </summary>
            private double ResultsCompensation;

            /// <summary>
            /// Compensation for adding value to <see cref="WeightedResult"/>.<see cref="WeightedResult.Weight"/>.
            /// </summary>
            private double WeightsCompensation;

            #endregion

            #region Properties

            /// <summary>
            /// Gets or sets aggregation results.
            /// </summary>
            private double Results { get; set; }

            /// <summary>
            /// Gets or sets aggregation weights.
            /// </summary>
            private double Weights { get; set; }

            #endregion

            #region IAggregator<WeightedResult<double>, WeightedResult<double>> Members

            /// <inheritdoc />
            public void Add(WeightedResult<double, double> value)
            {
                // Because WeightedResult is a reference type, a null item reaches this check,
                // including one sent through the untyped Add.
                if (value is null)
                    throw new ArgumentNullException(nameof(value));

                // A partial with no value, such as Empty from a group with no records, contributes
                // nothing to either sum.
                if (!value.HasValue) return;     // Weighted value must be valid.

                // Calculate weighted value.
                // ReSharper disable once PossibleInvalidOperationException
                double weightedResult = value.Value * value.Weight;

                // Summing value times weight lets GetResult divide by total weight to get the
                // weighted mean; the compensation field is passed by ref so the helper keeps its
                // correction between calls.
                Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                // The weight sum has its own compensation term, separate from the one for Results.
                Weights = Aggregation.AddValueWithCompensation(Weights, value.Weight, ref WeightsCompensation);
            }

            /// <inheritdoc />
            public WeightedResult<double, double> GetResult()
            {
                // Check whether results are empty.
                if (Weights == 0d) return WeightedResult<double, double>.Empty;

                // Return.
                return AggregationResult.Weighted(Results / Weights, Weights);
            }

            /// <inheritdoc />
            public void Reset()
            {
                // Clearing each compensation term with its sum makes a reused aggregator start
                // like a new one.
                Results = 0;
                ResultsCompensation = 0;
                Weights = 0;
                WeightsCompensation = 0;
            }

            /// <summary>
            /// The cast throws InvalidCastException for other result types; a null item passes the
            /// cast and is then rejected in Add.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item) => Add((WeightedResult<double, double>)item);

            /// <summary>
            /// Returns what the typed GetResult returns, which is Empty when the weights sum to
            /// exactly zero, even if values were added.
            /// </summary>
            IAggregationResult IAggregator<IAggregationResult>.GetResult() => GetResult();

            #endregion IAggregator<WeightedResult<double>, WeightedResult<double>> Members
        }
    }
}
