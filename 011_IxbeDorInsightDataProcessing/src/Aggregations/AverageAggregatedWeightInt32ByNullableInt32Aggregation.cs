/*
 * Supplies the aggregator factory and merge stage for the average of int results with nullable int
 * weights. The aggregator skips a null weight but still counts the record, so results 2 and 4 with
 * weights 3 and null give value 3 and weight 3.
 */
using IxbeDor.Insight.DataProcessing.Aggregations;
// ReSharper disable PossibleMultipleEnumeration

// ReSharper disable once CheckNamespace
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed partial class AverageAggregatedWeightInt32ByNullableInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        /// <inheritdoc />
        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator()
        {
            return new Aggregator(this);
        }

        /// <inheritdoc />
        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            // The merge singleton has no state, so every aggregation of this kind shares it.
            return AverageAggregatedWeightInt32ByNullableInt32NextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageAggregatedWeightInt32ByNullableInt32NextAggregation.Instance;
        }
    }
}
