/*
 * Merges the ValueResult<bool> partial minima from MinNullableBooleanAggregation into one minimum.
 * The stateless singleton Instance returns itself from Next. Each GetAggregator call gives an
 * Aggregator whose bool? Value is null until a partial carrying a value arrives. Partials without
 * a value are skipped, so the merged result is Empty only if none had one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace IxbeDor.Insight.DataProcessing.Aggregations;
internal sealed class MinNullableBooleanNextAggregation :
    IAggregation<ValueResult<bool>, ValueResult<bool>>, IAggregation<IAggregationResult>
{
    private MinNullableBooleanNextAggregation() {}

    public static MinNullableBooleanNextAggregation Instance { get; } = new();

    public IAggregator<ValueResult<bool>, ValueResult<bool>> GetAggregator()
    {
        return new Aggregator();
    }

    public IAggregation<ValueResult<bool>, ValueResult<bool>> Next()
    {
        return this;
    }

    IAggregator<IAggregationResult> IAggregation<IAggregationResult>.
        GetAggregator()
    {
        return new Aggregator();
    }

    IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next()
    {
        return this;
    }

    private sealed class Aggregator : IAggregator<ValueResult<bool>, ValueResult<bool>>, IAggregator<IAggregationResult>
    {
        private bool? Value { get; set; }

        public void Add(ValueResult<bool> value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (!value.HasValue)
                return;
            // Both operands are plain bools here, and the incoming one replaces only when strictly
            // lower. So true then false ends at false, and false then true stays false.
            if (!Value.HasValue || Comparer<bool>.Default.Compare(value.Value, Value.Value) < 0)
            {
                Value = value.Value;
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

        void IAggregator<IAggregationResult>.Add(IAggregationResult item)
        {
            // The cast throws for items that are not a ValueResult<bool>.
            var castedItem = (ValueResult<bool>) item;
            Add(castedItem);
        }

        IAggregationResult IAggregator<IAggregationResult>.GetResult()
        {
            return GetResult();
        }
    }
}
