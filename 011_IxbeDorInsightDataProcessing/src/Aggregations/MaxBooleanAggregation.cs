/*
 * Computes the largest boolean a selector yields over a stream of models; Comparer<bool>.Default
 * orders false before true, so true outranks false. The aggregation holds only the selector. Each
 * GetAggregator call builds a fresh Aggregator that calls the selector through its Owner and keeps
 * its own Value and Any flag, so aggregators share no running state. Callers feed items through
 * Add, read GetResult, and may call Reset to reuse the aggregator. Next returns the shared
 * MaxBooleanNextAggregation, whose input type matches this aggregator's ValueResult<bool> output.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations;

using System;

[DebuggerDisplay("<Max, bool>")]
internal sealed class MaxBooleanAggregation<TModel> :
    IAggregation<TModel, ValueResult<bool>>, IAggregation<TModel>
{
    public MaxBooleanAggregation(Func<TModel, bool> selector)
    {
        if (selector == null)
            throw new ArgumentNullException(nameof(selector));
        Selector = selector;
    }

    private Func<TModel, bool> Selector { get; }

    public IAggregator<TModel, ValueResult<bool>> GetAggregator()
    {
        return new Aggregator(this);
    }

    public IAggregation<ValueResult<bool>, ValueResult<bool>> Next()
    {
        return MaxBooleanNextAggregation.Instance;
    }

    IAggregator<TModel> IAggregation<TModel>.GetAggregator()
    {
        return new Aggregator(this);
    }

    IAggregation<IAggregationResult> IAggregation<TModel>.Next()
    {
        return MaxBooleanNextAggregation.Instance;
    }

    private sealed class Aggregator : IAggregator<TModel, ValueResult<bool>>, IAggregator<TModel>
    {
        public Aggregator(MaxBooleanAggregation<TModel> owner)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            Owner = owner;
        }

        public MaxBooleanAggregation<TModel> Owner { get; }
        private bool Value { get; set; }
        /// <summary>
        /// Any separates "no items yet" from a stored false. Without it, empty input would report
        /// false instead of the Empty result.
        /// </summary>
        private bool Any { get; set; }

        public void Add(TModel value)
        {
            var selectedValue = Owner.Selector(value);
            if (Any)
            {
                // Ties and smaller values keep the current maximum. Example: false, true, false
                // stores false, replaces it with true, then the last false compares as 1 and
                // returns.
                if (Comparer<bool>.Default.Compare(Value, selectedValue) >= 0)
                    return;
                Value = selectedValue;
            }
            else
            {
                Value = selectedValue;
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

        IAggregationResult IAggregator<TModel>.GetResult()
        {
            return GetResult();
        }
    }
}
