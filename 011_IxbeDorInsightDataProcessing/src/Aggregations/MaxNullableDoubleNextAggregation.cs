/*
 * Merges ValueResult<double> partial maxima into one maximum, as the follow-up step of
 * MaxNullableDoubleAggregation. The stateless singleton Instance returns itself from Next. Each
 * GetAggregator call yields an Aggregator whose double? Value is null until a partial with a value
 * arrives. Empty partials are skipped, and GetResult reports Empty when no partial carried a
 * value.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations;
internal sealed class MaxNullableDoubleNextAggregation :
    IAggregation<ValueResult<double>, ValueResult<double>>, IAggregation<IAggregationResult>
{
    private MaxNullableDoubleNextAggregation() {}

    public static MaxNullableDoubleNextAggregation Instance { get; } = new();

    public IAggregator<ValueResult<double>, ValueResult<double>> GetAggregator()
    {
        return new Aggregator();
    }

    public IAggregation<ValueResult<double>, ValueResult<double>> Next()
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

    private sealed class Aggregator : IAggregator<ValueResult<double>, ValueResult<double>>, IAggregator<IAggregationResult>
    {
        private double? Value { get; set; }

        public void Add(ValueResult<double> value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (!value.HasValue)
                return;
            // Same NaN rule as the first stage: a stored NaN gives way to the next partial, and a
            // NaN partial never replaces a number. Partials 4, NaN, 7 merge to 7.
            if (!Value.HasValue || Value.Value < value.Value || double.IsNaN(Value.Value))
            {
                Value = value.Value;
            }
        }

        public ValueResult<double> GetResult()
        {
            if (!Value.HasValue)
                return ValueResult<double>.Empty;

            return AggregationResult.Value<double>(Value.Value);
        }

        public void Reset()
        {
            Value = null;
        }

        void IAggregator<IAggregationResult>.Add(IAggregationResult item)
        {
            // The cast throws on other result types before the typed Add runs.
            var castedItem = (ValueResult<double>) item;
            Add(castedItem);
        }

        IAggregationResult IAggregator<IAggregationResult>.GetResult()
        {
            return GetResult();
        }
    }
}
