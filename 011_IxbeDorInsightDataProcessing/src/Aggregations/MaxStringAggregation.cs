/*
 * Picks the greatest string a selector yields, ordered by DimensionComparers.StringComparer rather
 * than by the default string comparison. Each GetAggregator call creates an Aggregator that holds
 * the current maximum, with null meaning none stored yet; GetResult turns that null into the Empty
 * result. Null and empty selections are skipped, so neither can become the result. Next returns
 * MaxStringNextAggregation, which merges the ValueResult<string> outputs with the same comparer.
 */
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations;

using System;

[DebuggerDisplay("<Max, string>")]
internal sealed class MaxStringAggregation<TModel> :
    IAggregation<TModel, ValueResult<string>>, IAggregation<TModel>
{
    public MaxStringAggregation(Func<TModel, string> selector)
    {
        if (selector == null)
            throw new ArgumentNullException(nameof(selector));
        Selector = selector;
    }

    private Func<TModel, string> Selector { get; }

    public IAggregator<TModel, ValueResult<string>> GetAggregator()
    {
        return new Aggregator(this);
    }

    public IAggregation<ValueResult<string>, ValueResult<string>> Next()
    {
        return MaxStringNextAggregation.Instance;
    }

    IAggregator<TModel> IAggregation<TModel>.GetAggregator()
    {
        return new Aggregator(this);
    }

    IAggregation<IAggregationResult> IAggregation<TModel>.Next()
    {
        return MaxStringNextAggregation.Instance;
    }

    private sealed class Aggregator : IAggregator<TModel, ValueResult<string>>, IAggregator<TModel>
    {
        public Aggregator(MaxStringAggregation<TModel> owner)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            Owner = owner;
        }

        public MaxStringAggregation<TModel> Owner { get; }
        private string Value { get; set; }

        public void Add(TModel value)
        {
            var selectedValue = Owner.Selector(value);
            // Skipping empty strings as well as null keeps null as the only "no value" marker.
            // Input null, "" leaves the result Empty.
            if (string.IsNullOrEmpty(selectedValue))
                return;
            // Replaces only when the comparer ranks the stored string lower. A string the comparer
            // counts as equal keeps the one seen first.
            if (Value == null || DimensionComparers.StringComparer.Compare(Value, selectedValue) < 0)
            {
                Value = selectedValue;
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

        IAggregationResult IAggregator<TModel>.GetResult()
        {
            return GetResult();
        }
    }
}
