/*
 * Finds the earliest DateTime a selector yields over the models fed to an aggregator. Each
 * GetAggregator call creates an Aggregator holding the running minimum plus an Any flag, because
 * DateTime has no null to mark "nothing seen". GetResult returns Empty until the first Add. Next
 * returns MinDateTimeNextAggregation for merging the ValueResult<DateTime> outputs.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations;

[DebuggerDisplay("<Min, DateTime>")]
internal sealed class MinDateTimeAggregation<TModel> :
    IAggregation<TModel, ValueResult<DateTime>>, IAggregation<TModel>
{
    public MinDateTimeAggregation(Func<TModel, DateTime> selector)
    {
        if (selector == null)
            throw new ArgumentNullException(nameof(selector));
        Selector = selector;
    }

    private Func<TModel, DateTime> Selector { get; }

    public IAggregator<TModel, ValueResult<DateTime>> GetAggregator()
    {
        return new Aggregator(this);
    }

    public IAggregation<ValueResult<DateTime>, ValueResult<DateTime>> Next()
    {
        return MinDateTimeNextAggregation.Instance;
    }

    IAggregator<TModel> IAggregation<TModel>.GetAggregator()
    {
        return new Aggregator(this);
    }

    IAggregation<IAggregationResult> IAggregation<TModel>.Next()
    {
        return MinDateTimeNextAggregation.Instance;
    }

    private sealed class Aggregator : IAggregator<TModel, ValueResult<DateTime>>, IAggregator<TModel>
    {
        public Aggregator(MinDateTimeAggregation<TModel> owner)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            Owner = owner;
        }

        public MinDateTimeAggregation<TModel> Owner { get; }
        private DateTime Value { get; set; }
        private bool Any { get; set; }

        public void Add(TModel value)
        {
            var selectedValue = Owner.Selector(value);
            if (Any)
            {
                // DateTime comparison looks only at ticks and ignores Kind, so a UTC and a local
                // value with equal ticks count as equal. Ties keep the value added first. Example:
                // ticks 500, 300, 400 give 300.
                if (selectedValue >= Value)
                    return;
                Value = selectedValue;
            }
            else
            {
                Value = selectedValue;
                Any = true;
            }
        }

        public ValueResult<DateTime> GetResult()
        {
            if (!Any)
                return ValueResult<DateTime>.Empty;

            return AggregationResult.Value<DateTime>(Value);
        }

        public void Reset()
        {
            // Any = false alone makes GetResult report Empty again; Value is also cleared to its
            // default.
            Value = default;
            Any = false;
        }

        IAggregationResult IAggregator<TModel>.GetResult()
        {
            return GetResult();
        }
    }
}
