/*
 * Returns a nearest-rank percentile of the nullable ints selected from model objects, with nulls
 * ignored. The outer class holds the checked selector and percentile, and GetAggregator gives out
 * a new Aggregator on each call. Only non-null ints are buffered. GetResult turns the percentile
 * into an index over that buffer, reads the value with PercentileSelector, and caches it until the
 * next Add or Reset.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [System.Diagnostics.DebuggerDisplay("<Percentile, int?>")]
    internal sealed class PercentileNullableInt32Aggregation<TModel> : IAggregation<TModel, ValueResult<int>>, IAggregation<TModel>
    {
        public PercentileNullableInt32Aggregation(Func<TModel, int?> selector, double percentile)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            // For n stored values, the range (0, 100] puts the rank between 1 and n.
            if (percentile <= 0 || percentile > 100)
                throw new ArgumentOutOfRangeException(nameof(percentile), percentile, "Percentile value should be in the range (0;100]");

            Selector = selector;
            Percentile = percentile;
        }

        public Func<TModel, int?> Selector { get; }
        public double Percentile { get; }

        public IAggregator<TModel, ValueResult<int>> GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<ValueResult<int>, ValueResult<int>> IAggregation<TModel, ValueResult<int>>.Next()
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

        private sealed class Aggregator : IAggregator<TModel, ValueResult<int>>, IAggregator<TModel>
        {
            public Aggregator(PercentileNullableInt32Aggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public PercentileNullableInt32Aggregation<TModel> Owner { get; }

            /// <summary>
            /// Holds only the non-null selections, duplicates included.
            /// </summary>
            private IList<int> Values { get; } = new List<int>();
            /// <summary>
            /// Holds the computed result. Null means it has not been computed since construction,
            /// the last Add or the last Reset.
            /// </summary>
            private ValueResult<int> Result { get; set; }

            public void Add(TModel value)
            {
                int? selectedValue = Owner.Selector(value);
                // A null is dropped. It is not counted as 0.
                if (selectedValue != null)
                    Values.Add(selectedValue.Value);
                // Cleared on every Add, even when nothing was stored.
                Result = null;
            }

            public ValueResult<int> GetResult()
            {
                // Empty is returned when no non-null int has been added.
                if (Values.Count == 0)
                    return ValueResult<int>.Empty;

                if (Result != null)
                    return Result;

                int calculatedValue = CalculateValue();
                Result = AggregationResult.Value(calculatedValue);

                return Result;
            }

            private int CalculateValue()
            {
                // Example: selections 4, null, 9 and 2 leave 3 values. At percentile 50 that gives
                // 1.5, which rounds up to 2.
                int val = (int)Math.Ceiling((Owner.Percentile / 100) * Values.Count);
                // The rank of 2 above becomes index 1. A rank at or past count is held at count −
                // 1.
                int index = val >= Values.Count ? Values.Count - 1 : val - 1;

                // Comparer<int>.Default orders the values numerically.
                return PercentileSelector<int>.GetValue(Values, index, Comparer<int>.Default);
            }

            /// <summary>
            /// Clears the values and the cache together.
            /// </summary>
            public void Reset()
            {
                Values.Clear();
                Result = null;
            }

            /// <summary>
            /// Shares the cache with the typed GetResult.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
