/*
 * Counts added items, with a new Aggregator for each GetAggregator call so each count starts at
 * zero. It has no selector and never looks at the item, so every Add counts one. Next returns
 * CountAllNextAggregation, which adds partial counts; for example, 6 and 2 give 8.
 */
using System.Diagnostics;
using static IxbeDor.Insight.DataProcessing.Aggregations.AggregationResult;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay(@"<Count, double>")]
    internal sealed class CountDoubleAggregation<TModel> : IAggregation<TModel, ValueResult<int>>, IAggregation<TModel>
    {
        public CountDoubleAggregation()
        {

        }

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

        private sealed class Aggregator : IAggregator<TModel, ValueResult<int>>, IAggregator<TModel>
        {
            private int Value { get; set; }

            public void Add(TModel value)
            {
                // Null items are counted too, since nothing about the item is checked.
                Value++;
            }

            public ValueResult<int> GetResult()
            {
                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                // Setting the count back to zero makes the aggregator ready for another group.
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
