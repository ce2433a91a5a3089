/*
 * Returns a nearest-rank percentile of the nullable booleans selected from model objects, skipping
 * nulls. The outer class holds the checked selector and percentile, and each GetAggregator call
 * makes a new Aggregator. Only non-null selections go into the buffer, so the count and the rank
 * cover present values alone. The result is cached until the next Add or Reset.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [System.Diagnostics.DebuggerDisplay("<Percentile, bool?>")]
    internal sealed class PercentileNullableBooleanAggregation<TModel> : IAggregation<TModel, ValueResult<bool>>, IAggregation<TModel>
    {
        public PercentileNullableBooleanAggregation(Func<TModel, bool?> selector, double percentile)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            // Zero is excluded so that the rank is at least 1 once a value exists.
            if (percentile <= 0 || percentile > 100)
                throw new ArgumentOutOfRangeException(nameof(percentile), percentile, "Percentile value should be in the range (0;100]");

            Selector = selector;
            Percentile = percentile;
        }

        public Func<TModel, bool?> Selector { get; }
        public double Percentile { get; }

        public IAggregator<TModel, ValueResult<bool>> GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<ValueResult<bool>, ValueResult<bool>> IAggregation<TModel, ValueResult<bool>>.Next()
        {
            return null;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }

        private sealed class Aggregator : IAggregator<TModel, ValueResult<bool>>, IAggregator<TModel>
        {
            public Aggregator(PercentileNullableBooleanAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public PercentileNullableBooleanAggregation<TModel> Owner { get; }

            /// <summary>
            /// Holds only non-null selections, so its count can be lower than the number of Add
            /// calls.
            /// </summary>
            private IList<bool> Values { get; } = new List<bool>();
            /// <summary>
            /// Holds the computed result. Null means it has not been computed since construction,
            /// the last Add or the last Reset.
            /// </summary>
            private ValueResult<bool> Result { get; set; }

            public void Add(TModel value)
            {
                bool? selectedValue = Owner.Selector(value);
                // Nulls are dropped, not treated as false.
                if (selectedValue != null)
                    Values.Add(selectedValue.Value);
                // The cache is cleared even when a null was skipped, so the next GetResult works
                // the value out again.
                Result = null;
            }

            public ValueResult<bool> GetResult()
            {
                // If every selection so far was null, the result is Empty.
                if (Values.Count == 0)
                    return ValueResult<bool>.Empty;

                if (Result != null)
                    return Result;

                bool calculatedValue = CalculateValue();
                Result = AggregationResult.Value(calculatedValue);

                return Result;
            }

            private bool CalculateValue()
            {
                // Example: 3 items with one null leave 2 values. At percentile 50 that gives 1, so
                // the rank is 1.
                int val = (int)Math.Ceiling((Owner.Percentile / 100) * Values.Count);
                // The rank of 1 above becomes index 0. A rank at or past count is held at count −
                // 1.
                int index = val >= Values.Count ? Values.Count - 1 : val - 1;

                // Comparer<bool>.Default ranks false below true.
                return PercentileSelector<bool>.GetValue(Values, index, Comparer<bool>.Default);
            }

            public void Reset()
            {
                Values.Clear();
                Result = null;
            }

            /// <summary>
            /// The non-generic view shares the cache.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
