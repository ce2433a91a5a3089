/*
 * Tracks the latest non-null DateTime? key among the models passed to Add and keeps the selector
 * value of the model that carried it. Models with a null key are skipped. The outer class stores
 * the delegates and creates a new Aggregator for each GetAggregator call. Next returns null on
 * both interfaces, and GetResult stays Empty until a model with a non-null key arrives.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Last, DateTime?>")]
    internal sealed class LastByNullableDateTimeAggregation<TModel, TValue> : IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public LastByNullableDateTimeAggregation(Func<TModel, TValue> selector, Func<TModel, DateTime?> orderBySelector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));
            if (orderBySelector == null)
                throw new ArgumentNullException(nameof(orderBySelector));

            Selector = selector;
            OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, DateTime?> OrderBySelector { get; }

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
            public Aggregator(LastByNullableDateTimeAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public LastByNullableDateTimeAggregation<TModel, TValue> Owner { get; }

            /// <summary>
            /// Null stands for "no usable model yet"; once set, it stays non-null until Reset.
            /// </summary>
            private DateTime? OrderByValue { get; set; }

            private TValue Value { get; set; }

            public void Add(TModel value)
            {
                var selectorValue = Owner.OrderBySelector(value);
                // Dropping null keys means a model without a key can never be selected, even if it
                // is the only one added.
                if (selectorValue == null)
                    return;

                // The null check is needed because a lifted < with a null operand is false, so
                // without it the first key would never be stored. Keys 08:00, null, 12:00, 12:00
                // keep the third model.
                if (OrderByValue == null || OrderByValue < selectorValue)
                {
                    OrderByValue = selectorValue;
                    Value = Owner.Selector(value);
                }
            }

            public ValueResult<TValue> GetResult()
            {
                // Empty means no model with a non-null key was added since creation or Reset.
                if (OrderByValue == null)
                    return ValueResult<TValue>.Empty;

                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                // Clearing the key discards the winner and makes the aggregator report Empty
                // again.
                OrderByValue = null;
                Value = default(TValue);
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
