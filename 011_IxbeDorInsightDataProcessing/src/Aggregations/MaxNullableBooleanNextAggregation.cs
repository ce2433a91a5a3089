/*
 * Merges the ValueResult<bool> partial maxima produced by MaxNullableBooleanAggregation into one
 * maximum. The shared singleton Instance carries no state and returns itself from Next. Each
 * GetAggregator call creates an Aggregator whose bool? Value doubles as the "seen anything"
 * marker. Partials without a value are skipped, so the result is Empty only when every merged
 * partial was empty or none arrived.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace IxbeDor.Insight.DataProcessing.Aggregations;
internal sealed class MaxNullableBooleanNextAggregation :
    IAggregation<ValueResult<bool>, ValueResult<bool>>, IAggregation<IAggregationResult>
{
    private MaxNullableBooleanNextAggregation() {}

    public static MaxNullableBooleanNextAggregation Instance { get; } = new();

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
            // Compares the unwrapped bools directly, since both sides are known to hold values
            // here. Partials true then false leave true.
            if (!Value.HasValue || Comparer<bool>.Default.Compare(Value.Value, value.Value) < 0)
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
            // The cast throws on any item that is not a ValueResult<bool>. The typed Add then does
            // the null and empty checks.
            var castedItem = (ValueResult<bool>) item;
            Add(castedItem);
        }

        IAggregationResult IAggregator<IAggregationResult>.GetResult()
        {
            return GetResult();
        }
    }
}
