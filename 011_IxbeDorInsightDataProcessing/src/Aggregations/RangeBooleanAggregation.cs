/*
 * Finds the smallest and largest bool that a selector yields across a stream of models, where
 * false sorts below true. The aggregation holds the selector and creates a new Aggregator on each
 * GetAggregator call. That aggregator calls the selector once per Add, tracks Minimum, Maximum and
 * an Any flag, and builds a RangeResult in GetResult. Next hands partial results on to
 * RangeBooleanNextAggregation for further merging.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Range, bool>")]
    internal sealed class RangeBooleanAggregation<TModel>
        : IAggregation<TModel, RangeResult<bool, string>>, IAggregation<TModel>
    {
        public RangeBooleanAggregation(Func<TModel, bool> selector)
        {
            // A null selector is rejected here, so Add never has to check it before calling it.
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }
            Selector = selector;
        }

        public Func<TModel, bool> Selector { get; }

        public IAggregator<TModel, RangeResult<bool, string>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<RangeResult<bool, string>, RangeResult<bool, string>> Next()
        {
            return RangeBooleanNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return RangeBooleanNextAggregation.Instance;
        }

        private sealed class Aggregator
            : IAggregator<TModel, RangeResult<bool, string>>, IAggregator<TModel>
        {
            public Aggregator(RangeBooleanAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }
                Owner = owner;
            }

            public RangeBooleanAggregation<TModel> Owner { get; }
            private bool Minimum { get; set; }
            private bool Maximum { get; set; }
            /// <summary>
            /// Until the first Add, Minimum and Maximum hold default values that must not take part
            /// in comparisons; Any marks when they become real.
            /// </summary>
            private bool Any { get; set; }

            public void Add(TModel value)
            {
                bool actual = Owner.Selector(value);

                // The first value sets both bounds unconditionally. After that,
                // Comparer<bool>.Default orders false before true, so the inputs true, false, true
                // leave the bounds at false and true.
                if (
                    !Any ||
                    Comparer<bool>.Default.Compare(actual, Minimum) < 0
                )
                {
                    Minimum = actual;
                }

                if (
                    !Any ||
                    Comparer<bool>.Default.Compare(Maximum, actual) < 0
                )
                {
                    Maximum = actual;
                }

                Any = true;
            }

            public RangeResult<bool, string> GetResult()
            {
                // With no input the result is Empty instead of a false..false range built from the
                // defaults.
                if (!Any)
                {
                    return RangeResult<bool, string>.Empty;
                }

                return AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum));
            }

            /// <summary>
            /// Clearing Any is what makes the next Add restart both bounds instead of comparing
            /// against the leftover defaults.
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
