/*
 * Returns the selector value of the model whose non-null bool? key ranks highest. Since the
 * default comparer puts true above false, a true-keyed model beats any false-keyed one. Models
 * with a null key are ignored. Each GetAggregator call builds an independent Aggregator around the
 * shared delegates, and Next returns null from both interfaces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Last, bool?>")]
    internal sealed class LastByNullableBooleanAggregation<TModel, TValue> : IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public LastByNullableBooleanAggregation(Func<TModel, TValue> selector, Func<TModel, bool?> orderBySelector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));
            if (orderBySelector == null)
                throw new ArgumentNullException(nameof(orderBySelector));

            Selector = selector;
            OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, bool?> OrderBySelector { get; }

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
            public Aggregator(LastByNullableBooleanAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public LastByNullableBooleanAggregation<TModel, TValue> Owner { get; }

            /// <summary>
            /// Holds both the winning key and the emptiness marker: null means no model with a
            /// non-null key has been added.
            /// </summary>
            private bool? OrderByValue { get; set; }

            private TValue Value { get; set; }

            public void Add(TModel value)
            {
                var selectorValue = Owner.OrderBySelector(value);
                // A null key makes the model invisible here, so it is never chosen and never
                // changes the stored value.
                if (selectorValue == null)
                    return;

                // Trace for keys false, true, null, true. false is stored first, then the first
                // true replaces it, the null is skipped, and the second true does not win because
                // the test is strict. The second model's value remains, and once true is held no
                // later model can replace it.
                if (OrderByValue == null || Comparer<bool?>.Default.Compare(OrderByValue, selectorValue) < 0)
                {
                    OrderByValue = selectorValue;
                    Value = Owner.Selector(value);
                }
            }

            public ValueResult<TValue> GetResult()
            {
                // Empty covers both an unused aggregator and one that saw only null keys.
                if (OrderByValue == null)
                    return ValueResult<TValue>.Empty;

                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                // Setting the key back to null restores the empty marker that Add and GetResult
                // test.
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
