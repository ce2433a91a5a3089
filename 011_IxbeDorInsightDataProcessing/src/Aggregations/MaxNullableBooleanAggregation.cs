/*
 * Finds the largest non-null boolean a nullable selector yields, with true above false. No
 * separate flag is needed: the aggregator's bool? Value stays null until the first non-null
 * selection, and GetResult turns that null into the Empty result. Nulls from the selector are
 * dropped before any comparison. Each GetAggregator call builds a new Aggregator over the shared
 * selector, and Next points to MaxNullableBooleanNextAggregation for merging the ValueResult<bool>
 * outputs.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations;

using System;

[DebuggerDisplay("<Max, bool?>")]
internal sealed class MaxNullableBooleanAggregation<TModel> :
    IAggregation<TModel, ValueResult<bool>>, IAggregation<TModel>
{
    public MaxNullableBooleanAggregation(Func<TModel, bool?> selector)
    {
        if (selector == null)
            throw new ArgumentNullException(nameof(selector));
        Selector = selector;
    }

    private Func<TModel, bool?> Selector { get; }

    public IAggregator<TModel, ValueResult<bool>> GetAggregator()
    {
        return new Aggregator(this);
    }

    public IAggregation<ValueResult<bool>, ValueResult<bool>> Next()
    {
        return MaxNullableBooleanNextAggregation.Instance;
    }

    IAggregator<TModel> IAggregation<TModel>.GetAggregator()
    {
        return new Aggregator(this);
    }

    IAggregation<IAggregationResult> IAggregation<TModel>.Next()
    {
        return MaxNullableBooleanNextAggregation.Instance;
    }

    private sealed class Aggregator : IAggregator<TModel, ValueResult<bool>>, IAggregator<TModel>
    {
        public Aggregator(MaxNullableBooleanAggregation<TModel> owner)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            Owner = owner;
        }

        public MaxNullableBooleanAggregation<TModel> Owner { get; }
        private bool? Value { get; set; }

        public void Add(TModel value)
        {
            var selectedValue = Owner.Selector(value);
            if (!selectedValue.HasValue)
                return;
            // Replaces only when nothing is stored yet or the stored value compares lower.
            // Example: null, false, true skips the null, stores false, then takes true because
            // Compare(false, true) is negative. An equal value leaves Value unchanged.
            if (!Value.HasValue || Comparer<bool?>.Default.Compare(Value, selectedValue) < 0)
            {
                Value = selectedValue;
            }
        }

        public ValueResult<bool> GetResult()
        {
            if (!Value.HasValue)
                return ValueResult<bool>.Empty;

            return AggregationResult.Value<bool>(Value.Value);
        }

        public void Reset()
        {
            // Back to null, which GetResult reads as no items seen.
            Value = null;
        }

        IAggregationResult IAggregator<TModel>.GetResult()
        {
            return GetResult();
        }
    }
}
