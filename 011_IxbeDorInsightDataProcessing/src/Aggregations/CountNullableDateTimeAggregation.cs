/*
 * Counts the items for which the selector returns a DateTime? that is not null. The constructor
 * rejects a null selector. Each Aggregator is new for each GetAggregator call, holds its owner and
 * calls the owner's selector once per Add. Next returns CountAllNextAggregation, which adds the
 * partial counts from several aggregators together.
 */
using System;
using System.Diagnostics;
using static IxbeDor.Insight.DataProcessing.Aggregations.AggregationResult;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay(@"<Count, DateTime?>")]
    internal sealed class CountNullableDateTimeAggregation<TModel> : IAggregation<TModel, ValueResult<int>>, IAggregation<TModel>
    {
        public Func<TModel, DateTime?> Selector { get; }
        public CountNullableDateTimeAggregation(Func<TModel, DateTime?> selector)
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
            public Aggregator(CountNullableDateTimeAggregation<TModel> owner)
            {
                // This guard lets Add always reach the owner's selector.
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));
                Owner = owner;
            }

            public CountNullableDateTimeAggregation<TModel> Owner { get; }

            private int Value { get; set; }

            public void Add(TModel value)
            {
                // If the selector throws, the exception leaves Add with the count unchanged.
                DateTime? localValue = Owner.Selector(value);
                // Only presence matters, and the date itself is never compared or stored. A
                // selector that returns a value for two of three items gives 2.
                if (localValue != null)
                    Value++;
            }

            public ValueResult<int> GetResult()
            {
                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                // Resets only the count; the owner and its selector stay in place.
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
