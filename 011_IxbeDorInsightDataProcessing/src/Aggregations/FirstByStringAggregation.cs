using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Keeps the value of the record whose key is smallest under the dimension string comparer;
    /// null and empty keys are skipped.
    /// </summary>
    [DebuggerDisplay("<First, string>")]
    internal sealed class FirstByStringAggregation<TModel, TValue> : IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public FirstByStringAggregation(Func<TModel, TValue> selector, Func<TModel, string> orderBySelector)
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
            public Aggregator(FirstByStringAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public FirstByStringAggregation<TModel, TValue> Owner { get; }

            private string OrderByValue { get; set; }

            private TValue Value { get; set; }

            public void Add(TModel value)
            {
                var selectorValue = Owner.OrderBySelector(value);
                // Empty keys are skipped as well as null ones, so a stored key is never empty and
                // null alone signals no match.
                if (string.IsNullOrEmpty(selectorValue))
                    return;

                // Ordering follows the dimension string comparer, not ordinal order; strict
                // less-than keeps the earliest record on ties.
                if (OrderByValue == null || DimensionComparers.StringComparer.Compare(selectorValue, OrderByValue) < 0)
                {
                    OrderByValue = selectorValue;
                    Value = Owner.Selector(value);
                }
            }

            public ValueResult<TValue> GetResult()
            {
                if (OrderByValue == null)
                    return ValueResult<TValue>.Empty;

                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                // A null key is the empty marker, so resetting it is required before reuse.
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
