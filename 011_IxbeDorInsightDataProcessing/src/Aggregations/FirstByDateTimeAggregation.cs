/*
 * Finds the model with the earliest DateTime key and returns the selector value taken from that
 * model. The outer class only stores the two delegates. Both GetAggregator methods hand out a new
 * Aggregator, so each aggregator keeps its own running state while sharing the delegates. A caller
 * feeds models through Add, then reads GetResult, and may call Reset to reuse the aggregator. Both
 * Next methods return null, so nothing is chained after this aggregation.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<First, DateTime>")]
    internal sealed class FirstByDateTimeAggregation<TModel, TValue> : IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public FirstByDateTimeAggregation(Func<TModel, TValue> selector, Func<TModel, DateTime> orderBySelector)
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
            public Aggregator(FirstByDateTimeAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public FirstByDateTimeAggregation<TModel, TValue> Owner { get; }

            /// <summary>
            /// Earliest key seen so far. It is meaningful only while Any is true, because
            /// default(DateTime) can also be a real key.
            /// </summary>
            private DateTime OrderByValue { get; set; }

            private TValue Value { get; set; }

            /// <summary>
            /// Set by the first Add. DateTime has no null to mark "nothing seen yet", so this flag
            /// is the only emptiness marker.
            /// </summary>
            private bool Any { get; set; }

            public void Add(TModel value)
            {
                // The order key is computed for every model, but Selector runs only when the model
                // becomes the new minimum or is the first one.
                var selectorValue = Owner.OrderBySelector(value);
                if (Any)
                {
                    // The comparison is strict, so on a tie the earliest-added model is kept: keys
                    // 5, 3, 3 leave the second model's value.
                    if (selectorValue < OrderByValue)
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
                // With no models added, the result is Empty rather than a value wrapping
                // default(TValue).
                if (!Any)
                    return ValueResult<TValue>.Empty;

                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                // Restores the state of a freshly created aggregator, so the next Add takes the
                // first-model branch again.
                OrderByValue = default(DateTime);
                Value = default(TValue);
                Any = false;
            }

            /// <summary>
            /// Non-generic callers get the same result that the typed GetResult builds, returned as
            /// IAggregationResult.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
