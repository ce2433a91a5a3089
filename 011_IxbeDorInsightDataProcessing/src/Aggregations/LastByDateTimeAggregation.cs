/*
 * Finds the model with the latest DateTime key and returns the selector value taken from that
 * model. The outer class only carries the delegates, and every GetAggregator call creates a
 * separate Aggregator with its own running maximum. A caller pushes models through Add, reads
 * GetResult, and may Reset to start over. Next returns null on both interfaces, so no further
 * aggregation follows.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Last, DateTime>")]
    internal sealed class LastByDateTimeAggregation<TModel, TValue> : IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public LastByDateTimeAggregation(Func<TModel, TValue> selector, Func<TModel, DateTime> orderBySelector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));
            if (orderBySelector == null)
                throw new ArgumentNullException(nameof(orderBySelector));

            Selector = selector;
            OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, DateTime> OrderBySelector { get; }

        public IAggregator<TModel, ValueResult<TValue>> GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<ValueResult<TValue>, ValueResult<TValue>> IAggregation<TModel, ValueResult<TValue>>.Next()
        {
            return null;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }

        private sealed class Aggregator : IAggregator<TModel, ValueResult<TValue>>, IAggregator<TModel>
        {
            public Aggregator(LastByDateTimeAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public LastByDateTimeAggregation<TModel, TValue> Owner { get; }

            /// <summary>
            /// Latest key so far. It is trusted only when Any is true, because default(DateTime) is
            /// also a valid key.
            /// </summary>
            private DateTime OrderByValue { get; set; }

            private TValue Value { get; set; }

            /// <summary>
            /// Distinguishes "no model yet" from a real key equal to default(DateTime).
            /// </summary>
            private bool Any { get; set; }

            public void Add(TModel value)
            {
                // Keys are read for all models, while Selector is called only for a model that
                // becomes the new maximum.
                var selectorValue = Owner.OrderBySelector(value);
                if (Any)
                {
                    // The comparison is strict, so on equal keys the earlier model stays: keys 1,
                    // 4, 4 keep the second model's value, not the third's.
                    if (OrderByValue < selectorValue)
                    {
                        OrderByValue = selectorValue;
                        Value = Owner.Selector(value);
                    }
                }
                else
                {
                    OrderByValue = selectorValue;
                    Value = Owner.Selector(value);
                    Any = true;
                }
            }

            public ValueResult<TValue> GetResult()
            {
                // Without any Add since creation or Reset, Empty is returned instead of a wrapped
                // default value.
                if (!Any)
                    return ValueResult<TValue>.Empty;

                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                // Returns the aggregator to its initial state so the next Add takes the
                // first-model branch.
                OrderByValue = default(DateTime);
                Value = default(TValue);
                Any = false;
            }

            /// <summary>
            /// Exposes the typed result through the non-generic interface, unchanged.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
