#nullable enable
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed partial class AverageAggregatedWeightInt32ByNullableDoubleAggregation<TModel>
    {
        /// <summary>
        /// Aggregator for AverageAggregatedWeightInt32ByNullableDoubleAggregation.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, double>>, IAggregator<TModel>
        {
            #region Construction

            /// <summary>
            /// Creates new instance.
            /// </summary>
            public Aggregator(AverageAggregatedWeightInt32ByNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Gets or sets the owner.
            /// </summary>
            private AverageAggregatedWeightInt32ByNullableDoubleAggregation<TModel> Owner { get; set; }

            /// <summary>
            /// Gets or sets agregation results.
            /// </summary>
            private double Results { get; set; }

            /// <summary>
            /// Gets or sets agregation results count.
            /// </summary>
            private int ResultsCount { get; set; }

            /// <summary>
            /// Gets or sets aggregated weight.
            /// </summary>
            private double Weights { get; set; }

            #endregion

            #region Aggregator Members

            /// <inheritdoc />
            public void Add(TModel? value)
            {
                // Get result.
                int result = Owner.ResultSelector(value!);

                // Store result.
                Results += result;
                // Every record is counted, because this result selector always returns a value.
                ResultsCount++;
                // Aggregate weight.
                Weights += Owner.WeightSelector(value!) ?? 0;
            }

            /// <inheritdoc />
            public WeightedResult<double, double> GetResult()
            {
                // Create result.
                if (ResultsCount == 0) return WeightedResult<double, double>.Empty;

                // Gets average value.
                double result = Results / ResultsCount;

                // Get weight.
                double weight = Weights;

                // Return result.
                return AggregationResult.Weighted(result, unchecked(weight));
            }

            /// <inheritdoc />
            public void Reset()
            {
                Results = 0;
                ResultsCount = 0;
                Weights = 0;
            }

            IAggregationResult IAggregator<TModel>.GetResult() => GetResult();

            #endregion
        }
    }
}
