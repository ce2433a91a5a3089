/*
 * Merges ValueResult<bool> partial minima into one minimum; MinBooleanAggregation.Next points to
 * this step. The single shared Instance holds no state and returns itself from Next. Each
 * GetAggregator call yields an Aggregator with its own Value and Any flag. Partials lacking a
 * value are ignored, and the IAggregationResult members cast their input and forward to the typed
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace IxbeDor.Insight.DataProcessing.Aggregations;
internal sealed class MinBooleanNextAggregation :
    IAggregation<ValueResult<bool>, ValueResult<bool>>, IAggregation<IAggregationResult>
{
    private MinBooleanNextAggregation() {}

    public static MinBooleanNextAggregation Instance { get; } = new();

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
            // Skipping empty partials matters here, because counting them as false would force the
            // merged minimum to false. Example: Empty, true merges to true.
            if (!value.HasValue)
                return;
            if (Any)
            {
                // The argument order is reversed from the Max variant: the incoming value must
                // compare below the stored one to replace it.
                if (Comparer<bool>.Default.Compare(value.Value, Value) >= 0)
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
