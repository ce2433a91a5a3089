/*
 * Finds the largest non-null double a nullable selector yields over the models fed to an
 * aggregator. Each GetAggregator call creates an Aggregator holding a double? running maximum that
 * starts null. Null selections are skipped, and GetResult reports Empty while nothing has been
 * stored. NaN needs explicit handling because every ordered comparison with NaN is false. Next
 * returns MaxNullableDoubleNextAggregation, which applies the same NaN rule when merging partials.
 */
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations;

using System;

[DebuggerDisplay("<Max, double?>")]
internal sealed class MaxNullableDoubleAggregation<TModel> :
    IAggregation<TModel, ValueResult<double>>, IAggregation<TModel>
{
    public MaxNullableDoubleAggregation(Func<TModel, double?> selector)
    {
        if (selector == null)
            throw new ArgumentNullException(nameof(selector));
        Selector = selector;
    }

    private Func<TModel, double?> Selector { get; }

    public IAggregator<TModel, ValueResult<double>> GetAggregator()
    {
        return new Aggregator(this);
    }

    public IAggregation<ValueResult<double>, ValueResult<double>> Next()
    {
        return MaxNullableDoubleNextAggregation.Instance;
    }

    IAggregator<TModel> IAggregation<TModel>.GetAggregator()
    {
        return new Aggregator(this);
    }

    IAggregation<IAggregationResult> IAggregation<TModel>.Next()
    {
        return MaxNullableDoubleNextAggregation.Instance;
    }

    private sealed class Aggregator : IAggregator<TModel, ValueResult<double>>, IAggregator<TModel>
    {
        public Aggregator(MaxNullableDoubleAggregation<TModel> owner)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            Owner = owner;
        }

        public MaxNullableDoubleAggregation<TModel> Owner { get; }
        private double? Value { get; set; }

        public void Add(TModel value)
        {
            var selectedValue = Owner.Selector(value);
            if (!selectedValue.HasValue)
                return;
            // A stored NaN is replaced by whatever comes next, while an incoming NaN never beats a
            // number because the < test is false. Example: NaN, 2, 5 stores NaN, then 2, then 5,
            // and 3 then NaN keeps 3. The result is NaN only if every non-null value was NaN.
            if (!Value.HasValue || Value.Value < selectedValue.Value || double.IsNaN(Value.Value))
            {
                Value = selectedValue;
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

        IAggregationResult IAggregator<TModel>.GetResult()
        {
            return GetResult();
        }
    }
}
