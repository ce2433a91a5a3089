/*
 * Finds the smallest and largest double that a selector yields across a stream of models. A new
 * Aggregator comes from each GetAggregator call and keeps its own Minimum, Maximum and Any flag.
 * It calls the selector once per Add and handles NaN so that it sorts below every number. Next
 * passes partial results to RangeDoubleNextAggregation for merging.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Range, double>")]
    internal sealed class RangeDoubleAggregation<TModel>
        : IAggregation<TModel, RangeResult<double, string>>, IAggregation<TModel>
    {
        /// <summary>
        /// The selector is checked once here, so the aggregators can call it without checking it.
        /// </summary>
        public RangeDoubleAggregation(Func<TModel, double> selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }
            Selector = selector;
        }

        public Func<TModel, double> Selector { get; }

        public IAggregator<TModel, RangeResult<double, string>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<RangeResult<double, string>, RangeResult<double, string>> Next()
        {
            return RangeDoubleNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return RangeDoubleNextAggregation.Instance;
        }

        private sealed class Aggregator
            : IAggregator<TModel, RangeResult<double, string>>, IAggregator<TModel>
        {
            public Aggregator(RangeDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }
                Owner = owner;
            }

            public RangeDoubleAggregation<TModel> Owner { get; }
            private double Minimum { get; set; }
            private double Maximum { get; set; }
            /// <summary>
            /// Any guards the first Add, because the default 0.0 bounds would otherwise distort the
            /// range. For example, inputs 5 and 7 would give 0..7.
            /// </summary>
            private bool Any { get; set; }

            public void Add(TModel value)
            {
                double actual = Owner.Selector(value);

                // A NaN input always becomes the minimum. Since actual < NaN is always false, no
                // later number replaces it, which matches the order of double.CompareTo. For 1,
                // NaN, 3 the minimum ends as NaN.
                if (
                    !Any ||
                    actual < Minimum ||
                    double.IsNaN(actual)
                )
                {
                    Minimum = actual;
                }

                // A NaN maximum can only come from a NaN first value, and the IsNaN(Maximum) test
                // lets any later value replace it. A NaN input never lowers a numeric maximum,
                // because Maximum < NaN is false. So for NaN, 2 the maximum is 2, and it is NaN
                // only when every input is NaN.
                if (
                    !Any ||
                    Maximum < actual ||
                    double.IsNaN(Maximum)
                )
                {
                    Maximum = actual;
                }

                Any = true;
            }

            public RangeResult<double, string> GetResult()
            {
                // An aggregator that received nothing reports Empty instead of a 0..0 range.
                if (!Any)
                {
                    return RangeResult<double, string>.Empty;
                }

                return AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum));
            }

            public void Reset()
            {
                Minimum = default(double);
                Maximum = default(double);
                Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
