#nullable enable
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed partial class AverageAggregatedWeightInt32ByNullableInt32Aggregation<TModel>
    {
        /// <summary>
        /// Aggregator for AverageAggregatedWeightInt32ByNullableInt32Aggregation.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            #region Construction

            /// <summary>
            /// Creates new instance.
            /// </summary>
            public Aggregator(AverageAggregatedWeightInt32ByNullableInt32Aggregation<TModel> owner)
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
            private AverageAggregatedWeightInt32ByNullableInt32Aggregation<TModel> Owner { get; set; }

            /// <summary>
            /// Gets or sets agregation results.
            /// </summary>
            private long Results { get; set; }

            /// <summary>
            /// Gets or sets agregation results count.
            /// </summary>
            private int ResultsCount { get; set; }

            /// <summary>
            /// Gets or sets aggregated weight.
            /// </summary>
            private int Weights { get; set; }

            #endregion

            #region Aggregator Members

            /// <inheritdoc />
            public void Add(TModel? value)
            {
                // Get result.
                int result = Owner.ResultSelector(value!);

                // Collect weight.
                int? itemWeight = Owner.WeightSelector(value!);
                if (itemWeight.HasValue)
                    Weights += itemWeight.Value;

                // Store result.
                Results += result;
                // Every record is counted here, because this result selector returns a
                // non-nullable int.
                ResultsCount++;
            }

            /// <inheritdoc />
            public WeightedResult<double, int> GetResult()
            {
                // Create result.
                if (ResultsCount == 0) return WeightedResult<double, int>.Empty;

                // Gets average value.
                double result = ((double)Results) / ResultsCount;

                // Get weight.
                int weight = Weights;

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
