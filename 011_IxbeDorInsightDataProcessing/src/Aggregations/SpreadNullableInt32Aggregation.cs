/*
 * Measures the gap between the smallest and largest int over models whose selected value may be
 * null. Each Aggregator skips null selections, tracks the bounds over the rest and reports a
 * RangeResult<int, int> whose Value is Maximum minus Minimum. If no non-null value arrives, it
 * reports Empty instead. Both Next members return null, so there is no merge stage. Each
 * Aggregator keeps its own state until Reset.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    // Int32?

    [DebuggerDisplay("<Spread, int?>")]
    internal sealed class SpreadNullableInt32Aggregation<TModel> : IAggregation<TModel, RangeResult<int, int>>, IAggregation<TModel>
    {
        public SpreadNullableInt32Aggregation(Func<TModel, int?> selector)
        {
            // The selector is checked for null once, at construction.
            Selector = selector ?? throw new ArgumentNullException(nameof(selector));
        }


        /// <summary>
        /// Only the nested Aggregator uses it, through its Owner.
        /// </summary>
        private Func<TModel, int?> Selector { get; }

        private static int RangeValue(int min, int max)
        {
            // Example: bounds -3 and 4 give 7. Under default unchecked arithmetic, a difference
            // beyond int.MaxValue wraps to a negative number.
            return max - min;
        }


        public IAggregator<TModel, RangeResult<int, int>> GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<RangeResult<int, int>, RangeResult<int, int>>
            IAggregation<TModel, RangeResult<int, int>>.Next()
        {
            // Returns null, so this aggregation offers no stage for combining partial spreads.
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


        private sealed class Aggregator : IAggregator<TModel, RangeResult<int, int>>, IAggregator<TModel>
        {
            public Aggregator(SpreadNullableInt32Aggregation<TModel> owner)
            {
                Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            }

            private SpreadNullableInt32Aggregation<TModel> Owner { get; }

            private int Minimum { get; set; }

            private int Maximum { get; set; }

            private bool Any { get; set; }


            public void Add(TModel value)
            {
                var selectedValue = Owner.Selector(value);
                // Null selections are ignored and do not set Any. Example: null, 4, null, 1 yields
                // bounds 1 and 4 and a spread of 3.
                if (selectedValue != null)
                {
                    // After the null check, GetValueOrDefault returns the real value. The first
                    // non-null value seeds both bounds.
                    if (!Any || selectedValue.GetValueOrDefault() < Minimum) Minimum = selectedValue.GetValueOrDefault();
                    if (!Any || Maximum < selectedValue.GetValueOrDefault()) Maximum = selectedValue.GetValueOrDefault();

                    Any = true;
                }
            }

            public RangeResult<int, int> GetResult()
            {
                // Empty when every selection was null or nothing was added, which keeps it
                // distinct from a real spread of 0.
                return Any
                    ? AggregationResult.Range(Minimum, Maximum, RangeValue(Minimum, Maximum))
                    : RangeResult<int, int>.Empty;
            }

            public void Reset()
            {
                // Clears the bounds and Any so the aggregator can start a new group.
                Minimum = 0;
                Maximum = 0;
                Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
