/*
 * Returns a nearest-rank percentile of the nullable doubles selected from model objects, with
 * nulls left out. The outer class only stores the checked selector and percentile. Each
 * GetAggregator call creates a new Aggregator. That Aggregator buffers the non-null values, works
 * out the zero-based index from their count, reads the value through PercentileSelector, and
 * caches it until the next Add or Reset.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [System.Diagnostics.DebuggerDisplay("<Percentile, double?>")]
    internal sealed class PercentileNullableDoubleAggregation<TModel> : IAggregation<TModel, ValueResult<double>>, IAggregation<TModel>
    {
        public PercentileNullableDoubleAggregation(Func<TModel, double?> selector, double percentile)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            // The range (0, 100] keeps the later rank at least 1 and at most count.
            if (percentile <= 0 || percentile > 100)
                throw new ArgumentOutOfRangeException(nameof(percentile), percentile, "Percentile value should be in the range (0;100]");

            Selector = selector;
            Percentile = percentile;
        }

        public Func<TModel, double?> Selector { get; }
        public double Percentile { get; }

        public IAggregator<TModel, ValueResult<double>> GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<ValueResult<double>, ValueResult<double>> IAggregation<TModel, ValueResult<double>>.Next()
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

        private sealed class Aggregator : IAggregator<TModel, ValueResult<double>>, IAggregator<TModel>
        {
            public Aggregator(PercentileNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public PercentileNullableDoubleAggregation<TModel> Owner { get; }

            /// <summary>
            /// Only non-null values are stored, so the count here drives the rank.
            /// </summary>
            private IList<double> Values { get; } = new List<double>();
            /// <summary>
            /// Holds the computed result. Null means it has not been computed since construction,
            /// the last Add or the last Reset.
            /// </summary>
            private ValueResult<double> Result { get; set; }

            public void Add(TModel value)
            {
                double? selectedValue = Owner.Selector(value);
                // A null selection is dropped. It is not turned into 0 or NaN.
                if (selectedValue != null)
                    Values.Add(selectedValue.Value);
                // Clearing the cache on every Add, even a skipped one, keeps things simple.
                Result = null;
            }

            public ValueResult<double> GetResult()
            {
                // Empty is returned when no non-null value has arrived.
                if (Values.Count == 0)
                    return ValueResult<double>.Empty;

                if (Result != null)
                    return Result;

                double calculatedValue = CalculateValue();
                Result = AggregationResult.Value(calculatedValue);

                return Result;
            }

            private double CalculateValue()
            {
                // Example: 5 stored values at percentile 10 give 0.5, which rounds up to 1.
                int val = (int)Math.Ceiling((Owner.Percentile / 100) * Values.Count);
                // The rank of 1 above becomes index 0. A rank at or past count is held at count −
                // 1.
                int index = val >= Values.Count ? Values.Count - 1 : val - 1;

                // Comparer<double>.Default ranks NaN below all numbers, so NaN values fall into
                // the lowest ranks.
                return PercentileSelector<double>.GetValue(Values, index, Comparer<double>.Default);
            }

            /// <summary>
            /// Resets both the values and the cache.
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
