/*
 * Finds the smallest non-null boolean a nullable selector yields, with false ranking below true.
 * The aggregator's bool? Value is both the running minimum and the marker for having seen a value,
 * with null meaning none; GetResult maps that null to Empty. Null selections are discarded before
 * comparing. Each GetAggregator call builds an independent Aggregator, and Next points to
 * MinNullableBooleanNextAggregation for merging partial results.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations;

using System;

[DebuggerDisplay("<Min, bool?>")]
internal sealed class MinNullableBooleanAggregation<TModel> :
    IAggregation<TModel, ValueResult<bool>>, IAggregation<TModel>
{
    public MinNullableBooleanAggregation(Func<TModel, bool?> selector)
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
        return MinNullableBooleanNextAggregation.Instance;
    }

    IAggregator<TModel> IAggregation<TModel>.GetAggregator()
    {
        return new Aggregator(this);
    }

    IAggregation<IAggregationResult> IAggregation<TModel>.Next()
    {
        return MinNullableBooleanNextAggregation.Instance;
    }

    private sealed class Aggregator : IAggregator<TModel, ValueResult<bool>>, IAggregator<TModel>
    {
        public Aggregator(MinNullableBooleanAggregation<TModel> owner)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            Owner = owner;
        }

        public MinNullableBooleanAggregation<TModel> Owner { get; }
        private bool? Value { get; set; }

        public void Add(TModel value)
        {
            var selectedValue = Owner.Selector(value);
            if (!selectedValue.HasValue)
                return;
            // Comparer<bool?> ranks null below any bool, which is why null selections are filtered
            // out first; otherwise null would win the minimum. Example: true, null, false stores
            // true, skips null, then takes false.
            if (!Value.HasValue || Comparer<bool?>.Default.Compare(selectedValue, Value) < 0)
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
            Value = null;
        }

        IAggregationResult IAggregator<TModel>.GetResult()
        {
            return GetResult();
        }
    }
}
