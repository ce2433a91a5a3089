/*
 * Returns a nearest-rank percentile of the double values selected from model objects. The class
 * itself stores only the selector and the checked percentile. Every GetAggregator call returns a
 * new Aggregator that keeps all values passed to Add. GetResult turns the percentile into a
 * zero-based index, reads the value there with PercentileSelector, and caches it until the next
 * Add or Reset.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [System.Diagnostics.DebuggerDisplay("<Percentile, double>")]
    internal sealed class PercentileDoubleAggregation<TModel> : IAggregation<TModel, ValueResult<double>>, IAggregation<TModel>
    {
        public PercentileDoubleAggregation(Func<TModel, double> selector, double percentile)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            // Percentile must lie in (0, 100], so a value of 0 or anything above 100 throws here
            // rather than later.
            if (percentile <= 0 || percentile > 100)
                throw new ArgumentOutOfRangeException(nameof(percentile), percentile, "Percentile value should be in the range (0;100]");

            Selector = selector;
            Percentile = percentile;
        }

        public Func<TModel, double> Selector { get; }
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
            public Aggregator(PercentileDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public PercentileDoubleAggregation<TModel> Owner { get; }

            private IList<double> Values { get; } = new List<double>();
            /// <summary>
            /// Holds the computed result. Null means it has not been computed since construction,
            /// the last Add or the last Reset.
            /// </summary>
            private ValueResult<double> Result { get; set; }

            public void Add(TModel value)
            {
                double selectedValue = Owner.Selector(value);
                Values.Add(selectedValue);
                // A new value makes any cached result stale.
                Result = null;
            }

            public ValueResult<double> GetResult()
            {
                // Returns Empty, not a number, when nothing was added.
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
                // Example: 8 values at percentile 25 give exactly 2, so the rank is 2.
                int val = (int)Math.Ceiling((Owner.Percentile / 100) * Values.Count);
                // The rank of 2 from above becomes index 1. The clamp keeps a rank equal to count,
                // as at percentile 100, on the last index.
                int index = val >= Values.Count ? Values.Count - 1 : val - 1;

                // Comparer<double>.Default places NaN below every other number, so NaN selections
                // take the lowest ranks.
                return PercentileSelector<double>.GetValue(Values, index, Comparer<double>.Default);
            }

            /// <summary>
            /// Clears both the buffer and the cache, so the aggregator can be reused for a new run.
            /// </summary>
            public void Reset()
            {
                Values.Clear();
                Result = null;
            }

            /// <summary>
            /// Non-generic callers get the same cached object as the typed GetResult.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
