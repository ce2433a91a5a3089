/*
 * Merges ValueResult<string> partial maxima into one, using the same
 * DimensionComparers.StringComparer ordering as MaxStringAggregation. The shared Instance is
 * stateless and returns itself from Next. Each GetAggregator call builds an Aggregator whose
 * string Value stays null until a partial with a value arrives.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations;
internal sealed class MaxStringNextAggregation :
    IAggregation<ValueResult<string>, ValueResult<string>>, IAggregation<IAggregationResult>
{
    private MaxStringNextAggregation() {}

    public static MaxStringNextAggregation Instance { get; } = new();

    public IAggregator<ValueResult<string>, ValueResult<string>> GetAggregator()
    {
        return new Aggregator();
    }

    public IAggregation<ValueResult<string>, ValueResult<string>> Next()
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

    private sealed class Aggregator : IAggregator<ValueResult<string>, ValueResult<string>>, IAggregator<IAggregationResult>
    {
        private string Value { get; set; }

        public void Add(ValueResult<string> value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            // Only HasValue is checked here; the carried string itself is not tested for emptiness
            // as in the first stage.
            if (!value.HasValue)
                return;
            if (Value == null || DimensionComparers.StringComparer.Compare(Value, value.Value) < 0)
            {
                Value = value.Value;
            }
        }

        public ValueResult<string> GetResult()
        {
            if (Value == null)
                return ValueResult<string>.Empty;

            return AggregationResult.Value(Value);
        }

        public void Reset()
        {
            Value = null;
        }

        void IAggregator<IAggregationResult>.Add(IAggregationResult item)
        {
            // The cast throws for other result types. Null handling happens in the typed Add.
            var castedItem = (ValueResult<string>) item;
            Add(castedItem);
        }

        IAggregationResult IAggregator<IAggregationResult>.GetResult()
        {
            return GetResult();
        }
    }
}
