/*
 * Merges ValueResult<bool> partial maxima into one overall maximum; MaxBooleanAggregation.Next
 * points to this step. A single stateless Instance is shared, and its Next returns itself, so any
 * further merge stage reuses the same logic. Each GetAggregator call gives a new Aggregator with
 * its own Value and Any. Results without a value are ignored, so merging only empty partials
 * yields Empty again. The IAggregationResult members cast their input and forward to the typed
 * members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace IxbeDor.Insight.DataProcessing.Aggregations;
internal sealed class MaxBooleanNextAggregation :
    IAggregation<ValueResult<bool>, ValueResult<bool>>, IAggregation<IAggregationResult>
{
    private MaxBooleanNextAggregation() {}

    public static MaxBooleanNextAggregation Instance { get; } = new();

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
        private bool Value { get; set; }
        private bool Any { get; set; }

        public void Add(ValueResult<bool> value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            // Empty partials are skipped rather than treated as false. So Empty, false, Empty
            // merges to false, not to a missing result.
            if (!value.HasValue)
                return;
            if (Any)
            {
                if (Comparer<bool>.Default.Compare(Value, value.Value) >= 0)
                    return;
                Value = value.Value;
            }
            else
            {
                Value = value.Value;
                Any = true;
            }
        }

        public ValueResult<bool> GetResult()
        {
            if (!Any)
                return ValueResult<bool>.Empty;

            return AggregationResult.Value<bool>(Value);
        }

        public void Reset()
        {
            Value = false;
            Any = false;
        }

        void IAggregator<IAggregationResult>.Add(IAggregationResult item)
        {
            // The cast throws when item is some other result type. A null item reaches Add's null
            // check instead.
            var castedItem = (ValueResult<bool>) item;
            Add(castedItem);
        }

        IAggregationResult IAggregator<IAggregationResult>.GetResult()
        {
            return GetResult();
        }
    }
}
