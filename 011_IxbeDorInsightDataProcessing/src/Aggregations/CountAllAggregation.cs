/*
 * Counts how many items are added, without looking at them. The shared Instance hands out a new
 * Aggregator for each GetAggregator call, so each counter starts at zero and keeps its own total.
 * Next points to CountAllNextAggregation, which adds such counts together; for example, partial
 * counts 3 and 5 become 8.
 */
using System.Diagnostics;
using static IxbeDor.Insight.DataProcessing.Aggregations.AggregationResult;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay(@"<CountAll>")]
    internal sealed class CountAllAggregation<TModel> : IAggregation<TModel, ValueResult<int>>, IAggregation<TModel>
    {
        public static IAggregation<TModel, ValueResult<int>> Instance { get; } = new CountAllAggregation<TModel>();

        #region IAggregation

        public IAggregator<TModel, ValueResult<int>> GetAggregator()
        {
            return new Aggregator();
        }

        public IAggregation<ValueResult<int>, ValueResult<int>> Next()
        {
            return CountAllNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator();
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return CountAllNextAggregation.Instance;
        }

        #endregion IAggregation

        //  ================================================================
        //  Вычисления
        //  ================================================================

        [DebuggerDisplay(@"Value = {Value, nq}")]
        private sealed class Aggregator : IAggregator<TModel, ValueResult<int>>, IAggregator<TModel>
        {
            private int Value { get; set; }

            public void Add(TModel value)
            {
                // Every call is counted, null items included, because the item is never read.
                Value++;
            }

            public ValueResult<int> GetResult()
            {
                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                // Setting the counter back to zero lets the same aggregator count a new group.
                Value = 0;
            }

            #region IAggregator

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion IAggregator
        }
    }
}
