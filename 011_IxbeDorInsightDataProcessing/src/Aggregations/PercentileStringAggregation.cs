/*
 * Returns a nearest-rank percentile of the strings selected from model objects, leaving out null
 * and empty strings. The outer class stores the checked selector and percentile, and each
 * GetAggregator call builds a new Aggregator. Only non-empty strings are buffered. GetResult works
 * out the rank from their count, reads the string there with PercentileSelector using
 * DimensionComparers.StringComparer, and caches it until Add or Reset.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [System.Diagnostics.DebuggerDisplay("<Percentile, string>")]
    internal sealed class PercentileStringAggregation<TModel> : IAggregation<TModel, ValueResult<string>>, IAggregation<TModel>
    {
        public PercentileStringAggregation(Func<TModel, string> selector, double percentile)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            // A percentile outside (0, 100] throws here, which keeps the later rank between 1 and
            // count.
            if (percentile <= 0 || percentile > 100)
                throw new ArgumentOutOfRangeException(nameof(percentile), percentile, "Percentile value should be in the range (0;100]");

            Selector = selector;
            Percentile = percentile;
        }

        public Func<TModel, string> Selector { get; }
        public double Percentile { get; }

        public IAggregator<TModel, ValueResult<string>> GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<ValueResult<string>, ValueResult<string>> IAggregation<TModel, ValueResult<string>>.Next()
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

        private sealed class Aggregator : IAggregator<TModel, ValueResult<string>>, IAggregator<TModel>
        {
            public Aggregator(PercentileStringAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public PercentileStringAggregation<TModel> Owner { get; }

            /// <summary>
            /// Holds only non-null, non-empty strings, duplicates included.
            /// </summary>
            private IList<string> Values { get; } = new List<string>();
            /// <summary>
            /// Holds the computed result. Null means it has not been computed since construction,
            /// the last Add or the last Reset.
            /// </summary>
            private ValueResult<string> Result { get; set; }

            public void Add(TModel value)
            {
                string selectedValue = Owner.Selector(value);
                // Both null and "" are skipped, so neither can be the result or count toward the
                // rank.
                if (!string.IsNullOrEmpty(selectedValue))
                    Values.Add(selectedValue);
                // The cache is cleared on every Add, whether or not a string was stored.
                Result = null;
            }

            public ValueResult<string> GetResult()
            {
                // Empty is returned when no non-empty string has been added.
                if (Values.Count == 0)
                    return ValueResult<string>.Empty;

                if (Result != null)
                    return Result;

                string calculatedValue = CalculateValue();
                Result = AggregationResult.Value(calculatedValue);

                return Result;
            }

            private string CalculateValue()
            {
                // Example: 4 strings at percentile 75 give exactly 3, so the rank is 3.
                int val = (int)Math.Ceiling((Owner.Percentile / 100) * Values.Count);
                // The rank of 3 above becomes index 2. A rank of count or more is held at the last
                // index.
                int index = val >= Values.Count ? Values.Count - 1 : val - 1;

                // The order of the strings is set by DimensionComparers.StringComparer, not by
                // Comparer<string>.Default.
                return PercentileSelector<string>.GetValue(Values, index, DimensionComparers.StringComparer);
            }

            /// <summary>
            /// Clears the strings and the cache, so the aggregator can start over.
            /// </summary>
            public void Reset()
            {
                Values.Clear();
                Result = null;
            }

            /// <summary>
            /// Returns the typed, cached result.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
