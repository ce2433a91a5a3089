/*
 * Finds the smallest and largest int that a selector yields across a stream of models. Each
 * GetAggregator call builds a new Aggregator holding Minimum, Maximum and an Any flag. The
 * aggregator calls the selector once per Add and returns a RangeResult from GetResult. Next hands
 * partial results to RangeInt32NextAggregation for merging.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Range, int>")]
    internal sealed class RangeInt32Aggregation<TModel>
        : IAggregation<TModel, RangeResult<int, string>>, IAggregation<TModel>
    {
        /// <summary>
        /// A null selector throws here rather than on the first Add.
        /// </summary>
        public RangeInt32Aggregation(Func<TModel, int> selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }
            Selector = selector;
        }

        public Func<TModel, int> Selector { get; }

        public IAggregator<TModel, RangeResult<int, string>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<RangeResult<int, string>, RangeResult<int, string>> Next()
        {
            return RangeInt32NextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return RangeInt32NextAggregation.Instance;
        }

        private sealed class Aggregator
            : IAggregator<TModel, RangeResult<int, string>>, IAggregator<TModel>
        {
            public Aggregator(RangeInt32Aggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }
                Owner = owner;
            }

            public RangeInt32Aggregation<TModel> Owner { get; }
            private int Minimum { get; set; }
            private int Maximum { get; set; }
            /// <summary>
            /// Any keeps the default zeros out of the range until a real value arrives.
            /// </summary>
            private bool Any { get; set; }

            public void Add(TModel value)
            {
                int actual = Owner.Selector(value);

                // The first value sets both bounds; after that only strictly smaller or larger
                // values replace them. For 5, -2, 7 the range goes 5..5, then -2..5, then -2..7.
                // Only comparisons are made, so extreme values such as int.MinValue pass through
                // unchanged.
                if (
                    !Any ||
                    actual < Minimum
                )
                {
                    Minimum = actual;
                }

                if (
                    !Any ||
                    Maximum < actual
                )
                {
                    Maximum = actual;
                }

                Any = true;
            }

            public RangeResult<int, string> GetResult()
            {
                // With no input the result is Empty, not 0..0.
                if (!Any)
                {
                    return RangeResult<int, string>.Empty;
                }

                return AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum));
            }

            /// <summary>
            /// After Reset the aggregator behaves like a new one, because the next Add sees Any as
            /// false.
            /// </summary>
            public void Reset()
            {
                Minimum = default(int);
                Maximum = default(int);
                Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
