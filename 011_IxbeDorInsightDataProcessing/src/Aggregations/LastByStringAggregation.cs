/*
 * Keeps the selector value of the model whose string key ranks highest under
 * DimensionComparers.StringComparer. Models whose key is null or empty are ignored. The outer
 * class holds the delegates and creates a fresh Aggregator for each GetAggregator call, and each
 * aggregator keeps its own running maximum. Next returns null on both interfaces.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Last, string>")]
    internal sealed class LastByStringAggregation<TModel, TValue> : IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public LastByStringAggregation(Func<TModel, TValue> selector, Func<TModel, string> orderBySelector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));
            if (orderBySelector == null)
                throw new ArgumentNullException(nameof(orderBySelector));

            Selector = selector;
            OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, string> OrderBySelector { get; }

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
            public Aggregator(LastByStringAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public LastByStringAggregation<TModel, TValue> Owner { get; }

            /// <summary>
            /// Null means no model with a non-empty key has been accepted. Because empty keys are
            /// dropped in Add, this field never holds an empty string.
            /// </summary>
            private string OrderByValue { get; set; }

            private TValue Value { get; set; }

            public void Add(TModel value)
            {
                var selectorValue = Owner.OrderBySelector(value);
                // Empty keys are discarded together with null ones, so a model keyed with an empty
                // string can never win.
                if (string.IsNullOrEmpty(selectorValue))
                    return;

                // The held key is the left operand, so a model replaces the current one only when
                // its key compares strictly greater, and on equal keys the first one added stays.
                if (OrderByValue == null || DimensionComparers.StringComparer.Compare(OrderByValue, selectorValue) < 0)
                {
                    OrderByValue = selectorValue;
                    Value = Owner.Selector(value);
                }
            }

            public ValueResult<TValue> GetResult()
            {
                // Empty is returned when nothing was added or when every key was null or empty.
                if (OrderByValue == null)
                    return ValueResult<TValue>.Empty;

                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                // Resetting the key to null restores the empty state that GetResult checks.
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
