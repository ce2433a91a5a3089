#nullable enable
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed partial class AverageAggregatedWeightInt32ByInt32Aggregation<TModel>
    {
        /// <summary>
        /// Aggregator for AverageAggregatedWeightInt32ByInt32Aggregation.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            #region Construction

            /// <summary>
            /// Creates new instance.
            /// </summary>
            public Aggregator(AverageAggregatedWeightInt32ByInt32Aggregation<TModel> owner)
            {
                // The aggregator calls both selectors through its owner, so a null owner is
                // rejected here and does not surface later as a null reference inside Add.
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Gets or sets the owner.
            /// </summary>
            private AverageAggregatedWeightInt32ByInt32Aggregation<TModel> Owner { get; set; }

            /// <summary>
            /// Gets or sets agregation results.
            /// </summary>
            private long Results { get; set; }

            /// <summary>
            /// Gets or sets agregation results count.
            /// </summary>
            private int ResultsCount { get; set; }

            /// <summary>
            /// Gets or sets agregation weights total.
            /// </summary>
            private int Weights { get; set; }

            #endregion

            #region Aggregator Members

            /// <inheritdoc />
            public void Add(TModel? value)
            {
                // Get result.
                int result = Owner.ResultSelector(value!);

                // Store result.
                Results += result;
                Weights += Owner.WeightSelector(value!);
                // Every record is counted, so the average here is a plain mean, for example 2, 4
                // and 9 give 15 / 3 = 5.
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
                // Reset clears the sums and the count together, so that an aggregator that is
                // reused starts from an empty state.
                Results = 0;
                ResultsCount = 0;
                Weights = 0;
            }

            IAggregationResult IAggregator<TModel>.GetResult() => GetResult();

            #endregion
        }
    }
}
