#nullable enable
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed partial class AverageAggregatedWeightNullableInt32ByInt32Aggregation<TModel>
    {
        /// <summary>
        /// Aggregator for AverageAggregatedWeightNullableInt32ByInt32Aggregation.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            #region Construction

            /// <summary>
            /// Creates new instance.
            /// </summary>
            public Aggregator(AverageAggregatedWeightNullableInt32ByInt32Aggregation<TModel> owner)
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
            private AverageAggregatedWeightNullableInt32ByInt32Aggregation<TModel> Owner { get; set; }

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
                int? result = Owner.ResultSelector(value!);

                // Store result.
                if (result.HasValue)
                {
                    // Only records with a value are summed and counted, so for example 4, empty
                    // and 8 give 12 / 2 = 6, not 4.
                    Results += result.GetValueOrDefault();
                    ResultsCount++;
                    Weights += Owner.WeightSelector(value!);
                }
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
