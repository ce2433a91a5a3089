/*
 * Returns a nearest-rank percentile of the int values selected from model objects. The outer class
 * checks and stores the selector and percentile. Each GetAggregator call hands back a new
 * Aggregator with its own list of values. Add appends and drops the cached result. GetResult works
 * out the index, reads the value through PercentileSelector, and caches it until the next Add or
 * Reset.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [System.Diagnostics.DebuggerDisplay("<Percentile, int>")]
    internal sealed class PercentileInt32Aggregation<TModel> : IAggregation<TModel, ValueResult<int>>, IAggregation<TModel>
    {
        public PercentileInt32Aggregation(Func<TModel, int> selector, double percentile)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            // With percentile in (0, 100], the rank for n values lies between 1 and n.
            if (percentile <= 0 || percentile > 100)
                throw new ArgumentOutOfRangeException(nameof(percentile), percentile, "Percentile value should be in the range (0;100]");

            Selector = selector;
            Percentile = percentile;
        }

        public Func<TModel, int> Selector { get; }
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
            public Aggregator(PercentileInt32Aggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public PercentileInt32Aggregation<TModel> Owner { get; }

            /// <summary>
            /// Every selected value is kept, duplicates included, until Reset.
            /// </summary>
            private IList<int> Values { get; } = new List<int>();
            /// <summary>
            /// Holds the computed result. Null means it has not been computed since construction,
            /// the last Add or the last Reset.
            /// </summary>
            private ValueResult<int> Result { get; set; }

            public void Add(TModel value)
            {
                int selectedValue = Owner.Selector(value);
                Values.Add(selectedValue);
                // Drops the cached result, because the count has changed.
                Result = null;
            }

            public ValueResult<int> GetResult()
            {
                // An empty list gives Empty and is never cached.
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
                // Example: 6 values at percentile 75 give 4.5, which rounds up to 5.
                int val = (int)Math.Ceiling((Owner.Percentile / 100) * Values.Count);
                // The rank of 5 above becomes index 4. A rank of count or more is held at count −
                // 1.
                int index = val >= Values.Count ? Values.Count - 1 : val - 1;

                // Comparer<int>.Default orders the values numerically.
                return PercentileSelector<int>.GetValue(Values, index, Comparer<int>.Default);
            }

            /// <summary>
            /// Clears the values and the cache together, so no stale result survives.
            /// </summary>
            public void Reset()
            {
                Values.Clear();
                Result = null;
            }

            /// <summary>
            /// Returns the typed, cached result as IAggregationResult.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
