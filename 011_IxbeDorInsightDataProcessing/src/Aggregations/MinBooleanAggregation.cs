/*
 * Computes the smallest boolean a selector yields; false ranks below true under
 * Comparer<bool>.Default, so any false makes the result false. The aggregation keeps only the
 * selector. Each GetAggregator call builds a new Aggregator that calls the selector through Owner
 * and tracks its own Value and Any flag. Items go through Add, GetResult reads the minimum or
 * Empty, and Reset clears the state for reuse. Next returns the shared MinBooleanNextAggregation
 * for merging ValueResult<bool> outputs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations;

[DebuggerDisplay("<Min, bool>")]
internal sealed class MinBooleanAggregation<TModel> :
    IAggregation<TModel, ValueResult<bool>>, IAggregation<TModel>
{
    public MinBooleanAggregation(Func<TModel, bool> selector)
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
        return MinBooleanNextAggregation.Instance;
    }

    IAggregator<TModel> IAggregation<TModel>.GetAggregator()
    {
        return new Aggregator(this);
    }

    IAggregation<IAggregationResult> IAggregation<TModel>.Next()
    {
        return MinBooleanNextAggregation.Instance;
    }

    private sealed class Aggregator : IAggregator<TModel, ValueResult<bool>>, IAggregator<TModel>
    {
        public Aggregator(MinBooleanAggregation<TModel> owner)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            Owner = owner;
        }

        public MinBooleanAggregation<TModel> Owner { get; }
        private bool Value { get; set; }
        /// <summary>
        /// Without Any, the default false of Value could not be told apart from a real false. Empty
        /// input would then report false.
        /// </summary>
        private bool Any { get; set; }

        public void Add(TModel value)
        {
            var selectedValue = Owner.Selector(value);
            if (Any)
            {
                // The new value wins only when it compares strictly lower. Example: true, true,
                // false keeps true twice and then takes false.
                if (Comparer<bool>.Default.Compare(selectedValue, Value) >= 0)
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
