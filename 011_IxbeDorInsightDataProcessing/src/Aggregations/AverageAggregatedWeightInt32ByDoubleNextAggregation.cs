/*
 * Merges partial weighted results, such as those from the per-record stage, into one weighted
 * mean. The singleton Instance only creates Aggregators and returns itself as its own Next, so any
 * further merge level reuses the same logic. Each Aggregator adds value times weight and the
 * weight itself into separate sums, both through a compensated addition helper, and divides only
 * in GetResult. For example, partials (2, weight 3) and (4, weight 1) give sums 10 and 4, so value
 * 2.5 with weight 4. GetResult does not clear the sums; Reset does.
 */
#nullable enable
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Next fo AverageAggregatedWeightInt32ByDoubleAggregation.
    /// </summary>
    internal sealed class AverageAggregatedWeightInt32ByDoubleNextAggregation : IAggregation<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregation<IAggregationResult>
    {
        #region Construction

        /// <summary>
        /// Creates new instance.
        /// </summary>
        private AverageAggregatedWeightInt32ByDoubleNextAggregation()
        {
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public IAggregator<WeightedResult<double, double>, WeightedResult<double, double>> GetAggregator()
        {
            // A new Aggregator per call keeps the running sums of different merges apart, since
            // the singleton itself holds nothing.
            return new Aggregator();
        }

        /// <inheritdoc />
        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
        {
            // Returning this closes the chain: results that were already merged are merged again
            // with the same weighted mean.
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
        public static AverageAggregatedWeightInt32ByDoubleNextAggregation Instance { get; } = new AverageAggregatedWeightInt32ByDoubleNextAggregation();

        #endregion

        /// <summary>
        /// Aggregator for AverageAggregatedWeightInt32ByDoubleNextAggregation.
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
                // The null check works because WeightedResult is a reference type here; a null
                // item sent through the untyped Add also ends up at this check.
                if (value is null)
                    throw new ArgumentNullException(nameof(value));

                // A partial without a value, such as the Empty result of a group that had no
                // records, is dropped and adds neither value nor weight.
                if (!value.HasValue) return;     // Weighted value must be valid.

                // Calculate weighted value.
                // ReSharper disable once PossibleInvalidOperationException
                double weightedResult = value.Value * value.Weight;

                // Storing value times weight, not the value, lets GetResult divide by the weight
                // total to get a weighted mean; the compensation field is passed by ref so the
                // helper carries its correction from one call to the next.
                Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                // The weight sum uses its own compensation term, kept apart from the one for
                // Results.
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
                // The compensation terms are cleared along with the sums they belong to, so a
                // reused aggregator starts from the same state as a new one.
                Results = 0;
                ResultsCompensation = 0;
                Weights = 0;
                WeightsCompensation = 0;
            }

            /// <summary>
            /// The cast throws InvalidCastException for any other result type, while a null item
            /// passes the cast and then fails the null check in Add.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item) => Add((WeightedResult<double, double>)item);

            /// <summary>
            /// Returns the same object as the typed GetResult, including Empty when the weights sum
            /// to exactly zero, for example +2 and -2, even though values were added.
            /// </summary>
            IAggregationResult IAggregator<IAggregationResult>.GetResult() => GetResult();

            #endregion IAggregator<WeightedResult<double>, WeightedResult<double>> Members
        }
    }
}
