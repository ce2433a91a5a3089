/*
 * Picks the smallest string a selector yields, ordered by DimensionComparers.StringComparer. Each
 * GetAggregator call creates an Aggregator whose string Value is null until the first usable
 * selection, and GetResult turns that null into Empty. Null and empty strings are skipped, so
 * neither can become the minimum. Next returns MinStringNextAggregation, which merges the
 * ValueResult<string> partials with the same comparer.
 */
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations;

using System;

[DebuggerDisplay("<Min, string>")]
internal sealed class MinStringAggregation<TModel> :
    IAggregation<TModel, ValueResult<string>>, IAggregation<TModel>
{
    public MinStringAggregation(Func<TModel, string> selector)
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
        return MinStringNextAggregation.Instance;
    }

    IAggregator<TModel> IAggregation<TModel>.GetAggregator()
    {
        return new Aggregator(this);
    }

    IAggregation<IAggregationResult> IAggregation<TModel>.Next()
    {
        return MinStringNextAggregation.Instance;
    }

    private sealed class Aggregator : IAggregator<TModel, ValueResult<string>>, IAggregator<TModel>
    {
        public Aggregator(MinStringAggregation<TModel> owner)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            Owner = owner;
        }

        public MinStringAggregation<TModel> Owner { get; }
        private string Value { get; set; }

        public void Add(TModel value)
        {
            var selectedValue = Owner.Selector(value);
            // Without this check an empty string could be stored and then reported, since
            // GetResult treats only null as missing.
            if (string.IsNullOrEmpty(selectedValue))
                return;
            // The incoming string must rank strictly below the stored one. A tie keeps the string
            // seen first.
            if (Value == null || DimensionComparers.StringComparer.Compare(selectedValue, Value) < 0)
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
