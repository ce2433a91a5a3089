/*
 * Tracks the earliest non-null DateTime? key across the models given to Add and keeps the selector
 * value of the model that carried it. Models with a null key are skipped. The outer class stores
 * the delegates and creates a fresh Aggregator per GetAggregator call, and Next returns null on
 * both interfaces. GetResult reports Empty until a model with a non-null key arrives.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<First, DateTime?>")]
    internal sealed class FirstByNullableDateTimeAggregation<TModel, TValue> : IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public FirstByNullableDateTimeAggregation(Func<TModel, TValue> selector, Func<TModel, DateTime?> orderBySelector)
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
            public Aggregator(FirstByNullableDateTimeAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public FirstByNullableDateTimeAggregation<TModel, TValue> Owner { get; }

            /// <summary>
            /// Null doubles as "no usable model seen"; after the first non-null key it always holds
            /// a value until Reset.
            /// </summary>
            private DateTime? OrderByValue { get; set; }

            private TValue Value { get; set; }

            public void Add(TModel value)
            {
                var selectorValue = Owner.OrderBySelector(value);
                // Skipping null keys means such models can never be chosen, even when they are the
                // only ones added.
                if (selectorValue == null)
                    return;

                // The null test must come first, because a lifted < against a null operand is
                // false, so without it no key would ever be stored. Keys null, 10:00, 09:00, 09:00
                // keep the third model.
                if (OrderByValue == null || selectorValue < OrderByValue)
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
                // Resetting the key to null both discards the winner and restores the empty
                // marker.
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
