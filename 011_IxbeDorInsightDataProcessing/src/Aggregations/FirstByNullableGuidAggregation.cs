/*
 * Selects the selector value of the model whose non-null Guid? key compares lowest under the
 * default comparer. Null keys are discarded before any comparison. The outer class shares its two
 * delegates with the Aggregator instances it creates, one per GetAggregator call, each holding its
 * own minimum. Next returns null from both interfaces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<First, Guid?>")]
    internal sealed class FirstByNullableGuidAggregation<TModel, TValue> : IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public FirstByNullableGuidAggregation(Func<TModel, TValue> selector, Func<TModel, Guid?> orderBySelector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));
            if (orderBySelector == null)
                throw new ArgumentNullException(nameof(orderBySelector));

            Selector = selector;
            OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, Guid?> OrderBySelector { get; }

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
            public Aggregator(FirstByNullableGuidAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public FirstByNullableGuidAggregation<TModel, TValue> Owner { get; }

            /// <summary>
            /// Null until a model with a non-null key arrives, so this field is also the test
            /// GetResult uses for emptiness.
            /// </summary>
            private Guid? OrderByValue { get; set; }

            private TValue Value { get; set; }

            public void Add(TModel value)
            {
                var selectorValue = Owner.OrderBySelector(value);
                // A null key is dropped here, so the comparison below only ever sees two non-null
                // Guids, or a null held key on the first accepted model.
                if (selectorValue == null)
                    return;

                // The model replaces the held one only when its key is strictly smaller. With keys
                // B, A, A and A lower than B, the second model wins and the equal third one does
                // not.
                if (OrderByValue == null || Comparer<Guid?>.Default.Compare(selectorValue, OrderByValue) < 0)
                {
                    OrderByValue = selectorValue;
                    Value = Owner.Selector(value);
                }
            }

            public ValueResult<TValue> GetResult()
            {
                // Empty means every added key was null or nothing was added.
                if (OrderByValue == null)
                    return ValueResult<TValue>.Empty;

                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                OrderByValue = null;
                // Clearing Value as well drops the reference to the last selected value.
                Value = default(TValue);
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
