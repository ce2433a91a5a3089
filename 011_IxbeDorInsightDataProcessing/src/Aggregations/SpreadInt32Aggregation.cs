/*
 * Measures how far apart the smallest and largest int are over a stream of models. Each Aggregator
 * applies Selector to every model, tracks the bounds and reports them in a RangeResult<int, int>
 * whose Value is Maximum minus Minimum. Both Next members return null, so this aggregation has no
 * merge stage. State lives in each Aggregator, so reuse needs Reset.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    // Int32

    [DebuggerDisplay("<Spread, int>")]
    internal sealed class SpreadInt32Aggregation<TModel> : IAggregation<TModel, RangeResult<int, int>>, IAggregation<TModel>
    {
        public SpreadInt32Aggregation(Func<TModel, int> selector)
        {
            // A null selector throws at construction.
            Selector = selector ?? throw new ArgumentNullException(nameof(selector));
        }


        /// <summary>
        /// Private; only the nested Aggregator reads it, through its Owner.
        /// </summary>
        private Func<TModel, int> Selector { get; }

        private static int RangeValue(int min, int max)
        {
            // Example: bounds 2 and 9 give a spread of 7. Under default unchecked arithmetic, a
            // difference beyond int.MaxValue wraps to a negative number.
            return max - min;
        }


        public IAggregator<TModel, RangeResult<int, int>> GetAggregator()
        {
            // A fresh Aggregator per call keeps groupings apart.
            return new Aggregator(this);
        }

        IAggregation<RangeResult<int, int>, RangeResult<int, int>>
            IAggregation<TModel, RangeResult<int, int>>.Next()
        {
            // Returns null instead of a follow-up aggregation, so callers cannot combine partial
            // spreads through Next.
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
            public Aggregator(SpreadInt32Aggregation<TModel> owner)
            {
                Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            }

            private SpreadInt32Aggregation<TModel> Owner { get; }

            private int Minimum { get; set; }

            private int Maximum { get; set; }

            private bool Any { get; set; }


            public void Add(TModel value)
            {
                var selectedValue = Owner.Selector(value);
                // The first value seeds both bounds while Any is false. Example: adding 5, 2, 9
                // sets both bounds to 5, lowers Minimum to 2, then raises Maximum to 9, for a
                // spread of 7.
                if (!Any || selectedValue < Minimum) Minimum = selectedValue;
                if (!Any || Maximum < selectedValue) Maximum = selectedValue;

                Any = true;
            }

            public RangeResult<int, int> GetResult()
            {
                // Returns Empty when nothing was added, so a group with no rows is told apart from
                // a spread of 0.
                return Any
                    ? AggregationResult.Range(Minimum, Maximum, RangeValue(Minimum, Maximum))
                    : RangeResult<int, int>.Empty;
            }

            public void Reset()
            {
                // Zeroing plus clearing Any makes the next Add seed the bounds again.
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
