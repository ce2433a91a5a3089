/*
 * Counts the items for which the selector returns an int? that is not null. The constructor
 * rejects a null selector. Each Aggregator is new for each GetAggregator call, holds its owner and
 * calls the owner's selector once per Add. Next returns CountAllNextAggregation, which sums the
 * partial counts from several aggregators.
 */
using System;
using System.Diagnostics;
using static IxbeDor.Insight.DataProcessing.Aggregations.AggregationResult;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay(@"<Count, int?>")]
    internal sealed class CountNullableInt32Aggregation<TModel> : IAggregation<TModel, ValueResult<int>>, IAggregation<TModel>
    {
        public Func<TModel, int?> Selector { get; }
        public CountNullableInt32Aggregation(Func<TModel, int?> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            Selector = selector;
        }

        #region IAggregation

        public IAggregator<TModel, ValueResult<int>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<int>, ValueResult<int>> Next()
        {
            return CountAllNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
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
            public Aggregator(CountNullableInt32Aggregation<TModel> owner)
            {
                // This guard lets Add always reach the owner's selector.
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));
                Owner = owner;
            }

            public CountNullableInt32Aggregation<TModel> Owner { get; }

            private int Value { get; set; }

            public void Add(TModel value)
            {
                // An exception from the selector propagates out of Add with the count unchanged.
                int? localValue = Owner.Selector(value);
                // Only null is skipped, so zero and negative numbers count: outputs 0, -5 and null
                // give 2.
                if (localValue != null)
                    Value++;
            }

            public ValueResult<int> GetResult()
            {
                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                // Clears the count only; the owner and its selector stay.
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
