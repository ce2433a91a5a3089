/*
 * Returns the selector value of the model whose non-null bool? key ranks lowest. Under the default
 * comparer false ranks below true, so a false-keyed model is preferred over a true-keyed one.
 * Models whose key is null are dropped. Each GetAggregator call creates a separate Aggregator
 * holding the current winner, and Next yields null on both interfaces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<First, bool?>")]
    internal sealed class FirstByNullableBooleanAggregation<TModel, TValue> : IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public FirstByNullableBooleanAggregation(Func<TModel, TValue> selector, Func<TModel, bool?> orderBySelector)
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
            public Aggregator(FirstByNullableBooleanAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public FirstByNullableBooleanAggregation<TModel, TValue> Owner { get; }

            /// <summary>
            /// Holds both the winning key and the emptiness marker: null means no model with a
            /// non-null key has been added yet.
            /// </summary>
            private bool? OrderByValue { get; set; }

            private TValue Value { get; set; }

            public void Add(TModel value)
            {
                var selectorValue = Owner.OrderBySelector(value);
                // A null key makes the model invisible: it changes neither the key nor the value.
                if (selectorValue == null)
                    return;

                // Trace for keys true, null, false, false. The first model sets true and the null
                // is skipped. The first false replaces true, but the second false does not,
                // because the test is strict. The third model's value is kept, and once false is
                // held nothing can replace it.
                if (OrderByValue == null || Comparer<bool?>.Default.Compare(selectorValue, OrderByValue) < 0)
                {
                    OrderByValue = selectorValue;
                    Value = Owner.Selector(value);
                }
            }

            public ValueResult<TValue> GetResult()
            {
                // This happens when nothing was added or when every added model had a null key.
                if (OrderByValue == null)
                    return ValueResult<TValue>.Empty;

                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                // Setting the key back to null is what marks the aggregator as empty again.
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
