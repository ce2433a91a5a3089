/*
 * Finds the smallest and largest non-null bool that a nullable selector yields across a stream of
 * models, with false below true. Each GetAggregator call creates an Aggregator with its own
 * Minimum, Maximum and Any flag. The selector is called once per Add, and null results are
 * ignored. Next sends partial results to RangeNullableBooleanNextAggregation for merging.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Range, bool?>")]
    internal sealed class RangeNullableBooleanAggregation<TModel>
        : IAggregation<TModel, RangeResult<bool, string>>, IAggregation<TModel>
    {
        /// <summary>
        /// A null selector is rejected up front.
        /// </summary>
        public RangeNullableBooleanAggregation(Func<TModel, bool?> selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }
            Selector = selector;
        }

        public Func<TModel, bool?> Selector { get; }

        public IAggregator<TModel, RangeResult<bool, string>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<RangeResult<bool, string>, RangeResult<bool, string>> Next()
        {
            return RangeNullableBooleanNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return RangeNullableBooleanNextAggregation.Instance;
        }

        private sealed class Aggregator
            : IAggregator<TModel, RangeResult<bool, string>>, IAggregator<TModel>
        {
            public Aggregator(RangeNullableBooleanAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }
                Owner = owner;
            }

            public RangeNullableBooleanAggregation<TModel> Owner { get; }
            private bool Minimum { get; set; }
            private bool Maximum { get; set; }
            /// <summary>
            /// Any turns true only when a non-null value arrives, so a stream of nothing but nulls
            /// still reports Empty.
            /// </summary>
            private bool Any { get; set; }

            public void Add(TModel value)
            {
                bool? actual = Owner.Selector(value);

                // Null selector results are skipped entirely. They neither set a bound nor mark
                // Any, so for null, true, null the range is true..true.
                if (actual.HasValue)
                {
                    // The first non-null value sets both bounds. Later ones replace a bound only
                    // when Comparer<bool>.Default finds them strictly lower or higher, so false,
                    // true gives false..true.
                    if (
                        !Any ||
                        Comparer<bool>.Default.Compare(actual.GetValueOrDefault(), Minimum) < 0
                    )
                    {
                        Minimum = actual.GetValueOrDefault();
                    }

                    if (
                        !Any ||
                        Comparer<bool>.Default.Compare(Maximum, actual.GetValueOrDefault()) < 0
                    )
                    {
                        Maximum = actual.GetValueOrDefault();
                    }

                    Any = true;
                }
            }

            public RangeResult<bool, string> GetResult()
            {
                // No non-null value means Empty, rather than a false..false range from the
                // defaults.
                if (!Any)
                {
                    return RangeResult<bool, string>.Empty;
                }

                return AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum));
            }

            /// <summary>
            /// Resetting Any is what lets the next non-null value restart both bounds.
            /// </summary>
            public void Reset()
            {
                Minimum = default(bool);
                Maximum = default(bool);
                Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
