/*
 * Finds the smallest and largest non-null int that a nullable selector yields across a stream of
 * models. Each GetAggregator call creates an Aggregator with its own Minimum, Maximum and Any
 * flag. Null selector results are skipped, and GetResult turns the bounds into a RangeResult. Next
 * passes partial results to RangeNullableInt32NextAggregation for merging.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Range, int?>")]
    internal sealed class RangeNullableInt32Aggregation<TModel>
        : IAggregation<TModel, RangeResult<int, string>>, IAggregation<TModel>
    {
        /// <summary>
        /// A null selector throws here rather than on the first Add.
        /// </summary>
        public RangeNullableInt32Aggregation(Func<TModel, int?> selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }
            Selector = selector;
        }

        public Func<TModel, int?> Selector { get; }

        public IAggregator<TModel, RangeResult<int, string>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<RangeResult<int, string>, RangeResult<int, string>> Next()
        {
            return RangeNullableInt32NextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return RangeNullableInt32NextAggregation.Instance;
        }

        private sealed class Aggregator
            : IAggregator<TModel, RangeResult<int, string>>, IAggregator<TModel>
        {
            public Aggregator(RangeNullableInt32Aggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }
                Owner = owner;
            }

            public RangeNullableInt32Aggregation<TModel> Owner { get; }
            private int Minimum { get; set; }
            private int Maximum { get; set; }
            /// <summary>
            /// Any is set only by a non-null value, so input made up only of nulls gives Empty, not
            /// 0..0.
            /// </summary>
            private bool Any { get; set; }

            public void Add(TModel value)
            {
                int? actual = Owner.Selector(value);

                // Nulls are skipped without touching any state. For 3, null, -1 the range goes
                // 3..3, stays there, then becomes -1..3.
                if (actual.HasValue)
                {
                    // The first non-null value sets both bounds; later values replace a bound only
                    // when strictly beyond it. No arithmetic is done, so int.MinValue and
                    // int.MaxValue pass through unchanged.
                    if (
                        !Any ||
                        actual.GetValueOrDefault() < Minimum
                    )
                    {
                        Minimum = actual.GetValueOrDefault();
                    }

                    if (
                        !Any ||
                        Maximum < actual.GetValueOrDefault()
                    )
                    {
                        Maximum = actual.GetValueOrDefault();
                    }

                    Any = true;
                }
            }

            public RangeResult<int, string> GetResult()
            {
                // The default zero bounds are never reported, because an untouched aggregator
                // returns Empty.
                if (!Any)
                {
                    return RangeResult<int, string>.Empty;
                }

                return AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum));
            }

            /// <summary>
            /// Clearing Any makes the next non-null value restart both bounds.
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
